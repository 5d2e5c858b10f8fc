/*
 * Slides a title/subtitle panel between a hidden locator and a shown locator, and raises
 * CozyBarPressed when the player presses it. The Show overloads set the text and start the show
 * coroutine, and Hide starts the hide coroutine. Each stops the other's running coroutine, so only
 * one slide moves the panel at a time. A press comes either from the PressedButton pointer event
 * or, in VariableTick, from the desktop Select key. Both go through OnPointerDown, which fires
 * only while the bar is interactable. User settings and the FTUE service are handed in through
 * setters.
 */
using SYBEVAN;
using SYBEVAN.Tickers;
using Source.Core;
using Source.Core.FTUE;
using Source.Game.InputDevices;
using Source.Game.UI.Menus.Settings;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.CozyBar
{
    public sealed class CozyBarView : SYBEVANBehaviour, IDisposable, IVariableTickable
    {
        public delegate void CozyBarPressedHandler();
        public event CozyBarPressedHandler CozyBarPressed;

        private UserSettingsData _userSettingsData;
        private FTUEService _ftueService;
        private SYBEVANCoroutine _showCoroutine = null;
        private SYBEVANCoroutine _hideCoroutine = null;
        private SYBEVANCoroutine _waitForTimeoutRoutine = null;

        //Properties
        private bool _visible = false;
        /// <summary>
        /// SetText sets this from whether a minibar string is present, and SetInteractable can
        /// override it. It gates both press paths.
        /// </summary>
        private bool _interactable = false;
        /// <summary>
        /// Visible becomes true when Show starts and stays true until HideCoroutine finishes, so it
        /// is still true while the panel slides out.
        /// </summary>
        public bool Visible { get { return _visible; } }
        public bool ConditionalRate { get { return _visible; } }

        //Unity Inspector
        [SerializeField]
        private RectTransform _panel;
        [SerializeField]
        private TMPro.TMP_Text _titleText;
        [SerializeField]
        private Image _titleImage;
        [SerializeField]
        private TMPro.TMP_Text _subtitleText;
        [SerializeField]
        private GameObject _minibarContent;
        [SerializeField]
        private TMPro.TMP_Text _minibarText;
        [SerializeField]
        private float _showHideDuration;
        [SerializeField]
        private Transform _hiddenLocator;
        [SerializeField]
        private Transform _shownLocator;
        [SerializeField]
        private PressedButton _button;

        protected override void Awake()
        {
            base.Awake();

            //Turn off hide view at start
            if (_panel != null)
            {
                if (_hiddenLocator != null)
                {
                    // Starting at the hidden locator makes the first show slide in from there.
                    // Deactivating the panel makes Show's active check treat it as hidden.
                    _panel.localPosition = _hiddenLocator.localPosition;
                }
                _panel.gameObject.SetActive(false);
            }
            if (_button != null)
            {
                // Paired with the unsubscribe in Dispose.
                _button.PointerDown += OnPointerDown;
            }
        }

        public void VariableTick()
        {
            // The Select key is honored only after SetUserSettings has supplied data, even though
            // that data is not read here.
            if (_interactable && _userSettingsData != null && DesktopButtons.Select.GetKeyDown())
            {
                OnPointerDown();
            }
        }

        public void Dispose()
        {
            if (_button != null)
            {
                _button.PointerDown -= OnPointerDown;
            }
        }

        public void SetUserSettings(UserSettingsData userSettingsData)
        {
            _userSettingsData = userSettingsData;
        }

        public void SetFTUEService(FTUEService ftueService)
        {
            _ftueService = ftueService;
        }

        public void Show(string title, string subtitle, string minibar = null)
        {
            // While the FTUE is active, this overload leaves the bar untouched. The sprite
            // overload below has no such check.
            if (_ftueService?.IsActive == true)
            {
                return;
            }
            if (_titleImage != null)
            {
                // This overload is text only, so any title image left from an earlier sprite show
                // is hidden.
                _titleImage.gameObject.SetActive(false);
            }
            SetText(title, subtitle, minibar);
            Show();
        }

        public void Show(Sprite titleSprite, string title, string subtitle, string minibar = null)
        {
            if (_titleImage != null)
            {
                // A null sprite hides the title image; any other sprite shows it.
                _titleImage.gameObject.SetActive(titleSprite != null);
                _titleImage.sprite = titleSprite;
            }
            SetText(title, subtitle, minibar);
            Show();
        }

        /// <summary>
        /// Ignored while a show is already running or the panel is already active and not sliding
        /// out, so repeated calls do not restart the slide. A running hide is stopped so both slides never move the
        /// panel together.
        /// </summary>
        private void Show()
        {
            if (_showCoroutine != null && _showCoroutine.IsRunning)
            {
                return;
            }
            if (_panel.gameObject.activeSelf && (_hideCoroutine == null || !_hideCoroutine.IsRunning))
            {
                return;
            }
            if (_hideCoroutine != null && _hideCoroutine.IsRunning)
            {
                _hideCoroutine.Stop();
            }
            if (_panel != null)
            {
                _panel.gameObject.SetActive(true);
            }
            _visible = true;
            _showCoroutine = SYBEVANStartCoroutine(ShowCoroutine());
        }

        public void Hide()
        {
            if (_hideCoroutine != null && _hideCoroutine.IsRunning)
            {
                return;
            }
            // There is nothing to hide when the panel is already inactive, for example after a
            // hide has finished.
            if (!_panel.gameObject.activeSelf)
            {
                return;
            }
            if (_showCoroutine != null && _showCoroutine.IsRunning)
            {
                // Stopping the show leaves the panel where it is, and the hide slides from that
                // position.
                _showCoroutine.Stop();
            }
            _hideCoroutine = SYBEVANStartCoroutine(HideCoroutine());
        }

        private void SetText(string title, string subtitle, string minibar)
        {
            if (_titleText != null)
            {
                _titleText.text = title;
            }
            if (_subtitleText != null)
            {
                _subtitleText.text = subtitle;
            }
            // Example: a null or empty minibar makes the bar non-interactable and hides the
            // minibar content; "Press" turns both on.
            _interactable = !string.IsNullOrEmpty(minibar);
            _minibarContent?.SetActive(_interactable);
            if (_minibarText != null)
            {
                _minibarText.text = minibar;
            }
        }

        public void SetInteractable(bool show)
        {
            _interactable = show;
        }

        private void OnPointerDown()
        {
            if (_interactable)
            {
                CozyBarPressed?.Invoke();
            }
        }

        private IEnumerator ShowCoroutine()
        {
            // Without both locators and a panel, no slide happens and only the coroutine reference
            // is cleared.
            if (_hiddenLocator != null && _shownLocator && _panel != null)
            {
                float timer = 0;
                while (_panel.localPosition != _shownLocator.localPosition)
                {
                    // The lerp starts from the current position every frame, so the panel eases
                    // in. t = timer / _showHideDuration clamps at 1; with a 0.3 duration, once
                    // timer reaches 0.3 the panel lands on the locator and the loop ends.
                    Vector3 newPos = Vector3.Lerp(_panel.localPosition, _shownLocator.localPosition, timer/ _showHideDuration);
                    _panel.localPosition = newPos;
                    // The timer advances after the move, so on the first frame t is 0 and the
                    // panel does not move.
                    timer += Time.deltaTime;
                    yield return null;
                }
            }
            _showCoroutine = null;
        }

        private IEnumerator HideCoroutine()
        {
            if (_hiddenLocator != null && _shownLocator && _panel != null)
            {
                float timer = 0;
                while (_panel.localPosition != _hiddenLocator.localPosition)
                {
                    Vector3 newPos = Vector3.Lerp(_panel.localPosition, _hiddenLocator.localPosition, timer / _showHideDuration);
                    _panel.localPosition = newPos;
                    timer += Time.deltaTime;
                    yield return null;
                }
                // The panel is deactivated only after it reaches the hidden locator, so it stays
                // visible for the whole slide-out.
                _panel.gameObject.SetActive(false);
            }
            _visible = false;
            _hideCoroutine = null;
        }
    }
}
