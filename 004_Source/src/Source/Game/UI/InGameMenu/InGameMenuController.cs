/*
 * Connects the in-game HUD view, the navigation bar, the chat menu and the emoji menu through view
 * events and signals, so that opening one panel hides the HUD and closing it brings the HUD back.
 * The constructor subscribes to the view buttons, navigation bar presses, chat menu open and
 * close, room join and leave, game state changes, scene changes and the chat setting. It logs each
 * missing dependency instead of throwing. The menu key and scoreboard button are hooked later, on
 * entering gameplay, and Initialize registers the two signals that arrive through injected
 * properties. Shared flags track the game state, the chat setting, where chat was opened from and
 * the navigation bar toggle, and Dispose unsubscribes and clears references.
 */
using NorviRio.Core;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core.ArmajetClientService;
using Source.Core.FTUE;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Game.InputDevices;
using Source.Game.Menus;
using Source.Game.UI.Chat;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.Navigation;
using Source.Game.UI.Scoreboard;
using UnityEngine;

namespace Source.Game.UI.InGameMenu
{
    public sealed class InGameMenuController : IInGameMenuController, IInitialize
    {
        private ISBMLog _logger;
        private IInGameMenuView _view;
        private INavigationBar _navigationBar;
        private NavigationBarSignal _navigationBarSignal;
        private IChatMenuController _chatMenuController;
        private EmojiMenu _emojiMenu;
        /// <summary>
        /// True when the chat menu counts as opened from the navigation bar rather than from the
        /// HUD; when true, closing chat leaves the bar on screen and does not restore the HUD.
        /// </summary>
        private bool _chatMenuFromInGame;
        private JoinRequestGrantedSignal _joinedSignal;
        private LeftRoomSignal _leftSignal;
        IArmajetClientService _zalbenexClient;
        private GameStateChangedSignal _gameStateChangedSignal;

        private MenuButtonPressedSignal _menuButtonPressedSignal;
        /// <summary>
        /// Last known chat setting, kept so that joining a room can reapply it to the chat and
        /// emoji buttons.
        /// </summary>
        private bool _showChatButton;

        private ShowPlayerChatMessageSignal _showPlayerChatMessageSignal;

        /// <summary>
        /// Blocks the menu key while it is GameOver, and is updated on every game state change.
        /// </summary>
        private GameState _gameState;
        
        // Dependency Injection
        [Inject] FTUEService FTUEService { get; set; }
        /// <summary>
        /// Fired with true when a sub-menu opens and false when one closes, and with the toggle
        /// state when a navbar button is activated.
        /// </summary>
        [Inject] InGameMenuToggledSignal InGameMenuToggledSignal
        {
            get; set;
        }
        [Inject] ActivateNavbarButtonSignal ActivateNavbarButtonSignal { get; set; }
        [Inject] ActivateScoreboardSignal ActivateScoreboardSignal { get; set; }
        /// <summary>
        /// Asked whether the navigation bar is open, which decides if the menu key opens or closes
        /// it.
        /// </summary>
        [Inject] MenuVisibilityController MenuVisibilityController { get; set; }
        private ISceneLoader _sceneLoader;
        
        /// <summary>
        /// Each dependency that can be null is checked; a missing one is logged, its subscription
        /// is skipped, and construction continues.
        /// </summary>
        public InGameMenuController(
            ISBMLog logger,
            IInGameMenuView view,
            INavigationBar navigationBar,
            NavigationBarSignal navigationBarSignal,
            IChatMenuController chatMenuController,
            EmojiMenu emojiMenu,
            JoinRequestGrantedSignal postEntitySpawnedSignal,
            LeftRoomSignal leftSignal,
            IArmajetClientService zalbenexClient,
            GameStateChangedSignal gameStateChangedSignal,
            MenuButtonPressedSignal menuButtonPressedSignal,
            ShowPlayerChatMessageSignal showPlayerChatMessageSignal,
            UserSettingsData userSettingsData,
            ISceneLoader sceneLoader)
        {
            _logger = logger;
            _view = view;
            _navigationBar = navigationBar;
            _navigationBarSignal = navigationBarSignal;
            _chatMenuController = chatMenuController;
            _emojiMenu = emojiMenu;
            _joinedSignal = postEntitySpawnedSignal;
            _leftSignal = leftSignal;
            _zalbenexClient = zalbenexClient;
            _gameStateChangedSignal = gameStateChangedSignal;
            _menuButtonPressedSignal = menuButtonPressedSignal;
            _showPlayerChatMessageSignal = showPlayerChatMessageSignal;

            // Idle until the first state change arrives, so the menu key works before any game
            // state is known.
            _gameState = GameState.Idle;

            if (_view != null)
            {
                _view.ChatButtonPressed += OnChatButtonPressed;
                _view.EmojiButtonPressed += OnEmojiButtonPressed;
            }
            else
            {
                _logger.LogError("In game view reference not injected!");
            }

            if (_navigationBar == null)
            {
                _logger.LogError("Navigation bar reference not injected!");
            }

            if (_navigationBarSignal != null)
            {
                _navigationBarSignal.Register(OnNavigationBarPressed);
            }
            else
            {
                _logger.LogError("Navigation bar signal not injected!");
            }

            if (_chatMenuController != null)
            {
                _chatMenuController.MenuOpened += OnChatMenuOpened;
                _chatMenuController.MenuClosed += OnChatMenuClosed;
            }
            else
            {
                _logger.LogError("chat menu controller reference not injected!");
            }
            
            if (_joinedSignal != null)
            {
                _joinedSignal.Register(OnJoined);
            }
            else
            {
                _logger.LogError("_postEntitySpawnedSignal not injected!");
            }
            if (_leftSignal != null)
            {
                _leftSignal.Register(OnLeft);
            }
            else
            {
                _logger.LogError("_entityDespawnedSignal not injected!");
            }
            if (_zalbenexClient == null)
            {
                _logger.LogError("_zalbenexClient not injected!");
            }
            if (_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.Event += OnGameStateChangedSignal; 
            }
            else
            {
                _logger.LogError("Game state changed signal not found!");
            }

            _sceneLoader = sceneLoader;
            // The scene loader is subscribed without a null check, so it must be supplied.
            _sceneLoader.SceneChanged += OnSceneChanged;

            if (_showPlayerChatMessageSignal != null)
            {
                _showPlayerChatMessageSignal.Event += OnShowPlayerChatMesssage;
                // Applies the saved chat setting at once, so the chat and emoji buttons match it
                // before any setting signal fires; userSettingsData must be non-null here.
                OnShowPlayerChatMesssage(userSettingsData.GameplaySettingsData.Chat);
            }
            else
            {
                _logger.LogError("Show Player chat message signal was not injected!");
            }
        }
        /// <summary>
        /// The menu key and scoreboard button are hooked only on entering the gameplay scene.
        /// Entering it again replaces the earlier subscription, so one press runs the handler once.
        /// </summary>
        private void OnSceneChanged(string oldScene, string newScene)
        {
            if (newScene == SceneNames.Gameplay)
            {
                if (_menuButtonPressedSignal != null)
                {
                    _menuButtonPressedSignal.Event -= OnMenuButtonPressed;
                    _menuButtonPressedSignal.Event += OnMenuButtonPressed;
                }
                else
                {
                    _logger.LogError("menu button pressed signal not injected!");
                }

                if (_view != null)
                {
                    _view.ScoreboardButtonPressed -= OnScoreboardButtonPressed;
                    _view.ScoreboardButtonPressed += OnScoreboardButtonPressed;
                }
            }
        }
        /// <summary>
        /// Undoes the subscriptions made in the constructor, OnSceneChanged and Initialize, then
        /// drops references.
        /// </summary>
        public void Dispose()
        {
            if (_view != null)
            {
                _view.ChatButtonPressed -= OnChatButtonPressed;
                _view.EmojiButtonPressed -= OnEmojiButtonPressed;
                _view.ScoreboardButtonPressed -= OnScoreboardButtonPressed;
            }
            _chatMenuController.MenuOpened -= OnChatMenuOpened;
            _chatMenuController.MenuClosed -= OnChatMenuClosed;
            if (_joinedSignal != null)
            {
                _joinedSignal.UnRegister(OnJoined);
            }
            if (_leftSignal != null)
            {
                _leftSignal.UnRegister(OnLeft);
            }
            if (_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.Event -= OnGameStateChangedSignal;
            }
            _menuButtonPressedSignal.Event -= OnMenuButtonPressed;
            _showPlayerChatMessageSignal.Event -= OnShowPlayerChatMesssage;
            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged -= OnSceneChanged;
            }
            // Null-conditional because these signals come through injected properties and may be
            // absent.
            ActivateNavbarButtonSignal?.UnRegister(OnActivateNavbarButton);
            ActivateScoreboardSignal?.UnRegister(OnScoreboardActivated);
            _view = null;
            _navigationBar = null;
            _navigationBarSignal = null;
            _emojiMenu = null;
            _leftSignal = null;
            _joinedSignal = null;
            _zalbenexClient = null;
            _gameStateChangedSignal = null;
            _menuButtonPressedSignal = null;
            _sceneLoader = null;

            FTUEService = null;
            ActivateNavbarButtonSignal = null;
        }

        private void OnScoreboardActivated(bool enabled)
        {

        }

        /// <summary>
        /// Hides the HUD, shows the panel, optionally shows the navigation bar as well, and
        /// announces that a menu is open; the IDisplayable constraint lets any panel type be
        /// passed.
        /// </summary>
        private void ShowSubMenu<T>(T panel, bool showNavigationBar=true) where T:IDisplayable
        {
            if (_view != null)
            {
                _view.Display(false);
            }
            if(panel != null)
            {
                panel.Display(true);
            }
            if (showNavigationBar)
            {
                _navigationBar.Display(true);
            }
            InGameMenuToggledSignal.Fire(true);
        }

        /// <summary>
        /// Mirror of ShowSubMenu, except that the navigation bar is left alone unless it is itself
        /// the panel being closed.
        /// </summary>
        private void CloseSubMenu<T>(T panel) where T:IDisplayable
        {
            if (_view != null)
            {
                _view.Display(true);
            }
            if (panel != null)
            {
                panel.Display(false);
            }
            InGameMenuToggledSignal.Fire(false);
        }

        /// <summary>
        /// The flag is set after the show call, so the value passed here is the one that remains
        /// even if showing the panel raised MenuOpened.
        /// </summary>
        private void ShowChatMenu(bool inGameMenu)
        {
            ShowSubMenu(_chatMenuController, false);
            _chatMenuFromInGame = inGameMenu;
        }
        
        /// <summary>
        /// The navigation bar itself is the panel here, so it is shown once through ShowSubMenu and
        /// not shown a second time.
        /// </summary>
        private void OnScoreboardButtonPressed()
        {
            ShowSubMenu(_navigationBar, false);
        }

        private void OnEmojiButtonPressed()
        {
            // Toggles on the current visibility: a visible emoji menu is hidden and a hidden one
            // is shown.
            _emojiMenu.Display(!_emojiMenu.Visible);
        }

        private void OnChatButtonPressed()
        {
            // Chat opened from the HUD button, so closing it later restores the HUD.
            ShowChatMenu(false);
        }
        
        /// <summary>
        /// Works out where chat came from when it opens on its own. For example, with the HUD
        /// visible and the bar hidden the flag is false, so closing chat restores the HUD. With the
        /// HUD hidden, or with the bar visible, it is true.
        /// </summary>
        private void OnChatMenuOpened()
        {
            _chatMenuFromInGame = !_view.Visible;
            if (_navigationBar.Visible)
            {
                _chatMenuFromInGame = true;
            }
        }

        /// <summary>
        /// GameBack clears the navbar toggle and closes the bar, which restores the HUD. GameChat
        /// opens chat marked as coming from the bar, and other event types are ignored.
        /// </summary>
        private void OnNavigationBarPressed(NavigationEventType type)
        {
            switch (type)
            {
                case NavigationEventType.GameBack:
                _navbarToggledState = false;
                    CloseSubMenu(_navigationBar);
                    break;
                case NavigationEventType.GameChat:
                    ShowChatMenu(true);
                    break;
            }
        }

        private void OnChatMenuClosed()
        {
            // Only chat opened from the HUD returns to the HUD; chat opened from the bar leaves
            // the bar as the visible menu.
            if (!_chatMenuFromInGame)
            {
                CloseSubMenu(_chatMenuController);
            }
        }

        private void OnRoundOver()
        {
            if (_view != null)
            {
                _view.Display(false);
            }
        }
        
        /// <summary>
        /// Joining a room reapplies the stored chat setting instead of always showing the buttons.
        /// </summary>
        private void OnJoined(int localPlayerID)
        {
            if (_view != null)
            {
                _view.SetChat(_showChatButton);
            }
        }

        /// <summary>
        /// Leaving a room hides the chat and emoji buttons whatever the setting is.
        /// </summary>
        private void OnLeft()
        {
            if (_view != null)
            {
                _view.SetChat(false);
            }
        }

        private void OnGameStateChangedSignal(GameState gameState)
        {
            _gameState = gameState;
            // Only GameOver hides the HUD; other states are just recorded.
            if (_gameState == GameState.GameOver)
            {
                _view.Display(false);
            }
        }


        /// <summary>
        /// The enabled argument is not read. The key is ignored while the first-time flow is active
        /// and after GameOver; otherwise it opens the bar when it is closed and sends GameBack when
        /// it is open.
        /// </summary>
        private void OnMenuButtonPressed(bool enabled)
        {
            if(FTUEService.IsActive)
                return;
            if (_gameState != GameState.GameOver)
            {
                if (!MenuVisibilityController.IsMenuOpen(MenuType.NavigationBar))
                {
                    OnScoreboardButtonPressed();
                }
                else
                {
                    OnNavigationBarPressed(NavigationEventType.GameBack);
                }
            }
        }

        /// <summary>
        /// Stores the setting for OnJoined and applies it to the view right away.
        /// </summary>
        private void OnShowPlayerChatMesssage(bool showPlayerChat)
        {
            _showChatButton = showPlayerChat;
            _view.SetChat(_showChatButton);
        }


        /// <summary>
        /// Flipped on each navbar button activation and cleared by GameBack, so a button press
        /// after the bar was closed starts again from closed.
        /// </summary>
        private bool _navbarToggledState = false;
        private void OnActivateNavbarButton(int tabButtonIndex)
        {
            //toggle
            _navbarToggledState = !_navbarToggledState;

            // The new state is fired on the menu button signal, unless the bar is already open
            // and the state is on. Inside gameplay that also runs OnMenuButtonPressed, which may
            // open or close the bar on its own.
            if (!_navbarToggledState || !MenuVisibilityController.IsMenuOpen(MenuType.NavigationBar))
                _menuButtonPressedSignal.Fire(_navbarToggledState);
            // Example: with the state false and the bar closed, a press sets it to true, fires the
            // menu signal with true, and then activates the given tab with true.
            _navigationBar.ActivateButton(tabButtonIndex, _navbarToggledState);
            InGameMenuToggledSignal.Fire(_navbarToggledState);
        }
        
        /// <summary>
        /// Registers the handlers for the two property-injected signals, skipping any that were not
        /// injected.
        /// </summary>
        public void Initialize()
        {
            ActivateNavbarButtonSignal?.Register(OnActivateNavbarButton);
            ActivateScoreboardSignal?.Register(OnScoreboardActivated);
        }
    }
}
