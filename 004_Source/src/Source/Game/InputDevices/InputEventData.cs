/*
 * Immutable value describing one pointer or touch event: current and start position, finger index,
 * a count, a time, the object under the pointer, and whether a gamepad was connected. The fields
 * are set only in the constructors and are read through getters.
 */
using UnityEngine;

namespace Source.Game.InputDevices
{
    public struct InputEventData
    {
        private Vector2 _position;
        private int _fingerIndex;
        private Vector2 _startPosition;
        private int _count;
        private float _time;
        private GameObject _pointerOver;
        private bool _gamepadConnected;

        /// <summary>
        /// Shorter constructor for events with no start position; it chains to the full constructor
        /// with StartPosition set to Vector2.zero.
        /// </summary>
        public InputEventData(Vector2 position, int fingerIndex, int count, float time, GameObject pointerObject = null, bool gamepadConnected = false)
            : this(position, fingerIndex, Vector2.zero, count, time, pointerObject, gamepadConnected)
        {
        }

        public InputEventData(Vector2 position, int fingerIndex, Vector2 startPosition, int count, float time, GameObject pointerObject = null, bool gamepadConnected = false)
        {
            _position = position;
            _fingerIndex = fingerIndex;
            _startPosition = startPosition;
            _count = count;
            _time = time;
            _pointerOver = pointerObject;
            _gamepadConnected = gamepadConnected;
        }

        public Vector2 Position => _position;
        public int FingerIndex => _fingerIndex;
        public Vector2 StartPosition => _startPosition;
        public int Count => _count;
        public float Time => _time;
        public GameObject PointerOver => _pointerOver;
        public bool GamepadConnected => _gamepadConnected;
        
        /// <summary>
        /// The gamepad flag is not included in this text.
        /// </summary>
        public override string ToString()
        {
            return $"Position: {_position} FingerIndex: {_fingerIndex} StartPosition: {_startPosition} Count: {_count} Time: {_time} PointerOver: {_pointerOver}";
        }
    }
}
