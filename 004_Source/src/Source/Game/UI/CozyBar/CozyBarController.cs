/*
 * Drives two bar views: a status bar that reports connecting, matchmaking time, arena entry, lobby
 * and skirmish countdowns and readiness, and a notification bar that surfaces new inbox messages.
 * Initialize subscribes handlers to game, menu and connection signals, scene changes, bar presses
 * and inbox additions, and Dispose removes the same set, so the two must be paired. The handlers
 * share flags such as _connecting, _inGameScene, _currentGameState and _currentMenu, which decide
 * which text the status bar shows. Each status bar show or hide is paired with a
 * CozyBarActiveSignal fire carrying the visibility. Inbox messages are queued and shown only when
 * no game scene or full-screen menu is active, then marked notified, auto-hidden after a few
 * seconds, and the queue is checked again on hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorviRio.Core;
using Neon.Core.Client;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Logging;
using Source.Core.ArmajetClientService;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.FTUE;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.Objects.Players.Client;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.CustomGames;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.OmniMenu;
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Signals;
using UnityEngine;

namespace Source.Game.UI.CozyBar
{
	/// <summary>
	/// Handlers such as OnGameStateChanged and OnGameTimerChanged use ClientService and CozyBar
	/// without null checks, so they rely on both being present whenever those signals fire.
	/// </summary>
	public sealed class CozyBarController : IInitialize, IDisposable
	{
        private const string ConnectingTitle = "CONNECTING...";
		private const string SearchingTitle = "SEARCHING...";
		/// <summary>
		/// {0} is the elapsed whole seconds passed through ToDisplayTime.
		/// </summary>
		private const string SearchingSubtitle = "TIME ELAPSED: {0}";
        private const string EnteringArenaTitle = "ENTERING ARENA...";
		/// <summary>
		/// {0} is the upper-cased game mode name and {1} the upper-cased map name.
		/// </summary>
		private const string EnteringArenaSubtitle = "{0} IN {1}";
		private const string SkirmishTitle = "ARENA READY";
		/// <summary>
		/// {0} counts ready players and {1} is ClientService.MaxPlayers, so 3 of 8 ready reads
		/// "WAITING FOR PLAYERS... 3/8".
		/// </summary>
		private const string SkirmishWaitingSubtitle = "WAITING FOR PLAYERS... {0}/{1}";
		private const string SkirmishStartingSubtitle = "MATCH STARTS IN {0}";
		private const string LobbyTitle = "READYING ARENA...";
		private const string LobbySubtitle = "NEXT MATCH STARTS IN {0}";
		private const string TapToViewMinibar = "TAP TO VIEW";
		/// <summary>
		/// {0} is the invited match's game mode name.
		/// </summary>
		private const string MatchInviteMinibar = "TAP TO JOIN {0}";
		private const string SkirmishOwnerMinibar = "TAP TO START MATCH";
		private const string SkirmishUnreadyMinibar = "TAP TO READY UP";
		private const string SkirmishReadyMinibar = "TAP TO UNREADY";
        private const string SearchingMinibar = "TAP TO CANCEL";

		private const string WelcomeTitle = "WELCOME BACK";
		/// <summary>
		/// Used only when more than one message is queued at once.
		/// </summary>
		private const string NewMessagesSubtitle = "YOU HAVE {0} NEW MESSAGES";
		private const string MatchInviteSubtitle = "INVITED YOU TO A MATCH";
		private const string FriendRequestSubtitle = "SENT YOU A FRIEND REQUEST";
		private const string ClanInviteSubtitle = "SENT YOU A CLAN INVITE";
		private const string MemberRequestSubtitle = "ASKED TO JOIN YOUR CLAN";
		/// <summary>
		/// Seconds the notification bar stays up; one WaitForSeconds built from it is cached in
		/// _autoCloseWait and reused by every auto-close.
		/// </summary>
		private const float AutoCloseDuration = 3f;

        [Inject] private ISBMLog Logger { get; set; }
        [Inject] private CozyBarPressedSignal CozyBarPressedSignal { get; set; }
        [Inject] private UserSettingsData UserSettingsData { get; set; }
        [Inject] private IArmajetClientService ClientService { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private ICoroutine Coroutine { get; set; }
        [Inject] private RemoteCache RemoteCache { get; set; }
        [Inject] private IBadgeAtlas BadgeAtlas { get; set; }
        [Inject] private NavSelectedSignal NavSelectedSignal { get; set; }
        [Inject] private INeonService NeonService { get; set; }
        [Inject] private ConnectingToGameSignal ConnectingToGameSignal { get; set; }
		[Inject] private ConnectingToGameFailedSignal ConnectingToGameFailedSignal { get; set; }
        [Inject] private ConnectionFailedSignal ConnectionFailedSignal { get; set; }
        [Inject] private ArenaLoadedSignal ArenaLoaded { get; set; }
        [Inject] private GameStateChangedSignal GameStateChangedSignal { get; set; }
        [Inject] private GameTimerChangedSignal GameTimerChangedSignal { get; set; }
        [Inject] private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }
        [Inject] private ISceneLoader SceneLoader { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
		[Inject] private PlayerReadinessesChangedSignal PlayerReadinessesChangedSignal { get; set; }
        [Inject] private JoinCustomGameFailedSignal JoinCustomGameFailedSignal { get; set; }
        [Inject] private DisconnectedSignal DisconnectedSignal { get; set; }
        [Inject] private MatchmakingJoinedSignal MatchmakingJoinedSignal { get; set; }
		[Inject] private GameModeChangedSignal GameModeChangedSignal { get; set; }
	 	[Inject] private MapChangedSignal MapChangedSignal { get; set; }
	 	[Inject] private OtherMenuOpenedSignal OtherMenuOpenedSignal { get; set; }
        [Inject] private OtherMenuClosedSignal OtherMenuClosedSignal { get; set; }
        [Inject] private CoinFountainStartedSignal CoinFountainStartedSignal { get; set; }
		[Inject] private CoinFountainEndedSignal CoinFountainEndedSignal { get; set; }
		[Inject] private RequestingGameSignal RequestingGameSignal { get; set; }
		[Inject] private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }
		[Inject] private PostJoinRoomSignal PostJoinRoomSignal { get; set; }
		[Inject] private ApplicationReloadSignal ApplicationReloadSignal { get; set; }
		[Inject] private SendChatWindowToggledSignal SendChatWindowToggledSignal { get; set; }
        [Inject] private FTUEService FTUEService { get; set; }
		[Inject] private CozyBarActiveSignal CozyBarActiveSignal { get; set; }

		private bool _isReadyToStart;
		/// <summary>
		/// Latest state from GameStateChangedSignal; readiness and timer handlers show skirmish
		/// text only while it is Skirmish.
		/// </summary>
		private GameState _currentGameState;
		/// <summary>
		/// Latest screen from RequestActiveMenuSignal, read by InFullScreenMenu.
		/// </summary>
		private ScreenId _currentMenu;
		/// <summary>
		/// True in the gameplay scene; set by OnArenaLoaded and by OnSceneChanged, which also
		/// clears it for any other scene.
		/// </summary>
		private bool _inGameScene;
        /// <summary>
        /// True from Connect until Disconnect, the Lobby screen or entering gameplay; while true,
        /// OnGameTimerChanged leaves the bar alone so the connection text is not overwritten.
        /// </summary>
        private bool _connecting;
        /// <summary>
        /// Limits the entering-arena text to once per connection; Connect and Disconnect reset it.
        /// </summary>
        private bool _hasProcessedMapLoading;
		private SYBEVANCoroutine _matchmakingCoroutine;
		/// <summary>
		/// Zero means the ID is not yet known, and SetMapLoadingStatus waits until both IDs are
		/// non-zero.
		/// </summary>
		private int _gameModeID;
		private int _mapID;
		private bool _isInOtherMenu;
        private bool _coinFountainRunning;
        private WaitForSeconds _autoCloseWait = new WaitForSeconds(AutoCloseDuration);
		private SYBEVANCoroutine _notificationBarShowCoroutine;
        /// <summary>
        /// Messages waiting to be shown; a pass through ShowPendingNotifications that gets past its
        /// guard clears the whole list.
        /// </summary>
        private List<InboxData> _messagesToNotify = new List<InboxData>();
        /// <summary>
        /// Null while the bar shows a multi-message summary, which makes a press open the inbox.
        /// </summary>
        private InboxData _currentNotificationBarMessage;
        /// <summary>
        /// Blocks repeated presses on one bar until ShowNotificationBar resets it.
        /// </summary>
        private bool _isNotificationBarPressed;
		/// <summary>
		/// True only while the current scene is Menus; when false, InFullScreenMenu returns true,
		/// which holds back notifications and the lobby text until the final countdown.
		/// </summary>
		private bool _hasBooted;

		public CozyBarController(CozyBarView cozyBar, CozyBarView notificationBar)
		{
			CozyBar = cozyBar;
			NotificationBar = notificationBar;
		}

		private CozyBarView CozyBar { get; set; }
		private CozyBarView NotificationBar { get; set; }

        /// <summary>
        /// Every signal uses a null-conditional Register, so an absent injection skips that
        /// subscription.
        /// </summary>
        public void Initialize()
        {
            ConnectingToGameSignal?.Register(OnConnectingToGame);
            ConnectingToGameFailedSignal?.Register(OnConnectingToGameFailed);
            ConnectionFailedSignal?.Register(OnConnectionFailed);
            ArenaLoaded?.Register(OnArenaLoaded);
            GameStateChangedSignal?.Register(OnGameStateChanged);
            GameTimerChangedSignal?.Register(OnGameTimerChanged);
            RequestActiveMenuSignal?.Register(OnMenuChanged);
            PlayerReadinessesChangedSignal?.Register(UpdateCozyBarReadinesses);
            JoinCustomGameFailedSignal?.Register(OnJoinCustomGameFailed);
            DisconnectedSignal?.Register(OnDisconnected);
            MatchmakingJoinedSignal?.Register(OnJoinedMatchmaking);
            GameModeChangedSignal?.Register(OnGameModeChanged);
            MapChangedSignal?.Register(OnMapChanged);
			OtherMenuOpenedSignal?.Register(OnOtherMenuOpened);
            OtherMenuClosedSignal?.Register(OnOtherMenuClosed);
			CoinFountainStartedSignal?.Register(OnCoinFountainStarted);
			CoinFountainEndedSignal?.Register(OnCoinFountainEnded);
			RequestingGameSignal?.Register(OnRequestingGame);
			RequestingGameFailedSignal?.Register(OnRequestingGameFailed);
			PostJoinRoomSignal?.Register(OnPostJoinRoom);
			ApplicationReloadSignal?.Register(OnApplicationReloaded);
			SendChatWindowToggledSignal?.Register(OnSendChatWindow);

            if (SceneLoader != null)
                SceneLoader.SceneChanged += OnSceneChanged;

			if (CozyBar != null)
			{
				CozyBar.SetUserSettings(UserSettingsData);
                CozyBar.SetFTUEService(FTUEService);
				CozyBar.CozyBarPressed += OnCozyBarPressed;
			}

            if (NotificationBar != null)
            {
                NotificationBar.SetUserSettings(UserSettingsData);
				NotificationBar.CozyBarPressed += OnNotificationBarPressed;
            }

            if (RemoteCache != null)
                RemoteCache.InboxMessageAdded += OnMessageAdded;
        }

        /// <summary>
        /// Stops the matchmaking coroutine first, because it is tied to no signal and would keep
        /// writing to the status bar after the handlers are gone.
        /// </summary>
        public void Dispose()
        {
			StopMatchmakingStatusUpdate();

            ConnectingToGameSignal?.UnRegister(OnConnectingToGame);
            ConnectingToGameFailedSignal?.UnRegister(OnConnectingToGameFailed);
            ConnectionFailedSignal?.UnRegister(OnConnectionFailed);
            ArenaLoaded?.UnRegister(OnArenaLoaded);
            GameStateChangedSignal?.UnRegister(OnGameStateChanged);
            GameTimerChangedSignal?.UnRegister(OnGameTimerChanged);
            RequestActiveMenuSignal?.UnRegister(OnMenuChanged);
            PlayerReadinessesChangedSignal?.UnRegister(UpdateCozyBarReadinesses);
            JoinCustomGameFailedSignal?.UnRegister(OnJoinCustomGameFailed);
            DisconnectedSignal?.UnRegister(OnDisconnected);
            MatchmakingJoinedSignal?.UnRegister(OnJoinedMatchmaking);
            GameModeChangedSignal?.UnRegister(OnGameModeChanged);
            MapChangedSignal?.UnRegister(OnMapChanged);
            OtherMenuOpenedSignal?.UnRegister(OnOtherMenuOpened);
            OtherMenuClosedSignal?.UnRegister(OnOtherMenuClosed);
			CoinFountainStartedSignal?.UnRegister(OnCoinFountainStarted);
			CoinFountainEndedSignal?.UnRegister(OnCoinFountainEnded);
			RequestingGameSignal?.UnRegister(OnRequestingGame);
			RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);
			PostJoinRoomSignal?.UnRegister(OnPostJoinRoom);
			ApplicationReloadSignal?.UnRegister(OnApplicationReloaded);
			SendChatWindowToggledSignal?.UnRegister(OnSendChatWindow);

            if (SceneLoader != null)
                SceneLoader.SceneChanged -= OnSceneChanged;
            
			if (CozyBar != null)
                CozyBar.CozyBarPressed -= OnCozyBarPressed;

            if (NotificationBar != null)
				NotificationBar.CozyBarPressed -= OnNotificationBarPressed;

            if (RemoteCache != null)
                RemoteCache.InboxMessageAdded -= OnMessageAdded;

			FTUEService = null;
        }

        /// <summary>
        /// Acts only in Skirmish state and only when there is no game instance or it is a custom
        /// game; it counts ready players across ClientService.PlayerFacades.
        /// </summary>
        private void UpdateCozyBarReadinesses()
        {
			if ((ClientService.GameInstance == null || ClientService.GameInstance.IsCustom) && _currentGameState == GameState.Skirmish)
			{
				var readyCount = 0;
				var players = ClientService.PlayerFacades;
				for (int i = 0, n = players.Count; i < n; i++)
					if (players[i].IsReady) readyCount += 1;
				var localFacade = ClientService.LocalPlayer;
				var localFacadeExists = localFacade != null;
				var localFacadeIsReady = localFacadeExists && localFacade.IsReady;
				// The host is matched by comparing the local profile UserID to
				// CustomGameHostUserID; this is false when there is no game instance.
				var isHost = ClientService.GameInstance != null && PlayerCache.UserData.Profile.UserID == ClientService.GameInstance.CustomGameHostUserID;
				var subtitleText = string.Format(SkirmishWaitingSubtitle, readyCount, ClientService.MaxPlayers);
				string minibarText;

				// The host always gets the start prompt whatever their own readiness; with no
				// local player the minibar is null; otherwise the minibar offers the opposite of
				// the current ready state.
				if (isHost)
                {
					minibarText = SkirmishOwnerMinibar;
				} else if (!localFacadeExists)
                {
					minibarText = null;
				} else if (localFacadeIsReady)
                {
					minibarText = SkirmishReadyMinibar;
				} else
                {
					minibarText = SkirmishUnreadyMinibar;
				}

				CozyBar.Show(SkirmishTitle, subtitleText, minibarText);
				CozyBarActiveSignal.Fire(true);
			}
        }
		
        /// <summary>
        /// Loops until it is stopped from outside via StopMatchmakingStatusUpdate. Elapsed time is
        /// rounded up and redrawn only when the whole-second value changes: 0.2s shows 1, while
        /// 1.2s and 1.9s both show 2 and draw once.
        /// </summary>
        private IEnumerator UpdateMatchmakingStatus()
        {
			var matchmakerStartTime = Time.time;
			int lastTimeElapsed = 0;
			while(true)
            {
				var timeElapsed = (int)Mathf.Ceil(Time.time - matchmakerStartTime);
				if(lastTimeElapsed != timeElapsed)
                {
					lastTimeElapsed = timeElapsed;
					var subtitle = string.Format(SearchingSubtitle, timeElapsed.ToDisplayTime());
					CozyBar.Show(SearchingTitle, subtitle, SearchingMinibar);
					CozyBarActiveSignal.Fire(true);
				}
				// Yielding null re-checks the time every frame.
				yield return null;
			}
        }

		/// <summary>
		/// Calling it with no coroutine does nothing; the field is cleared either way so a later
		/// OnJoinedMatchmaking starts fresh.
		/// </summary>
		private void StopMatchmakingStatusUpdate()
        {
			if (_matchmakingCoroutine != null)
				if (_matchmakingCoroutine.IsRunning)
					_matchmakingCoroutine.Stop();

			_matchmakingCoroutine = null;
        }

        /// <summary>
        /// The guard reads the fields, not the parameters, and callers pass those same fields.
        /// Example: the mode arrives with the map still 0 and the call returns; the map then
        /// arrives, both are non-zero, and the text shows once.
        /// </summary>
        private void SetMapLoadingStatus(int gameModeID, int mapID)
        {
            if(_hasProcessedMapLoading || _mapID == 0 || _gameModeID == 0)
            {
                return;
            }

            _hasProcessedMapLoading = true;

			// The searching coroutine may still be running and would overwrite the entering-arena
			// text on its next second, so it is stopped here.
			if(_connecting)
				StopMatchmakingStatusUpdate();

			_connecting = true;

			var gameMode = DataService.GetGameMode(gameModeID);
			var map = DataService.GetMap(mapID);
            
			if(gameMode != null && map != null)
            {
				var subTitle = string.Format(EnteringArenaSubtitle, gameMode.Name.ToUpper(), map.Name.ToUpper());
				CozyBar.Show(EnteringArenaTitle, subTitle);
				CozyBarActiveSignal.Fire(true);
			} else
            {
				// The flag stays set, so this connection will not retry, and the bar keeps its
				// previous text.
				Logger.LogError("Unknown mode or map:" + gameMode + " " + map);
            }
        }

		/// <summary>
		/// Used to hold back notifications and the lobby countdown while a screen covers the view.
		/// </summary>
		private bool InFullScreenMenu()
        {
			return
				!_hasBooted
				|| _isInOtherMenu
				|| _currentMenu == ScreenId.BountyBoxOpen
				|| _currentMenu == ScreenId.BlueprintComplete
                || _currentMenu == ScreenId.EndRoundRewards
				|| _currentMenu == ScreenId.ArmoryPilot;
        }

        /// <summary>
        /// Resets both IDs to zero so IDs left over from an earlier game cannot satisfy the
        /// SetMapLoadingStatus guard.
        /// </summary>
        private void Connect()
        {
			_hasProcessedMapLoading = false;
			_connecting = true;
			_gameModeID = 0;
			_mapID = 0;
			CozyBar.Show(ConnectingTitle, string.Empty);
			CozyBarActiveSignal.Fire(true);
		}

		/// <summary>
		/// Clears the connection flags and hides the status bar; the shared handler for every
		/// failure and disconnect path.
		/// </summary>
		private void Disconnect()
        {
			_connecting = false;
			_hasProcessedMapLoading = false;
			StopMatchmakingStatusUpdate();

			CozyBar.Hide();
			CozyBarActiveSignal.Fire(false);
        }

        private void ShowPendingNotifications()
        {
            // When any of these hold, the messages stay queued; later calls come from
            // HideNotificationBar, Home or Lobby menu changes, closing an other-menu, and new
            // messages.
            if(_inGameScene || InFullScreenMenu() || NotificationBar.Visible)
            {
                return;
            }

            // Several messages collapse into one summary with a null message; for example three
            // queued gives "YOU HAVE 3 NEW MESSAGES".
            if(_messagesToNotify.Count > 1)
            {
				var subtitle = string.Format(NewMessagesSubtitle, _messagesToNotify.Count);
                ShowNotificationBar(null, WelcomeTitle, subtitle, TapToViewMinibar, null);
            }
            else if(_messagesToNotify.Count == 1)
            {
                var message = _messagesToNotify[0];
                // The badge image is fetched only if the message has a profile; the title uses
                // Profile.Alias in every case shown.
                Sprite image = null;
				if (message.Profile != null)
					image = BadgeAtlas.GetSprite(message.Profile.BadgeID);

                // Types not listed here show no bar, but they are still marked notified and
                // dropped below.
                switch (message.Type)
                {
                    case "friend-request-received":
						ShowNotificationBar(message, message.Profile.Alias, FriendRequestSubtitle, TapToViewMinibar, image);
                        break;

                    case "clan-invite-received":
						ShowNotificationBar(message, message.Profile.Alias, ClanInviteSubtitle, TapToViewMinibar, image);
                        break;

                    case "member-request-received":
						ShowNotificationBar(message, message.Profile.Alias, MemberRequestSubtitle, TapToViewMinibar, image);
                        break;
                    case "game-invite-received":
                        // A game invite needs Presence to find its mode; without it, or with an
                        // unknown mode, only an error is logged.
                        if (message.Presence != null)
                        {
							var mode = DataService.GetGameMode(message.Presence.GameModeID);
                            if (mode != null)
                            {
                                var minibar = string.Format(MatchInviteMinibar, mode.Name);
                                ShowNotificationBar(message, message.Profile.Alias, MatchInviteSubtitle, minibar, image);
                            }
                            else
                            {
                                Logger.LogError("Invalid game mode: " + message.Presence.GameModeID);
                            }
						}
						else
                        {
                            Logger.LogError("Game invite received with no user presence: " + message.ID);
                        }
                        break;
                }
            }

            // All queued messages are marked notified whether shown singly, summarized or skipped,
            // so OnMessageAdded's HasBeenNotified check filters them out if they are added again.
            for (int i=0; i<_messagesToNotify.Count; i++)
            {
                RemoteCache.MarkAsNotified(_messagesToNotify[i].ID);
            }

            _messagesToNotify.Clear();
        }

        /// <summary>
        /// Each show resets the press guard and restarts the auto-close timer, so a replacement bar
        /// gets the full AutoCloseDuration.
        /// </summary>
        private void ShowNotificationBar(InboxData message, string title, string subtitle, string minibar = null, Sprite sprite = null)
        {
            _isNotificationBarPressed = false;
            _currentNotificationBarMessage = message;
			NotificationBar.Show(sprite, title, subtitle, minibar);

            if (_notificationBarShowCoroutine != null)
                if (_notificationBarShowCoroutine.IsRunning)
                    _notificationBarShowCoroutine.Stop();

            _notificationBarShowCoroutine = Coroutine.SYBEVANStartCoroutine(NotificationBarAutoClose());
        }

		private IEnumerator NotificationBarAutoClose()
        {
            yield return _autoCloseWait;
            HideNotificationBar();
        }

        /// <summary>
        /// Stops the pending auto-close, then hides at once.
        /// </summary>
        private void CancelNotificationBar()
        {
            if (_notificationBarShowCoroutine != null)
                if (_notificationBarShowCoroutine.IsRunning)
					_notificationBarShowCoroutine.Stop();

			HideNotificationBar();
		}

		/// <summary>
		/// Hiding clears the current message and then runs the queue again, so messages that
		/// arrived while the bar was up are shown next.
		/// </summary>
		private void HideNotificationBar()
        {
			NotificationBar.Hide();
            _currentNotificationBarMessage = null;
			ShowPendingNotifications();
		}

		#region Server Sync

		/// <summary>
		/// The failure and disconnect handlers in this region all route to Disconnect.
		/// </summary>
		private void OnConnectingToGameFailed()
        {
            Disconnect();
        }
        
		private void OnConnectionFailed(ConnectionStatus status, string message)
        {
			Disconnect();
		}

		private void OnJoinCustomGameFailed()
        {
            Disconnect();
		}

        private void OnDisconnected(ConnectionStatus status, string message)
        {
            Disconnect();
		}

		private void OnRequestingGameFailed(string message)
        {
            Disconnect();
		}

		private void OnRequestingGame()
        {
            Connect();
		}

		/// <summary>
		/// The coroutine runs until map loading, the Lobby screen, a disconnect, a reload to Home
		/// or Dispose stops it.
		/// </summary>
		private void OnJoinedMatchmaking()
        {
			_matchmakingCoroutine = Coroutine.SYBEVANStartCoroutine(UpdateMatchmakingStatus());
		}

		/// <summary>
		/// Mode and map IDs may arrive separately, through these two handlers, or together through
		/// OnConnectingToGame; each update retries the arena text.
		/// </summary>
		private void OnMapChanged(int mapID)
        {
			_mapID = mapID;
			SetMapLoadingStatus(_gameModeID, _mapID);
		}

		private void OnGameModeChanged(int gameModeID)
        {
			_gameModeID = gameModeID;
			SetMapLoadingStatus(_gameModeID, _mapID);
		}

		private void OnConnectingToGame(int gameModeID, int mapID)
        {
			_gameModeID = gameModeID;
			_mapID = mapID;

			SetMapLoadingStatus(_gameModeID, _mapID);
        }

		/// <summary>
		/// Ignored while connecting. Outside gameplay this drives the lobby countdown, and inside
		/// gameplay the non-custom skirmish countdown.
		/// </summary>
		private void OnGameTimerChanged(double time)
        {
            if (_connecting)
            {
                return;
            }

            if(!_inGameScene)
            {
				// Truncates the time, so 10.7 counts as 10; in the final ten seconds the lobby
				// text shows even over a full-screen menu.
				var isCountingDown = (int)time <= 10;
                if(_coinFountainRunning)
                {
					if (CozyBar != null)
						if (CozyBar.Visible)
						{
							CozyBar.Hide();
							CozyBarActiveSignal.Fire(false);
						}
				}
                else if (!InFullScreenMenu() || isCountingDown)
                {
                    // Under one second the title shows without a countdown.
                    if(time < 1)
                    {
						CozyBar.Show(LobbyTitle, string.Empty);
						CozyBarActiveSignal.Fire(true);
                    }
                    else
                    {
                        // While a scene is loading, the previous text is left in place.
                        if (!SceneLoader.IsLoading)
                        {
                            CozyBar.Show(LobbyTitle, string.Format(LobbySubtitle, ((int)time).ToDisplayTime()));
							CozyBarActiveSignal.Fire(true);
						}
                    }
                }
                else
                {
					if (CozyBar != null)
						if (CozyBar.Visible)
						{
							CozyBar.Hide();
							CozyBarActiveSignal.Fire(false);
						}
                }
            }
            else
            {
                // Custom games are left to UpdateCozyBarReadinesses; any other state hides the
                // bar.
                if(_inGameScene && !ClientService.GameInstance.IsCustom)
                {
					if (_currentGameState == GameState.Skirmish)
					{
						if (time < 1)
						{
							CozyBar.Show(SkirmishTitle, string.Empty);
							CozyBarActiveSignal.Fire(true);
						}
						else
						{
							CozyBar.Show(SkirmishTitle, string.Format(SkirmishStartingSubtitle, ((int)time).ToDisplayTime()));
							CozyBarActiveSignal.Fire(true);
						}
					}
					else
					{
						if (CozyBar != null)
							if (CozyBar.Visible)
							{
								CozyBar.Hide();
								CozyBarActiveSignal.Fire(false);
							}
					}
				}
            }
		}

        private void OnArenaLoaded()
        {
			_inGameScene = true;
        }

        private void OnSceneChanged(string oldScene, string newScene)
        {
			// _hasBooted follows the current scene, so leaving Menus for another scene sets it
			// false again.
			_inGameScene = newScene == SceneNames.Gameplay;
			_hasBooted = (newScene == SceneNames.Menus);

			if (_inGameScene)
            {
                // A custom game entering gameplay refreshes readiness at once instead of waiting
                // for the next readiness change.
                if (ClientService != null && ClientService.GameInstance != null && ClientService.GameInstance.IsCustom)
                    UpdateCozyBarReadinesses();

				// Clearing the flag lets timer updates drive the bar again.
				_connecting = false;
            }
        }

        private void OnGameStateChanged(GameState gameState)
        {
			_currentGameState = gameState;
			
			// Reads GameInstance without a null check; for custom games, the bar is hidden once
			// the match is starting or in progress.
			if (ClientService.GameInstance.IsCustom)
			{
				if (_currentGameState == GameState.Starting || _currentGameState == GameState.Progress)
				{
					CozyBar.Hide();
					CozyBarActiveSignal.Fire(false);
				}
			}
        }

        private void OnMenuChanged(Source.Game.UI.Menus.ScreenTransitionType transition, Source.Game.UI.Menus.ScreenId screenID, bool animate, object menuContext)
        {
            _currentMenu = screenID;

			// Reaching the Lobby ends the searching and connecting state.
			if(screenID == ScreenId.Lobby)
            {
				StopMatchmakingStatusUpdate();
				_connecting = false;
            }

			// Home and Lobby are the screens that flush queued notifications.
			if (screenID == ScreenId.Home || screenID == ScreenId.Lobby)
				ShowPendingNotifications();
        }

		private void OnOtherMenuOpened(Type menu)
        {
			_isInOtherMenu = true;
		}

		/// <summary>
		/// Closing the menu may be the moment a deferred notification can finally show.
		/// </summary>
		private void OnOtherMenuClosed(Type menu)
        {
			_isInOtherMenu = false;
            ShowPendingNotifications();
		}

		/// <summary>
		/// Read only by OnGameTimerChanged outside gameplay, where it keeps the status bar hidden.
		/// </summary>
		private void OnCoinFountainStarted()
        {
			_coinFountainRunning = true;
		}

		private void OnCoinFountainEnded()
		{
			_coinFountainRunning = false;
		}

		private void OnCozyBarPressed()
        {
            CozyBarPressedSignal?.Fire();
        }

        /// <summary>
        /// The message is captured before CancelNotificationBar, because hiding clears
        /// _currentNotificationBarMessage and may already show the next queued message.
        /// </summary>
        private void OnNotificationBarPressed()
        {
            if (_isNotificationBarPressed)
                return;

            _isNotificationBarPressed = true;

            var notificationMessage = _currentNotificationBarMessage;
            CancelNotificationBar();

            // A summary bar has no message, so the press opens the inbox.
            if(notificationMessage == null)
            {
                NavSelectedSignal?.Fire(OmniNav.Inbox);
                return;
            }
            
            switch (notificationMessage.Type)
            {
                case "friend-request-received":
                    RemoteCache.MarkAsSeen(notificationMessage.ID);
					// Opens the sender's profile, with their UserID passed as the menu context.
					RequestActiveMenuSignal?.Fire(ScreenTransitionType.Scroll, ScreenId.Profile, true, notificationMessage.Profile.UserID);

                    return;

                case "clan-invite-received":
                    RemoteCache.MarkAsSeen(notificationMessage.ID);
                    NavSelectedSignal?.Fire(OmniNav.Inbox);
                    return;

                case "member-request-received":
                    RemoteCache.MarkAsSeen(notificationMessage.ID);
                    NavSelectedSignal?.Fire(OmniNav.Inbox);
                    return;

                case "game-invite-received":
					RemoteCache.MarkAsSeen(notificationMessage.ID);
					// Joins the invited room by its RoomID.
					NeonService?.ConnectWithRoomID(notificationMessage.Presence.RoomID, null);
                    return;

                default:
                    Logger.LogError("Unsupported notification bar message: " + notificationMessage.Type);
                    return;
            }
        }

        /// <summary>
        /// After joining a room, game invites for that same room are marked read; Presence is read
        /// without a null check, so each game invite is assumed to carry it.
        /// </summary>
        private void OnPostJoinRoom()
        {
            if(ClientService != null)
            {
                var inbox = RemoteCache.GetInbox();

                for(int i=0; i<inbox.Count; i++)
                {
                    var message = inbox[i];

                    if(message.Type == "game-invite-received")
                    {
                        if(message.Presence.RoomID == ClientService.RoomID)
                        {
                            RemoteCache.MarkAsRead(message); // mark remote as read without marking it as seen
                        }
                    }
                }
            }
        }

        private void OnMessageAdded(InboxData data)
        {
            // Only messages not already notified are queued; ShowPendingNotifications may still
            // defer them.
            if(!RemoteCache.HasBeenNotified(data.ID))
            {
                _messagesToNotify.Add(data);
                ShowPendingNotifications();
            }
        }

        /// <summary>
        /// A reload to Home hides both bars and stops the search timer; queued messages stay for
        /// later.
        /// </summary>
        private void OnApplicationReloaded(SceneLocation sceneLocation)
        {
            if(sceneLocation == SceneLocation.Home)
            {
                StopMatchmakingStatusUpdate();
                CozyBar.Hide();
                NotificationBar.Hide();
				CozyBarActiveSignal.Fire(false);
            }
        }

        /// <summary>
        /// Both bars stop taking presses while the chat window is open.
        /// </summary>
        private void OnSendChatWindow(bool show)
        {
            CozyBar.SetInteractable(!show);
            NotificationBar.SetInteractable(!show);
        }

        /// <summary>
        /// Same teardown as the failure handlers above.
        /// </summary>
        private void OnMatchmakingCancelled()
        {
            Disconnect();
        }

        #endregion
    }
}
