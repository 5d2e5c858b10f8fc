/*
 * In-game navigation overlay with a row of tab buttons, a back button and a quit button, shown or
 * hidden through Display. Awake hooks up the quit and tab buttons and starts the bar hidden.
 * Initialize, run after injection, checks the injected services, subscribes to game state changes,
 * shows or hides two tabs by build feature flags, and creates the back-button delegate that
 * Display(true) attaches and Display(false) detaches. Tab selection is exclusive: selecting one
 * tab deselects the rest and switches a shared background. The back button fires a GameBack
 * navigation event unless the scoreboard was opened from outside, and the quit button asks for
 * confirmation before reloading to the home scene and disconnecting.
 */
using SYBEVAN.DependencyInjection;
using SYBEVAN.Utility;
using Source.Core.ArmajetClientService;
using Source.Core.Connectivity;
using Source.Core.Settings;
using Source.Game.UI.Menus.Leaderboard;
using UnityEngine;
using UnityEngine.UI;
using Source.Core.Audio;
using Source.Core.NeonService;
using Source.Core.Overlays;
using NorviRio.Core;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Navigation
{
    public sealed class NavigationBar : BaseDisplayable, INavigationBar, IInitialize
    {
        #region Editor Variables
        [Header("In Game References")]
        [SerializeField] private CanvasGroup _gameCanvasGroup = null;
        [SerializeField] private PressedButton _gameBackButton = null;

        [SerializeField] private PressedButton _quitButton = null;

        /// <summary>
        /// Order matters: index 0 is the tab selected whenever the bar is shown, index 1 is treated
        /// as the friend invite tab and index 2 as the settings tab, the last two toggled by
        /// feature flags in Initialize.
        /// </summary>
        [SerializeField] private TabButton[] _tabButtons = null;
        [SerializeField] private CanvasGroup _containerCanvasGroup = null;

        [SerializeField] private GameObject _background = null;
        /// <summary>
        /// While this root is active, the bar can still count as visible even when the container is
        /// fully transparent.
        /// </summary>
        [SerializeField] private GameObject _scoreboardRoot = null;


        [Header("Audio Events")]
        [SerializeField] private AudioEvent _quitButtonPressed = null;
        #endregion Editor Variables

        #region System Variables
        private NavigationBarSignal _navigationSignal;
        [Inject] public NavigationBarSignal NavigationSignal
        {
            get => _navigationSignal;
            set => _navigationSignal = value;
        }
        
        private ApplicationReloadSignal _applicationReloadSignal;
        [Inject] public ApplicationReloadSignal ApplicationReloadSignal
        {
            get => _applicationReloadSignal;
            set => _applicationReloadSignal = value;
        }

        [Inject] private IArmajetClientService _armajetClientService { get; set; }
        [Inject] private IAudioService AudioService { get; set; }

        private IMessageBox _messageBox;
        [Inject]
        public IMessageBox MessageBox
        {
            get => _messageBox;
            set => _messageBox = value;
        }

        private INeonService _neonService;
        [Inject]
        public INeonService NeonService
        {
            set => _neonService = value;
        }

        private GameStateChangedSignal _gameStateChangedSignal;

        [Inject]
        public GameStateChangedSignal GameStateChangedSignal
        {
            get => _gameStateChangedSignal;
            set => _gameStateChangedSignal = value;
        }

        [Inject]
        private BuildSettings BuildSettings
        {
            set => _buildSettings = value;
        }

        /// <summary>
        /// Visible when the container alpha is above zero, or when the scoreboard root is active
        /// and the base class also reports visible. For example, alpha 0 with an inactive
        /// scoreboard gives false.
        /// </summary>
        public override bool Visible => (_containerCanvasGroup.alpha > 0.0f) ||
                                        (_scoreboardRoot != null && _scoreboardRoot.activeSelf && base.Visible);

        private const string QuitTitle = "Quit Game";
        private const string QuitDescription = "Are you sure you want to exit to menu?";
        /// <summary>
        /// Rich-text warning that goes in front of the quit question only for a non-custom game
        /// still in progress.
        /// </summary>
        private const string QuitPunishDescription = "<color=#FFFFFF>WARNING:<color=#999999>  You will <color=#FF1111>lose <color=#FFFFFF>Valor <color=#999999>if you leave while the game is still in session.  ";

        private BuildSettings _buildSettings;
        /// <summary>
        /// Kept as one stored delegate so the same instance is added in Display(true) and removed
        /// in Display(false) and OnDestroy. It is null until Initialize assigns it.
        /// </summary>
        private PressedButton.PointerDownHandler _onBackButtonPressed;
        #endregion System Variables

        protected override void Awake()
        {
            base.Awake();

            if (_gameCanvasGroup == null)
            {
                LogError("Game canvas group reference not set! GameObject: {0}", name);
            }

            if (_containerCanvasGroup == null)
            {
                LogError("Container canvas group reference not set! GameObject: {0}", name);
            }

            if (_quitButton != null)
            {
                _quitButton.PointerDown += OnQuitButtonPressed;
            }
            else
            {
                LogError("_quitButton reference not set! GameObject: {0}", name);
            }

            // _tabButtons must be assigned and hold no null entries, as it is used here without a
            // check.
            for (int i = 0; i < _tabButtons.Length; ++i)
            {
                _tabButtons[i].TabButtonPressed += OnTabPressed;
            }

            // The bar starts hidden with no tab background until Display(true) is called.
            _containerCanvasGroup.Display(false);
            _background.SetActive(false);
        }
        
        public void Initialize()
        {
            if (_navigationSignal == null)
            {
                LogError("Navigation signal reference not injected!");
            }
            
            if (_applicationReloadSignal == null)
            {
                LogError($"{nameof(_applicationReloadSignal)} not injected!");
            }

            if (_messageBox == null)
            {
                LogError("Message box not found!");
            }

            if (_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.Register(OnGameStateChanged);
            }
            else
            {
                LogError($"Game State Changed signal failed to be injected into NavigationBar");
            }
            
            // Fixed index: whichever tab sits at position 1 in the editor array is the one the
            // GameFriendInvite flag shows or hides.
            int nonMenuViewFriendButtonIndex = 1;
            if (nonMenuViewFriendButtonIndex < _tabButtons.Length)
            {
                // _buildSettings is read without a null check, so BuildSettings has to be injected
                // before Initialize runs.
                _tabButtons[nonMenuViewFriendButtonIndex].gameObject.SetActive(_buildSettings.FeatureSettings.GameFriendInvite);
            }
            else
            {
                LogError("Invite friend button could not be found in the tab buttons");
            }

            int settingsButtonIndex = 2;
            if (settingsButtonIndex < _tabButtons.Length)
            {
                _tabButtons[settingsButtonIndex].gameObject.SetActive(_buildSettings.FeatureSettings.Settings);
            }
            else
            {
                LogError("Settings button could not be found in the tab buttons");
            }

            _onBackButtonPressed = OnGameBackButtonPressed;

            // Every tab starts deselected; a tab becomes selected only when Display(true) picks
            // the first one.
            DeselectAllTabs();
        }

        /// <summary>
        /// Detaches every handler added in Awake, Initialize or Display and clears the injected
        /// references. Removing the back-button delegate here also covers a bar that is destroyed
        /// while still shown.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_gameBackButton != null)
            {
                _gameBackButton.PointerDown -= _onBackButtonPressed;
            }

            if (_quitButton != null)
            {
                _quitButton.PointerDown -= OnQuitButtonPressed;
            }

            if (_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.UnRegister(OnGameStateChanged);
            }

            for (int i = 0; i < _tabButtons.Length; ++i)
            {
                _tabButtons[i].TabButtonPressed -= OnTabPressed;
            }

            _navigationSignal = null;
            _applicationReloadSignal = null;
            _messageBox = null;
            _neonService = null;
            _gameStateChangedSignal = null;
            _buildSettings = null;
        }

        /// <summary>
        /// Set by outside code; while it is true the back button fires no event.
        /// </summary>
        public bool IsScoreboardActivatedExternally { get; set; }

        /// <summary>
        /// Does nothing when the navigation signal was not injected.
        /// </summary>
        private void FireEvent(NavigationEventType type)
        {
            if (_navigationSignal != null)
            {
                _navigationSignal.Fire(type);
            }
        }

        /// <summary>
        /// Showing attaches the back-button handler and selects the first tab; hiding detaches it
        /// and clears every tab selection. The container and background are switched before
        /// base.Display runs.
        /// </summary>
        public override void Display(bool show = true)
        {
            if (_containerCanvasGroup != null)
            {
                _containerCanvasGroup.Display(show);
            }

            _background.SetActive(show);

            if (show)
            {
                if (_gameBackButton != null)
                {
                    _gameBackButton.PointerDown += _onBackButtonPressed;
                }
                else
                {
                    LogError("Game back button reference not set! GameObject: {0}", name);
                }
                // Uses the same path as a user press, so if tab 0 is still selected nothing
                // changes and the background stays on.
                OnTabPressed(_tabButtons[0]);
            }
            else
            {
                if (_gameBackButton != null)
                {
                    _gameBackButton.PointerDown -= _onBackButtonPressed;
                }
                DeselectAllTabs();
            }

            base.Display(show);
        }

        /// <summary>
        /// No bounds check: buttonIndex has to be a valid index into _tabButtons.
        /// </summary>
        public void ActivateButton(int buttonIndex, bool active)
        {
            ActivateButton(_tabButtons[buttonIndex], active);
        }

        private void DeselectAllTabs()
        {
            for (int i = 0; i < _tabButtons.Length; ++i)
            {
                _tabButtons[i].Deselect();
            }
        }

        /// <summary>
        /// Does nothing when activating a tab that is already selected, so pressing the active tab neither
        /// closes nor reselects it.
        /// </summary>
        private void ActivateButton(TabButton button, bool active)
        {
            // The two remaining cases: activating an unselected tab selects it and deselects all
            // others, and deactivating deselects the tab whether or not it was selected. In both
            // cases the background is set to match active.
            if (!button.IsSelected || !active)
            {
                if (_background != null)
                {
                    _background.SetActive(active);
                }
            
                if (active && !button.IsSelected)
                {
                    button.Select();
                    // Clearing every other tab keeps at most one tab selected at a time.
                    for (int i = 0; i < _tabButtons.Length; ++i)
                    {
                        if (_tabButtons[i] != button)
                        {
                            _tabButtons[i].Deselect();
                        }
                    }
                }
                else
                {
                    button.Deselect();
                }
            }
        }
        
        private void OnTabPressed(TabButton button)
        {
            ActivateButton(button, true);
        }
        
        private void OnGameBackButtonPressed()
        {
            if (!IsScoreboardActivatedExternally)
            {
                FireEvent(NavigationEventType.GameBack);
            }
        }

        private void OnQuitButtonPressed()
        {
            if (_messageBox != null)
            {
                string desc = QuitDescription;

                // The warning is added only when there is a local player and a game instance that
                // is not custom and whose mode state reports in progress. For example, a custom
                // match in progress gets only the plain question.
                if (_armajetClientService.LocalPlayer != null && _armajetClientService.GameInstance != null &&
                    !_armajetClientService.GameInstance.IsCustom &&
                    _armajetClientService.GameInstance.GameMode.State.IsInProgress())
                {
                    desc = QuitPunishDescription + desc;
                }
                
                // The callback runs on LEAVE: it fires the reload signal toward the home scene,
                // plays the quit sound and disconnects through the service. No callback is passed
                // for CANCEL.
                _messageBox.Show(
                    QuitTitle, 
                    desc, 
                    MessageBoxType.ConfirmCancelX, 
                    "LEAVE", 
                    "CANCEL", 
                    delegate ()
                    {
                        if (_applicationReloadSignal != null)
                        {
                            _applicationReloadSignal.Fire(SceneLocation.Home);
                        }
                        AudioService.Play(_quitButtonPressed);
                        _neonService.Disconnect();
                    });
            }

            // Plays the quit sound on the press itself, whether or not a message box is available.
            AudioService.Play(_quitButtonPressed);
        }

        /// <summary>
        /// On GameOver, any open message box, the quit confirmation included, is closed. Other
        /// states are ignored.
        /// </summary>
        private void OnGameStateChanged(GameState state)
        {
            if(state == GameState.GameOver)
            {
                if(_messageBox != null)
                {
                    _messageBox.Close();
                }
                else
                {
                    LogError("Message Box failed to be closed during the game over state");
                }
            }
        }
    }
}
