/*
 * Moves this object partway toward another transform on chosen axes every frame. Awake records the
 * starting position. Once SetMirrorTarget supplies a target, Update sets each enabled axis to a
 * lerp between that start and the target's coordinate by the axis ratio. Disabled axes keep their
 * current value. Without a target, Update leaves the position alone.
 */
using SYBEVAN;
using UnityEngine;

namespace Source.Game.Cameras
{
    public sealed class MirrorPosition : SYBEVANBehaviour
    {
        [SerializeField]
        private bool _mirrorX = false;

        [SerializeField]
        private bool _mirrorY = false;

        [SerializeField]
        private bool _mirrorZ = false;

        /// <summary>
        /// Ratio 0 keeps the axis at the starting position and 1 puts it on the target. Example:
        /// start x 0, target x 10 and ratio 0.3 give x 3.
        /// </summary>
        [SerializeField, Range(0, 1)]
        private float _ratioX = 1;

        [SerializeField, Range(0, 1)]
        private float _ratioY = 1;

        [SerializeField, Range(0, 1)]
        private float _ratioZ = 1;

        private Transform _mirrorTransform;

        private Vector3 _originalPosition;
        private Vector3 _cachedVector;

        public bool MirrorX
        {
            set => _mirrorX = value;
            get => _mirrorX;
        }

        public bool MirrorY
        {
            set => _mirrorY = value;
            get => _mirrorY;
        }

        public bool MirrorZ
        {
            set => _mirrorZ = value;
            get => _mirrorZ;
        }

        public float RatioX
        {
            set => _ratioX = value;
            get => _ratioX;
        }

        public float RatioY
        {
            set => _ratioY = value;
            get => _ratioY;
        }

        public float RatioZ
        {
            set => _ratioZ = value;
            get => _ratioZ;
        }

        protected override void Awake()
        {
            base.Awake();

            // Captured once, so every lerp measures from where the object began, not from where it
            // has since moved.
            _originalPosition = _transform.position;
        }

        private void Update()
        {
            if(_mirrorTransform != null)
            {
                _cachedVector.x = _mirrorX ? Mathf.Lerp(_originalPosition.x, _mirrorTransform.position.x, _ratioX) : _transform.position.x;
                _cachedVector.y = _mirrorY ? Mathf.Lerp(_originalPosition.y, _mirrorTransform.position.y, _ratioY) : _transform.position.y;
                _cachedVector.z = _mirrorZ ? Mathf.Lerp(_originalPosition.z, _mirrorTransform.position.z, _ratioZ) : _transform.position.z;

                _transform.position = _cachedVector;
            }
        }

        public void SetMirrorTarget(Transform mirrorTransform)
        {
            _mirrorTransform = mirrorTransform;
        }
    }
}
