/*
 * Runs the client side of a match: it turns server messages into typed signals, turns local UI
 * requests into outgoing messages, and steps a per-room NorviRioCore at its fixed timestep.
 * Signals and listeners are wired in the constructor and in Initialize, and unwired in Dispose.
 * Joining a room builds a fresh core from the join payload. Later entity and facade signals
 * register entities with that core and keep the facade lists up to date. Leaving the room or
 * losing the connection drops the core. Tick drains queued pickup schedules once facades exist and
 * keeps Unity's time scale in step with the core.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Utils;
using Neon.Debug;
using NeonUnityClient;
using NeonUnityClient.Debugging;
using Source.Core.Connectivity;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Game.Objects.Other.Client;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Objects.Players.Client;
using Source.Game.Objects.Projectiles;
using Source.Game.Objects.Robots.Client;
using Source.Game.UI.CozyBar;
using Source.Game.UI.Menus.Lobby;
using UnityEngine;
using NorviRio.Core;
using NorviRio.Core.Input;
using NorviRio.Server;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;

namespace Source.Core.ArmajetClientService
{
    /// <summary>
    /// Client-side match service. It owns the per-room NorviRioCore, steps it at a fixed rate
    /// from Tick, turns server messages into signals, and keeps facade lists in step with spawned
    /// entities. Most state is valid only between joining a room and leaving or disconnecting.
    /// </summary>
    public sealed class ArmajetClientService : IArmajetClientService, IInitialize, ITickable, IGizmoTicker, IDisposable, IDelayedInitialize, IBaseTicker
    {
        #region Fields

        /// <summary>
        /// Connection whose Status gates Tick and Connected. Its ProcessSnapshots flag decides
        /// whether kill, damage and spree-end signals fire, and FindEntityByID resolves bomb
        /// receptacles. Dispose sets it to null.
        /// </summary>
        private GameClient? _client;
        private NeonSettings? _neonSettings;
        /// <summary>
        /// Two-way message channel. Listeners for incoming server messages are added to it in the
        /// constructor, and every outgoing message is built with BeginMessage and sent with
        /// EndMessage on its reliable channel.
        /// </summary>
        private INeonService? _neonService;
        private IDataService? _dataService;
        private IStorageService? _storageService;
        private ISBMLog _logger;

        /// <summary>
        /// Set true when a join request is granted. Set false when a spectate request is granted,
        /// on disconnect and on application reload.
        /// </summary>
        private bool _localPlayerHasJoined;

        /// <summary>
        /// Fake facades for locally predicted projectiles, keyed by ShotSequence. An entry is added
        /// when a prediction is created without an existing facade. It is removed when that
        /// prediction is destroyed or replaced, and the whole map is cleared when the room is left
        /// or the gameplay scene is exited. A sequence must be removed before it is used again,
        /// because Dictionary.Add throws on a duplicate key.
        /// </summary>
        private Dictionary<byte, IEntityFacade> _predictedProjectileFacades;

        /// <summary>
        /// Simulation core for the current room. OnJoinedRoom replaces it, and OnLeftRoom and
        /// OnServerDisconnected set it to null. Many handlers below dereference it with no check,
        /// so they rely on a room being joined.
        /// </summary>
        private NorviRioCore? _game;

        /// <summary>
        /// Read-only wrappers taken from the core's player and pawn lists when a room is joined.
        /// They are null outside a room.
        /// </summary>
        private ReadOnlyCollection<BasePlayerController>? _players;
        private ReadOnlyCollection<IPlayableEntity>? _pawns;

        /// <summary>
        /// Facade lists filled in OnPostFacadeSpawned and trimmed entry by entry in
        /// OnEntityFacadeRemoved. They are created once in the constructor, so the public read-only
        /// views never see a null list.
        /// </summary>
        private ExposableList<PawnFacade> _pawnFacades;
        private ExposableList<PlayerFacade> _playerFacades;
        private ExposableList<NeonRobotFacade> _robotFacades;
        private ExposableList<NeonPickupFacade> _pickupFacades;

        /// <summary>
        /// Room data read from the join payload. The rejoin fields are read only for custom rooms.
        /// </summary>
        private string? _roomCode;
        private int _maxPlayers;
        private bool _isRejoining;
        private GameTeam _rejoinTeam;

        /// <summary>
        /// Unscaled real time not yet spent on simulation ticks, in seconds. It is reset to zero on
        /// each join and capped in Tick at eight timesteps.
        /// </summary>
        private float _fixedTickAccum;

        /// <summary>
        /// Facade of the most recent bounty target. It stays set until the next successful
        /// bounty-available message replaces it, and OnBountyCompleted reports it.
        /// </summary>
        private PawnFacade? _bountyTarget;

        /// <summary>
        /// True while the active scene is the gameplay scene. Tick uses it to choose between the
        /// core's time scale and 1.
        /// </summary>
        private bool _inGameScene;

        /// <summary>
        /// Replaced as a whole by each spectator-list message. SpectatorNames returns this same
        /// instance, so callers see later updates in place.
        /// </summary>
        private readonly List<string> _spectatorNames = new List<string>();

        /// <summary>
        /// Pickup spawn schedules waiting to be announced. They come from the join payload, from
        /// schedule-list messages and from rescheduled pickups, and Tick fires and clears them once
        /// the neon service spawns facades.
        /// </summary>
        private List<QueuedPickupScheduleInfo> _queuedPickupSchedules = new List<QueuedPickupScheduleInfo>();

        #endregion

        #region Dependency Injection

        /// <summary>
        /// May be injected after Initialize has run. DelayedInitialize hands it to a core that
        /// already exists, and OnJoinedRoom hands it to each new core.
        /// </summary>
        [DelayInject]
        private IInputController? InputController { get; set; }

        [Inject]
        private ISceneLoader? SceneLoader { get; set; }

        [Inject]
        private IPlayerCache? PlayerCache { get; set; }

        [Inject]
        private RoundEndStats? RoundStats { get; set; }

        [Inject]
        private LoadoutChangedSignal? LoadoutChangedSignal { get; set; }

        [Inject]
        private JumperHitSignal? JumperHitSignal { get; set; }

        [Inject]
        private AirstrikeStartedSignal? AirstrikeStartedSignal { get; set; }

        [Inject]
        private PostJoinRoomSignal? PostJoinRoomSignal { get; set; }

        [Inject]
        private RoundStatsReceivedSignal? RoundStatsReceivedSignal { get; set; }

        [Inject]
        private SpectateListChangedSignal? SpectateListChangedSignal { get; set; }

        [Inject]
        private BountyAvailableSignal? BountyAvailableSignal { get; set; }

        [Inject]
        private BountyCompletedSignal? BountyCompletedSignal { get; set; }

        [Inject]
        private BountyLostSignal? BountyLostSignal { get; set; }

        [Inject]
        private PerkActivatedSignal? PerkActivatedSignal { get; set; }

        [Inject]
        private PickupSpawnScheduledSignal? PickupSpawnScheduledSignal { get; set; }

        [Inject]
        private PickupSpawnsCancelledSignal? PickupSpawnsCancelledSignal { get; set; }

        [Inject]
        private PredictedProjectileSpawnedSignal? PredictedProjectileSpawnedSignal { get; set; }

        [Inject]
        private BombPickedUpSignal? BombPickedUpSignal { get; set; }

        [Inject]
        private BombDroppedSignal? BombDroppedSignal { get; set; }

        [Inject]
        private BombScoredSignal? BombScoredSignal { get; set; }

        [Inject]
        private BombResetSignal? BombResetSignal { get; set; }

        [Inject]
        private AvatarChangedMessageReceivedSignal? AvatarChangedMessageReceivedSignal { get; set; }

        [Inject]
        private LoadoutConfirmedSignal? LoadoutConfirmedSignal { get; set; }

        [Inject]
        private PostGameTickSignal? PostGameTickSignal { get; set; }

        /// <summary>
        /// The request and send signals below are inputs: their handlers turn UI actions into
        /// outgoing messages. Most other signals here are fired by this class.
        /// </summary>
        [Inject]
        private RequestJoinSignal? RequestJoin { get; set; }

        [Inject]
        private RequestSpectateSignal? RequestSpectate { get; set; }

        [Inject]
        private RequestTeamChangeSignal? RequestTeamChange { get; set; }

        [Inject]
        private RequestLoadoutSignal? RequestLoadout { get; set; }

        [Inject]
        private SendChatMessageSignal? SendChatMessage { get; set; }

        [Inject]
        private SendChatWindowToggledSignal? SendChatWindowToggledSignal { get; set; }

        [Inject]
        private JoinedRoomSignal? JoinedRoom { get; set; }

        [Inject]
        private LeftRoomSignal? LeftRoom { get; set; }

        [Inject]
        private JoinRequestGrantedSignal? JoinRequestGranted { get; set; }

        [Inject]
        private JoinRequestDeniedSignal? JoinRequestDenied { get; set; }

        [Inject]
        private SpectateRequestGrantedSignal? SpectateRequestGranted { get; set; }

        [Inject]
        private SpectateRequestDeniedSignal? SpectateRequestDenied { get; set; }

        [Inject]
        private GameKillAwardSignal? GameKillAward { get; set; }

        [Inject]
        private GameMedalSignal? GameMedalAward { get; set; }

        [Inject]
        private SpreeStartedSignal? SpreeStarted { get; set; }

        [Inject]
        private SpreeEndedSignal? SpreeEnded { get; set; }

        [Inject]
        private PawnKilledSignal? PawnKilled { get; set; }

        [Inject]
        private PawnDamagedSignal? PawnDamaged { get; set; }

        [Inject]
        private LocalPawnCreatedSignal? LocalPlayerCreated { get; set; }

        [Inject]
        private LocalPawnDestroyedSignal? LocalPlayerDestroyed { get; set; }

        [Inject]
        private EntitySpawnedSignal? EntitySpawned { get; set; }

        [Inject]
        private EntityFacadeRemovedSignal? EntityFacadeRemoved { get; set; }

        [Inject]
        private PostFacadeSpawnedSignal? PostFacadeSpawned { get; set; }

        [Inject]
        private PostEntitySpawnedSignal? PostEntitySpawned { get; set; }

        [Inject]
        private DisconnectedSignal? DisconnectedSignal { get; set; }

        [Inject]
        private ApplicationReloadSignal? ReloadSignal { get; set; }

        [Inject]
        private PickupSpawnedSignal? PickupSpawnedSignal { get; set; }

        [Inject]
        private PickupDespawnedSignal? PickupDespawnedSignal { get; set; }

        [Inject]
        private ChatMessageReceivedSignal? ChatMessageReceivedSignal { get; set; }

        [Inject]
        private ChatWindowToggledSignal? ChatWindowToggledSignal { get; set; }

        [Inject]
        private MapChangedSignal? MapChangedSignal { get; set; }

        [Inject]
        private PlayerCreatedSignal? BasePlayerCreated { get; set; }

        [Inject]
        private PlayerDestroyedSignal? BasePlayerDestroyed { get; set; }

        [Inject]
        private SendMapVoteCandidateRequestSignal? SendMapVoteCandidateRequestSignal { get; set; }

        [Inject]
        private MapVoteCandidateResponseSignal? MapVoteCandidateResponseSignal { get; set; }

        [Inject]
        private MapVotesUpdatedSignal? MapVotesUpdatedSignal { get; set; }

        [Inject]
        private SendMapVoteSignal? SendMapVoteSignal { get; set; }

        [Inject]
        private CozyBarPressedSignal? CozyBarPressedSignal { get; set; }

        [Inject]
        private GameStateChangedSignal? GameStateChangedSignal { get; set; }

        [Inject]
        private AvatarChangeConfirmedSignal? AvatarChangeConfirmedSignal { get; set; }

        [Inject]
        private LoadoutUsedSignal? LoadoutUsedSignal { get; set; }

        #endregion

        #region IArmajetClientService Implementation

        public ReadOnlyCollection<BasePlayerController>? Players => _players;

        public PawnFacade? LocalPlayerFacade { get; private set; }

        public BasePlayerController? LocalPlayer { get; private set; }

        public ReadOnlyCollection<IPlayableEntity>? Pawns => _pawns;

        /// <summary>
        /// Live read-only view of the pawn facade list. It is never null because the list is built
        /// in the constructor.
        /// </summary>
        public ReadOnlyCollection<PawnFacade>? PawnFacades => _pawnFacades.ReadOnlyList;

        public ReadOnlyCollection<PlayerFacade>? PlayerFacades => _playerFacades.ReadOnlyList;

        public ReadOnlyCollection<NeonRobotFacade>? RobotFacades => _robotFacades.ReadOnlyList;

        public ReadOnlyCollection<NeonPickupFacade>? PickupFacades => _pickupFacades.ReadOnlyList;

        /// <summary>
        /// Dereferences _game without a check, so it is valid only while a room is joined. Timestep
        /// and GameInstance below follow the same rule.
        /// </summary>
        public AABB2D MapBounds => _game.GameArena.Bounds;

        /// <summary>
        /// False before construction has a client, after Dispose, and whenever the client's status
        /// is anything but Connected.
        /// </summary>
        public bool Connected => _client != null && _client.Status == ConnectionStatus.Connected;

        public List<string> SpectatorNames => _spectatorNames;

        public string? RoomCode => _roomCode;

        public int MaxPlayers => _maxPlayers;

        public bool IsRejoining => _isRejoining;

        public GameTeam RejoinTeam => _rejoinTeam;

        public bool LocalPlayerHasJoined => _localPlayerHasJoined;

        public float Timestep => _game.Timestep;

        public int RoomID { get; private set; }

        /// <summary>
        /// Logs which link of the chain is missing, either the core or its arena, and returns null
        /// in that case instead of throwing.
        /// </summary>
        public Vector2D? CameraSpawnPosition
        {
            get
            {
                if (_game == null)
                {
                    _logger.LogError($"{nameof(_game)} is null!");
                }
                else if (_game.GameArena == null)
                {
                    _logger.LogError($"{nameof(_game.GameArena)} is null!");
                }
                else
                {
                    return _game.GameArena.CameraSpawnPosition;
                }

                return null;
            }
        }

        public NorviRioCore GameInstance => _game;

        /// <summary>
        /// Registers one listener per incoming server message type. If no neon service is supplied,
        /// no message is ever handled. The facade collections are created here so the public
        /// getters work before any room is joined.
        /// </summary>
        public ArmajetClientService(GameClient client, NeonSettings neonSettings, INeonService neonService, IDataService dataService, 
            IStorageService storageService, ISBMLog logger)
        {
            _client = client;
            _neonSettings = neonSettings;
            _neonService = neonService;
            _dataService = dataService;
            _storageService = storageService;
            _logger = logger;

            if (_neonService != null)
            {
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgJoinResponse, OnJoinRequestResponse);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgSpectateResponse, OnSpectateRequestResponse);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgGetAward, OnGetAward);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgSpreeBegin, OnSpreeStarted);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgSpreeEnd, OnSpreeEnded);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgPlayerKill, OnPlayerKilled);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgPlayerDamage, OnPlayerDamaged);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgPickup, OnPickedUp);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgPickupDespawned, OnPickupDespawned);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgPlayerChat, OnPlayerChat);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgChatWindow, OnPlayerChatWindowToggled);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgLoadout, OnPlayerLoadout);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgJumperHit, OnJumperHit);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgAirstrikeBegin, OnAirstrikeStarted);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgRoundStats, OnRoundStatsReceived);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgSpectatorList, OnSpectatorListUpdated);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgMapVoteCandidateResponse, OnMapVoteCandidateResponse);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgMapVotesUpdated, OnMapVotesUpdated);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgBountyAvailable, OnBountyAvailable);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgBountyCompleted, OnBountyCompleted);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgBountyLost, OnBountyLost);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgPerkActivated, OnPerkActivated);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgPickupScheduleList, OnReceivedScheduledPickupSpawnList);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgBombDropped, OnBombDropped);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgBombPickedUp, OnBombPickedUp);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgBombReset, OnBombReset);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgBombScored, OnBombScored);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgDestroyProjectile, OnDestroyProjectile);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgAvatarChanged, OnAvatarChanged);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgLoadoutUsed, OnLoadoutUsed);
                _neonService.AddMessageListener((byte)ArmajetNetworkMessages.MsgTimeScaleChanged, OnTimeScaleChanged);
            }

            _pawnFacades = new ExposableList<PawnFacade>();
            _playerFacades = new ExposableList<PlayerFacade>();
            _robotFacades = new ExposableList<NeonRobotFacade>();
            _predictedProjectileFacades = new Dictionary<byte, IEntityFacade>();
            _pickupFacades = new ExposableList<NeonPickupFacade>();

            // Logs any unhandled exception in the app domain. Dispose removes this subscription.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledAppException;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Injected signals are only available after construction, so their handlers are registered
        /// here rather than in the constructor. Every signal used below is assumed to be non-null.
        /// </summary>
        public void Initialize()
        {
            JoinedRoom.Register(OnJoinedRoom);
            LeftRoom.Register(OnLeftRoom);
            EntitySpawned.Register(OnEntitySpawned);
            EntityFacadeRemoved.Register(OnEntityFacadeRemoved);
            PostEntitySpawned.Register(OnPostEntitySpawned);
            PostFacadeSpawned.Register(OnPostFacadeSpawned);
            RequestJoin.Register(OnRequestJoin);
            RequestSpectate.Register(OnRequestSpectate);
            RequestTeamChange.Register(OnRequestTeamChange);
            RequestLoadout.Register(OnRequestLoadout);
            SendChatMessage.Register(OnSendChatMessage);
            SendChatWindowToggledSignal.Register(SendChatWindowToggled);
            DisconnectedSignal.Register(OnServerDisconnected);
            ReloadSignal.Register(OnApplicationReload);
            MapChangedSignal.Register(OnMapChanged);
            SendMapVoteCandidateRequestSignal.Register(SendMapVoteCandidateRequest);
            SendMapVoteSignal.Register(OnSendMapVoteSignal);
            CozyBarPressedSignal.Register(OnCozyBarPressed);
            GameStateChangedSignal.Register(OnGameStateChanged);
            AvatarChangeConfirmedSignal.Register(SendMsgAvatarChanged);

            // Tracks scene changes so Tick can pick the time scale and predicted facades can be
            // dropped on leaving gameplay.
            SceneLoader.SceneChanged += SceneLoaderOnSceneChanged;
        }

        /// <summary>
        /// Has an effect only if a room core already exists. Otherwise OnJoinedRoom assigns the
        /// input controller when it builds the core.
        /// </summary>
        public void DelayedInitialize()
        {
            if (InputController != null)
            {
                if (_game != null)
                {
                    _game.InputDevice = InputController;
                }
            }
            else
            {
                _logger.LogError("Unable to find input device!");
            }
        }

        #endregion

        #region Message Event Sending

        /// <summary>
        /// Commands are run locally and are still sent as chat. The payload is a bool saying
        /// whether a player ID is present, the ID (0 when there is no local player), the text, and
        /// then the profile user ID only when there is no local player. OnPlayerChat reads the same
        /// layout.
        /// </summary>
        private void OnSendChatMessage(string message)
        {
            if (_game == null)
            {
                _logger.LogError("Game not initialized");
                return;
            }

            if (_game.Engine.IsCommandString(message))
            {
                _game.Engine.ExecuteCommand(message);
            }

            DataWriter writer = _neonService.BeginMessage((byte)ArmajetNetworkMessages.MsgPlayerChat);

            writer.WriteBool(_game.LocalPlayer != null);
            writer.WriteUInt16(_game.LocalPlayer?.PlayerID ?? 0);
            writer.WriteString(message);

            if (_game.LocalPlayer == null)
            {
                // The cast keeps only the low 16 bits of the user ID. For example, 70000 is sent
                // as 4464.
                writer.WriteUInt16((ushort)PlayerCache.UserData.Profile.UserID);
            }

            _neonService.EndMessage(writer, QoSChannel.Reliable);
        }

        /// <summary>
        /// The request has an empty body. The reply arrives in OnMapVoteCandidateResponse.
        /// </summary>
        private void SendMapVoteCandidateRequest()
        {
            if (_neonService != null)
            {
                DataWriter writer = _neonService.BeginMessage((byte)ArmajetNetworkMessages.MsgRequestMapVoteCandidates);
                _neonService.EndMessage(writer, QoSChannel.Reliable);
            }
            else
            {
                _logger.LogError($"{nameof(_neonService)} is null");
            }
        }

        /// <summary>
        /// Sent only when a local player exists, so spectators cannot vote. The player ID is
        /// written with bounds of -1 and 65535, and the vote index is cast to a byte, so an index
        /// of 256 would be sent as 0.
        /// </summary>
        private void OnSendMapVoteSignal(int voteIndex)
        {
            if (_game?.LocalPlayer != null)
            {
                DataWriter writer = _neonService.BeginMessage((byte)ArmajetNetworkMessages.MsgMapVote);
                writer.WriteInt32(_game.LocalPlayer.PlayerID, -1, ushort.MaxValue);
                writer.WriteByte((byte)voteIndex);
                _neonService.EndMessage(writer, QoSChannel.Reliable);
            }
        }

        /// <summary>
        /// A missing core is logged but does not return early. The message is sent only when both
        /// the core and its local player exist.
        /// </summary>
        private void SendChatWindowToggled(bool enabled)
        {
            if (_game == null)
            {
                _logger.LogError("Game not initialized");
            }

            if (_game != null && _game.LocalPlayer != null)
            {
                DataWriter writer = _neonService.BeginMessage((byte)ArmajetNetworkMessages.MsgChatWindow);
                writer.WriteUInt16(_game.LocalPlayer.PlayerID);
                writer.WriteBool(enabled);
                _neonService.EndMessage(writer, QoSChannel.Reliable);
            }
        }

        /// <summary>
        /// The rejoin flag is cleared before asking, because an explicit join replaces any pending
        /// rejoin. The team is packed into 4 bits, so only team values 0 to 15 fit.
        /// </summary>
        private void OnRequestJoin(GameTeam preferredTeam)
        {
            if (_game == null)
            {
                _logger.LogError("Game not initialized");
            }

            if (_neonService == null)
            {
                _logger.LogError("Neon service not injected");
            }


            if (_game == null || _neonService == null)
            {
                return;
            }

            _isRejoining = false;

            DataWriter writer = _neonService.BeginMessage((byte)ArmajetNetworkMessages.MsgRequestJoin);
            writer.WriteBits((byte)preferredTeam, 4);
            
            _neonService.EndMessage(writer, QoSChannel.Reliable);
        }

        /// <summary>
        /// Carries no body. The answer comes back through OnSpectateRequestResponse.
        /// </summary>
        private void OnRequestSpectate()
        {
            if (_game == null)
            {
                _logger.LogError("Game not initialized");
            }

            if (_neonService == null)
            {
                _logger.LogError("Neon service not injected");
            }

            if (_game == null || _neonService == null)
            {
                return;
            }

            _logger.Log("Requesting spectate");
            DataWriter writer = _neonService.BeginMessage((byte)ArmajetNetworkMessages.MsgRequestSpectate);
            _neonService.EndMessage(writer, QoSChannel.Reliable);
        }

        /// <summary>
        /// Requires a local player. The team goes into 4 bits, the same encoding OnRequestJoin
        /// uses.
        /// </summary>
        private void OnRequestTeamChange(GameTeam team)
        {
            if (_game == null)
            {
                _logger.LogError("Game not initialized");
                return;
            }

            if (_game.LocalPlayer == null)
            {
                _logger.LogError("No local player assigned");
                return;
            }

            DataWriter writer = _neonService.BeginMessage((byte)ArmajetNetworkMessages.MsgRequestTeamChange);
            writer.WriteUInt16(_game.LocalPlayer.PlayerID);
            writer.WriteBits((byte)team, 4);
            
            _neonService.EndMessage(writer, QoSChannel.Reliable);
        }

        /// <summary>
        /// Requires the neon service, the core and the core's local player. The ghosted check looks
        /// up the facade through this service's LocalPlayer property. If no facade is found,
        /// isGhosted stays false and the request is sent.
        /// </summary>
        private void OnRequestLoadout(int loadoutIndex)
        {
            if (_neonService == null)
            {
                _logger.LogError($"{nameof(_neonService)} is null");
            }

            if (_game == null)
            {
                _logger.LogError("Game not initialized");
            }
            else if (_game.LocalPlayer == null)
            {
                _logger.LogError("No local player assigned");
            }

            if (_neonService == null || _game == null || _game.LocalPlayer == null)
            {
                return;
            }

            _logger.Log("ArmajetClientService - Requesting loadout: " + loadoutIndex);

            bool isGhosted = false;

            if (LocalPlayer != null)
            {
                PawnFacade facade = GetPlayerFacade(LocalPlayer.PlayerID);

                if (facade != null && !isGhosted)
                {
                    isGhosted = facade.IsGhosted;
                }
            }

            // A ghosted pawn sends no loadout change. The index is cast to a byte, so only 0 to
            // 255 survive.
            if (!isGhosted)
            {
                DataWriter writer = _neonService.BeginMessage((byte)ArmajetNetworkMessages.MsgSetActiveLoadout);
                writer.WriteUInt16(_game.LocalPlayer.PlayerID);
                writer.WriteByte((byte)loadoutIndex);

                _neonService.EndMessage(writer, QoSChannel.Reliable);
            }
        }

        /// <summary>
        /// Used only by OnCozyBarPressed. The body is a single ready bool.
        /// </summary>
        private void SendMsgPlayerIsReadySet(bool isReady)
        {
            if (_game == null)
            {
                _logger.LogError("Game not initialized");
                return;
            }

            if (_neonService == null)
            {
                _logger.LogError("Neon service not injected");
                return;
            }

            DataWriter writer = _neonService.BeginMessage((byte)ArmajetNetworkMessages.MsgPlayerIsReadySet);
            writer.WriteBool(isReady);
            _neonService.EndMessage(writer, QoSChannel.Reliable);
        }

        /// <summary>
        /// Ignored when disconnected or when no local player has spawned. Each ID is cast to
        /// ushort, and the four fields are written in the order OnAvatarChanged reads them.
        /// </summary>
        private void SendMsgAvatarChanged(int newAvatarID, int newSkinID, int newJetTrailID)
        {
            if (!Connected || LocalPlayer == null)
            {
                return;
            }

            DataWriter writer = _neonService.BeginMessage((byte)ArmajetNetworkMessages.MsgAvatarChanged);
            writer.WriteUInt16(LocalPlayer.PlayerID);
            writer.WriteUInt16((ushort)newAvatarID);
            writer.WriteUInt16((ushort)newSkinID);
            writer.WriteUInt16((ushort)newJetTrailID);
            _neonService.EndMessage(writer, QoSChannel.Reliable);
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Message listeners are removed first, then signal handlers, then the scene hook. Injected
        /// references are then set to null, and the app-domain handler added in the constructor is
        /// removed last.
        /// </summary>
        public void Dispose()
        {
            if (_neonService != null)
            {
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgJoinResponse, OnJoinRequestResponse);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgSpectateResponse, OnSpectateRequestResponse);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgGetAward, OnGetAward);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgSpreeBegin, OnSpreeStarted);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgSpreeEnd, OnSpreeEnded);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgPlayerKill, OnPlayerKilled);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgPlayerDamage, OnPlayerDamaged);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgPickup, OnPickedUp);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgJumperHit, OnJumperHit);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgAirstrikeBegin, OnAirstrikeStarted);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgRoundStats, OnRoundStatsReceived);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgSpectatorList, OnSpectatorListUpdated);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgMapVoteCandidateResponse, OnMapVoteCandidateResponse);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgMapVotesUpdated, OnMapVotesUpdated);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgBountyAvailable, OnBountyAvailable);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgBountyCompleted, OnBountyCompleted);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgBountyLost, OnBountyLost);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgPerkActivated, OnPerkActivated);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgPickupScheduleList, OnReceivedScheduledPickupSpawnList);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgBombDropped, OnBombDropped);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgBombPickedUp, OnBombPickedUp);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgBombReset, OnBombReset);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgBombScored, OnBombScored);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgDestroyProjectile, OnDestroyProjectile);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgLoadoutUsed, OnLoadoutUsed);
                _neonService.RemoveMessageListener((byte)ArmajetNetworkMessages.MsgTimeScaleChanged, OnTimeScaleChanged);
            }

            JoinedRoom?.UnRegister(OnJoinedRoom);
            LeftRoom?.UnRegister(OnLeftRoom);
            EntitySpawned?.UnRegister(OnEntitySpawned);
            PostEntitySpawned?.UnRegister(OnPostEntitySpawned);
            PostFacadeSpawned?.UnRegister(OnPostFacadeSpawned);
            RequestJoin?.UnRegister(OnRequestJoin);
            RequestSpectate?.UnRegister(OnRequestSpectate);
            RequestTeamChange?.UnRegister(OnRequestTeamChange);
            RequestLoadout?.UnRegister(OnRequestLoadout);
            SendChatMessage?.UnRegister(OnSendChatMessage);
            SendMapVoteCandidateRequestSignal?.UnRegister(SendMapVoteCandidateRequest);
            SendChatWindowToggledSignal?.UnRegister(SendChatWindowToggled);
            DisconnectedSignal?.UnRegister(OnServerDisconnected);
            ReloadSignal?.UnRegister(OnApplicationReload);
            MapChangedSignal?.UnRegister(OnMapChanged);
            CozyBarPressedSignal?.UnRegister(OnCozyBarPressed);
            GameStateChangedSignal?.UnRegister(OnGameStateChanged);
            AvatarChangeConfirmedSignal?.UnRegister(SendMsgAvatarChanged);

            if (SceneLoader != null)
            {
                SceneLoader.SceneChanged -= SceneLoaderOnSceneChanged;
            }

            // After this point, Connected reports false and any handler that still runs finds
            // these references null.
            _client = null;
            _neonSettings = null;
            _neonService = null;
            _dataService = null;
            _storageService = null;

            SceneLoader = null;
            PlayerCache = null;
            RoundStats = null;
            LoadoutChangedSignal = null;
            JumperHitSignal = null;
            AirstrikeStartedSignal = null;
            RoundStatsReceivedSignal = null;
            SpectateListChangedSignal = null;
            BountyAvailableSignal = null;
            BountyCompletedSignal = null;
            BountyLostSignal = null;
            PerkActivatedSignal = null;
            PickupSpawnScheduledSignal = null;
            PickupSpawnsCancelledSignal = null;
            PredictedProjectileSpawnedSignal = null;
            BombPickedUpSignal = null;
            BombDroppedSignal = null;
            BombScoredSignal = null;
            BombResetSignal = null;
            AvatarChangedMessageReceivedSignal = null;

            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledAppException;
        }

        #endregion

        #region Tick / Game Loop 

        /// <summary>
        /// Fixed-step loop fed by real time. Unscaled delta is used so the Unity time scale this
        /// method sets does not change how fast the simulation advances. Example: with a 1/60 s
        /// timestep and a 0.05 s frame, three ticks run and about 0.0 s is left over.
        /// </summary>
        public void Tick()
        {
            if (_game == null)
            {
                return;
            }

            _fixedTickAccum += Time.unscaledDeltaTime;

            float tickInterval = _game.Timestep;

            //limit this to 8 ticks to avoid spiral of death
            float maxAccum = tickInterval * 8;

            // With a 1/60 s timestep the cap is about 0.133 s. A one-second hitch therefore runs
            // at most eight ticks, and the rest of the time is dropped.
            if (_fixedTickAccum > maxAccum)
            {
                _fixedTickAccum = maxAccum;
            }

            // Time keeps accumulating while disconnected, but only up to the cap. No ticks run
            // until the status is Connected again.
            if (_client != null && _client.Status == ConnectionStatus.Connected)
            {
                // Network time is copied once before the loop, so every tick in this frame sees
                // the same value.
                _game.Engine.NetworkTime = _neonService.NetworkTime;

                while (_fixedTickAccum >= tickInterval)
                {
                    _game.Tick(tickInterval);
                    // Fired once per simulation step with the step length, after the core has
                    // ticked.
                    PostGameTickSignal.Fire(tickInterval);
                    _fixedTickAccum -= tickInterval;
                }
            }

            //now we can send messages to ourselves because the facades and entities exist now
            if (_neonService.SpawnFacades)
            {
                // Each queued schedule fires one PickupSpawnScheduledSignal, carrying its original
                // start and schedule times.
                if (_queuedPickupSchedules.Count > 0)
                {
                    for (int i = 0; i < _queuedPickupSchedules.Count; i++)
                    {
                        QueuedPickupScheduleInfo info = _queuedPickupSchedules[i];
                        PickupSpawnScheduledSignal.Fire(info.ItemType, info.Pos, info.StartTime, info.ScheduleTime);
                    }
                }

                // The clear sits inside the gate, so schedules queued before facades exist are
                // kept for a later frame.
                _queuedPickupSchedules.Clear();
            }

            // Outside gameplay the engine runs at normal speed, whatever the core's time scale is.
            if (_inGameScene)
            {
                Time.timeScale = _game.TimeScale;
            }
            else
            {
                Time.timeScale = 1f;
            }
        }

        // Debug Rendering 
        public void OnDrawGizmos()
        {
            // Draws the core's debug overlay only inside a room and only when the client overlay
            // setting is on.
            if (_game == null || !_neonSettings.DrawClientDebugOverlay)
            {
                return;
            }

            _game.DrawDebugOverlay();
        }

        /// <summary>
        /// Linear search over the room's players. It returns the first controller with a matching
        /// ID, or null when outside a room or when nothing matches.
        /// </summary>
        public NorviRio.Core.BasePlayerController? GetPlayer(int playerID)
        {
            NorviRio.Core.BasePlayerController? player = null;

            if (_players != null && _players.Count > 0)
            {
                for (int i = 0; i < _players.Count; i++)
                {
                    if (_players[i].PlayerID == playerID)
                    {
                        player = _players[i];
                        break;
                    }
                }
            }

            return player;
        }

        /// <summary>
        /// Linear search over pawn facades by PlayerID. It returns the first match or null. Callers
        /// below pass IDs read from several message types.
        /// </summary>
        public PawnFacade? GetPlayerFacade(int playerID)
        {
            if (_pawnFacades != null)
            {
                for (int i = 0; i < _pawnFacades._list.Count; i++)
                {
                    if (_pawnFacades[i].PlayerID == playerID)
                    {
                        return _pawnFacades[i];
                    }
                }
            }

            return null;
        }

        #endregion

        #region Message Handlers

        /// <summary>
        /// One pickup schedule. The wire order is item type byte, start time double, schedule time
        /// double, then X and Y singles, and it must match the sender exactly for the reader to
        /// stay aligned.
        /// </summary>
        private struct QueuedPickupScheduleInfo
        {
            public SpawnItemType ItemType;
            public Vector2 Pos;
            public double StartTime;
            public double ScheduleTime;

            public static QueuedPickupScheduleInfo Deserialize(DataReader reader)
            {
                SpawnItemType itemType = (SpawnItemType)reader.ReadByte();
                double startTime = reader.ReadDouble();
                double scheduleTime = reader.ReadDouble();
                float posX = reader.ReadSingle(0.1f);
                float posY = reader.ReadSingle(0.1f);

                return new QueuedPickupScheduleInfo()
                       {
                           ItemType = itemType,
                           Pos = new Vector2(posX, posY),
                           StartTime = startTime,
                           ScheduleTime = scheduleTime
                       };
            }

            /// <summary>
            /// The count is a single byte, so one list holds at most 255 entries. Entries are
            /// appended without clearing outList; callers that need a replacement clear it first.
            /// </summary>
            public static void DeserializeList(DataReader reader, List<QueuedPickupScheduleInfo> outList)
            {
                byte count = reader.ReadByte();
                for (int i = 0; i < count; i++)
                {
                    outList.Add(Deserialize(reader));
                }
            }
        }

        /// <summary>
        /// Builds a fresh core for the room, hooks its projectile-prediction events and reads the
        /// join payload. The order of the reads is the wire order: room ID, config ID, tickrate,
        /// map ID, game mode, schedules, room code, custom flag with optional rejoin data,
        /// spectator flag, max players.
        /// </summary>
        private void OnJoinedRoom(DataReader.ReaderState state, DataReader reader)
        {
            _game = new NorviRioCore(_dataService, _storageService, _client, null, _logger, new UnityDebugDrawer());
            _game.InputDevice = InputController;
            _game.OnPredictedProjectileCreated += OnPredictedProjectileCreated;
            _game.OnPredictedProjectileDestroyed += OnPredictedProjectileDestroyed;
            _game.OnPredictedProjectileReplaced += OnPredictedProjectileReplaced;

            _players = _game.Players.AsReadOnly();
            _pawns = _game.Pawns.AsReadOnly();

            // Restores the reader to the saved position before reading the payload from its start.
            reader.SetState(state);
            RoomID = reader.ReadInt32();
            int gameConfigID = reader.ReadInt32();
            int serverTickrate = reader.ReadByte();
            // The tickrate is a single byte, so 0 to 255. It sets the core's rate and with it the
            // Timestep that Tick uses.
            _game.Tickrate = serverTickrate;
            _logger.Log("Received server tickrate: " + serverTickrate);

            // Leftover time from an earlier room is discarded so the new core does not start with
            // a burst of ticks.
            _fixedTickAccum = 0f;

            _game.LoadConfig(gameConfigID);
            // Map ID and game mode are read only to keep the reader aligned. Their values are not
            // used here.
            reader.ReadInt32(); //map id
            reader.ReadByte(); //game mode

            // Appended to whatever is already queued. Tick announces the schedules once facades
            // are being spawned.
            QueuedPickupScheduleInfo.DeserializeList(reader, _queuedPickupSchedules);

            _roomCode = reader.ReadString();

            _game.IsCustom = reader.ReadBool();
            // Rejoin data exists only for custom rooms. In other rooms _isRejoining keeps its
            // previous value, which OnLeftRoom and OnRequestJoin reset to false.
            if (_game.IsCustom)
            {
                _isRejoining = reader.ReadBool();
                if (_isRejoining)
                {
                    _rejoinTeam = (GameTeam)(byte)reader.ReadBits(4);
                }
            }

            _game.AllowSpectatorsPastSkirmish = reader.ReadBool();
            _maxPlayers = reader.ReadByte();

            // Marks the round result as not yet known until OnRoundStatsReceived fills in a real
            // result.
            RoundStats.RoundResult = RoundResult.Invalid;

            PostJoinRoomSignal.Fire();
        }

        /// <summary>
        /// Despawns the fake facade tied to the destroyed prediction and forgets its sequence. A
        /// null facade is logged, and the entry is still removed.
        /// </summary>
        private void OnPredictedProjectileDestroyed(ProjectileEntity projectile)
        {
            if(_predictedProjectileFacades != null && projectile != null && _predictedProjectileFacades.ContainsKey(projectile.ShotSequence))
            {
                IEntityFacade projectileFacade = _predictedProjectileFacades[projectile.ShotSequence];

                if (projectileFacade != null)
                {
                    //destroy it
                    projectileFacade.OnEntityDespawned();
                }
                else
                {
                    _logger.Log($"Predicted Projectile {nameof(projectileFacade)} was null when attempting destruction");
                }

                _predictedProjectileFacades.Remove(projectile.ShotSequence);
            }
        }

        /// <summary>
        /// When alreadyExists is true, the facade already in the map is kept. Otherwise a fake
        /// projectile is spawned through the concrete NeonService type, which _neonService must be
        /// for the cast to succeed. The signal fires in both cases.
        /// </summary>
        private void OnPredictedProjectileCreated(ProjectileEntity projectile, bool alreadyExists)
        {
            if (!alreadyExists)
            {
                ProjectileFacade fakeFacade = (_neonService as Source.Core.NeonService.NeonService).SpawnFakeProjectile(projectile);
                _predictedProjectileFacades.Add(projectile.ShotSequence, fakeFacade);
            }

            PredictedProjectileSpawnedSignal.Fire(projectile);
        }

        /// <summary>
        /// Moves the existing fake facade onto the new entity and registers it for that entity, so
        /// later lookups by the new projectile find it and the visual carries on without a respawn.
        /// The prediction entry is then dropped.
        /// </summary>
        private void OnPredictedProjectileReplaced(ProjectileEntity oldProjectile, ProjectileEntity newProjectile)
        {
            if(_predictedProjectileFacades.ContainsKey(oldProjectile.ShotSequence))
            {
                IEntityFacade facade = _predictedProjectileFacades[oldProjectile.ShotSequence];

                if(facade != null)
                {
                    facade.SetEntity(newProjectile);
                    _neonService.RegisterFacade(newProjectile, facade);
                }
                else
                {
                    _logger.Log($"Predicted Projectile {nameof(facade)} was null when attempting replacement");
                }

                _predictedProjectileFacades.Remove(oldProjectile.ShotSequence);
            }
        }

        /// <summary>
        /// Requires a joined room, because _game is used without a check.
        /// </summary>
        private void OnMapChanged(int mapID)
        {
            _logger.Log("Map Changed to {0}", mapID);
            _game.LoadMap(mapID);
        }

        /// <summary>
        /// Drops room state. The facade lists and LocalPlayerFacade are not touched here; they are
        /// only emptied through OnEntityFacadeRemoved.
        /// </summary>
        private void OnLeftRoom()
        {
            _game = null;
            _players = null;
            _pawns = null;

            _isRejoining = false;
            RoomID = 0;

            _predictedProjectileFacades.Clear();

            LocalPlayer = null;
        }

        /// <summary>
        /// Only GameEntity instances join the core. This requires a joined room.
        /// </summary>
        private void OnEntitySpawned(INetworkedEntity entity)
        {
            if (entity is GameEntity)
            {
                _game.Register(entity as GameEntity);
            }
        }

        /// <summary>
        /// The owned controller becomes LocalPlayer. OnRequestLoadout, OnJumperHit and others read
        /// it later.
        /// </summary>
        private void OnPostEntitySpawned(INetworkedEntity entity)
        {
            if (entity is BasePlayerController)
            {
                BasePlayerController playerController = entity as BasePlayerController;

                if (playerController.IsOwner)
                {
                    LocalPlayer = playerController;
                }
            }
        }

        /// <summary>
        /// Sorts a spawned entity's facade into the matching list by type. Only the first matching
        /// branch runs, so an entity of several listed types is handled only as the earliest one.
        /// </summary>
        private void OnPostFacadeSpawned(INetworkedEntity entity)
        {
            if (entity is CharacterEntity)
            {
                PawnFacade facade = _neonService.GetEntityFacade<PawnFacade>(entity);

                // The owned character becomes the local pawn facade. LocalPlayerCreated fires only
                // when the lookup found a facade.
                if ((entity as CharacterEntity).IsOwner)
                {
                    LocalPlayerFacade = facade;

                    if (LocalPlayerFacade != null)
                    {
                        LocalPlayerCreated.Fire(LocalPlayerFacade);
                    }
                }

                // The pawn facade is added only when the lookup found one, so _pawnFacades holds
                // no null entries.
                if (facade != null)
                {
                    _pawnFacades.Add(facade);
                }
            }
            else if (entity is FlameEntity)
            {
                // The flame facade is looked up but not stored in any list.
                _neonService.GetEntityFacade<NeonFlameFacade>(entity);
            }
            else if (entity is PickupBase)
            {
                NeonPickupFacade pickupFacade = _neonService.GetEntityFacade<NeonPickupFacade>(entity);

                PickupBase pickup = entity as PickupBase;
                SpawnItemType itemType = pickup.PickupType;

                _pickupFacades.Add(pickupFacade);

                // The pickup position is converted to a Unity Vector2. WasDropped tells listeners
                // whether the pickup came from a player rather than a scheduled spawn.
                PickupSpawnedSignal.Fire(itemType, new Vector2(pickup.Position.X, pickup.Position.Y), pickup.WasDropped);
            }
            else if (entity is NorviRio.Core.BasePlayerController)
            {
                PlayerFacade baseFacade = _neonService.GetEntityFacade<PlayerFacade>(entity);

                if (baseFacade != null)
                {
                    BasePlayerCreated.Fire(baseFacade);
                    _playerFacades.Add(baseFacade);
                }
            }
            else if (entity is SentryRobotBase)
            {
                NeonRobotFacade robotFacade = _neonService.GetEntityFacade<NeonRobotFacade>(entity);
                _robotFacades.Add(robotFacade);
            }
        }

        /// <summary>
        /// Mirrors OnPostFacadeSpawned, removing each facade from the list it was added to.
        /// </summary>
        private void OnEntityFacadeRemoved(INetworkedEntity entity)
        {
            if (entity is CharacterEntity)
            {
                PawnFacade facade = _neonService.GetEntityFacade<PawnFacade>(entity);

                if ((entity as CharacterEntity).IsOwner)
                {
                    // Fired before LocalPlayerFacade is cleared, so listeners can still read the
                    // facade being removed.
                    LocalPlayerDestroyed.Fire();
                    LocalPlayerFacade = null;
                }

                _pawnFacades.Remove(facade);
            }
            else if (entity is PickupBase)
            {
                NeonPickupFacade pickupFacade = _neonService.GetEntityFacade<NeonPickupFacade>(entity);
                _pickupFacades.Remove(pickupFacade);
            }
            else if (entity is BasePlayerController)
            {
                PlayerFacade baseFacade = _neonService.GetEntityFacade<PlayerFacade>(entity);

                if (baseFacade != null)
                {
                    BasePlayerDestroyed.Fire(baseFacade);
                    _playerFacades.Remove(baseFacade);
                }
            }
            else if (entity is SentryRobotBase)
            {
                NeonRobotFacade robotFacade = _neonService.GetEntityFacade<NeonRobotFacade>(entity);
                _robotFacades.Remove(robotFacade);
            }
        }

        /// <summary>
        /// A new schedule list replaces the old one. Listeners are told to cancel first, then the
        /// queue is cleared and refilled for Tick to announce.
        /// </summary>
        private void OnReceivedScheduledPickupSpawnList(DataReader reader)
        {
            PickupSpawnsCancelledSignal.Fire();
            _queuedPickupSchedules.Clear();

            QueuedPickupScheduleInfo.DeserializeList(reader, _queuedPickupSchedules);
        }

        /// <summary>
        /// Reads the local player's round summary into the shared RoundStats. A tie takes
        /// precedence over a win: haveWon true and didTie true gives Tied, and both false gives
        /// Lost.
        /// </summary>
        private void OnRoundStatsReceived(DataReader reader)
        {
            bool haveWon = reader.ReadBool();
            bool didTie = reader.ReadBool();

            RoundStats.RoundResult = didTie ? RoundResult.Tied : haveWon ? RoundResult.Won : RoundResult.Lost;
            RoundStats.Kills = reader.ReadInt32();
            RoundStats.Deaths = reader.ReadInt32();
            RoundStats.Assists = reader.ReadInt32();
            RoundStats.Suicides = reader.ReadInt32();
            RoundStats.Medals = reader.ReadInt32();
            RoundStats.Score = reader.ReadInt32();
            RoundStats.Accuracy = reader.ReadInt32();
            RoundStats.BestKillStreak = reader.ReadInt32();
            RoundStats.ValorDelta = reader.ReadInt32();

            bool hasBounty = reader.ReadBool();
            bool killedBounty = reader.ReadBool();

            // Up to 255 inventory updates. Each one is a path string followed by a 2-bit type code
            // that chooses how its value is read.
            int updateCount = reader.ReadByte();
            InventoryUpdate[] inventoryUpdates = new InventoryUpdate[updateCount];

            for (int i = 0; i < updateCount; i++)
            {
                string path = reader.ReadString();
                uint typeCode = reader.ReadBits(2);

                object value;

                switch (typeCode)
                {
                    case 0:
                        value = reader.ReadInt32();
                        break;
                    case 1:
                        // A double on the wire, narrowed to float for the update.
                        value = (float)reader.ReadDouble();
                        break;
                    case 2:
                        value = reader.ReadString();
                        break;
                    // Only code 3 can reach this branch, since two bits hold values 0 to 3. It
                    // logs an error and stores 0.
                    default:
                        value = 0;
                        _logger.LogError("Unexpected type code: {0} in item path: {1}", typeCode, path);
                        break;
                }

                inventoryUpdates[i] = new InventoryUpdate()
                                      {
                                          Path = path,
                                          Amount = value
                                      };
            }

            // The profile snapshot is taken before ProcessInventoryUpdates runs, so the Previous*
            // values hold the figures from before this round and the UI can show a
            // before-and-after view.
            ProfileData profile = PlayerCache.UserData.Profile;

            RoundStats.HasBounty = hasBounty;
            RoundStats.KilledBounty = killedBounty;

            RoundStats.PreviousGold = profile.Gold;
            RoundStats.PreviousXP = profile.XP;
            RoundStats.PreviousLevelID = profile.LevelID;
            RoundStats.PreviousAverageMedals = profile.AverageMedals;
            RoundStats.PreviousAverageKills = profile.AverageKills;
            RoundStats.PreviousAverageScore = profile.AverageScore;
            RoundStats.PreviousAverageKillDeathRatio = profile.AverageKDRatio;
            RoundStats.PreviousAverageKillStreak = profile.AverageKillStreak;
            RoundStats.PreviousBestMedals = profile.BestMedals;
            RoundStats.PreviousBestKills = profile.BestKills;
            RoundStats.PreviousBestScore = profile.BestScore;
            RoundStats.PreviousBestKillDeathRatio = profile.BestKDRatio;
            RoundStats.PreviousBestKillStreak = profile.BestKillStreak;

            RecordOldWeaponTypes();
            RecordOldBounties();

            PlayerCache.ProcessInventoryUpdates(inventoryUpdates);

            RoundStatsReceivedSignal.Fire(RoundStats);
        }

        private void OnPerkActivated(DataReader reader)
        {
            PerkActivatedSignal.Fire();
        }

        /// <summary>
        /// Copies each weapon type into a new object keyed by ID, so later inventory updates to the
        /// cache do not change the snapshot. A duplicate ID would make Add throw.
        /// </summary>
        private void RecordOldWeaponTypes()
        {
            RoundStats.PreviousWeaponTypes = new Dictionary<int, PlayerWeaponType>();

            for (int i = 0; i < PlayerCache.UserData.WeaponTypes.Length; i++)
            {
                PlayerWeaponType wt = PlayerCache.UserData.WeaponTypes[i];
                RoundStats.PreviousWeaponTypes.Add(wt.ID, new PlayerWeaponType()
                                                          {
                                                              ID = wt.ID,
                                                              BluePrintsCollected = wt.BluePrintsCollected,
                                                              IsOwned = wt.IsOwned,
                                                              LevelID = wt.LevelID,
                                                              WeaponSelected = wt.WeaponSelected,
                                                              XP = wt.XP
                                                          });
            }
        }

        /// <summary>
        /// Copies each bounty slot's fields into a new BountySlot keyed by the slot's ID, for the
        /// same before-and-after comparison.
        /// </summary>
        private void RecordOldBounties()
        {
            RoundStats.PreviousBounties = new Dictionary<int, BountySlot>();

            for (int i = 0; i < PlayerCache.UserData.BountySlots.Length; i++)
            {
                BountySlot bounty = PlayerCache.UserData.BountySlots[i];
                RoundStats.PreviousBounties.Add(bounty.ID, new BountySlot()
                                                           {
                                                               SlotID = bounty.SlotID,
                                                               ReadyBy = bounty.ReadyBy,
                                                               IsFull = bounty.IsFull,
                                                               IsDecrypting = bounty.IsDecrypting,
                                                               PackID = bounty.PackID
                                                           });
            }
        }

        /// <summary>
        /// All fields are read before the target lookup. If no pawn facade matches the ID, the
        /// message is dropped with a warning and the previous target stays.
        /// </summary>
        private void OnBountyAvailable(DataReader reader)
        {
            ushort userID = reader.ReadUInt16();
            int packID = reader.ReadVarInt32();
            double decryptionTime = reader.ReadDouble();
            int balance = reader.ReadVarInt16();

            var targetFacade = GetPlayerFacade(userID);

            if (targetFacade == null)
            {
                _logger.LogWarning("Tried to assign bounty but failed to find target player facade");
                return;
            }
            else
            {
                _bountyTarget = targetFacade;
            }

            BountyAvailableSignal?.Fire(targetFacade, packID, decryptionTime, balance);
        }

        private void OnBountyCompleted(DataReader reader)
        {
            // Reports the target stored by the last successful bounty-available message, or null
            // if none arrived.
            BountyCompletedSignal?.Fire(_bountyTarget);
        }

        private void OnBountyLost(DataReader reader)
        {
            // A single bit, so only two lost statuses can be sent.
            var status = (BountyLostStatus)(byte)reader.ReadBits(1);

            BountyLostSignal?.Fire(status);
        }

        #region Neon Event Listener Handlers

        /// <summary>
        /// A denial carries a reason byte, and an approval carries the new player ID. The core's
        /// local player is set before JoinRequestGranted fires, so listeners see it. The joined
        /// flag is set after the signal.
        /// </summary>
        private void OnJoinRequestResponse(DataReader reader)
        {
            bool approved = reader.ReadBool();

            if (!approved)
            {
                JoinGameStatus reason = (JoinGameStatus)reader.ReadByte();
                JoinRequestDenied.Fire(reason);
                return;
            }

            ushort playerID = reader.ReadUInt16();
            _game.SetLocalPlayer(playerID);

            JoinRequestGranted.Fire(playerID);

            _localPlayerHasJoined = true;
        }

        /// <summary>
        /// On approval, the joined flag and the core's local player are cleared before the granted
        /// signal fires.
        /// </summary>
        private void OnSpectateRequestResponse(DataReader reader)
        {
            bool approved = reader.ReadBool();

            if (!approved)
            {
                SpectateRequestDenied.Fire();
                return;
            }

            _localPlayerHasJoined = false;
            _game.ClearLocalPlayer();

            SpectateRequestGranted.Fire();
        }

        /// <summary>
        /// The first byte picks the award kind, and the remaining fields depend on it. An unknown
        /// kind logs a warning and leaves the rest of the message unread.
        /// </summary>
        private void OnGetAward(DataReader reader)
        {
            AwardMessageType type = (AwardMessageType)reader.ReadByte();

            switch (type)
            {
                case AwardMessageType.KillAward:
                    AwardKillType killType = (AwardKillType)reader.ReadByte();
                    int weaponTypeID = reader.ReadVarInt16();
                    short score = reader.ReadInt16();
                    GameKillAward.Fire(killType, weaponTypeID, score);
                    break;
                case AwardMessageType.Medal:
                    AwardMedalType medalType = (AwardMedalType)reader.ReadByte();
                    int killsNeeded = reader.ReadVarInt16();
                    GameMedalAward.Fire(medalType, killsNeeded);
                    break;
                default:
                    _logger.LogWarning("Unknown case found! AwardMessageType: {0}", type);
                    break;
            }
        }

        private void OnSpreeStarted(DataReader reader)
        {
            ushort killerID = reader.ReadUInt16();
            int streakCount = reader.ReadByte();

            // The killer may be null if the ID no longer matches a player.
            BasePlayerController killer = _game.FindPlayerByID(killerID);

            SpreeStarted.Fire(killer, streakCount);
        }

        /// <summary>
        /// The ender ID is present only when its flag is set. All fields are read before the
        /// ProcessSnapshots check, and the signal fires only while snapshots are being processed.
        /// </summary>
        private void OnSpreeEnded(DataReader reader)
        {
            ushort killedID = reader.ReadUInt16();
            bool enderExists = reader.ReadBool();

            BasePlayerController killed = _game.FindPlayerByID(killedID);
            BasePlayerController ender = null;

            if (enderExists)
            {
                ushort enderID = reader.ReadUInt16();
                ender = _game.FindPlayerByID(enderID);
            }

            if (_client.ProcessSnapshots)
            {
                SpreeEnded.Fire(killed, ender);
            }
        }

        /// <summary>
        /// Reads, in order: victim ID, weapon type ID, an optional projectile ID, an X and Y
        /// offset, and then the killer ID and streak only when the kill was by a player. The reads
        /// complete whatever ProcessSnapshots is.
        /// </summary>
        private void OnPlayerKilled(DataReader reader)
        {
            ushort killedID = reader.ReadUInt16();
            int weaponTypeID = reader.ReadInt32();

            uint? projectileEntityID = null;

            bool hasProjectile = reader.ReadBool();
            if(hasProjectile)
            {
                projectileEntityID = reader.ReadUInt32();
            }

            Vector2 offset = new Vector2(reader.ReadSingle(0.01f), reader.ReadSingle(0.01f));

            bool killedByPlayer = reader.ReadBool();

            BasePlayerController killed = _game.FindPlayerByID(killedID);
            BasePlayerController killer = null;

            Weapon weaponType = _dataService.GetWeapon(weaponTypeID);

            ushort killerKillStreak = 0;

            if (killedByPlayer)
            {
                ushort killerID = reader.ReadUInt16();

                killer = _game.FindPlayerByID(killerID);
                killerKillStreak = reader.ReadUInt16();
            }

            // IsIgnited is false when the victim could not be found, because the null-conditional
            // check yields null, which is not true.
            if (_client.ProcessSnapshots)
            {
                PawnKilled.Fire(killed, killer, new KillInfo()
                                                {
                                                    Weapon = weaponType,
                                                    Offset = offset,
                                                    ProjectileID = projectileEntityID,
                                                    InstigatorsKillStreak = killerKillStreak,
                                                    IsIgnited = killed?.IsIgnited == true
                                                });
            }
        }

        /// <summary>
        /// An unknown or already removed projectile ID is ignored. A known one explodes on the
        /// client as expired, without predicted force.
        /// </summary>
        private void OnDestroyProjectile(DataReader reader)
        {
            uint projectileID = reader.ReadUInt32();
            var projectileObj = _game.Engine.FindByID<ProjectileEntity>(new NetworkEntityID(projectileID));

            if (projectileObj != null)
            {
                projectileObj.ClientExplodeProjectile(ProjectileExplodeCause.Expired, projectileObj.CalculateNormalDirection(), predictForce: false);
            }
        }

        /// <summary>
        /// Without a joined room, only the first three fields are read and nothing fires. If the
        /// victim is missing, the rest of the message is skipped with a warning.
        /// </summary>
        private void OnPlayerDamaged(DataReader reader)
        {
            ushort rawDamage = reader.ReadVarUInt16();
            bool staticDamage = reader.ReadBool();

            ushort victimID = reader.ReadUInt16();

            if (_game != null)
            {
                BasePlayerController victim = _game.FindPlayerByID(victimID);
                BasePlayerController instigator = null;

                if (victim == null)
                {
                    _logger.LogWarning("OnPlayerDamaged could not find victim (victim has possibly already been destroyed?)");
                    return;
                }

                uint hitEntityID = 0;

                GameEntity hitEntity = null;

                // Static damage carries no hit entity, so hitEntity stays null.
                if (!staticDamage)
                {
                    hitEntityID = reader.ReadUInt32();
                    hitEntity = _game.Engine.FindByID(new NetworkEntityID(hitEntityID));
                }

                bool hasInstigator = reader.ReadBool();
                if(hasInstigator)
                {
                    ushort instigatorID = reader.ReadUInt16();
                    instigator = _game.FindPlayerByID(instigatorID);
                }

                bool onPawnOverlap = reader.ReadBool();

                Vector2D weaponImpactOffset = new Vector2D();
                // When a projectile overlapped the pawn, its ID and impact offset follow. A
                // non-penetrating projectile with a facade plays its player-hit effect at its
                // current position.
                if (onPawnOverlap)
                {
                    uint projectileID = reader.ReadUInt32();
                    float offsetX = reader.ReadSingle(0.1f);
                    float offsetY = reader.ReadSingle(0.1f);

                    weaponImpactOffset.X = offsetX;
                    weaponImpactOffset.Y = offsetY;
                    
                    ProjectileEntity impactProjectile = _game.Engine.FindByID<ProjectileEntity>(new NetworkEntityID(projectileID));

                    if(impactProjectile != null)
                    {
                        ProjectileFacade projectileFacade = _neonService.GetEntityFacade<ProjectileFacade>(impactProjectile);

                        if (projectileFacade != null && impactProjectile.WeaponInfo != null && !impactProjectile.WeaponInfo.IsPenetrating)
                        {
                            projectileFacade.PlayerHit(impactProjectile.Position, impactProjectile.CalculateNormalDirection());
                        }
                    }
                }

                // The hit effect above plays even when snapshots are not processed. Only the
                // damage signal is gated.
                if (_client.ProcessSnapshots)
                {
                    PawnDamaged.Fire(victim, instigator, new DamageInfo()
                                                           {
                                                               HitEntity = hitEntity,
                                                               Damage = rawDamage,
                                                               HitOffset = weaponImpactOffset
                                                           });
                }
            }
        }

        /// <summary>
        /// The event can carry a non-Exception object, which is logged as a generic error.
        /// </summary>
        private void OnUnhandledAppException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception exception)
            {
                _logger.LogException(exception);
            }
            else
            {
                _logger.LogError("Unhandled / unknown exception was thrown!");
            }
        }

        /// <summary>
        /// Releases input and drops the core. The time scale is reset here because Tick returns
        /// early once _game is null and would no longer update it.
        /// </summary>
        private void OnServerDisconnected(ConnectionStatus obj, string message)
        {
            if (_game != null && _game.InputDevice != null)
            {
                _game.InputDevice = null;
            }

            _game = null;
            _localPlayerHasJoined = false;
            RoomID = 0;

            Time.timeScale = 1f;
        }

        private void OnApplicationReload(SceneLocation location)
        {
            _localPlayerHasJoined = false;
        }

        /// <summary>
        /// The three values are read only when a core exists. The trailing true is passed on to the
        /// core's ChangeTimeScale.
        /// </summary>
        private void OnTimeScaleChanged(DataReader reader)
        {
            if (_game != null)
            {
                float newTimeScale = reader.ReadSingle();
                float delta = reader.ReadSingle();
                float duration = reader.ReadSingle();

                _game.ChangeTimeScale(newTimeScale, delta, duration, true);
            }
        }

        /// <summary>
        /// Reads, in order: player ID, item type, position, despawned flag, weapon ID, and an
        /// optional reschedule time. A rescheduled pickup is queued with the current network time
        /// as its start, and Tick fires it later.
        /// </summary>
        private void OnPickedUp(DataReader reader)
        {
            ushort playerID = reader.ReadUInt16();
            SpawnItemType type = (SpawnItemType)reader.ReadUInt16();

            float posX = reader.ReadSingle(0.1f);
            float posY = reader.ReadSingle(0.1f);

            bool despawned = reader.ReadBool();
            short weaponID = reader.ReadInt16();

            Vector2 despawnPos = new Vector2(posX, posY);

            bool rescheduled = reader.ReadBool();

            if (rescheduled)
            {
                double scheduledTime = reader.ReadDouble();

                _queuedPickupSchedules.Add(new QueuedPickupScheduleInfo()
                                           {
                                               ItemType = type,
                                               Pos = despawnPos,
                                               StartTime = _neonService.NetworkTime,
                                               ScheduleTime = scheduledTime
                                           });
            }

            BasePlayerController player = _game.FindPlayerByID(playerID);

            // player may be null if the ID does not match a player. The local-player flag is true
            // only when the player equals the core's local player.
            PickupDespawnedSignal.Fire(new PickupDespawnInfo(player, type, player == _game.LocalPlayer, despawnPos, weaponID));
        }

        private void OnPickupDespawned(DataReader reader)
        {
            SpawnItemType type = (SpawnItemType)reader.ReadUInt16();

            float posX = reader.ReadSingle(0.1f);
            float posY = reader.ReadSingle(0.1f);

            Vector2 despawnPos = new Vector2(posX, posY);

            // A despawn with no collector: player is null, the local-player flag is false and the
            // weapon ID is 0.
            PickupDespawnedSignal.Fire(new PickupDespawnInfo(null, type, false, despawnPos, (short)0));
        }

        private void OnBombPickedUp(DataReader reader)
        {
            ushort playerID = reader.ReadUInt16();

            // A null player is passed on as is when the ID does not match. The other bomb handlers
            // below do the same.
            BasePlayerController player = _game.FindPlayerByID(playerID);

            BombPickedUpSignal.Fire(player);
        }

        private void OnBombDropped(DataReader reader)
        {
            ushort playerID = reader.ReadUInt16();

            BasePlayerController player = _game.FindPlayerByID(playerID);

            BombDroppedSignal.Fire(player);
        }

        /// <summary>
        /// The receptacle is found through the client's entity table. Its bomb facade explodes if
        /// present, and BombResetSignal fires even when the lookup fails.
        /// </summary>
        private void OnBombReset(DataReader reader)
        {
            uint receptacleID = reader.ReadUInt32();

            INetworkedEntity bombReceptacle = _client.FindEntityByID(new NetworkEntityID(receptacleID));

            if (bombReceptacle != null)
            {
                BombPickupFacade bombFacade = _neonService.GetEntityFacade<BombPickupFacade>(bombReceptacle);

                if(bombFacade != null)
                {
                    bombFacade.Explode();
                }
            }

            BombResetSignal.Fire();
        }

        private void OnBombScored(DataReader reader)
        {
            ushort playerID = reader.ReadUInt16();

            BasePlayerController player = _game.FindPlayerByID(playerID);

            BombScoredSignal.Fire(player);
        }

        private void OnAvatarChanged(DataReader reader)
        {
            ushort playerID = reader.ReadUInt16();
            ushort newAvatarID = reader.ReadUInt16();
            ushort newAvatarSkinID = reader.ReadUInt16();
            ushort newJetTrailID = reader.ReadUInt16();

            // Fields are read in the order SendMsgAvatarChanged writes them, then widened to int
            // for the signal.
            AvatarChangedMessageReceivedSignal.Fire((int)playerID, (int)newAvatarID, (int)newAvatarSkinID, (int)newJetTrailID);
        }

        private void OnLoadoutUsed(DataReader reader)
        {
            ushort playerID = reader.ReadUInt16();
            byte loadoutIndex = reader.ReadByte();

            BasePlayerController player = _game.FindPlayerByID(playerID);

            // Dropped silently when no player has that ID.
            if (player != null)
            {
                LoadoutUsedSignal.Fire(player, loadoutIndex);
            }
        }

        /// <summary>
        /// Fires only for a known pawn facade that is not the local player's. For example, with no
        /// local player spawned, any matching facade fires the signal.
        /// </summary>
        private void OnJumperHit(DataReader reader)
        {
            ushort userID = reader.ReadUInt16();

            float posX = reader.ReadSingle(0.1f);
            float posY = reader.ReadSingle(0.1f);
            float radiusSpread = reader.ReadSingle(0.1f);

            PawnFacade facade = GetPlayerFacade(userID);
            Vector2D hitCenter = new Vector2D(posX, posY);

            if (facade != null)
            {
                if (LocalPlayer == null || LocalPlayer.PlayerID != userID)
                {
                    JumperHitSignal.Fire(facade, new Vector2(hitCenter.X, hitCenter.Y), radiusSpread);
                }
            }
        }

        /// <summary>
        /// The layout matches OnSendChatMessage, with an account name string after the text. The
        /// trailing user ID exists only for messages not sent by a player, so it must be read after
        /// the strings. senderUserID is 0 for player messages.
        /// </summary>
        private void OnPlayerChat(DataReader reader)
        {
            bool fromPlayer = reader.ReadBool();
            ushort playerID = reader.ReadUInt16();

            string content = reader.ReadString();
            string accountName = reader.ReadString();

            BasePlayerController sender = fromPlayer ? _game.FindPlayerByID(playerID) : null;
            ushort senderUserID = !fromPlayer ? reader.ReadUInt16() : (ushort)0;

            if (ChatMessageReceivedSignal != null)
            {
                ChatMessageReceivedSignal.Fire(sender, content, accountName, senderUserID);
            }
        }

        private void OnPlayerChatWindowToggled(DataReader reader)
        {
            ushort playerID = reader.ReadUInt16();
            bool enabled = reader.ReadBool();

            // Fires only when the sender is found, so toggles for unknown IDs are ignored.
            BasePlayerController sender = _game.FindPlayerByID(playerID);

            if(ChatMessageReceivedSignal != null && sender != null)
            {
                ChatWindowToggledSignal.Fire(sender, enabled);
            }
        }

        /// <summary>
        /// An outer ushort count of players. Each player has a user ID, a loadout count, and one
        /// primary and one secondary weapon ID per loadout, resolved through the data service. The
        /// signal fires once per player.
        /// </summary>
        private void OnPlayerLoadout(DataReader reader)
        {
            int totalLoadouts = (int)reader.ReadUInt16();

            for (int i = 0; i < totalLoadouts; i++)
            {
                int userID = (int)reader.ReadUInt16();
                int loadoutCount = (int)reader.ReadVarInt16();
                LoadoutInfo[] loadouts = new LoadoutInfo[loadoutCount];
                for (int j = 0; j < loadoutCount; j++)
                {
                    int primaryWeaponTypeID = reader.ReadInt32();
                    int secondaryWeaponTypeID = reader.ReadInt32();
                    Weapon primaryWeaponType = _dataService.GetWeapon(primaryWeaponTypeID);
                    Weapon secondaryWeaponType = _dataService.GetWeapon(secondaryWeaponTypeID);
                    loadouts[j] = new LoadoutInfo(primaryWeaponType, secondaryWeaponType);
                }
                LoadoutChangedSignal.Fire(userID, loadouts);
            }
        }

        private void OnAirstrikeStarted(DataReader reader)
        {
            ushort airstrikerID = reader.ReadUInt16();

            BasePlayerController player = _game.FindPlayerByID(airstrikerID);
            AirstrikeStartedSignal.Fire(player);
        }

        /// <summary>
        /// The list is cleared before it is refilled, so it always holds exactly the latest
        /// message. The same list instance is passed to listeners.
        /// </summary>
        private void OnSpectatorListUpdated(DataReader reader)
        {
            int len = reader.ReadVarUInt16();
            _spectatorNames.Clear();
            for (int i = 0; i < len; i++)
            {
                string name = reader.ReadString();
                _spectatorNames.Add(name);
            }
            if (SpectateListChangedSignal != null)
            {
                SpectateListChangedSignal.Fire(_spectatorNames);
            }
        }

        /// <summary>
        /// Up to 255 candidates, each a map ID and a mode ID.
        /// </summary>
        private void OnMapVoteCandidateResponse(DataReader reader)
        {
            int count = reader.ReadByte();
            MapVoteCandidate[] candidates = new MapVoteCandidate[count];
            for (int i = 0; i < candidates.Length; i++)
            {
                int mapID = reader.ReadInt32();
                int modeID = reader.ReadInt32();

                candidates[i] = new MapVoteCandidate{MapID = mapID, ModeID = modeID};
            }

            MapVoteCandidateResponseSignal.Fire(candidates);
        }

        /// <summary>
        /// One byte per vote entry, so each value is 0 to 255.
        /// </summary>
        private void OnMapVotesUpdated(DataReader reader)
        {
            int count = reader.ReadByte();
            int[] votes = new int[count];
            for (int i = 0; i < votes.Length; i++)
            {
                votes[i] = reader.ReadByte();
            }
            MapVotesUpdatedSignal.Fire(votes);
        }

        /// <summary>
        /// Affects only custom games. Reaching GameOver ends any pending rejoin. This requires a
        /// joined room, because _game is used without a check.
        /// </summary>
        void OnGameStateChanged(GameState newState)
        {
            if (!_game.IsCustom)
            {
                return;
            }
            
            if (newState == GameState.GameOver)
            {
                _isRejoining = false;
            }
        }

        /// <summary>
        /// Acts only in a custom room during Skirmish. The host's press always sends ready as true,
        /// and any other player's press sends the opposite of their current ready state.
        /// </summary>
        void OnCozyBarPressed()
        {
            if (_game == null || !_game.IsCustom || _game.GameMode.State != GameState.Skirmish)
            {
                return;
            }
            
            int local_id = PlayerCache.UserData.Profile.UserID;
            if (_game.CustomGameHostUserID == local_id)
            {
                SendMsgPlayerIsReadySet(true);
            }
            else if (LocalPlayer != null)
            {
                SendMsgPlayerIsReadySet(!LocalPlayer.IsReady); 
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Predicted facades are dropped whenever the gameplay scene is left, because they belong
        /// to that scene.
        /// </summary>
        private void SceneLoaderOnSceneChanged(string oldScene, string newScene)
        {
            _inGameScene = newScene == SceneNames.Gameplay;

            if (oldScene == SceneNames.Gameplay
                && _predictedProjectileFacades != null)
            {
                _predictedProjectileFacades.Clear();
            }
        }
    }
}
