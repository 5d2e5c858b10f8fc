/*
 * Reads Unity touches each tick and turns them into TouchDown, TouchDrag and TouchUp events, each
 * carrying an InputEventData. A touch that begins over a UI element, found by an EventSystem
 * raycast, raises no TouchDown and is not tracked, so its end raises no TouchUp. Drags are
 * reported for every moving or stationary touch, unless a touch has already ended earlier in the
 * same frame. Only finger ids 0 and 1 are handled, and _touchDowns records which of them raised a
 * TouchDown, so each TouchUp pairs with one.
 */
using System;
using System.Collections.Generic;
using SYBEVAN.Tickers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Source.Game.InputDevices
{
    public sealed class TouchEventService : ITickable, IDisposable, ITouchInputService
    {
        #region Variables

        public event Action<InputEventData> TouchDown;
        public event Action<InputEventData> TouchUp;
        public event Action<InputEventData> TouchDrag;

        private const int LeftMouseButton = 0;
        private const int FingerIndex = 1;
        /// <summary>
        /// Sizes _touchDowns; finger ids at or above this value end the scan.
        /// </summary>
        private const int MaxTouches = 2;

        /// <summary>
        /// Set when a touch ends during this frame's loop, so later touches in the same loop skip
        /// their drag event; cleared at the start of each frame that has touches.
        /// </summary>
        private bool _releasedThisFrame;
        private Vector3 _startDragPosition;
        public bool IsTouching => Input.touchCount > 0;

        private EventSystem _eventSystem;
        private PointerEventData _pointerData;
        private List<RaycastResult> _raycastResults;
        private float _startDragTime;
        private GamepadInput _gamepadInput;
        /// <summary>
        /// Indexed by fingerId; holds true from a TouchDown until its matching TouchUp.
        /// </summary>
        private bool[] _touchDowns = new bool[MaxTouches];

        #endregion

        public TouchEventService(EventSystem eventSystem, GamepadInput gamepadInput)
        {
            _eventSystem = eventSystem;
            _gamepadInput = gamepadInput;
            // One pointer data object and one result list are reused for every raycast, so no new
            // list is allocated per query.
            _pointerData = new PointerEventData(null);
            _raycastResults = new List<RaycastResult>();
        }

        /// <summary>
        /// After disposal GetFirstUIElement returns null, so every new touch counts as not being
        /// over UI.
        /// </summary>
        public void Dispose()
        {
            _eventSystem = null;
            _pointerData = null;
            _raycastResults = null;
        }

        #region ITickable

        public void Tick()
        {
            bool showInput = true;
            if (showInput)
            {
                var touchCount = Input.touchCount;
                if (touchCount > 0)
                {
                    _releasedThisFrame = false;
                    for (var i = 0; i < touchCount; ++i)
                    {
                        var touch = Input.GetTouch(i);
                        if (touch.fingerId >= MaxTouches)
                        {
                            // Uses break, not continue, so a finger id of 2 or more also stops
                            // processing of the touches after it this frame.
                            break;
                        }

                        var phase = touch.phase;
                        var t = Time.unscaledTime;

                        if (phase == TouchPhase.Began)
                        {
                            // Shared by all fingers, so with two fingers it holds the most
                            // recently began touch.
                            _startDragPosition = touch.position;
                            var element = GetFirstUIElement(touch.position);
                            // Only touches that start off the UI claim a slot and raise TouchDown.
                            if (element == null)
                            {
                                _touchDowns[touch.fingerId] = true;
                                TouchDown?.Invoke(new InputEventData(touch.position, touch.fingerId, touchCount,
                                    t));
                            }
                        }
                        else if (!_releasedThisFrame && (phase == TouchPhase.Moved || phase == TouchPhase.Stationary))
                        {
                            TouchDrag?.Invoke(new InputEventData(touch.position, touch.fingerId, _startDragPosition,
                                touchCount, t));
                        }
                        else if (phase == TouchPhase.Ended && _touchDowns[touch.fingerId])
                        {
                            _touchDowns[touch.fingerId] = false;
                            TouchUp?.Invoke(new InputEventData(touch.position, touch.fingerId, touchCount,
                                t));
                            _releasedThisFrame = true;
                        }
                    }
                }
            }
            else if (!_gamepadInput.IsConnected) // If there is no gamepad plugged in then use the mouse for input
            {
                // Emulate that mouse is a touch:
                if (Input.GetMouseButtonDown(0) && TouchDown != null)
                {
                    // Start dragging
                    _startDragPosition = Input.mousePosition;
                    _startDragTime = Time.unscaledTime;
                    TouchDown.Invoke(new InputEventData(_startDragPosition, FingerIndex, 1,
                        _startDragTime, GetFirstUIElement(Input.mousePosition)));
                }

                if (Input.GetMouseButton(0) && TouchDrag != null)
                {
                    TouchDrag.Invoke(new InputEventData(Input.mousePosition, FingerIndex, _startDragPosition,
                        1, Time.unscaledTime, GetFirstUIElement(Input.mousePosition)));
                }

                if (_startDragPosition != Vector3.zero)
                {
                    if ((Input.GetMouseButtonUp(0) || Input.GetMouseButton(0) == false) && TouchUp != null)
                    {
                        _startDragPosition = Vector3.zero;
                        TouchUp.Invoke(new InputEventData(Input.mousePosition, FingerIndex, FingerIndex,
                            Time.unscaledTime, GetFirstUIElement(Input.mousePosition)));
                    }
                }
            }
            else
            {
                // Game pad is plugged in, simulate a screen touch
                if (_gamepadInput.Accept() && TouchDown != null)
                {
                    _startDragTime = Time.unscaledTime;
                    TouchDown.Invoke(new InputEventData(Vector2.zero, FingerIndex, FingerIndex, _startDragTime,
                        null, true));
                }

                if (_gamepadInput.Accept() && TouchDrag != null)
                {
                    TouchDrag.Invoke(new InputEventData(Vector2.zero, FingerIndex, _startDragPosition, FingerIndex,
                         Time.unscaledTime, null, true));
                }

                if (_startDragPosition != Vector3.zero)
                {
                    if ((Input.GetMouseButtonUp(0) || Input.GetMouseButton(0) == false) && TouchUp != null)
                    {
                        _startDragPosition = Vector3.zero;
                        TouchUp.Invoke(new InputEventData(Vector2.zero, FingerIndex, FingerIndex,
                            Time.unscaledTime, null, true));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the topmost valid UI object under the point, or null; RaycastAll sorts its
        /// results front to back, so the first valid entry wins.
        /// </summary>
        private GameObject GetFirstUIElement(Vector3 pointerPosition)
        {
            GameObject firstResult = null;
            
            if (_eventSystem != null && _raycastResults != null && _pointerData != null)
            {
                _pointerData.position = pointerPosition;

                _raycastResults.Clear();
                _eventSystem.RaycastAll(_pointerData, _raycastResults);

                if (_raycastResults.Count > 0)
                {
                    for (int i = 0; i < _raycastResults.Count; i++)
                    {
                        if (_raycastResults[i].isValid)
                        {
                            firstResult = _raycastResults[i].gameObject;
                            break;
                        }
                    }
                }
            }

            return firstResult;
        }

        #endregion ITickable
    }
}
