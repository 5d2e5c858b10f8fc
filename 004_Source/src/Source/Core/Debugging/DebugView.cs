/*
 * The on-screen debug panel. It lists menu entries with a search filter and hosts one active full
 * menu plus any pop-up menus. It also shows a rolling console of the latest Unity log messages,
 * which can be copied to the clipboard. While the panel is hidden, Tick watches for a double tap
 * inside a configured viewport rectangle and opens it if Accessible is set. Display switches the
 * raycaster and the canvas groups together and always closes the sub-menu area. Log capture starts
 * in Initialize and stops in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

using SYBEVAN.DependencyInjection;
using Source.Game.UI;

namespace Source.Core.Debugging
{
    internal sealed class DebugView : BaseDisplayable, IDebugView
    {
        [SerializeField]
        private PressedButton _quitButton;

        [SerializeField]
        private TMP_InputField _searchInput;

        [SerializeField]
        private Transform _debugMenuContainer;

        [SerializeField]
        private Transform _mainMenuItemContainer;

        [SerializeField]
        private GameObject _mainMenuCanvasGroup;

        [SerializeField]
        private GameObject _debugViewCanvasGroup;

        [SerializeField]
        private GameObject _overallCanvasGroup;

        [SerializeField]
        private GameObject _menusCanvasGroup;

        [SerializeField]
        private Transform _canvasTransform;

        [SerializeField]
        private GraphicRaycaster _raycaster;

        /// <summary>
        /// _doubleTapScreenRatio and _doubleTapScreenMaxRatio are the lower and upper corners of
        /// the tap area in viewport units from 0 to 1; both bounds are exclusive.
        /// </summary>
        [SerializeField]
        private Vector2 _doubleTapScreenRatio;

        [SerializeField]
        private Vector2 _doubleTapScreenMaxRatio;

        /// <summary>
        /// Seconds allowed from the start of the double-tap window to the second press.
        /// </summary>
        [SerializeField]
        private float _doubleTapMaxDuration;

        [SerializeField]
		private SYBEVANScrollRect _logScrollRect;

        [SerializeField]
        private TMP_Text _logText;

        [SerializeField]
        private Button _logButton;

        [SerializeField]
        private Button _copyButton;

        private List<DebugMenuItem> _items;

        /// <summary>
        /// The last non-pop-up menu shown; it is hidden when another non-pop-up menu replaces it.
        /// </summary>
        private IDebugMenu _activeMenu;

        /// <summary>
        /// Time.time at which the current double-tap window opened; it is reset to 0 after a
        /// successful open.
        /// </summary>
        private float _firstTapTime;
        /// <summary>
        /// Set once a release has been seen inside the window; a press after that completes the
        /// double tap.
        /// </summary>
        private bool _doubleTapUp;
        
        //logging
        private Queue<LogMessage> _logs;
        private StringBuilder _sb;

        protected override void Awake()
        {
            base.Awake();

            _items = new List<DebugMenuItem>();
            _logs = new Queue<LogMessage>();
            _sb = new StringBuilder();

            if (_mainMenuCanvasGroup == null)
            {
                this.LogError("Main Menu canvas group reference not set! GameObject: {0}", this.name);
            }

            if (_mainMenuItemContainer == null)
            {
                this.LogError("Main menu item container reference not set! GameObject: {0}", this.name);
            }

            if (_debugMenuContainer == null)
            {
                this.LogError("debug menu container reference not set! GameObject: {0}", this.name);
            }

            if(_quitButton != null)
            {
                _quitButton.PointerDown += OnQuitButton;
            }
            else
            {
                this.LogError("quit button reference not set! GameObject: {0}", this.name);
            }

            if(_searchInput != null)
            {
                _searchInput.onValueChanged.AddListener(OnSearchChanged);
            }
            else
            {
                this.LogError("_searchInput not set! GameObject: {0}", this.name);
            }

            if(_debugViewCanvasGroup == null)
            {
                this.LogError("Debug view canvas group reference not set! GameObject: {0}", this.name);
            }

            if(_menusCanvasGroup == null)
            {
                this.LogError("menu canvas group reference not set! GameObject: {0}", this.name);
            }

            if(_canvasTransform == null)
            {
                this.LogError("Canvas transform reference not set! GameObject: {0}", this.name);
            }
            
            if (_raycaster != null)
            {
                // Starts disabled so the hidden panel takes no pointer input; Display turns it on
                // together with the panel.
                _raycaster.enabled = false;
            }
            else
            {
                this.LogError("GraphicRaycaster reference not set! GameObject: {0}", this.name);
            }

            if(_logButton != null)
            {
                _logButton.onClick.AddListener(OnLogToggled);
            }

            if(_copyButton != null)
            {
                _copyButton.onClick.AddListener(OnLogCopied);
            }
        }

        #region IInitialize

        public void Initialize()
        {
            if (_logText != null)
            {
                // Clears any text left in the prefab and starts with the log panel closed, so the
                // text is only built when it is needed.
                _logText.text = null;
            }

            if (_logScrollRect != null)
            {
                _logScrollRect.gameObject.SetActive(false);
            }

            Application.logMessageReceived += OnLogReceived;
        }

        private void OnLogReceived(string logString, string stackTrace, LogType type)
        {
            var log = new LogMessage() { LogString = logString, StackTrace = stackTrace, Type = type };

            // The queue holds at most 50 messages: the 51st evicts the oldest.
            _logs.Enqueue(log);

            if (_logs.Count > 50)
            {
                _logs.Dequeue();
            }

            // The text is not rebuilt while the log panel is closed; OnLogToggled rebuilds it when
            // the panel opens.
            if (_logScrollRect != null && _logScrollRect.gameObject.activeSelf == true)
            {
                RefreshLogs();
            }
        }

        private void RefreshLogs()
        {
            _sb.Clear();

            foreach (var item in _logs)
            {
                // Each line is prefixed with a color tag chosen by its log type.
                _sb.AppendFormat("<color=#{0}>{1}\n", ToColorValue(item.Type), item.LogString);
            }

            // Only the last 16382 characters are shown, which keeps the newest lines. With 20000
            // characters, indexStart is 3618 and size is 16382; with 500, the whole text from
            // index 0 is shown.
            int indexStart = Math.Max(0, _sb.Length - 16382);
            int size = Mathf.Min(_sb.Length, 16382);

            if (_logText != null)
            {
                _logText.text = _sb.ToString(indexStart, size);
            }
        }

        private string ToColorValue(LogType type)
        {
            string colorValue = null;

            switch (type)
            {
                case LogType.Log:
                case LogType.Assert:
                    colorValue = "ffffff";
                    break;

                case LogType.Warning:
                    colorValue = "f4f442";
                    break;

                case LogType.Exception:
                case LogType.Error:
                    colorValue = "d63d0a";
                    break;

                // An unknown type logs an error and returns null, which formats as an empty color
                // value.
                default:
                    this.LogError("Unknown log type: " + type);
                    break;
            }

            return colorValue;
        }

        #endregion

        #region ITickable

        public void Tick()
        {
            // The gesture is watched only while the panel is hidden, and only with a main camera
            // and granted access.
            if (!Visible)
            {
                Camera camera = Camera.main;

                if (camera == null || !Accessible)
                {
                    return;
                }

                Vector2 mousePoint = Input.mousePosition;

                // Converts pixels to 0–1 viewport coordinates so the tap area scales with the
                // screen.
                Vector2 viewportPoint = camera.ScreenToViewportPoint(mousePoint);

                if (viewportPoint.x > _doubleTapScreenRatio.x && viewportPoint.y > _doubleTapScreenRatio.y
                    && viewportPoint.x < _doubleTapScreenMaxRatio.x && viewportPoint.y < _doubleTapScreenMaxRatio.y)
                {
                    bool down = Input.GetMouseButtonDown(0);
                    bool up = Input.GetMouseButtonUp(0);

                    float elapsed = Time.time - _firstTapTime;

                    // Example with a maximum duration of 0.5 s: the window opens at 10.0, a
                    // release at 10.1 sets _doubleTapUp, and a press at 10.3 opens the panel. A
                    // press at 10.6 would instead fall past the window.
                    if (elapsed <= _doubleTapMaxDuration)
                    {
                        if (_doubleTapUp == false && up == true)
                        {
                            _doubleTapUp = true;
                        }
                        else if (_doubleTapUp == true && down == true)
                        {
                            Display(true);

                            // Resetting both fields makes the next gesture start from scratch.
                            _firstTapTime = 0;
                            _doubleTapUp = false;
                        }
                        
                    }
                    else
                    {
                        // Once the window has expired, the next frame with the pointer inside the
                        // area opens a new window, whether or not the button is pressed.
                        _firstTapTime = Time.time;
                        _doubleTapUp = false;
                    }
                }
            }
        }

        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if(_quitButton != null)
            {
                _quitButton.PointerDown -= OnQuitButton;
            }

            Application.logMessageReceived -= OnLogReceived;
        }

        #region IDebugView

        public void AddMenuItem(string name, DebugMenuItem item)
        {
            if (item != null)
            {
                // The list is kept so the search filter can reach every entry.
                _items.Add(item);

                Transform parent = _mainMenuItemContainer;

                // Parents the item under the main menu list and sets its label.
                item.Configure(name, parent);
            }
        }

        #endregion

        #region IDisplayable

        public override void Display(bool show = true)
        {
            // A plain reference comparison that bypasses Unity's overloaded null test.
            if(object.ReferenceEquals(_raycaster, null) == false)
            {
                _raycaster.enabled = show;
            }

            if (_mainMenuCanvasGroup != null)
            {
                _mainMenuCanvasGroup.gameObject.SetActive(show);
            }

            if(_overallCanvasGroup != null)
            {
                _overallCanvasGroup.gameObject.SetActive(show);
            }

            if(_debugViewCanvasGroup != null)
            {
                _debugViewCanvasGroup.gameObject.SetActive(show);
            }
            

            // Showing or hiding the panel always closes the sub-menu area; ShowMenu reopens it.
            DisplaySubMenu(false);

            base.Display(show);
        }

        #endregion

        public void ShowMenu(IDebugMenu menu)
        {
            // A pop-up opens on top without closing the current menu, and it is never remembered
            // as the active one.
            if (_activeMenu != null && !menu.Popup)
            {
                _activeMenu.Display(false);
            }

            if (menu != null)
            {
                // Each time it is shown, the menu is parented under the menu container and given
                // the canvas as its pop-up parent.
                menu.Configure(_debugMenuContainer, _canvasTransform);

                menu.Display(true);

                if (!menu.Popup)
                {
                    _activeMenu = menu;
                }
            }

            DisplaySubMenu(true);
        }

        public void ShowPopupMenu()
        {
            if(_overallCanvasGroup != null)
            {
                _overallCanvasGroup.gameObject.SetActive(true);
            }
        }

        public void HideMenu()
        {
            DisplaySubMenu(false);
        }

        private void DisplaySubMenu(bool show = true)
        {
            if (_menusCanvasGroup != null)
            {
                _menusCanvasGroup.gameObject.SetActive(show);
            }
        }

        private static bool Contains(string item, string filter)
        {
            // Case-insensitive substring match: "fps" matches "ShowFPS".
            int index = item.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase);

            return index > -1;
        }

        #region Events

        private void OnQuitButton()
        {
            if (QuitButtonPressed != null)
            {
                QuitButtonPressed();
            }
        }

        private void OnSearchChanged(string search)
        {
            int length = _items.Count;

            for (int i = 0; i < length; ++i)
            {
                var item = _items[i];

                // An empty search shows every item; otherwise only items whose names contain the
                // text stay active.
                if (string.IsNullOrEmpty(search))
                {
                    item.gameObject.SetActive(true);
                }
                else if (Contains(item.Name, search))
                {
                    item.gameObject.SetActive(true);
                }
                else
                {
                    item.gameObject.SetActive(false);
                }
            }
        }

        private void OnLogToggled()
        {
            if(_logScrollRect != null)
            {
                // Flips the log panel. On opening, the text is rebuilt and scrolled to the bottom
                // (0 is the bottom in normalized vertical position) so the newest lines show.
                _logScrollRect.gameObject.SetActive(!_logScrollRect.gameObject.activeSelf);

                if(_logScrollRect.gameObject.activeSelf == true)
                {
                    RefreshLogs();

                    _logScrollRect.verticalNormalizedPosition = 0f;
                }
            }
        }

        private void OnLogCopied()
        {
            // Copies the text as shown, including the color tags and at most the last 16382
            // characters.
            GUIUtility.systemCopyBuffer = _logText.text;
        }

        public event UIPressedButtonHandler QuitButtonPressed;

        #endregion

        public override bool Visible
        {
            get
            {
                // Counts as visible only when both the debug view canvas group and the base state
                // are active.
                return _debugViewCanvasGroup.activeSelf && base.Visible;
            }
        }

        #region IDebugView

        /// <summary>
        /// Set by DebugService.ValidateAccess; it gates the double-tap gesture.
        /// </summary>
        public bool Accessible
        {
            get;
            set;
        }

        #endregion
    }
}
