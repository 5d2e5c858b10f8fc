#region Using Statements
using NorviRio.Core;
using Neon.Core.Entities;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Utility;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Friend;
using Source.Core.WebServices.Responses.User;
using Source.Game.Data;
using Source.Game.Gameplay;
using Source.Game.Objects.GameMode;
using Source.Game.Settings;
using Source.Game.UI.OmniMenu;
using Source.Game.UI.Signals;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
#endregion

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class LobbyView : MenuView
    {
        /// <summary>
        /// Wraps the score text produced by LUTUtility in square brackets for both team score
        /// labels.
        /// </summary>
        private const string ScoreFormat = "[{0}]";
        private const string QuitTitle = "Quit Game";
        private const string QuitDescription = "Are you sure you want to exit to menu?";
        #region Injected Properties
        [Inject] private Source.Core.ArmajetClientService.GameStateChangedSignal GameStateChangedSignal { get; set; }
        [Inject] private ISceneLoader SceneLoader { get; set; }
        [Inject] private INeonService NeonService { get; set; }
        [Inject] private GameModeFacade GameModeFacade { get; set; }
        [Inject] private IArmajetClientService ArmajetClientService { get; set; }
        [Inject] private PostEntitySpawnedSignal PostEntitySpawnedSignal { get; set; }
        [Inject] private EntityDespawnedSignal EntityDespawnedSignal { get; set; }
        [Inject] private IVisualDataService VisualDataService { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private RequestJoinSignal RequestJoinSignal { get; set; }
        [Inject] private MatchStats MatchStats { get; set; }
        [Inject] private ArenaLoader ArenaLoader { get; set; }
        [Inject] private MapVoteView MapVoteView { get; set; }
        [Inject] private IResourceService ResourceService { get; set; }
        [Inject] private IMessageBox MessageBox { get; set; }
        [Inject] private Source.Core.Connectivity.ApplicationReloadSignal ApplicationReloadSignal { get; set; }
        [Inject] private SYBEVAN.DependencyInjection.ICoroutine CoroutineService { get; set; }
        [Inject] private AvatarChangedMessageReceivedSignal AvatarChangedMessageReceivedSignal { get; set; }
        [Inject] private IClientAPIService APIService { get; set; }
        [Inject] private TelemetryService TelemetryService { get; set; }
        [Inject] private BlockingMessage Message { get; set; }
        [Inject] private Spinner Spinner { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private OmniMenuStateSignal OmniMenuStateSignal { get; set; }
        [Inject] private RemoteCache RemoteCache { get; set; }
        [Inject] private IAudioService AudioService { get; set; }
        #endregion

        #region Private Fields
        /// <summary>
        /// Seeded from GameModeFacade in Initialize and overwritten by OnGameStateChanged;
        /// LoadGameplay reads it to decide whether to load.
        /// </summary>
        private GameState _currentState;
        /// <summary>
        /// Set when the gameplay scene load starts and never cleared in this class, so one instance
        /// starts at most one load.
        /// </summary>
        private bool _loading = false;
        /// <summary>
        /// Set on the first transition in and reset in Initialize; it gates LoadGameplay, the
        /// one-time setup in OnMenuTransitionIn, and whether hidden-time joins are queued.
        /// </summary>
        private bool _init = false;
        /// <summary>
        /// Holds the selected lobby navigation tab. Avatars are generated and the join queue
        /// drained only while it equals LobbyButtonType.Lobby.
        /// </summary>
        private LobbyButtonType _state;
        /// <summary>
        /// Players waiting to be placed because they arrived while the view was hidden; drained in
        /// OnMenuTransitionIn and pruned in OnEntityDestroyed.
        /// </summary>
        private List<BasePlayerController> _joinQueue;
        #endregion

        #region Inspector Fields
        [SerializeField] private LobbyScrollView _lobbyNavigation;
        [SerializeField] private LobbySummary _lobbySummary;
        /// <summary>
        /// Slot arrays per team. OnDestroy and ClearLobbyContextMenu index entries 0 to 3 of both
        /// arrays, and GenerateAvatars indexes them by a running per-team count.
        /// </summary>
        [SerializeField] private LobbyPlayer[] _teamAlpha;
        [SerializeField] private LobbyPlayer[] _teamBravo;
        [SerializeField] private TextMeshProUGUI _alphaScore;
        [SerializeField] private TextMeshProUGUI _bravoScore;
        [SerializeField] private Button _joinButton;
        /// <summary>
        /// Deactivated in Initialize when MatchStats reports it is not initialized.
        /// </summary>
        [SerializeField] private GameObject[] _gameObjectsToHideIfNoMatch;
        [SerializeField] private GameSettings _gameSettings;
        [SerializeField] private Button _quitToMenu;
        /// <summary>
        /// Its raycastTarget is turned on only while a player context menu is shown, so a click
        /// anywhere else reaches it and closes the menus.
        /// </summary>
        [SerializeField] private SpritelessButton _fullScreenInputBlocker;

        [Header("Audio Events")]
        [SerializeField]
        private AudioEvent _quitButtonPressed;
        #endregion

        #region Unity Lifecycle
        /// <summary>
        /// Checks each inspector reference and logs, rather than throws, when one is missing; a
        /// missing quit button is skipped without a log.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Created here because OnDestroy and the spawn and despawn handlers use the list
            // without a null check.
            _joinQueue = new List<BasePlayerController>();

            if (_lobbyNavigation != null)
            {
                _lobbyNavigation.Selected += OnLobbyButtonSelected;
            }
            else
            {
                LogError("Lobby scroll view reference not set! GameObject: {0}", name);
            }

            if (_lobbySummary != null)
            {
                _lobbySummary.SummaryDone += OnLobbySummaryFinished;
            }
            else
            {
                LogError("Lobby summary reference not set! GameObject: {0}", name);
            }

            if (_alphaScore == null)
            {
                LogError("Alpha score reference not set! GameObject: {0}", name);
            }

            if (_bravoScore == null)
            {
                LogError("Bravo score reference not set! GameObject: {0}", name);
            }

            if (_joinButton != null)
            {
                _joinButton.onClick.AddListener(OnJoinButton);
            }
            else
            {
                LogError("join button reference not set! GameObject: {0}", name);
            }

            if (_gameSettings == null)
            {
                LogError("Game settings is missing! GameObject: {0}", name);
            }

            if (_quitToMenu != null)
            {
                _quitToMenu.onClick.AddListener(OnQuitToMenu);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Resetting _init makes the next transition in repeat the one-time setup: scores, gameplay
        /// load check, avatar generation and map fetch.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Taken before subscribing to state changes, so a later change only overwrites this
            // starting value.
            _currentState = GameModeFacade.CurrentState;

            _init = false;

            if (GameStateChangedSignal != null)
            {
                GameStateChangedSignal.Event += OnGameStateChanged;
            }
            else
            {
                LogError("Game mode state changed not found!");
            }

            if (SceneLoader == null)
            {
                LogError("Scene loader not found!");
            }

            if (NeonService != null)
            {
                NeonService.SpawnFacades = false;
            }
            else
            {
                LogError("Neon service not found!");
            }

            if (PostEntitySpawnedSignal != null)
            {
                PostEntitySpawnedSignal.Event += OnEntitySpawned;
            }
            else
            {
                LogError("Player created signal not found!");
            }

            if (EntityDespawnedSignal != null)
            {
                EntityDespawnedSignal.Event += OnEntityDestroyed;
            }
            else
            {
                LogError("Player destroyed signal not found!");
            }

            if (ArmajetClientService == null)
            {
                LogError("Armajet client service not found!");
            }

            if (DataService == null)
            {
                LogError("Data service reference not found!");
            }

            if (GameModeFacade == null)
            {
                LogError("Game mode facade reference not found!");
            }

            if (RequestJoinSignal == null)
            {
                LogError("join room signal reference not found!");
            }

            if (MatchStats != null)
            {
                // The hide loop runs only for an uninitialized MatchStats, and it requires
                // _gameObjectsToHideIfNoMatch to be assigned.
                if (!MatchStats.IsInitialized)
                {
                    for (int gameObjectsIt = 0, gameObjectsEnd = _gameObjectsToHideIfNoMatch.Length; gameObjectsIt < gameObjectsEnd; gameObjectsIt++)
                    {
                        _gameObjectsToHideIfNoMatch[gameObjectsIt].SetActive(false);
                    }
                }
            }
            else
            {
                LogError("_matchStats not found!");
            }

            OmniMenuStateSignal?.Register(OnOmniMenuStateChanged);
            RequestActiveMenuSignal?.Register(OnMenuChanged);
            _fullScreenInputBlocker.OnButtonClicked += OnFullScreenInputBlockerClicked;
            AvatarChangedMessageReceivedSignal?.Register(OnAvatarChanged);
        }

        /// <summary>
        /// Reverses the subscriptions made in Awake, Initialize and LoadLobbyAvatar, then drops the
        /// injected references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Covers the first four slots of each team, because context menu handlers are hooked
            // per slot as avatars load.
            for (int lobbyPlayerIt = 0; lobbyPlayerIt < 4; lobbyPlayerIt++)
            {
                // Gets rid of the context clickers to avoid spamming of RPC events on view destruction
                LobbyPlayer alphaLobbyPlayer = _teamAlpha[lobbyPlayerIt];
                if (alphaLobbyPlayer != null)
                {
                    LobbyPlayerContextMenu alphaPlayerContextMenu = alphaLobbyPlayer.PlayerContextMenu;
                    CleanUpLobbyPlayerContextMenuHandlers(alphaPlayerContextMenu);
                }

                LobbyPlayer bravoLobbyPlayer = _teamBravo[lobbyPlayerIt];
                if (bravoLobbyPlayer != null)
                {
                    LobbyPlayerContextMenu bravoPlayerContextMenu = bravoLobbyPlayer.PlayerContextMenu;
                    CleanUpLobbyPlayerContextMenuHandlers(bravoPlayerContextMenu);
                }
            }

            _joinQueue.Clear();

            if (_lobbySummary != null)
            {
                _lobbySummary.SummaryDone -= OnLobbySummaryFinished;
            }

            if (GameStateChangedSignal != null)
            {
                GameStateChangedSignal.Event -= OnGameStateChanged;
            }

            if (_lobbyNavigation != null)
            {
                _lobbyNavigation.Selected -= OnLobbyButtonSelected;
            }

            if (_joinButton != null)
            {
                _joinButton.onClick.RemoveListener(OnJoinButton);
            }

            if (PostEntitySpawnedSignal != null)
            {
                PostEntitySpawnedSignal.Event -= OnEntitySpawned;
            }

            if (EntityDespawnedSignal != null)
            {
                EntityDespawnedSignal.Event -= OnEntityDestroyed;
            }

            if (_quitToMenu != null)
            {
                _quitToMenu.onClick.RemoveListener(OnQuitToMenu);
            }

            OmniMenuStateSignal?.UnRegister(OnOmniMenuStateChanged);
            RequestActiveMenuSignal?.UnRegister(OnMenuChanged);
            AvatarChangedMessageReceivedSignal?.UnRegister(OnAvatarChanged);

            // An open message box, such as the quit confirmation, is closed here, before
            // MessageBox is set to null below and this view loses its handle to it.
            if (MessageBox != null && MessageBox.Visible)
            {
                MessageBox.Close();
            }

            if (_fullScreenInputBlocker != null)
            {
                _fullScreenInputBlocker.OnButtonClicked -= OnFullScreenInputBlockerClicked;
            }

            // Injected game services.
            GameStateChangedSignal = null;
            SceneLoader = null;
            NeonService = null;
            ArmajetClientService = null;
            DataService = null;
            RequestJoinSignal = null;
            EntityDespawnedSignal = null;
            PostEntitySpawnedSignal = null;
            MatchStats = null;
            ResourceService = null;
            MessageBox = null;
            ApplicationReloadSignal = null;
            CoroutineService = null;
            VisualDataService = null;

            ArenaLoader = null;
            MapVoteView = null;
            GameModeFacade = null;
            OmniMenuStateSignal = null;
            RequestActiveMenuSignal = null;
            AvatarChangedMessageReceivedSignal = null;
        }

        /// <summary>
        /// All three handlers are removed even though non-human and owner slots only get
        /// ContextMenuClicked; removing a delegate that was never added to a C# event does nothing.
        /// </summary>
        private void CleanUpLobbyPlayerContextMenuHandlers(LobbyPlayerContextMenu menu)
        {
            if (menu != null)
            {
                menu.ContextMenuClicked -= ContextMenuClicked;
                menu.FriendButtonClicked -= FriendButtonClicked;
                menu.ProfileButtonClicked -= ProfileButtonClicked;
            }
        }
        #endregion

        #region Private Helper Methods
        private void LoadGameplay()
        {
            // Gameplay loads only once. It needs the lobby to have been shown (_init), no load
            // already started (_loading, which is never reset here), and a state in the
            // Skirmish..SuddenDeath range. The check relies on the declared order of the GameState
            // enum.
            if (_init && !_loading && (_currentState >= GameState.Skirmish && _currentState <= GameState.SuddenDeath))
            {
                _loading = true;
                // Additive mode keeps the currently loaded scenes, so this view stays loaded
                // alongside gameplay.
                SceneLoader.LoadScene(SceneNames.Gameplay, LoadSceneMode.Additive);
            }
        }

        /// <summary>
        /// Places every connected player into the next free index of their team column, in the
        /// order of ArmajetClientService.Players. For example, players [Team1, Team2, Team1] go to
        /// alpha[0], bravo[0] and alpha[1]. When not connected, nothing is placed and the join
        /// button is left as it was.
        /// </summary>
        private IEnumerator GenerateAvatars()
        {
            // Has to delay a frame, so the lobby columns actually set the positions of the avatars.
            yield return null;

            if (ArmajetClientService.Connected)
            {
                ReadOnlyCollection<BasePlayerController> players = ArmajetClientService.Players;

                int alphaCount = 0;
                int bravoCount = 0;

                for (int playerIt = 0, playerEnd = players.Count; playerIt < playerEnd; playerIt++)
                {
                    BasePlayerController player = players[playerIt];

                    // Any player that does not compare as Team1, including one with no team yet,
                    // goes to the bravo column.
                    if (player.CompareTeam(GameTeam.Team1))
                    {
                        LobbyPlayer lobbyPlayer = _teamAlpha[alphaCount];

                        CreateAvatar(player, lobbyPlayer);

                        alphaCount++;
                    }
                    else
                    {
                        LobbyPlayer lobbyPlayer = _teamBravo[bravoCount];

                        CreateAvatar(player, lobbyPlayer);

                        bravoCount++;
                    }
                }

                UpdateJoinButtonVisibility();
            }
        }

        /// <summary>
        /// Shows the join button only when the room is not full and no listed player has IsOwner
        /// set.
        /// </summary>
        private void UpdateJoinButtonVisibility()
        {
            int? currentHumanPlayers = ArmajetClientService?.GameInstance?.HumanPlayerCount;
            int? maxPlayers = ArmajetClientService?.MaxPlayers;

            // The room counts as full only when both counts are known. For example, 4 humans and a
            // maximum of 4 is full, while a null count on either side counts as not full.
            bool isFull = currentHumanPlayers.HasValue && maxPlayers.HasValue && currentHumanPlayers >= maxPlayers;
            bool isPlayerOwner = false;

            // The owner search is skipped when the room is full, since the button is hidden either
            // way.
            if (ArmajetClientService != null && !isFull)
            {
                ReadOnlyCollection<BasePlayerController> players = ArmajetClientService.Players;

                for (int playerIt = 0, playerEnd = players.Count; playerIt < playerEnd; playerIt++)
                {
                    BasePlayerController player = players[playerIt];

                    if (player.IsOwner)
                    {
                        isPlayerOwner = true;
                        break;
                    }
                }
            }

            if (_joinButton != null)
            {
                _joinButton.gameObject.SetActive(!isFull && !isPlayerOwner); // Hide button if the lobby has reached the max capacity or the player is already in the lobby.
            }
            else
            {
                LogError($"{nameof(_joinButton)} is null!");
            }
        }

        /// <summary>
        /// Resolves the avatar, skin and weapon data by ID synchronously, then hands the slow
        /// loading to a coroutine run by CoroutineService.
        /// </summary>
        private void CreateAvatar(BasePlayerController basePlayer, LobbyPlayer lobbyPlayer)
        {
            int avatarID = basePlayer.AvatarID;
            int skinID = basePlayer.SkinID;
            AvatarVisualData avatarVisualData = VisualDataService.GetAvatar(avatarID);
            AvatarSkinVisualData avatarSkinVisualData = VisualDataService.GetAvatarSkin(skinID);

            int primaryWeaponID = basePlayer.PrimaryWeaponID;
            Weapon weaponData = DataService.GetWeapon(primaryWeaponID);
            WeaponVisualData weaponVisualData = VisualDataService.GetWeapon(primaryWeaponID);

            CoroutineService.StartCoroutine(LoadLobbyAvatar(basePlayer, lobbyPlayer, avatarVisualData, avatarSkinVisualData, weaponData, weaponVisualData));
        }

        /// <summary>
        /// Waits for the menu avatar to load, places it at the slot's locator and binds it to the
        /// slot, hooks the context menu, then loads the weapon and warps the avatar in once the
        /// weapon is ready.
        /// </summary>
        private IEnumerator LoadLobbyAvatar(BasePlayerController basePlayer, LobbyPlayer lobbyPlayer, AvatarVisualData avatarVisualData, AvatarSkinVisualData avatarSkinVisualData, Weapon weaponData, WeaponVisualData weaponVisualData)
        {
            MenuAvatar avatar = null; // Defined in outer scope so we can return the avatar when loaded in inner scope
            _logger.Log($"Lobby loading Player: {basePlayer.Name} is loading Avatar: {avatarVisualData.name}(ID: {avatarVisualData.ID}) " +
               $"{(avatarSkinVisualData != null ? $"Skin: {avatarSkinVisualData.name}(ID: {avatarSkinVisualData.ID}" : string.Empty)}) " +
               $"Weapon: {weaponVisualData.name}(ID: {weaponData.ID})");
            // The load callback can arrive on a later frame; the loop below polls each frame until
            // the callback has set avatar, and the fullyLoaded flag is not checked.
            VisualDataService.LoadAvatarMenu(avatarVisualData, delegate (MenuAvatar loadedAvatar, bool fullyLoaded) { avatar = loadedAvatar; }, avatarSkinVisualData);

            while (avatar == null)
            {
                yield return null;
            }

            Transform lobbyPlayerLocator = lobbyPlayer.Position;
            HRListPlacement placement = _gameSettings.MenuSettings.LobbySettings.Placement;
            avatar.ShowInLobby(lobbyPlayerLocator, placement);
            lobbyPlayer.Display(basePlayer, avatar, avatarVisualData, avatarSkinVisualData);

            // Every placed slot gets the context menu click handler; ContextMenuClicked opens the
            // buttons only for human players.
            lobbyPlayer.PlayerContextMenu.ContextMenuClicked += ContextMenuClicked;

            // Friend and profile actions are hooked only for other human players, not the owner.
            // The friend button starts interactable only if the user is not a friend and
            // RemoteCache holds no friend-request-sent message from them.
            if (basePlayer.IsHuman && !basePlayer.IsOwner)
            {
                bool friendRequestSent = RemoteCache.GetMessageFromUserOfType(basePlayer.UserID, "friend-request-sent") != null;
                lobbyPlayer.PlayerContextMenu.TogglFriendButtonInteractibility(!RemoteCache.IsFriend(basePlayer.UserID) && !friendRequestSent);
                lobbyPlayer.PlayerContextMenu.FriendButtonClicked += FriendButtonClicked;
                lobbyPlayer.PlayerContextMenu.ProfileButtonClicked += ProfileButtonClicked;
            }

            // The weapon is requested after the slot is displayed, and WarpIn waits until
            // IsLoadingWeapon turns false.
            avatar.LoadWeapon(weaponData, weaponVisualData);

            while (avatar.IsLoadingWeapon)
            {
                yield return null;
            }

            avatar.WarpIn();
        }

        /// <summary>
        /// Shows a short blocking message with a duration argument of 1.5; it does nothing when no
        /// BlockingMessage is injected.
        /// </summary>
        private void SetMessageText(string text)
        {
            Message?.Display(text, 1.5F);
        }

        /// <summary>
        /// Hides the buttons of all eight context menus (four per team), so any open menu closes
        /// before another opens.
        /// </summary>
        private void ClearLobbyContextMenu()
        {
            for (int playerIt = 0; playerIt < 4; playerIt++)
            {
                _teamAlpha[playerIt].PlayerContextMenu.ToggleButtonRenderers(false);
                _teamBravo[playerIt].PlayerContextMenu.ToggleButtonRenderers(false);
            }
        }

        private IEnumerator InvokePlayerJoin(BasePlayerController newPlayer)
        {
            yield return null; // Wait 1 frame for the game to verify that the game actually has a valid team for this player. If we don't do this, if the player has myteam = 0 it will place the avatar on the last lobby player of bravo

            // Team2 players go to the bravo column and every other player goes to alpha. The
            // player takes the first slot whose Player is null. When the column is full, no avatar
            // is created, but the join button is still updated.
            LobbyPlayer[] lobbyPlayers = _teamAlpha;

            if (newPlayer.CompareTeam(GameTeam.Team2))
            {
                lobbyPlayers = _teamBravo;
            }

            for (int lobbyIt = 0; lobbyIt < lobbyPlayers.Length; lobbyIt++)
            {
                LobbyPlayer lobbyPlayer = lobbyPlayers[lobbyIt];

                if (lobbyPlayer.Player == null)
                {
                    CreateAvatar(newPlayer, lobbyPlayer);
                    break;
                }
            }

            UpdateJoinButtonVisibility();
        }

        /// <summary>
        /// Starts the profile button spinner and fetches the user's data. On success it refreshes
        /// the cached user unless it is already FullFresh, closes the menu and the blocker, closes
        /// the omni menu, and requests the Profile screen with the user ID as context. On failure
        /// only the spinner stops.
        /// </summary>
        private void ProfileButtonClicked(LobbyPlayerContextMenu contextMenu)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(true, contextMenu.ProfileButtonSpinnerTarget);
            }

            APIService.GetUserData(contextMenu.UserID, response =>
            {
                if (Spinner != null)
                {
                    Spinner.SetIsSpinning(false, contextMenu.ProfileButtonSpinnerTarget);
                }

                if (response.APISuccess)
                {
                    ProfileData profile = response.Data.Profile;

                    if (RemoteCache.GetUserState(profile.UserID) != UserStorageState.FullFresh)
                    {
                        RemoteCache.SetUser(profile, true);
                    }

                    contextMenu.ToggleButtonRenderers(false);
                    _fullScreenInputBlocker.raycastTarget = false;
                    OmniMenuStateSignal.Fire(OmniMenuState.CloseRequested);
                    RequestActiveMenuSignal?.Fire(ScreenTransitionType.Scroll, ScreenId.Profile, false, contextMenu.UserID);
                }
            });
        }
        #endregion

        /// <summary>
        /// Clearing all menus first keeps at most one context menu open; the blocker follows
        /// whether this one opened.
        /// </summary>
        private void ContextMenuClicked(LobbyPlayerContextMenu contextMenu)
        {
            ClearLobbyContextMenu();
            bool active = contextMenu.IsHuman; // Do not activate the context menu if this player slot is vacant or is an onlooker
            contextMenu.ToggleButtonRenderers(active);
            _fullScreenInputBlocker.raycastTarget = active;
        }

        /// <summary>
        /// Any screen request with a non-negative screen id closes the lobby context menus.
        /// </summary>
        private void OnMenuChanged(ScreenTransitionType transition, ScreenId requestedScreen, bool animate, object context)
        {
            if (requestedScreen >= 0)
            {
                ClearLobbyContextMenu();
            }
        }

        /// <summary>
        /// Opening the omni menu closes the context menus and turns off the blocker, so the blocker
        /// does not sit over the omni menu.
        /// </summary>
        private void OnOmniMenuStateChanged(OmniMenuState state)
        {
            if (state == OmniMenuState.Opened)
            {
                ClearLobbyContextMenu();
                _fullScreenInputBlocker.raycastTarget = false;
            }
        }

        private void OnFullScreenInputBlockerClicked()
        {
            ClearLobbyContextMenu();
            _fullScreenInputBlocker.raycastTarget = false;
        }

        // ---------- IMenuView implementation ----------
        protected override void OnMenuTransitionIn(object menuContext)
        {
            // The block below runs once per Initialize. The join queue drain after it runs on
            // every transition in.
            if (!_init)
            {
                _init = true; // Prevents multiple initialization in case of view animation being open more than once.

                // Called here because the game state may already be in the playing range before
                // the view is first shown, and OnGameStateChanged cannot load while _init is
                // false.
                LoadGameplay();

                _alphaScore.text = string.Format(ScoreFormat, LUTUtility.GetIntStringFromLUT(GameModeFacade.TeamOneScore));
                _bravoScore.text = string.Format(ScoreFormat, LUTUtility.GetIntStringFromLUT(GameModeFacade.TeamTwoScore));

                if (_state == LobbyButtonType.Lobby)
                {
                    // GenerateAvatars reads the full player list, so players spawned before the
                    // first showing are placed here rather than through the queue.
                    CoroutineService.StartCoroutine(GenerateAvatars());

                    if (MapVoteView != null)
                    {
                        MapVoteView.GetMaps();
                    }
                }
            }

            if (_state == LobbyButtonType.Lobby)
            {
                // The queue is drained only on the Lobby tab; otherwise queued players wait for a
                // later transition in. Each coroutine gets its player passed in, so clearing the
                // list right after does not affect them.
                for (int playerIt = 0, playerEnd = _joinQueue.Count; playerIt < playerEnd; playerIt++)
                {
                    BasePlayerController player = _joinQueue[playerIt];
                    CoroutineService.StartCoroutine(InvokePlayerJoin(player));
                }

                _joinQueue.Clear();
            }

            _lobbyNavigation.UpdateButtonInteractivity();
        }

        /// <summary>
        /// Sends a friend request and maps the response to a message. Checks run in order: Success,
        /// then data present without APISuccess (already sent), then an OK status without
        /// APISuccess (user not found), and anything else counts as a contact failure. The friend
        /// button is disabled after success or after a duplicate request.
        /// </summary>
        private void FriendButtonClicked(LobbyPlayerContextMenu contextMenu)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(true, contextMenu.AddFriendButtonSpinnerTarget);
            }

            APIService.AddFriend(contextMenu.UserID, response =>
            {
                if (Spinner != null)
                {
                    Spinner.SetIsSpinning(false, contextMenu.AddFriendButtonSpinnerTarget);
                }

                if (response.Success)
                {
                    SetMessageText("Request sent!");
                    contextMenu.TogglFriendButtonInteractibility(false);
                    // Records the sender's user and level IDs from PlayerCache and the target's
                    // IDs from the context menu.
                    TelemetryService.FriendRequestSent(PlayerCache.UserData.Profile.UserID, PlayerCache.UserData.Profile.LevelID, contextMenu.UserID, contextMenu.LevelID);
                }
                else if (response.HasData && !response.APISuccess)
                {
                    SetMessageText("You have already sent a friend request to this user");
                    contextMenu.TogglFriendButtonInteractibility(false);
                }
                else if (response.StatusCode == APIConstants.StatusOK && !response.APISuccess)
                {
                    SetMessageText("Could not find a user with the given name");
                }
                else
                {
                    SetMessageText("Failed to contact the server, please try again");
                }
            });
        }

        #region Signal Events
        private void OnLobbySummaryFinished()
        {
        }

        /// <summary>
        /// LoadGameplay repeats this range check and also needs _init, so a state that enters the
        /// range before the first showing is loaded from OnMenuTransitionIn instead.
        /// </summary>
        private void OnGameStateChanged(GameState state)
        {
            _currentState = state;

            if (_currentState >= GameState.Skirmish && _currentState <= GameState.SuddenDeath)
            {
                LoadGameplay();
            }
        }

        /// <summary>
        /// Drops the player from the join queue, finds their slot in the column chosen by the Team2
        /// check, unhooks and hides its context menu, and empties the slot so InvokePlayerJoin can
        /// reuse it.
        /// </summary>
        private void OnEntityDestroyed(INetworkedEntity entity)
        {
            if (entity is BasePlayerController player)
            {
                // RemoveAll removes every entry, since OnAvatarChanged can queue a player who is
                // already queued.
                _joinQueue.RemoveAll(queued => queued == player);

                LobbyPlayer[] lobbyPlayers = _teamAlpha;

                if (player.CompareTeam(GameTeam.Team2))
                {
                    lobbyPlayers = _teamBravo;
                }

                for (int lobbyIt = 0; lobbyIt < lobbyPlayers.Length; lobbyIt++)
                {
                    LobbyPlayer lobbyPlayer = lobbyPlayers[lobbyIt];

                    if (lobbyPlayer.Player == player)
                    {
                        LobbyPlayerContextMenu contextMenu = lobbyPlayer.PlayerContextMenu;

                        contextMenu.ContextMenuClicked -= ContextMenuClicked;
                        contextMenu.FriendButtonClicked -= FriendButtonClicked;
                        contextMenu.ProfileButtonClicked -= ProfileButtonClicked;
                        contextMenu.ToggleButtonRenderers(false);

                        lobbyPlayer.ClearPlayer();
                        break;
                    }
                }

                UpdateJoinButtonVisibility();
            }
        }

        /// <summary>
        /// A visible view places the player at once; a hidden view that has been shown queues them.
        /// Before the first showing the player is ignored, because GenerateAvatars reads the whole
        /// player list on first show.
        /// </summary>
        private void OnEntitySpawned(INetworkedEntity entity)
        {
            if (entity is BasePlayerController player)
            {
                if (_isVisible)
                {
                    CoroutineService.StartCoroutine(InvokePlayerJoin(player));
                }
                else
                {
                    if (_init)
                    {
                        _joinQueue.Add(player);
                    }
                }
            }
        }

        private void OnLobbyButtonSelected(LobbyNavigationButton element)
        {
            // The selected tab decides whether the lobby's registered 3D elements are active; they
            // are active only for the Lobby tab.
            _state = element.LobbyButtonType;

            SetAllRegistered3DElementsActive(element.LobbyButtonType == LobbyButtonType.Lobby);
        }

        private void OnJoinButton()
        {
            RequestJoinSignal.Fire(GameTeam.None);
        }

        /// <summary>
        /// The quit sound plays when the button is pressed and again when the user confirms.
        /// Confirming fires a reload to the Home location and then disconnects.
        /// </summary>
        private void OnQuitToMenu()
        {
            MessageBox.Show(QuitTitle, QuitDescription, MessageBoxType.ConfirmCancelX, "CONFIRM", "CANCEL", delegate
            {
                ApplicationReloadSignal?.Fire(Core.Connectivity.SceneLocation.Home);
                AudioService.Play(_quitButtonPressed, null);
                NeonService.Disconnect(); // Disconnect to then get back to home menu as this quit to menu button is only in the lobby
            });

            AudioService.Play(_quitButtonPressed, null);
        }

        /// <summary>
        /// Stores the new avatar, skin and jet trail IDs on the player, then rebuilds their slot
        /// through the same path as a spawn. If no slot in the player's column holds them, only the
        /// IDs change.
        /// </summary>
        private void OnAvatarChanged(int playerID, int newAvatarID, int newSkinID, int newJetTrailID)
        {
            BasePlayerController player = ArmajetClientService.GetPlayer(playerID);

            player.AvatarID = newAvatarID;
            player.SkinID = newSkinID;
            player.JetpackID = newJetTrailID;

            LobbyPlayer[] lobbyPlayers = player.CompareTeam(GameTeam.Team2) ? _teamBravo : _teamAlpha;

            foreach (LobbyPlayer lobbyPlayer in lobbyPlayers)
            {
                if (lobbyPlayer.Player == player)
                {
                    CleanUpLobbyPlayerContextMenuHandlers(lobbyPlayer.PlayerContextMenu);
                    lobbyPlayer.PlayerContextMenu.ToggleButtonRenderers(false);
                    // InvokePlayerJoin fills the first empty slot in the column, so the player may
                    // land in an earlier slot than before if one has opened up.
                    lobbyPlayer.ClearPlayer(); // Clear before calling invoker;

                    if (_isVisible)
                    {
                        CoroutineService.StartCoroutine(InvokePlayerJoin(player));
                    }
                    else
                    {
                        if (_init)
                        {
                            _joinQueue.Add(player);
                        }
                    }
                    break;
                }
            }
        }
        #endregion
    }
}
