/*
 * Runs the in-game chat window: it turns incoming chat, join and leave events into pooled
 * ChatEntry lines, limits how many stay visible, and lets the local player type a message that is
 * sent through a signal. Tick opens the window on Enter, Display starts the GetText coroutine, and
 * the view's close event ends that coroutine so the typed text is read, cut to length and fired.
 * All shown lines live in _history, oldest first, and every path that adds, hides or removes lines
 * goes through that list and the shared pool. Signals about rooms, scenes, game state and settings
 * set the flags that gate both input and display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using NorviRio.Core;
using Neon.Core.Entities;
using Neon.Core.IO;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;
using Source.Core.ArmajetClientService;
using Source.Core.Caches;
using Source.Core.FTUE;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI.Chat
{
    /// <summary>
    /// Tick is polled through ITickable to watch for the Enter key; the rest of the work is driven
    /// by signals and view events subscribed in the constructor.
    /// </summary>
    public sealed class ChatMenuController : IChatMenuController,ITickable
    {
        #region Private Fields

        /// <summary>
        /// Marks join and leave notices, e.g. "&gt; Name left the game", so they read apart from
        /// player lines of the form "Name: text".
        /// </summary>
        private    static readonly string SystemNotificationPrefix = "> ";
        private    static readonly string JoinAlphaMessage        = "joined team Alpha";
        private    static readonly string JoinBravoMessage        = "joined team Bravo";

        private static readonly string GenericJoinMessage = "joined the game";
        private    static readonly string          LeftMessage        = "left the game";
        private    static readonly string          ColonSeparator     = ": ";
        private    static readonly string          SpaceSeparator     = " ";
        /// <summary>
        /// Duration handed to ChatEntry.SetText for player messages; SystemNoticeTime does the same
        /// for join and leave notices.
        /// </summary>
        private const float                        ChatDisplayTime    = 10.0f;
        /// <summary>
        /// Upper bound on _history: adding an eleventh line first despawns the oldest one.
        /// </summary>
        private const int                          MaxChatlines       = 10;
        /// <summary>
        /// Typed messages longer than this are cut to their first 80 characters before sending; it
        /// is also the starting capacity of _messageBuilder.
        /// </summary>
        private const int                          MaxMessageSize     = 80;
        private const float                        SystemNoticeTime   = 10.0f;
        private const float                        SystemWarningTime  = 10.0f;
        
        /// <summary>
        /// Right offset (offsetMax.x) of the prefab's RectTransform, the base from which the
        /// power-up HUD width is subtracted; stays 0 if the prefab has no RectTransform.
        /// </summary>
        private readonly float                     _chatEntryInitialWidth;
        private readonly ISBMLog                   _logger;

        /// <summary>
        /// Fired when the player receives a chat message
        /// </summary>
        private          ChatMessageReceivedSignal _chatMessageReceivedSignal;
        private          PostFacadeSpawnedSignal   _postEntitySpawnedSignal;
        private          EntityDespawnedSignal     _entityDespawnedSignal;
        private          SendChatMessageSignal     _sendChatMessageSignal;
        private          SendChatWindowToggledSignal _sendChatWindowToggledSignal;
        private          JoinedRoomSignal          _joinedRoomSignal;
        private          LeftRoomSignal            _leftRoomSignal;
        private PowerUpHUDOccupiedSpaceChangedSignal _powerUpHUDOccupiedSpaceChangedSignal;
        private GameStateChangedSignal            _gameStateChangedSignal;
        private ISceneLoader                      _sceneLoader;
        private NavigationToggleSignal            _navigationToggleSignal;

        private IChatMenuView                     _view;
        private IFactory<ChatEntry>               _pool;
        private Color                             _localUserChatColor;
        private Color                             _cheatChatColor;
        private Color                             _otherChatColors;
        /// <summary>
        /// Pooled entries currently in the view, oldest at index 0 and newest at the end, never
        /// more than MaxChatlines.
        /// </summary>
        private List<ChatEntry>                   _history;
        /// <summary>
        /// Handle of the running GetText coroutine, kept so a reopen, a forced close or Dispose can
        /// stop it.
        /// </summary>
        private SYBEVANCoroutine                         _textRoutine;
        private ICoroutine                        _coroutineService;
        private StringBuilder                     _messageBuilder;
        private Color                             _playerStateColor;
        /// <summary>
        /// True from the moment Display(true) starts GetText until that coroutine sends or drops
        /// the text, or a forced close runs; while set, Enter does not reopen the window.
        /// </summary>
        private bool                              _processingInput;
        private GameState                         _previousGameState;
        private string                            _currentScene;
        /// <summary>
        /// Gates join notices only; set when the gameplay scene loads and cleared on leaving a room
        /// or leaving the game-over state. Leave notices ignore it.
        /// </summary>
        private bool                              _showJoins;
        private IArmajetClientService             _armajetClientService;
        private                 HideChatMenuSignal             _hideChatMenuSignal;
        /// <summary>
        /// Set by HideChatMenuSignal; while true the window cannot be opened by Enter, Display
        /// keeps the view closed, and new lines get a duration of 0.
        /// </summary>
        private                 bool                           _hideChatMenu;
        /// <summary>
        /// User setting for seeing player chat; when false, Enter does nothing and non-command
        /// messages are dropped.
        /// </summary>
        private                 bool                           _showPlayerChatMessages;
        private                 ShowPlayerChatMessageSignal    _showPlayerChatMessageSignal;
        private                 IPlayerCache                   _playerCache;
        private EventSystem _eventSystem;
        private                 FTUEService                    _ftueService;
        /// <summary>
        /// Cleared on game over and otherwise only changed through AllowChat; while false, Enter is
        /// ignored.
        /// </summary>
        private                 bool                           _allowChat;
        #endregion

        #region Properties

        /// <summary>
        /// Lines kept visible at once: 4 in the gameplay scene, 2 in any other scene, including
        /// before the first scene change while _currentScene is still null.
        /// </summary>
        private int MaxVisibleChatLine => _currentScene == SceneNames.Gameplay ? 4 : 2;
        /// <summary>
        /// False when no view was injected.
        /// </summary>
        public  bool Visible           => _view != null && _view.Visible;

        /// <summary>
        /// Lets other code turn Enter-to-chat on or off; game over sets the same flag to false.
        /// </summary>
        public bool AllowChat
        {
            get => _allowChat;
            set => _allowChat = value;
        }

        #endregion

        #region Events

        /// <summary>
        /// MenuClosed is raised when the view's close event arrives and MenuOpened when Enter opens
        /// the window; neither fires from ForceChatMenuClose or a direct Display call.
        /// </summary>
        public event UIPressedButtonHandler MenuClosed;
        public event UIPressedButtonHandler MenuOpened;

        #endregion

        #region ITickable

        /// <summary>
        /// Opens the window when Enter or keypad Enter is pressed, but only if the client is
        /// connected, chat is allowed, the window is closed, no earlier input is still being read,
        /// player chat is on, the menu is not hidden and no FTUE is active.
        /// </summary>
        public void Tick()
        {
            // Only process input if we're connected (could receive cached messages on the client that's hosting)
            // Enable when the player presses enter
            if( _armajetClientService.Connected && _allowChat )
            {
                if ( (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) )
                {
                    if( _view != null
                        && !_view.Visible
                        && !_processingInput
                        && _showPlayerChatMessages
                        && !_hideChatMenu
                        && !_ftueService.IsActive)
                    {
                        Display();
                        MenuOpened?.Invoke();
                    }
                }
            }
        }

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Stores each dependency, reads the entry width from the prefab and subscribes to signals
        /// and view events. A missing dependency is logged and skipped, and construction still
        /// completes.
        /// </summary>
        public ChatMenuController( ChatEntry                     chatEntryPrefab
                                    , ISBMLog                       logger
                                    , IChatMenuView                 view
                                    , IFactory<ChatEntry>           factory
                                    , ICoroutine                    coroutine
                                    , IDataService                  dataService
                                    , CustomColors                  customColors
                                    , SendChatMessageSignal         sendChatMessageSignal
                                    , ChatMessageReceivedSignal     chatMessageReceivedSignal
                                    , SendChatWindowToggledSignal   sendChatWindowToggledSignal
                                    , PostFacadeSpawnedSignal       postEntitySpawnedSignal
                                    , EntityDespawnedSignal         entityDespawnedSignal
                                    , JoinedRoomSignal              joinedRoomSignal
                                    , LeftRoomSignal                leftRoomSignal
                                    , PowerUpHUDOccupiedSpaceChangedSignal powerUpHUDOccupiedSpaceChangedSignal
                                    , GameStateChangedSignal        gameStateChangedSignal
                                    , ISceneLoader                  sceneLoader
                                    , NavigationToggleSignal        navigationToggleSignal
                                    , IArmajetClientService         armajetClientService
                                    , HideChatMenuSignal            hideChatMenuSignal
                                    , UserSettingsData              userSettingsData
                                    , ShowPlayerChatMessageSignal   showPlayerChatMessageSignal
                                    , IPlayerCache                  playerCache
                                    , EventSystem                   eventSystem
                                    , FTUEService                   ftueService)
        {
            _logger                     = logger;
            _view                       = view;
            _pool                       = factory;
            _coroutineService           = coroutine;

            _sendChatMessageSignal      = sendChatMessageSignal;
            _chatMessageReceivedSignal  = chatMessageReceivedSignal;
            _postEntitySpawnedSignal    = postEntitySpawnedSignal;
            _entityDespawnedSignal      = entityDespawnedSignal;
            _sendChatWindowToggledSignal= sendChatWindowToggledSignal;
            _joinedRoomSignal           = joinedRoomSignal;
            _leftRoomSignal             = leftRoomSignal;
            _powerUpHUDOccupiedSpaceChangedSignal = powerUpHUDOccupiedSpaceChangedSignal;
            _gameStateChangedSignal     = gameStateChangedSignal;
            _sceneLoader                = sceneLoader;
            _navigationToggleSignal     = navigationToggleSignal;
            _armajetClientService       = armajetClientService;

            // Own messages are yellow, others white, join and leave notices light grey and slash
            // commands blue.
            _localUserChatColor = customColors.Yellow;
            _otherChatColors    = customColors.White;
            _playerStateColor   = customColors.LightGrey;
            _cheatChatColor     = customColors.Blue;

            _history                    = new List<ChatEntry>();
            _messageBuilder             = new StringBuilder( MaxMessageSize);

            _hideChatMenuSignal = hideChatMenuSignal;
            _hideChatMenu = false;

            _allowChat = true;

            _showPlayerChatMessageSignal = showPlayerChatMessageSignal;
            _playerCache = playerCache;

            _eventSystem = eventSystem;
            _ftueService = ftueService;

            // Get the RectTransform from the prefab
            RectTransform rectTransform = chatEntryPrefab.transform as RectTransform;
            if( rectTransform != null )
            {
                _chatEntryInitialWidth  = rectTransform.offsetMax.x;
            }
            else
            {
                _logger.LogError("Injected ChatEntry prefab does not contain a RectTransform!");
            }

            //==========================================================
            // Signal registration for button pressing and status change
            //==========================================================
            if( _chatMessageReceivedSignal != null )
            {
                _chatMessageReceivedSignal.Register(OnMessageReceived);
            }
            else
            {
                _logger.LogError("_chatMessageReceivedSignal not injected!");
            }

            if( _postEntitySpawnedSignal != null )
            {
                _postEntitySpawnedSignal.Register(OnEntitySpawned);
            }
            else
            {
                _logger.LogError("_postEntitySpawnedSignal not injected!");
            }

            if( _entityDespawnedSignal != null )
            {
                _entityDespawnedSignal.Register(OnEntityDespawned);
            }
            else
            {
                _logger.LogError("_entityDespawnedSignal not injected!");
            }

            //======================
            // UI component button press registration
            //======================
            if( _view != null )
            {
                _view.CloseButton += OnViewCloseButtonPressed;
            }
            else
            {
                _logger.LogError("View reference not injected!");
            }

            if( _pool == null )
            {
                _logger.LogError("pool reference not injected");
            }

            if( _coroutineService == null )
            {
                _logger.LogError("Coroutine service not injected!");
            }

            if( _sendChatMessageSignal == null )
            {
                _logger.LogError("_sendChatMessageSignal not injected!");
            }

            if( _sendChatWindowToggledSignal == null )
            {
                _logger.LogError("_sendChatWindowToggledSignal not injected!");
            }

            if( _joinedRoomSignal != null )
            {
                _joinedRoomSignal.Register( OnJoinedRoom );
            }
            else
            {
                _logger.LogError("_joinedRoomSignal not injected!");
            }

            if( _leftRoomSignal != null )
            {
                _leftRoomSignal.Register( OnLeftRoom );
            }
            else
            {
                _logger.LogError("_leftRoomSignal not injected!");
            }

            if( _powerUpHUDOccupiedSpaceChangedSignal != null )
            {
                _powerUpHUDOccupiedSpaceChangedSignal.Register( OnPowerUpHUDOccupiedSpaceChangedSignal );
            }
            else
            {
                _logger.LogError( $"{nameof(_powerUpHUDOccupiedSpaceChangedSignal)} not injected!" );
            }

            if( _gameStateChangedSignal != null )
            {
                _gameStateChangedSignal.Register( OnGameStateChangedSignal );
            }
            else
            {
                _logger.LogError( $"{nameof( _gameStateChangedSignal )} not injected!" );
            }

            if( _sceneLoader != null )
            {
                _sceneLoader.SceneChanged += OnSceneChanged;
            }
            else
            {
                _logger.LogError($"{nameof( _sceneLoader )} not injected!");
            }

            if( _navigationToggleSignal != null )
            {
                _navigationToggleSignal.Register(OnNavToggled);
            }
            else
            {
                _logger.LogError( $"{nameof( _navigationToggleSignal )} not injected!" );
            }

            if( _armajetClientService == null )
            {
                _logger.LogError($"{nameof(_armajetClientService)} is not injected!");
            }

            if (_hideChatMenuSignal != null)
            {
                _hideChatMenuSignal.Event += OnHideChatMenuSignal;
            }
            else
            {
                this._logger.LogError("Hide chat menu signal is not injected!");
            }

            if (userSettingsData != null)
            {
                // Initial value of the player-chat setting; later changes arrive through
                // ShowPlayerChatMessageSignal.
                _showPlayerChatMessages = userSettingsData.GameplaySettingsData.Chat;
            }
            else
            {
                _logger.LogError("User settings data not injected!");
            }

            if (_showPlayerChatMessageSignal != null)
            {
                _showPlayerChatMessageSignal.Event += OnShowPlayerChatMessage;
            }
            else
            {
                _logger.LogError("Show player chat message signal not injected!");
            }

            if (_playerCache == null)
            {
                _logger.LogError("Player cache not injected!");
            }

            if (_eventSystem == null)
            {
                _logger.LogError("Event system not injected!");
            }
        }

        /// <summary>
        /// Stops text input, removes the subscriptions made in the constructor, returns all history
        /// entries to the pool, clears the pool and drops the stored references.
        /// </summary>
        public void Dispose()
        {
            //=========================================================
            // Stop the coroutine so it doesn't attempt to update a null object
            //=========================================================
            if( _textRoutine != null
                && _textRoutine.IsRunning )
            {
                _textRoutine.Stop();
            }

            //==============================================================
            // Unsubscribe from the chat received signal to prevent memory leak
            //==============================================================
            if( _chatMessageReceivedSignal != null )
            {
                _chatMessageReceivedSignal.UnRegister( OnMessageReceived );
            }

            //========================================================================
            // Unsubscribe from network event to prevent leak and bugs if they happen
            // to occur when the object is null
            //========================================================================
            if( _postEntitySpawnedSignal != null )
            {
                _postEntitySpawnedSignal.UnRegister(OnEntitySpawned );
            }

            if( _entityDespawnedSignal != null )
            {
                _entityDespawnedSignal.UnRegister( OnEntityDespawned );
            }

            if( _joinedRoomSignal != null )
            {
                _joinedRoomSignal.UnRegister( OnJoinedRoom );
            }

            if( _leftRoomSignal != null )
            {
                _leftRoomSignal.UnRegister( OnLeftRoom );
            }

            if( _navigationToggleSignal != null )
            {
                _navigationToggleSignal.UnRegister( OnNavToggled );
            }

            if( _powerUpHUDOccupiedSpaceChangedSignal != null )
            {
                _powerUpHUDOccupiedSpaceChangedSignal.UnRegister( OnPowerUpHUDOccupiedSpaceChangedSignal );
            }

            if( _gameStateChangedSignal != null )
            {
                _gameStateChangedSignal.UnRegister( OnGameStateChangedSignal );
            }

            if( _sceneLoader != null )
            {
                _sceneLoader.SceneChanged -= OnSceneChanged;
            }

            //===================================
            // Unspawn all objects in our pool
            //===================================
            if( _history != null 
                && _history.Count > 0 )
            {
                // History entries are handed back to the pool one by one before the pool itself is
                // cleared below.
                for( int i = 0; i < _history.Count; ++i )
                {
                    _pool.Despawn( _history[i] );
                }

                _history.Clear();
            }

            //===========
            // Clear pool
            //===========
            if( _pool != null )
            {
                _pool.Clear();
            }

            //==========================
            // Unsubscribe from UI events
            //==========================
            if( _view != null )
            {
                _view.CloseButton -= OnViewCloseButtonPressed;
            }

            if( _textRoutine != null
                && _textRoutine.IsRunning )
            {
                _textRoutine.Stop();
            }

            _hideChatMenuSignal.Event -= OnHideChatMenuSignal;

            _showPlayerChatMessageSignal.Event -= OnShowPlayerChatMessage;

            //===================================
            // Remove all references
            //===================================
            _textRoutine                = null;
            _pool                       = null;
            _view                       = null;
            _entityDespawnedSignal      = null;
            _postEntitySpawnedSignal    = null;
            _chatMessageReceivedSignal  = null;
            _sendChatWindowToggledSignal= null;
            _joinedRoomSignal           = null;
            _leftRoomSignal             = null;
            _navigationToggleSignal     = null;

            _hideChatMenuSignal = null;

            _showPlayerChatMessageSignal = null;

            _playerCache = null;

            _ftueService = null;
        }

        #endregion

        #region IChatMenuController

        /// <summary>
        /// Opens or closes the chat window. Opening starts GetText, shows every history line and
        /// pauses its timer so nothing fades while the player reads or types; closing resumes the
        /// timers of lines still visible. The toggle signal fires on every call, even when
        /// visibility did not change.
        /// </summary>
        public void Display( bool show = true )
        {
            if( _view != null )
            {
                if( _view.Visible != show )
                {
                    // While the menu is hidden, a show request still runs the rest of this method
                    // but keeps the view itself closed.
                    _view.Display(show && !_hideChatMenu);
                }

                if( show )
                {
                    //=============================
                    // When displaying the chat menu
                    // start the co-routine to take input
                    if( _coroutineService != null )
                    {
                        _processingInput = true;

                        // Stop the coroutine if it's already running
                        if( _textRoutine != null
                            && _textRoutine.IsRunning )
                        {
                            // A second open stops the earlier GetText so only one coroutine reads
                            // the input field.
                            _textRoutine.Stop();
                        }

                        _textRoutine = _coroutineService.SYBEVANStartCoroutine( GetText() );
                        
                        //===================================
                        // Pause the timer for all visible entries
                        //===================================
                        for( int i = 0; i < _history.Count; i++ )
                        {
                            ChatEntry entry = _history[i];
                            if( entry != null )
                            {
                                // Lines hidden by UpdateEntryVisibility are brought back too, so
                                // the open window shows the full history of up to MaxChatlines
                                // lines.
                                entry.Display( true );
                                entry.PauseTimer();
                            }
                        }
                    }
                }
                else
                {
                    //===================================
                    // Resume the timer for all visible entries
                    //===================================
                    if( _history != null
                        && _history.Count > 0 )
                    {
                        // Only lines still visible resume; lines hidden earlier keep their
                        // cancelled timers.
                        for( int i = 0; i < _history.Count; i++ )
                        {
                            ChatEntry entry = _history[i];
                            if( entry != null
                                && entry.Visible )
                            {
                                entry.ResumeTimer();
                            }
                        }
                    }
                }
            }

            if( _sendChatWindowToggledSignal != null )
            {
                _sendChatWindowToggledSignal.Fire( show );
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads one message: it shows the view and a cleared input field, waits frame by frame
        /// until the view is hidden, then takes the text. The view hides when the input field ends
        /// editing, which raises CloseButton and leads to Display(false) through
        /// OnViewCloseButtonPressed.
        /// </summary>
        private IEnumerator GetText()
        {
            if( _view != null )
            {
                // Display the view
                _view.Display();

                // Display the input
                _view.ShowInput( true );

                // Yield until the view is no longer visible
                // This is to say when the player releases the button or stops typing
                while( _view.Visible )
                {
                    yield return null;
                }

                // Turn off the input
                _view.ShowInput( false );

                // Get the text from the message view
                string chatMessage = _view.GetChatMessage();
                // Empty text sends nothing but still clears _processingInput below.
                if( string.IsNullOrEmpty( chatMessage ) == false )
                {
                    // Check the size of the message and substring if need be
                    if( chatMessage.Length > MaxMessageSize )
                    {
                        // Example: a 95-character message is sent as its first 80 characters.
                        chatMessage = chatMessage.Substring( 0, MaxMessageSize );
                    }

                    // Send the message
                    if( _sendChatMessageSignal != null )
                    {
                        _sendChatMessageSignal.Fire( chatMessage );
                    }
                }

                // Not reached when the coroutine is stopped early; ForceChatMenuClose clears the
                // flag itself in that case.
                _processingInput = false;
            }
        }

        /// <summary>
        /// Adds one line with the given color and duration. Nothing is added during FTUE. When the
        /// history is full, the oldest line is taken off the view and despawned first; the new line
        /// then goes at the end of _history and the top of the view, and the visible count is
        /// trimmed.
        /// </summary>
        private void AddEntry( string message, Color color, float duration )
        {
            if (_ftueService.IsActive)
            {
                return;
            }

            if ( _view != null 
                && _history != null
                && _pool != null )
            {
                // Spawn a new entry
                ChatEntry entry = _pool.Spawn();
                if( entry != null )
                {
                    // Check the count of our history and remove the top most index item if need be
                    if( _history.Count >= MaxChatlines )
                    {
                        // Example: with 10 lines held, index 0 is the oldest; removing it lets the
                        // new line bring the count back to 10.
                        ChatEntry oldestEntry = _history[0];
                        if( oldestEntry != null )
                        {
                            // Reset the timer on the entry
                            oldestEntry.ResetTimer();
                            oldestEntry.CancelTimer();

                            // Set the transform's parent to null to break it free from the view
                            if( oldestEntry.transform != null )
                            {
                                // Detached from the view's content before going back to the pool.
                                oldestEntry.transform.SetParent( null );
                            }

                            _history.Remove( oldestEntry );

                            // Despawn the item
                            _pool.Despawn( oldestEntry );
                        }
                    }

                    //===========================
                    // Setup the new entry
                    //===========================
                    entry.SetText( message, color , _hideChatMenu ? 0f : duration);
                    // The new line's timer starts only while the window is closed; in an open
                    // window it waits until Display(false) resumes visible timers. While the menu
                    // is hidden, SetText above got a duration of 0.
                    if( !_view.Visible )
                    {
                        entry.ResumeTimer();
                    }
                    
                    //===========================
                    // Add the entry to our history
                    //===========================
                    _history.Add( entry );

                    //===========================
                    // Add the entry to the view
                    //===========================
                    _view.Add( entry );

                    //=========================================
                    // Display only the newest entries if they're visible
                    //=========================================
                    UpdateEntryVisibility();
                }
            }
        }

        /// <summary>
        /// Walks history from newest to oldest, counting visible lines; once the count passes
        /// MaxVisibleChatLine, that line and every older one are hidden with their timers reset and
        /// cancelled. Example in gameplay (limit 4) with 6 visible lines: indices 5 to 2 reach
        /// counts 1 to 4 and stay, index 1 makes 5 and is hidden, index 0 makes 6 and is hidden.
        /// </summary>
        private void UpdateEntryVisibility()
        {
            if( _history != null )
            {
                int count = 0;
                for( int i = _history.Count - 1; i >= 0; i-- )
                {
                    ChatEntry entry = _history[i];
                    if( entry != null
                        && entry.Visible )
                    {
                        count++;
                    }

                    if( count > MaxVisibleChatLine )
                    {
                        entry.Display( false );
                        entry.ResetTimer();
                        entry.CancelTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Closes the window without sending: stopping GetText before its loop ends discards
        /// whatever was typed. Unlike Display(false), it also hides every history line, and it
        /// neither fires the toggle signal nor raises MenuClosed.
        /// </summary>
        private void ForceChatMenuClose()
        {
            // Stop the co-routine if it's on going to allow sending messages
            if( _textRoutine != null
                && _textRoutine.IsRunning )
            {
                _textRoutine.Stop();
            }

            _processingInput = false;

            _view.Display( false );
            _view.ShowInput(false);

            for( int i = 0; i < _history.Count; ++i )
            {
                ChatEntry entry = _history[i];
                if( entry == null )
                {
                    continue;
                }

                entry.Display( false );
            }
        }

        /// <summary>
        /// Hides and despawns every history line and empties the list; runs when a room is joined
        /// or left so earlier chat does not carry over.
        /// </summary>
        private void ClearEntries()
        {
            if( _history != null 
                && _history.Count > 0 )
            {
                for( int i = 0; i < _history.Count; ++i )
                {
                    _history[i].Display( false );
                    _pool.Despawn( _history[i] );
                }

                _history.Clear();
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// True when the first non-whitespace character is '/', so "  /give" counts as a command
        /// and " hi /x" does not. A string of only whitespace also returns true.
        /// </summary>
        private static bool IsCommandString(string input)
        {
            for (int i = 0; i < input.Length; ++i)
            {
                if (input[i] == '/')
                {
                    return true;
                }

                if (!Char.IsWhiteSpace(input[i]))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Signal Handlers
        
        /// <summary>
        /// Posts a join notice for each spawned player while _showJoins is set. Team1 is tested
        /// before Team2, so a player carrying both flags is reported as Alpha; a player with
        /// neither gets the generic text, e.g. "&gt; Name joined the game".
        /// </summary>
        private void OnEntitySpawned( INetworkedEntity entity )
        {
            if( entity is BasePlayerController
                && _showJoins )
            {
                BasePlayerController player = entity as BasePlayerController;

                if( _messageBuilder != null )
                {
                    // The shared builder is cleared first because every handler reuses it.
                    _messageBuilder.Clear();
                    _messageBuilder.Append( SystemNotificationPrefix );
                    _messageBuilder.Append( player.Name );
                    _messageBuilder.Append( SpaceSeparator );
                    if( ( player.Team & GameTeam.Team1 ) != GameTeam.None )
                    {
                        _messageBuilder.Append( JoinAlphaMessage );
                    }
                    else if( ( player.Team & GameTeam.Team2 ) != GameTeam.None )
                    {
                        _messageBuilder.Append( JoinBravoMessage );
                    }
                    else
                    {
                        _messageBuilder.Append( GenericJoinMessage );
                    }

                    AddEntry( _messageBuilder.ToString(), _playerStateColor, SystemNoticeTime );
                }
            }
        }

        /// <summary>
        /// Posts "&gt; Name left the game" for any despawned player, whether or not join notices
        /// are on.
        /// </summary>
        private void OnEntityDespawned( INetworkedEntity entity )
        {
            if( entity is BasePlayerController )
            {
                BasePlayerController player = entity as BasePlayerController;

                if( _messageBuilder != null )
                {
                    _messageBuilder.Clear();
                    _messageBuilder.Append( SystemNotificationPrefix );
                    _messageBuilder.Append( player.Name );
                    _messageBuilder.Append( SpaceSeparator );
                    _messageBuilder.Append( LeftMessage );

                    AddEntry( _messageBuilder.ToString(), _playerStateColor, SystemNoticeTime );
                }
            }
        }
        
        /// <summary>
        /// Formats a received message as "name: message" and colors it: slash commands blue, the
        /// local player's own lines yellow, others white. The local player is matched either by the
        /// controller's ownership or by the cached profile's user ID. Commands are still shown when
        /// the player-chat setting is off; every other message is dropped then.
        /// </summary>
        private void OnMessageReceived( BasePlayerController player, string name, string message, ushort userID )
        {
            if( string.IsNullOrEmpty( message ) == false
                && _messageBuilder != null )
            {
                Color color;
                bool isCommand = IsCommandString(message);
                bool isPlayer = !isCommand;
                if (isCommand)
                {
                    color = _cheatChatColor;
                }
                else if((player != null && player.IsOwner) || _playerCache.UserData.Profile.UserID == userID)
                {
                    color = _localUserChatColor;
                    isPlayer = true;
                }
                else
                {
                    color = _otherChatColors;
                }

                // don't show player messages if chat is disabled
                if (isPlayer && !_showPlayerChatMessages)
                {
                    return;
                }

                _messageBuilder.Clear();
                _messageBuilder.Append( name );
                _messageBuilder.Append( ColonSeparator );
                _messageBuilder.Append( message );
                
                AddEntry( _messageBuilder.ToString(), color, ChatDisplayTime );
            }
        }

        /// <summary>
        /// Runs when the view raises CloseButton; the resulting Display(false) is what ends the
        /// GetText wait loop.
        /// </summary>
        private void OnViewCloseButtonPressed()
        {
            Display( false );
            MenuClosed?.Invoke();
        }

        private void OnJoinedRoom( DataReader.ReaderState arg1, DataReader arg2 )
        {
            //=====================
            // Clear Chat History
            //=====================
            ClearEntries();
        }

        private void OnLeftRoom()
        {
            //=====================
            // Clear Chat History
            //=====================
            ClearEntries();

            // Join notices stay off until the gameplay scene loads again.
            _showJoins = false;
        }

        /// <summary>
        /// Resizes every entry the factory has created, not only those in history, so pooled
        /// entries already have the new width when spawned. Each width becomes the base width minus
        /// the HUD width, e.g. 600 minus 150 gives 450, measured from the parent's left edge; the
        /// layout is then rebuilt immediately.
        /// </summary>
        private void OnPowerUpHUDOccupiedSpaceChangedSignal( float newWidth )
        {
            List<ChatEntry> entries = _pool.Objects;
            int entryCount = entries.Count;

            // With no created entries there is nothing to resize, so a warning is logged instead.
            if( entryCount == 0 )
            {
                _logger.LogWarning( $"{nameof(OnPowerUpHUDOccupiedSpaceChangedSignal)} called when no ChatEntries were created by the factory." );
                return;
            }

            for( int i = 0; i < entryCount; i++ )
            {
                RectTransform transform = ( RectTransform )entries[i].Transform;
                if( transform != null )
                {
                    transform.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Left, 0f, 
                                                             _chatEntryInitialWidth - newWidth );
                }
            }

            _view.ForceRebuildLayoutImmediate();
        }

        /// <summary>
        /// On game over, chat input is blocked and the window force-closed. Moving from game over
        /// to any other state turns join notices off; _previousGameState holds the last state to
        /// detect that step.
        /// </summary>
        private void OnGameStateChangedSignal( GameState gameState )
        {
            if( gameState == GameState.GameOver )
            {
                _allowChat = false;
                ForceChatMenuClose();
            }

            if( _previousGameState == GameState.GameOver && gameState != GameState.GameOver )
            {
                _showJoins = false;
            }

            _previousGameState = gameState;
        }

        /// <summary>
        /// Entering the gameplay scene turns join notices on. The new scene name also changes
        /// MaxVisibleChatLine, so visibility is trimmed again: leaving gameplay with 4 visible
        /// lines hides the older 2.
        /// </summary>
        private void OnSceneChanged( string oldScene, string newScene )
        {
            if( newScene == SceneNames.Gameplay )
            {
                _showJoins = true;
            }

            _currentScene = newScene;

            // When the scene changes, we need to automatically determine the max chat lines
            UpdateEntryVisibility();
        }

        /// <summary>
        /// Shows or hides the whole view through its canvas without touching the history or the
        /// open state.
        /// </summary>
        private void OnNavToggled( bool visible )
        {
            if( _view != null )
            {
                _view.ToggleVisibility( visible );
            }
        }

        /// <summary>
        /// Storing the flag is enough to block reopening; hiding also force-closes any open window,
        /// while unhiding does not reopen it.
        /// </summary>
        private void OnHideChatMenuSignal( bool hideMenu )
        {
            _hideChatMenu = hideMenu;

            if( _hideChatMenu )
            {
                ForceChatMenuClose();
            }
        }

        /// <summary>
        /// Only updates the flag; lines already shown stay where they are.
        /// </summary>
        private void OnShowPlayerChatMessage( bool showPlayerChatMessages )
        {
            _showPlayerChatMessages = showPlayerChatMessages;
        }

        #endregion
    }
}
