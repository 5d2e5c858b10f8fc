/*
 * Turns one on-screen touch into a two-dimensional stick value and drives the joystick's visuals
 * and animator. ProcessTouchDown claims a finger that starts inside the touch area and fixes a
 * start position, either under the touch (adaptive) or at the joystick's own center (fixed).
 * UpdateLastTouchPosition clamps that finger to _movementRange around the start and publishes the
 * scaled value through ValueChanged, and LateTick moves the nob to the clamped point. Touch up,
 * app pause, FixedControl and Initialize all go through Reset, which frees the finger and
 * recenters the visuals. Initialize must run before touches arrive, since it resolves the UI
 * camera and transforms used everywhere else.
 */
using System;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Tickers;
using Source.Core.FTUE;
using Source.Core.Tweens;
using Source.Game.Cameras;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.InputDevices
{
    public sealed class Joystick : SYBEVANBehaviour, IInitialize, ITickable, ILateTickable
    {
        private const float AllowedOffScreenTime = 0.35f;
        private const float OffscreenDragThreshold = 32f;

        [Header("References")] [SerializeField]
        private Image _touchPadAreaImage;

        [SerializeField] private Image _touchPadNobImage;
        [SerializeField] private Sprite _touchPadNobOn;
        [SerializeField] private Sprite _touchPadNobOff;
        [SerializeField] private RectTransform _areaSprite = null;
        [SerializeField] private TextMeshProUGUI _title;

        [Header("Settings")] [SerializeField] private Vector3 _offset;
        [SerializeField] private bool _fixed = false;

        [SerializeField]
        [Tooltip("If checked, the nob and its images will remain visible, even when the player releases the joystick")]
        private bool _keepNobVisible;

        [SerializeField] private Animator _animator = null;
        [SerializeField] private Image _fillImage = null;
        [SerializeField] private CanvasGroup _canvasGroup;
        /// <summary>
        /// Tracks the last Enabled state sent to the animator, so UpdateAmmo only toggles it on the
        /// transitions to empty and to full.
        /// </summary>
        private bool _isFull = true;

        [SerializeField]
        private float _movementRange = 2f;

        [SerializeField] private float _titleTweenDuration = 0.25f;
        [SerializeField] private EasingTypes _titleTweenType = EasingTypes.CubicOut;
        /// <summary>
        /// Animator parameter hashes computed once; each must match a parameter name in the
        /// joystick's animator controller.
        /// </summary>
        private static readonly int PressedParam = Animator.StringToHash("Pressed");
        private static readonly int EnabledParam = Animator.StringToHash("Enabled");
        private static readonly int MoveLeftRightParam = Animator.StringToHash("MoveLeftRight");
        private static readonly int MoveFlyParam = Animator.StringToHash("MoveFly");
        private static readonly int ShootParam = Animator.StringToHash("Shoot");
        private static readonly int ThrowParam = Animator.StringToHash("Throw");

        /// <summary>
        /// World-space point, with z forced to 0, that the current touch is measured from; set on
        /// each accepted touch down.
        /// </summary>
        private Vector3 _startPosition;
        /// <summary>
        /// -1 while the joystick is free, otherwise the finger that owns it; drag and up events
        /// from other fingers are ignored.
        /// </summary>
        private int _fingerIndex;
        private Vector2 _joystickValue;
        private RectTransform _touchPadArea;
        private Transform _touchPadNob;
        /// <summary>
        /// Clamped world position of the owning finger, with the nob offset included in fixed mode;
        /// LateTick places the nob here.
        /// </summary>
        private Vector3 _lastTouchPosition;
        private Camera _uiCamera;

        /// <summary>
        /// Property injection with a private getter, so other classes can supply the cameras but
        /// not read them.
        /// </summary>
        [Inject]
        public ISceneCameras SceneCameras
        {
            private get => _sceneCameras;
            set => _sceneCameras = value;
        }

        [Inject]
        public InputDeviceSettings InputSettings
        {
            private get => _settings;
            set => _settings = value;
        }

        /// <summary>
        /// Setter only: the tween is kept in _titleTween and advanced by Tick.
        /// </summary>
        [Inject]
        private ITween<float> TitleTween
        {
            set => _titleTween = value;
        }

        private ISceneCameras _sceneCameras;
        private InputDeviceSettings _settings;
        /// <summary>
        /// True when the stick recenters under each new touch; it is never true while _fixed is
        /// set, because Initialize and FixedControl both combine with !_fixed.
        /// </summary>
        private bool _adaptiveControls;
        private ITween<float> _titleTween;
        /// <summary>
        /// Magnitude threshold, in the same 0-to-1 scale as Value, below which the stick counts as
        /// being in its dead zone.
        /// </summary>
        private float _deadzoneRatio;
        /// <summary>
        /// Reused buffer for GetWorldCorners, so hit tests do not allocate.
        /// </summary>
        private Vector3[] _tempCornerArray;

        public delegate void TouchDownEventHandler();

        public event TouchDownEventHandler InputTouchDown;

        public delegate void TouchUpEventHandler();

        public event TouchUpEventHandler InputTouchUp;
        public event ValueChangedHandler ValueChanged;

        public Vector2 Value => _joystickValue;
        public bool InUse { get; private set; }
        public int FingerIndex => _fingerIndex;
        public Vector3 LastTouchPosition => _lastTouchPosition;

        public delegate void ValueChangedHandler(Vector3 joystickValue);

        protected override void Awake()
        {
            base.Awake();
            // Allocated here, before Initialize, because GetTouchDownArea writes into it on every
            // touch test.
            _tempCornerArray = new Vector3[4];
        }

        /// <summary>
        /// Resolves references and logs each missing one without stopping, then calls Reset so the
        /// joystick starts free and centered.
        /// </summary>
        public void Initialize()
        {
            _joystickValue = Vector2.zero;
            _adaptiveControls = !_fixed;

            if (_sceneCameras != null)
            {
                _uiCamera = _sceneCameras.UICamera;
            }
            else
            {
                LogError("Scene Camera reference not valid!");
            }

            if (_touchPadAreaImage != null)
            {
                _touchPadArea = _touchPadAreaImage.transform as RectTransform;
            }
            else
            {
                LogError("Touch pad area reference not set! GameObject: {0}", name);
            }

            if (_touchPadNobImage != null)
            {
                _touchPadNob = _touchPadNobImage.transform;
            }
            else
            {
                LogError("Touch pad nob reference not set! GameObject: {0}", name);
            }

            if (_touchPadNobOn == null)
            {
                LogError("Touch pad nob on reference not set! GameObject: {0}", name);
            }

            if (_touchPadNobOff == null)
            {
                LogError("touch pad nob off reference not set! GameObject: {0}", name);
            }

            if (_uiCamera == null)
            {
                LogError("UI Camera reference not set! GameObject: {0}", name);
            }

            if (_settings == null)
            {
                LogError("Input device settings failed to be injected into the joystick");
            }

            if (_title != null)
            {
                _title.enabled = false;
            }

            if (_canvasGroup == null)
            {
                LogError("Canvas Group does not exist on object! GameObject: {0}", name);
            }

            Reset();
        }

        /// <summary>
        /// Returns the screen rectangle a touch must start in: the _areaSprite bounds in adaptive
        /// mode, the touch pad bounds in fixed mode.
        /// </summary>
        private Rect GetTouchDownArea()
        {
            if (_adaptiveControls)
            {
                _areaSprite.GetWorldCorners(_tempCornerArray);
            }
            else
            {
                _touchPadArea.GetWorldCorners(_tempCornerArray);
            }

            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indices 0
            // and 2 are opposite corners and the width and height come out positive in screen
            // space.
            var screenTopLeft = _uiCamera.WorldToScreenPoint(_tempCornerArray[0]);
            var screenBottomRight = _uiCamera.WorldToScreenPoint(_tempCornerArray[2]);

            var screenAreaRect =
                new Rect
                {
                    x = screenTopLeft.x,
                    y = screenTopLeft.y,
                    width = screenBottomRight.x - screenTopLeft.x,
                    height = screenBottomRight.y - screenTopLeft.y
                };

            return screenAreaRect;
        }

        public void Tick()
        {
            // Runs only while the title fade is active, copying the tweened value into the title's
            // alpha each frame.
            if (_titleTween.State == TweenState.Active)
            {
                _titleTween.Update();
                _title.alpha = _titleTween.Value;
            }
        }

        /// <summary>
        /// Positions the nob after the frame's input has been handled, so it shows the latest
        /// clamped touch; in adaptive mode it gets the same _offset as the touch pad, which keeps
        /// the two aligned.
        /// </summary>
        public void LateTick()
        {
            if (InUse)
            {
                _touchPadNob.position = _lastTouchPosition + GetTouchPadOffset();
            }
        }

        public void ToggleNob(bool enable = true)
        {
            // During an active FTUE, disabling also snaps the pad back to its local origin and the
            // nob to the last start position.
            if (FTUEService.Instance?.IsActive == true && enable == false)
            {
                if (_touchPadArea != null)
                {
                    // Hide when disabling to avoid a visible snap to right spot
                    _touchPadArea.localPosition = Vector3.zero;
                }

                if (_touchPadNob != null)
                {
                    // Hide when disabling to avoid a visible snap to right spot
                    _touchPadNob.position = _startPosition;
                }
            }

            if (_touchPadNobImage != null)
            {
                _touchPadNobImage.sprite = enable ? _touchPadNobOn : _touchPadNobOff;
            }
        }

        public void ToggleBacking(bool enable = true)
        {
            _touchPadAreaImage.enabled = enable;
        }

        public void SetActive(bool state)
        {
            _canvasGroup.alpha = state ? 1 : 0;
            _canvasGroup.interactable = state;
            _canvasGroup.blocksRaycasts = state;
        }

        /// <summary>
        /// Expected in the 0-to-1 scale of Value; with 0.2, magnitudes below 0.2 are dead zone and
        /// 0.2 up to 1 is aim zone.
        /// </summary>
        public void SetDeadzone(float ratio)
        {
            _deadzoneRatio = ratio;
        }

        public void UpdateAmmo(float ammo)
        {
            _fillImage.fillAmount = ammo;
            // Disables only at exactly 0 and re-enables only at 1 or more: going 1 to 0 disables,
            // 0 to 0.5 leaves it disabled, and 0.5 to 1 enables it again.
            if (ammo == 0 && _isFull)
            {
                _animator.SetBool(EnabledParam, false);
                _isFull = false;
            }
            else if (ammo >= 1 && !_isFull)
            {
                _animator.SetBool(EnabledParam, true);
                _isFull = true;
            }
        }

        /// <summary>
        /// Screen position of the joystick's own transform, used as the start point in fixed mode;
        /// returns zero when there is no UI camera.
        /// </summary>
        private Vector2 GetJoystickScreenCenter()
        {
            if (_uiCamera == null)
            {
                LogError("Trying to get the screen center without a ui camera");
                return Vector3.zero;
            }

            return _uiCamera.WorldToScreenPoint(Transform.position);
        }

        /// <summary>
        /// Returns the joystick to idle: off sprite on the nob, pad and nob at their local origins,
        /// and no owning finger.
        /// </summary>
        private void Reset()
        {
            ToggleNob(false);

            if (_touchPadArea != null)
            {
                _touchPadArea.localPosition = Vector3.zero;
            }

            if (_touchPadNob != null)
            {
                _touchPadNob.localPosition = Vector3.zero;
            }

            InUse = false;
            _fingerIndex = -1;
        }

        /// <summary>
        /// Adaptive mode is granted only if it is requested and the joystick is not marked fixed;
        /// Reset follows so the visuals do not stay where the old mode put them.
        /// </summary>
        internal void FixedControl(bool adaptive)
        {
            _adaptiveControls = adaptive && !_fixed;
            Reset();
        }

        /// <summary>
        /// Re-applies the off sprite at once, so the new set shows without waiting for a touch.
        /// </summary>
        internal void UpdateSprites(Sprite onSprite, Sprite offSprite)
        {
            _touchPadNobOn = onSprite;
            _touchPadNobOff = offSprite;

            ToggleNob(false);
        }

        internal void UpdateTitle(string title)
        {
            _title.text = title;
        }

        /// <summary>
        /// Shows the title and fades its alpha from 0 to 1; Tick advances the fade each frame.
        /// </summary>
        public void TweenTitle()
        {
            _title.enabled = true;
            _title.alpha = 0f;

            _titleTween.Start(0f, 1f, _titleTweenType,
                _titleTweenDuration);

            ToggleNob(false);
        }

        public void HideTitle(bool showJoystick = true)
        {
            if (_title != null && _title.enabled)
            {
                _titleTween.Stop();
                _title.enabled = false;
            }
        }

        /// <summary>
        /// Converts a clamped world position into the public value, its offset from the start
        /// divided by _movementRange, then raises ValueChanged.
        /// </summary>
        private void UpdateValue(Vector3 position)
        {
            var differenceInPos = position - _startPosition;
            differenceInPos /= _movementRange;
            _joystickValue = differenceInPos;

            ValueChanged?.Invoke(_joystickValue);
        }

        public bool InArea(Vector3 screenPoint)
        {
            return GetTouchDownArea().Contains(screenPoint);
        }

        /// <summary>
        /// Accepts a touch that starts inside the touch-down area; the count check always passes
        /// while the joystick is free, since _fingerIndex is then -1.
        /// </summary>
        public bool ValidTouch(InputEventData data)
        {
            var fingerCheck = data.Count >= _fingerIndex;
            return fingerCheck && InArea(data.Position);
        }

        private Vector3 GetTouchPadOffset()
        {
            return _adaptiveControls ? _offset : Vector3.zero;
        }

        private Vector3 GetNobOffset()
        {
            return _adaptiveControls ? Vector3.zero : _offset;
        }

        /// <summary>
        /// The three zone checks split Value's magnitude into below the dead zone ratio, from that
        /// ratio up to 1, and 1 or more; the last needs the finger at the full movement range,
        /// because the offset is clamped.
        /// </summary>
        public bool InDeadZone()
        {
            return Value.magnitude < _deadzoneRatio;
        }

        public bool InAimZone()
        {
            return Value.magnitude >= _deadzoneRatio && Value.magnitude < 1f;
        }

        public bool InFireZone()
        {
            return Value.magnitude >= 1f;
        }

        /// <summary>
        /// Clears all FTUE step flags, but is skipped while the component is inactive or disabled.
        /// </summary>
        public void ResetFTUEAnimatorParams()
        {
            if (isActiveAndEnabled)
            {
                _animator.SetBool(MoveLeftRightParam, false);
                _animator.SetBool(MoveFlyParam, false);
                _animator.SetBool(ShootParam, false);
                _animator.SetBool(ThrowParam, false);
            }
        }

        /// <summary>
        /// Each FTUE setter raises one step flag; ResetFTUEAnimatorParams clears them all.
        /// </summary>
        public void SetFTUEWalkingStepParam()
        {
            _animator.SetBool(MoveLeftRightParam, true);
        }

        public void SetFTUEFlyingStepParam()
        {
            _animator.SetBool(MoveFlyParam, true);
        }

        public void SetFTUEShootingStepParam()
        {
            _animator.SetBool(ShootParam, true);
        }

        public void SetFTUEGrenadeStepParam()
        {
            _animator.SetBool(ThrowParam, true);
        }

        public void ProcessTouchDown(InputEventData data)
        {
            // Ignores any further touch while one finger already owns the joystick.
            if (_uiCamera == null || InUse)
            {
                return;
            }

            if (ValidTouch(data) == false)
            {
                return;
            }

            // Ownership is taken before any position work, so later drag and up events can be
            // matched by finger.
            _fingerIndex = data.FingerIndex;

            // Adaptive mode centers the stick under the finger; fixed mode uses the joystick's
            // screen center, so the first touch may already give a non-zero value.
            var pos = _adaptiveControls ? data.Position : GetJoystickScreenCenter();
            var p = _uiCamera.ScreenToWorldPoint(pos);
            // z is zeroed so later distances are measured only in the screen plane.
            p.z = 0;
            _startPosition = p;

            if (_touchPadArea != null)
            {
                _touchPadArea.position = _startPosition + GetTouchPadOffset();
            }

            // Must come after _startPosition is set, since the touch is measured relative to it.
            UpdateLastTouchPosition(data.Position);

            InputTouchDown?.Invoke();
            ToggleNob(true);

            if (_animator != null)
            {
                _animator.SetBool(PressedParam, true);
            }

            // Set last, so InputTouchDown handlers still see InUse as false.
            InUse = true;
        }

        public void ProcessTouchDrag(InputEventData data)
        {
            if (InUse == false || _uiCamera == null)
            {
                return;
            }

            if (data.FingerIndex != _fingerIndex)
            {
                return;
            }

            UpdateLastTouchPosition(data.Position);
        }

        public void ProcessTouchUp(InputEventData data)
        {
            if (InUse == false)
            {
                return;
            }

            if (data.FingerIndex != _fingerIndex)
            {
                return;
            }

            ProcessTouchUp();
        }

        /// <summary>
        /// With _movementRange 2 and the start at (0,0), a touch at world (3,4) lies 5 away;
        /// ClampMagnitude shortens it to (1.2,1.6), and UpdateValue reports (0.6,0.8), magnitude 1,
        /// the fire zone.
        /// </summary>
        private void UpdateLastTouchPosition(Vector3 touchPosition)
        {
            _lastTouchPosition = _uiCamera.ScreenToWorldPoint(touchPosition);
            _lastTouchPosition.z = 0f;
            // In fixed mode the _offset is added to the finger before clamping; in adaptive mode
            // GetNobOffset is zero and LateTick adds the offset instead.
            _lastTouchPosition += GetNobOffset();

            _lastTouchPosition.x -= _startPosition.x;
            _lastTouchPosition.y -= _startPosition.y;

            _lastTouchPosition = Vector3.ClampMagnitude(_lastTouchPosition, _movementRange) + _startPosition;

            UpdateValue(_lastTouchPosition);
        }

        private void ProcessTouchUp()
        {
            // Resets before raising InputTouchUp, so handlers see the joystick already free.
            Reset();
            InputTouchUp?.Invoke();

            if (_animator != null)
            {
                _animator.SetBool(PressedParam, false);
            }
        }

        private void OnApplicationPause(bool pause)
        {
            // Releases the joystick when the app pauses, so a held finger is not left owning it
            // across the pause.
            if (InUse && pause)
            {
                ProcessTouchUp();
            }
        }
    }
}
