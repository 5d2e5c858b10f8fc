/*
 * The boot screen's view: it shows a title, a description and a clamped progress value, switches
 * between a login panel and a progress panel, shows or hides its whole canvas, and re-raises the
 * guest and Midator button clicks as its own events. Awake resets the display to empty text and
 * zero progress and subscribes to the buttons. OnDestroy removes those same listeners. The title,
 * description and progress bar are checked against null before use, but ShowBootUI and HideBootUI
 * need _canvas to be assigned.
 */
using SYBEVAN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Core.Boot
{
    public sealed class BootView : SYBEVANBehaviour, IBootView
    {
        [SerializeField]
        private TextMeshProUGUI _title = default;
        [SerializeField]
        private TextMeshProUGUI _description = default;
        [SerializeField]
        private Slider _progressBar = default;

        [SerializeField]
        private GameObject _loginPanel = default;
        [SerializeField]
        private GameObject _sliderPanel = default;

        [SerializeField]
        private PressedButton _guestLoginButton = default;
        [SerializeField]
        private PressedButton _midatorLoginButton = default;

        [SerializeField]
        private SpinnerTarget _guestLoginSpinnerTarget = default;

        [SerializeField]
        private GameObject _canvas = default;

        public event BootButtonPressed GuestLoginPressed;
        public event BootButtonPressed MidatorLoginPressed;

        public SpinnerTarget GuestLoginSpinnerTarget => _guestLoginSpinnerTarget;

        protected override void Awake()
        {
            base.Awake();

            // Starts the screen blank with the bar at zero, before any caller has reported
            // progress.
            UpdateProgress(string.Empty, string.Empty, 0.0f);

            _guestLoginButton?.onClick.AddListener(OnGuestLoginPressed);

            _midatorLoginButton?.onClick.AddListener(OnMidatorLoginPressed);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Removes exactly the handlers added in Awake, so the buttons keep no reference to
            // this destroyed view.
            _guestLoginButton?.onClick.RemoveListener(OnGuestLoginPressed);

            _midatorLoginButton?.onClick.RemoveListener(OnMidatorLoginPressed);
        }

        public void UpdateDescription(string description)
        {
            if (_description != null)
            {
                _description.text = description;
            }
        }

        public void UpdateProgress(string title, string description, float progress)
        {
            if (_title != null)
            {
                _title.text = title;
            }

            UpdateDescription(description);
            // Goes through the float overload so the same clamping applies here.
            UpdateProgress(progress);
        }

        public void UpdateProgress(float progress)
        {
            if (_progressBar != null)
            {
                // Clamp01 keeps the value within 0 to 1: 1.4 becomes 1 and -0.2 becomes 0.
                _progressBar.value = Mathf.Clamp01(progress);
            }
        }

        /// <summary>
        /// Only one panel is active at a time: true shows the login panel and hides the slider
        /// panel, and false does the reverse.
        /// </summary>
        public void ToggleLoginPanel(bool enabled)
        {
            _loginPanel?.gameObject.SetActive(enabled);

            _sliderPanel?.gameObject.SetActive(!enabled);
        }

        /// <summary>
        /// Needs _canvas to be assigned, because there is no null check here.
        /// </summary>
        public void ShowBootUI()
        {
            _canvas.SetActive(true);
        }

        public void HideBootUI()
        {
            _canvas.SetActive(false);
        }

        /// <summary>
        /// Turns the button's parameterless click into the view's event, and does nothing when no
        /// one has subscribed.
        /// </summary>
        private void OnGuestLoginPressed()
        {
            GuestLoginPressed?.Invoke();
        }

        private void OnMidatorLoginPressed()
        {
            MidatorLoginPressed?.Invoke();
        }
    }
}
