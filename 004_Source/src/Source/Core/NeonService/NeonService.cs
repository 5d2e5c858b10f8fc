/*
 * Bridges a networked game client to Unity scene objects. Client events for connecting, rooms,
 * spawning, despawning and snapshots are forwarded as signals, and a map from network entity IDs
 * to facade objects routes lifecycle callbacks to each entity's visual. Entry points get a connect
 * token in one of three ways: built locally by the loopback service, passed in by matchmaking, or
 * decoded from base64 in an API response. They then call Connect, which turns facade spawning off
 * until SpawnFacades is set back to true. Tick pumps the client's message queue and advances
 * network time by the seconds measured on a stopwatch. Pausing, reachability changes and server
 * shutdown suspend, resume or disconnect the client, while an app reload or leaving the gameplay
 * scene clears the projectile pool and every non game-mode facade entry.
 */
using NorviRio.Core;
using NeonUnityClient;
using Neon.Core.Client;
using Neon.Core.Entities;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Tickers;
using SYBEVAN.Logging;
using Source.Core.ArmajetClientService;
using Source.Core.Connectivity;
using Source.Core.FTUE;
using Source.Core.Scenes;
using Source.Game.Objects;
using Source.Game.Objects.Projectiles;
using Source.Game.Signals;
using Neon.Core.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Source.Core.WebServices.Responses.Game;
using Source.Core.WebServices;
using Source.Core.Settings;
using System.Net;
using System.Net.Sockets;
using Source.Core.WebServices.Data;
using Source.Game.Objects.GameMode;
using Neon.Core;

namespace Source.Core.NeonService
{
    public sealed class NeonService : INeonService, IInitialize, ITickable, IDisposable
    {
        /// <summary>
        /// Property-injected and used only by ConnectViaMatchmaking; Dispose sets it to null.
        /// </summary>
        [Inject] private MatchmakingService MatchmakingService { get; set; }
        /// <summary>
        /// Being property-injected, it is set only after the constructor has run, so it is
        /// registered in Initialize rather than the constructor, and through ?. in case injection
        /// left it null.
        /// </summary>
        [Inject] private LoopbackServerShutdownSignal ServerShutdownSignal { get; set; }

        /// <summary>
        /// Keys the facade map by the ID's Value alone. The hash is Value cast to int, so equal IDs
        /// always hash alike, and Equals decides whether two keys are the same entry.
        /// </summary>
        private class NetworkEntityComparer : IEqualityComparer<NetworkEntityID>
        {
            public bool Equals(NetworkEntityID x, NetworkEntityID y)
            {
                return x.Value == y.Value;
            }

            public int GetHashCode(NetworkEntityID obj)
            {
                return (int)obj.Value;
            }
        }

        private NeonSettings _neonSettings;
        private GameClient _client;
        private ISBMLog _logger;

        private ISceneLoader _sceneLoader;
        /// <summary>
        /// Network ID to facade map. SpawnEntityFacade, RegisterFacade and the projectile pool path
        /// in OnPostEntitySpawned add to it. Despawn, unregister and ClearObjects remove from it,
        /// and ClearObjects keeps only GameModeFacade entries.
        /// </summary>
        private Dictionary<NetworkEntityID, IEntityFacade> _spawnedFacades;

        private ProjectilePool _projectilePool = null;
        /// <summary>
        /// Starts true and is set to false by every Connect; while false, SpawnEntityFacade and
        /// SpawnFakeEntityFacade return null without instantiating anything.
        /// </summary>
        private bool _spawnFacades = true;

        /// <summary>
        /// Whether to spawn facades for entities, or not.
        /// </summary>
        public bool SpawnFacades
        {
            get => _spawnFacades;
            set
            {
                // Only the false-to-true change triggers catch-up work. The field must be set
                // before SpawnAllFacades because SpawnEntityFacade reads it; with the field still
                // false, no facade would be created. Network time is refreshed afterwards.
                if (!_spawnFacades && value)
                {
                    _spawnFacades = true;
                    SpawnAllFacades();
                    _client.UpdateNetworkTime();
                }
                // For every other transition, including true to false, the value is simply stored
                // and nothing is spawned or removed.
                _spawnFacades = value;
            }
        }

        private GameModeFacade _gameModeFacade;

        private readonly IArmajetLoopbackService _loopbackService;

        private BuildSettings _buildSettings;
        private readonly IClientAPIService _apiService;
        private readonly IDataService _dataService;

        /// <summary>
        /// Drives the delta that Tick adds to the client's network time; _lastUpdate holds the
        /// stopwatch reading, in seconds, at the last tick or resume.
        /// </summary>
        private Stopwatch _stopwatch;
        private double _lastUpdate;

        /// <summary>
        /// Each request kind has a single pending callback slot. The response handler invokes it
        /// once and then clears it, so a second request made before the first answers replaces the
        /// earlier callback.
        /// </summary>
        private ResponseHandler<JoinGameResponse> _requestGameServerCallback;
        private ResponseHandler<CreateGameResponse> _createCustomGameCallback;

        /// <summary>
        /// Kept so that OnCreateCustomGameResponse can fire the connecting signal with the mode and
        /// map of the request that produced the token.
        /// </summary>
        private CustomGameParameters _customGameParams;

        //Signals
        private ConnectedToServerSignal _connectedToServerSignal;
        private ConnectionFailedSignal _connectionFailedSignal;
        private DisconnectedSignal _disconnectedSignal;
        private ReconnectingSignal _reconnectingSignal;
        private ReconnectedSignal _reconnectedSignal;
        private JoinedRoomSignal _joinedRoomSignal;
        private LeftRoomSignal _leftRoomSignal;
        private EntitySpawnedSignal _entitySpawnedSignal;
        private PostFacadeSpawnedSignal _postFacadeSpawnedSignal;
        private PostEntitySpawnedSignal _postEntitySpawnedSignal;
        private EntityDespawnedSignal _entityDespawnedSignal;
        private EntityFacadeRemovedSignal _entityFacadeRemovedSignal;
        private PreEntitySnapshotReceivedSignal _preEntitySnapshotReceivedSignal;
        private EntitySnapshotReceivedSignal _entitySnapshotReceivedSignal;
        private ApplicationReloadSignal _reloadSignal;
        private ApplicationPausedSignal _pauseSignal;
        private ToggleNetworkMonitorSignal _toggleNetworkMonitorSignal;
        private ConnectingToGameSignal _connectingToGameSignal;            
        private ConnectingToGameFailedSignal _connectingToGameFailedSignal;
        private RequestingGameSignal _requestingGameSignal;

        public NeonService(
            GameClient client,
            ISBMLog logger,
            NeonSettings neonSettings,
            ConnectedToServerSignal connectedToServerSignal,
            ConnectionFailedSignal connectionFailedSignal,
            DisconnectedSignal disconnectedSignal,
            JoinedRoomSignal joinedRoomSignal,
            LeftRoomSignal leftRoomSignal,
            EntitySpawnedSignal entitySpawnedSignal,
            EntityDespawnedSignal entityDespawnedSignal,
            EntityFacadeRemovedSignal entityFacadeRemovedSignal,
            PostEntitySpawnedSignal postEntitySpawnedSignal,
            PostFacadeSpawnedSignal postFacadeSpawnedSignal,
            PreEntitySnapshotReceivedSignal preEntitySnapshotReceivedSignal,
            EntitySnapshotReceivedSignal entitySnapshotReceivedSignal,
            ApplicationReloadSignal reloadSignal,
            ApplicationPausedSignal pauseSignal,
            ISceneLoader sceneLoader,
            ToggleNetworkMonitorSignal toggleNetworkMonitorSignal,
            ProjectilePool projectilePool,
            ReconnectingSignal reconnectingSignal,
            ReconnectedSignal reconnectedSignal,
            IArmajetLoopbackService loopbackService,
            BuildSettings buildSettings,
            IClientAPIService apiService,
            IDataService dataService,
            GameModeFacade gameModeFacade,
            ConnectingToGameSignal connectingToGameSignal,           
            ConnectingToGameFailedSignal connectingToGameFailedSignal,
            RequestingGameSignal requestingGameSignal)
        {
            _logger = logger;
            _sceneLoader = sceneLoader;
            _client = client;
            _neonSettings = neonSettings;
            _gameModeFacade = gameModeFacade;
            _projectilePool = projectilePool;
            _loopbackService = loopbackService;
            _buildSettings = buildSettings;
            _apiService = apiService;
            _dataService = dataService;

            _connectedToServerSignal = connectedToServerSignal;
            _connectionFailedSignal = connectionFailedSignal;
            _disconnectedSignal = disconnectedSignal;
            _reconnectingSignal = reconnectingSignal;
            _reconnectedSignal = reconnectedSignal;
            _joinedRoomSignal = joinedRoomSignal;
            _leftRoomSignal = leftRoomSignal;
            _entitySpawnedSignal = entitySpawnedSignal;
            _entityDespawnedSignal = entityDespawnedSignal;
            _entityFacadeRemovedSignal = entityFacadeRemovedSignal;
            _postEntitySpawnedSignal = postEntitySpawnedSignal;
            _postFacadeSpawnedSignal = postFacadeSpawnedSignal;
            _preEntitySnapshotReceivedSignal = preEntitySnapshotReceivedSignal;
            _entitySnapshotReceivedSignal = entitySnapshotReceivedSignal;
            _reloadSignal = reloadSignal;
            _pauseSignal = pauseSignal;
            _toggleNetworkMonitorSignal = toggleNetworkMonitorSignal;
            _connectingToGameSignal = connectingToGameSignal;
            _connectingToGameFailedSignal = connectingToGameFailedSignal;
            _requestingGameSignal = requestingGameSignal;

            // The custom comparer makes lookups depend only on NetworkEntityID.Value.
            _spawnedFacades = new Dictionary<NetworkEntityID, IEntityFacade>(new NetworkEntityComparer());

            _stopwatch = new Stopwatch();
            _stopwatch.Start();

            // Seeding with the current reading makes the first Tick's delta the time since
            // construction rather than the stopwatch's full elapsed time.
            _lastUpdate = _stopwatch.Elapsed.TotalSeconds;

            // These checks only log. Members that need the client throw InvalidOperationException
            // later, while handlers such as OnNetworkStatusChanged and OnSceneChanged use _client
            // directly.
            if (_client == null)
            {
                logger.LogError("Neon Client not injected");
            }

            if (neonSettings == null)
            {
                logger.LogError("Neon settings asset not injected");
            }

            if (_connectedToServerSignal == null)
            {
                logger.LogError("Connected to server signal not injected");
            }

            if (_connectionFailedSignal == null)
            {
                logger.LogError("Connection failed signal not injected");
            }

            if (_disconnectedSignal == null)
            {
                logger.LogError("Disconnected signal not injected");
            }

            if (_joinedRoomSignal == null)
            {
                logger.LogError("Joined room signal not injected");
            }

            if (_leftRoomSignal == null)
            {
                logger.LogError("Left room signal not injected");
            }

            if (_entitySpawnedSignal == null)
            {
                logger.LogError("Entity spawned signal not injected");
            }

            if (_entityDespawnedSignal == null)
            {
                logger.LogError("Entity despawned signal not injected");
            }

            if (_entityFacadeRemovedSignal == null)
            {
                logger.LogError("Entity facade removed signal not injected");
            }

            if (_postEntitySpawnedSignal == null)
            {
                logger.LogError("Post entity spawned signal not injected");
            }

            if (_postFacadeSpawnedSignal == null)
            {
                logger.LogError("Post facade spawned signal not injected");
            }

            if (_preEntitySnapshotReceivedSignal == null)
            {
                logger.LogError("Pre entity snapshot received signal not injected");
            }

            if (_entitySnapshotReceivedSignal == null)
            {
                logger.LogError("Entity snapshot received signal not injected");
            }

            if (_toggleNetworkMonitorSignal != null)
            {
                _toggleNetworkMonitorSignal.Register(OnNetworkMonitorToggled);
            }
            else
            {
                _logger.LogError("Toggle Network Monitor signal failed to be installed into Neon Service");
            }

            // Copies the network simulator options from settings onto the client; the settings'
            // LatencyVariance becomes the simulator's PingJitter.
            if (client != null && neonSettings != null)
            {
                client.Simulator.Enabled = neonSettings.ClientNetworkSim.Enabled;
                client.Simulator.BaseLatency = neonSettings.ClientNetworkSim.BaseLatency;
                client.Simulator.PingJitter = neonSettings.ClientNetworkSim.LatencyVariance;
                client.Simulator.PacketLoss = neonSettings.ClientNetworkSim.PacketLoss;
                client.Simulator.PacketDuplication = neonSettings.ClientNetworkSim.PacketDuplication;

                client.LogSnapshots = neonSettings.LogSnapshots;

                if (neonSettings.EntityManifestFile == null)
                {
                    _logger.LogError("No entity manifest file assigned to Neon settings!");
                }
                else
                {
                    // The manifest file's text registers entity types with the client's entity
                    // table. The separate EntityManifestAsset supplies facade templates indexed by
                    // SpawnID.
                    client.EntityTable.LoadTypes(neonSettings.EntityManifestFile.text);
                }

                // A missing asset is only logged here, yet RegisterFacade, SpawnEntityFacade and
                // SpawnFakeEntityFacade all read EntityManifestAsset.Entities.
                if (neonSettings.EntityManifestAsset == null)
                {
                    _logger.LogError("No entity manifest asset assigned to Neon settings!");
                }
            }

            // Every client event is routed through this service, which forwards it to facades and
            // signals.
            if (_client != null)
            {
                _client.OnConnected += OnConnectedToServer;
                _client.OnConnectionFailed += OnConnectionFailed;
                _client.OnDisconnected += OnDisconnected;
                _client.OnJoinedRoom += OnJoinedRoom;
                _client.OnLeftRoom += OnLeftRoom;
                _client.OnEntitySpawned += OnEntitySpawned;
                _client.OnEntityDespawned += OnEntityDespawned;
                _client.OnPostEntitySpawned += OnPostEntitySpawned;
                _client.OnPreSnapshotReceived += OnPreSnapshotReceived;
                _client.OnEntitySnapshotReceived += OnSnapshotReceived;
                _client.OnReconnecting += OnReconnecting;
                _client.OnReconnected += OnReconnected;
            }

            if (_reloadSignal != null)
            {
                _reloadSignal.Event += OnApplicationReload;
            }
            else 
            {
                logger.LogError("Reload signal reference not found!");
            }

            // Unlike the reload signal, a missing pause signal is not logged.
            if (_pauseSignal != null)
            {
                _pauseSignal.Event += OnApplicationPaused;
            }

            if (_projectilePool == null)
            {
                logger.LogError("projectile pool reference not found!");
            }

            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged += OnSceneChanged;
            }
            else 
            {
                logger.LogError("Scene loader reference not found!");
            }

            if (_connectingToGameSignal == null)
            {
                logger.LogError($"{nameof(_connectingToGameSignal)} is null!");
            }

            if (_connectingToGameFailedSignal == null)
            {
                logger.LogError($"{nameof(_connectingToGameFailedSignal)} is null!");
            }
        }

        /// <summary>
        /// Adds the handlers that depend on property injection and on the reachability singleton,
        /// which the constructor does not touch.
        /// </summary>
        public void Initialize()
        {
            ServerShutdownSignal?.Register(OnServerShutdown);

            if (InternetReachabilityVerifier.Instance != null)
            {
                InternetReachabilityVerifier.Instance.statusChangedDelegate += OnNetworkStatusChanged;
            }
        }

        /// <summary>
        /// Detaches the client handlers, then calls Disconnect on the client without checking its
        /// status, unlike the public Disconnect. After that it unhooks the signals and the scene
        /// loader and nulls the references it no longer needs.
        /// </summary>
        public void Dispose()
        {
            if (_client != null)
            {
                _client.OnConnected -= OnConnectedToServer;
                _client.OnConnectionFailed -= OnConnectionFailed;
                _client.OnDisconnected -= OnDisconnected;
                _client.OnJoinedRoom -= OnJoinedRoom;
                _client.OnLeftRoom -= OnLeftRoom;
                _client.OnEntitySpawned -= OnEntitySpawned;
                _client.OnEntityDespawned -= OnEntityDespawned;
                _client.OnPreSnapshotReceived -= OnPreSnapshotReceived;
                _client.OnEntitySnapshotReceived -= OnSnapshotReceived;
                _client.OnReconnecting -= OnReconnecting;
                _client.OnReconnected -= OnReconnected;
                _client.Disconnect();
            }

            if (_reloadSignal != null)
            {
                _reloadSignal.Event -= OnApplicationReload;
            }

            if (_pauseSignal != null)
            {
                _pauseSignal.Event -= OnApplicationPaused;
            }

            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged -= OnSceneChanged;
            }

            if (_toggleNetworkMonitorSignal != null)
            {
                _toggleNetworkMonitorSignal.UnRegister(OnNetworkMonitorToggled);
            }

            ServerShutdownSignal?.UnRegister(OnServerShutdown);

            if (InternetReachabilityVerifier.Instance != null)
            {
                InternetReachabilityVerifier.Instance.statusChangedDelegate -= OnNetworkStatusChanged;
            }

            _gameModeFacade = null;
            _connectingToGameSignal = null;
            _connectingToGameFailedSignal = null;
            MatchmakingService = null;
        }

        /// <summary>
        /// Pass-through to the client's flag; both the getter and the setter throw when no client
        /// was injected.
        /// </summary>
        public bool ProcessSnapshots
        {
            get
            {
                if (_client == null)
                {
                    throw new InvalidOperationException("Neon client was not injected");
                }
                return _client.ProcessSnapshots;
            }
            set
            {
                if (_client == null)
                {
                    throw new InvalidOperationException("Neon client was not injected");
                }
                _client.ProcessSnapshots = value;
            }
        }

        /// <summary>
        /// Pumps queued client messages, then adds the real elapsed time to network time. For
        /// example, with _lastUpdate at 10.000 s and the stopwatch at 10.016 s, NetworkTime grows
        /// by 0.016. The delta is always measured even when there is no client.
        /// </summary>
        public void Tick()
        {
            double timeNow = _stopwatch.Elapsed.TotalSeconds;
            double delta = timeNow - _lastUpdate;
            _lastUpdate = timeNow;

            if (_client != null)
            {
                _client.PumpMessageQueue();
                _client.NetworkTime += delta;
            }
        }

        /// <summary>
        /// Returns null when the entity has no registered facade.
        /// </summary>
        public IEntityFacade GetEntityFacade(INetworkedEntity entity)
        {
            if (_spawnedFacades.ContainsKey(entity.NetworkID))
            {
                return _spawnedFacades[entity.NetworkID];
            }
            return null;
        }

        /// <summary>
        /// Returns default(T) when there is no entry; a stored facade of another type makes the
        /// cast throw InvalidCastException.
        /// </summary>
        public T GetEntityFacade<T>(INetworkedEntity entity) where T : IEntityFacade
        {
            if (_spawnedFacades.ContainsKey(entity.NetworkID))
            {
                return (T)_spawnedFacades[entity.NetworkID];
            }
            return default(T);
        }

        /// <summary>
        /// Registers an existing facade only when SpawnID indexes into the manifest's entity list,
        /// and it does not check SpawnFacades. For example, with 5 manifest entities, SpawnID 5 is
        /// silently ignored. Adding a NetworkID that is already mapped throws ArgumentException.
        /// </summary>
        public void RegisterFacade<T>(INetworkedEntity entity, T facade) where T : IEntityFacade
        {
            if ((int)entity.SpawnID < _neonSettings.EntityManifestAsset.Entities.Length)
            {
                facade.SetEntity(entity);
                _spawnedFacades.Add(entity.NetworkID, facade);
            }
        }

        public double NetworkTime
        {
            get
            {
                if (_client == null)
                {
                    throw new InvalidOperationException("Neon client was not injected");
                }
                return _client.NetworkTime;
            }
        }

        /// <summary>
        /// Every connection path ends here. Facade spawning is switched off first, so entities that
        /// arrive after connecting get no facade until SpawnFacades is set to true, at which point
        /// SpawnAllFacades catches up on them.
        /// </summary>
        private void Connect(byte[] connectToken)
        {
            if (_client == null)
            {
                throw new InvalidOperationException("Trying to connect, but Neon client was not injected");
            }

            _spawnFacades = false;
            _client.Connect(connectToken);
        }

        /// <summary>
        /// Only a Connecting or Connected client is disconnected; in any other status this does
        /// nothing.
        /// </summary>
        public void Disconnect()
        {
            if (_client == null)
            {
                throw new InvalidOperationException("Trying to disconnect, but Neon client was not injected");
            }

            if (_client.Status == ConnectionStatus.Connecting ||
                _client.Status == ConnectionStatus.Connected)
            {
                _client.Disconnect();
            }
        }

        /// <summary>
        /// Announces the game mode and map before connecting so listeners can react while the
        /// connection is in progress.
        /// </summary>
        private void ConnectToNewCustomGame(CustomGameParameters customGameParams, byte[] connectToken)
        {
            _connectingToGameSignal?.Fire((int)customGameParams.GameModeID, (int)customGameParams.MapID);
            Connect(connectToken);
        }
        
        private void ConnectToExistingRoom(SearchGameResponseData server, byte[] connectToken)
        {
            _connectingToGameSignal?.Fire(server.GameModeID, server.MapID);
            Connect(connectToken);
        }

        /// <summary>
        /// Fires the connecting signal before choosing a branch. With an override server, the token
        /// comes from the loopback service using the validated override address and the game
        /// parameters, and the callback is neither stored nor invoked. Otherwise the request goes
        /// to the API.
        /// </summary>
        public void CreateCustomGame(Region region, CustomGameParameters customGameParams, ResponseHandler<CreateGameResponse> callback)
        {
            _connectingToGameSignal?.Fire((int)customGameParams.GameModeID, (int)customGameParams.MapID);
            if (_buildSettings.ServerSettings.OverrideServer)
            {
                GetValidatedOverrideServerSettings(out string ipV4, out string ipV6, out int port);
                var token = _loopbackService.GetConnectToken(ipV4, ipV6, port, customGameParams);
                Connect(token);
            }
            else
            {
                // A repeated call before the response arrives is only logged, and the older
                // callback is then overwritten.
                if (_createCustomGameCallback != null)
                {
                    _logger.LogError(
                        $"{nameof(CreateCustomGame)} Called while a callback was already set. Ensure it's not being called multiple times before the initial one responds");
                }
                //Store the callback after if were about to connect to a custom game using the api
                _createCustomGameCallback = callback;
                _customGameParams = customGameParams;
                // On success, OnCreateCustomGameResponse connects through ConnectToNewCustomGame,
                // which fires the connecting signal again with the stored parameters.
                _apiService.CreateCustomGame(region, customGameParams.GameModeID, customGameParams.MapID, customGameParams.MaxPlayerCount, customGameParams.IsPrivate, customGameParams.AllowSpectators, OnCreateCustomGameResponse);
            }
        }

        /// <summary>
        /// Overwrites any pending join callback without logging; OnGameServerRequestResponse
        /// connects on success and then invokes the callback.
        /// </summary>
        public void ConnectWithRoomID(int roomID, ResponseHandler<JoinGameResponse> callback)
        {
            _requestGameServerCallback = callback;
            _apiService.JoinGame(roomID, OnGameServerRequestResponse);
        }

        public void ConnectWithRoomCode(string roomCode, ResponseHandler<JoinGameResponse> callback)
        {
            _requestGameServerCallback = callback;
            _apiService.JoinGame(roomCode, OnGameServerRequestResponse);
        }

        /// <summary>
        /// Passes Connect to the matchmaking service as the method it calls when a game is found.
        /// </summary>
        public void ConnectViaMatchmaking(Region region)
        {
            MatchmakingService.SearchGame(region, Connect);
        }

        /// <summary>
        /// With an override server, playlistID and the callback go unused. A token without game
        /// parameters is built locally, and the requesting signal fires before connecting. The API
        /// branch looks up the playlist and always asks for Region.NA.
        /// </summary>
        public void QuickMatchConnect(int playlistID, ResponseHandler<JoinGameResponse> callback)
        {
            if (_buildSettings.ServerSettings.OverrideServer)
            {
                GetValidatedOverrideServerSettings(out string ipV4, out string ipV6, out int port);
                var token = _loopbackService.GetConnectToken(ipV4, ipV6, port);
                _logger.Log("Connecting to server: {0}:{1}", ipV4, port);
                _requestingGameSignal?.Fire();
                Connect(token);
            }
            else
            {
                if (_requestGameServerCallback != null)
                {
                    _logger.LogError(
                        $"{nameof(QuickMatchConnect)} Called while a callback was already set. Ensure it's not being called multiple times before the initial one responds");
                }
                _requestGameServerCallback = callback;
                _apiService.RequestGameServer(_dataService.GetPlaylist(playlistID), Region.NA, OnGameServerRequestResponse);
            }
        }

        /// <summary>
        /// Starts the loopback service with a null argument and connects with a token requested
        /// with false. The address in the log message is a fixed string and is not read from the
        /// service.
        /// </summary>
        public void ConnectToLoopback()
        {
            _requestingGameSignal?.Fire();
            _loopbackService.Start(null);
            Connect(_loopbackService.GetConnectToken(false));
            _logger.Log("Connecting to server: 127.0.0.1:9001 on Loopback");
        }

        /// <summary>
        /// Unlike ConnectToLoopback, this passes a playlist fetched by ID and true to both Start
        /// and GetConnectToken.
        /// </summary>
        public void ConnectToFTUELoopback()
        {
            var playlist = _dataService.GetPlaylist(7);
            _requestingGameSignal?.Fire();
            _loopbackService.Start(playlist, true);
            Connect(_loopbackService.GetConnectToken(true));
            _logger.Log("Connecting to FTUE on loopback");
        }

        /// <summary>
        /// The returned writer is meant to be filled by the caller and handed back to EndMessage
        /// with the channel to send on; both calls throw without a client.
        /// </summary>
        public DataWriter BeginMessage(ushort messageID)
        {
            if (_client == null)
            {
                throw new InvalidOperationException("Trying to begin message, but Neon client was not injected");
            }
            return _client.BeginMessage(messageID);
        }

        public void EndMessage(DataWriter writer, QoSChannel qosChannel)
        {
            if (_client == null)
            {
                throw new InvalidOperationException("Trying to end message, but Neon client was not injected");
            }
            _client.EndMessage(writer, qosChannel);
        }

        /// <summary>
        /// Thin pass-through to the client's listener registry; RemoveMessageListener mirrors it.
        /// </summary>
        public void AddMessageListener(ushort messageType, GameClientMessageHandler messageHandler)
        {
            if (_client == null)
            {
                throw new InvalidOperationException("Trying to add a message listener, but the Neon client was not injected");
            }
            _client.AddMessageListener(messageType, messageHandler);
        }

        public void RemoveMessageListener(ushort messageType, GameClientMessageHandler messageHandler)
        {
            if (_client == null)
            {
                throw new InvalidOperationException("Trying to remove a message listener, but the Neon client was not injected");
            }
            _client.RemoveMessageListener(messageType, messageHandler);
        }

        /// <summary>
        /// Fires the removal signal first, while listeners can still find the facade through the
        /// map, then lets the facade handle its despawn and finally drops the entry. An unknown ID
        /// only logs a warning.
        /// </summary>
        public void DespawnFacade(INetworkedEntity entity)
        {
            if (_spawnedFacades.ContainsKey(entity.NetworkID))
            {
                IEntityFacade facade = _spawnedFacades[entity.NetworkID];
                _entityFacadeRemovedSignal?.Fire(entity);
                facade.OnEntityDespawned();
                _spawnedFacades.Remove(entity.NetworkID);
            }
            else
            {
                _logger.LogWarning("SPAWNED FACADE WILL NOT BE DESPAWN NETWORK ID {0}", entity.NetworkID);
            }
        }

        /// <summary>
        /// Unlike DespawnFacade, this removes the map entry and fires the signal without calling
        /// the facade's OnEntityDespawned, and it ignores unknown IDs silently.
        /// </summary>
        public void UnregisterFacade(INetworkedEntity entity)
        {
            if (_spawnedFacades.ContainsKey(entity.NetworkID))
            {
                _entityFacadeRemovedSignal?.Fire(entity);
                _spawnedFacades.Remove(entity.NetworkID);
            }
        }

        /// <summary>
        /// An address counts only if it parses and is of the IPv4 family, so "::1" parses but fails
        /// here; IsValidIPV6 applies the mirror-image rule.
        /// </summary>
        static bool IsValidIPV4(string ipString)
        {
            return !string.IsNullOrEmpty(ipString) && IPAddress.TryParse(ipString, out IPAddress address)
                                                   && address.AddressFamily == AddressFamily.InterNetwork;
        }

        static bool IsValidIPV6(string ipString)
        {
            return !string.IsNullOrEmpty(ipString) && IPAddress.TryParse(ipString, out IPAddress address)
                                                   && address.AddressFamily == AddressFamily.InterNetworkV6;
        }

        /// <summary>
        /// Falls back to loopback addresses only when both addresses are invalid. If only one is
        /// valid, the invalid string is passed on unchanged; for example, an IPv4 of "" with an
        /// IPv6 of "fe80::1" keeps the empty IPv4.
        /// </summary>
        void GetValidatedOverrideServerSettings(out string ipV4, out string ipV6, out int port)
        {
            RealTimeServerSettings overrideSettings = _buildSettings.ServerSettings;
            ipV4 = overrideSettings.ServerIPv4;
            bool hasValidIpv4 = IsValidIPV4(ipV4);
            
            ipV6 = overrideSettings.ServerIPV6;
            bool hasValidIpv6 = IsValidIPV6(ipV6);
      
            port = overrideSettings.ServerPort;

            if (!hasValidIpv4 && !hasValidIpv6)
            {
                _logger.LogError("Overriding server with no valid IPv4 or IPv6 address! Defaulting IPv4 to 127.0.0.1 and IPv6 to ::1");
                ipV4 = "127.0.0.1";
                ipV6 = "::1";
            }

            // Valid ports are 1 to 65535, so a port of 0 or 70000 becomes 9001.
            if (port <= 0 || port > 65535)
            {
                _logger.LogError("Overriding server with no valid port! Defaulting port to 9001");
                port = 9001;
            }
        }

        /// <summary>
        /// Creates facades for client entities that do not yet have one. SpawnEntityFacade returns
        /// null when SpawnID is outside the manifest, there is no template, or the template lacks
        /// an IEntityFacade, and such entities get no callback or signal.
        /// </summary>
        private void SpawnAllFacades()
        {
            for (int i = 0; i < _client.NetworkedEntities.Count; ++i)
            {
                INetworkedEntity entity = _client.NetworkedEntities[i];
                if (_spawnedFacades.ContainsKey(entity.NetworkID))
                {
                    continue;
                }

                IEntityFacade facade = SpawnEntityFacade(entity);

                if (facade != null)
                {
                    facade.OnEntitySpawned();
                    if (_postFacadeSpawnedSignal != null)
                    {
                        _postFacadeSpawnedSignal.Fire(entity);
                    }
                }
            }
        }

        /// <summary>
        /// Collects keys first and removes them afterwards, because removing from a Dictionary
        /// while enumerating it throws InvalidOperationException. Only map entries are dropped; no
        /// despawn callbacks or signals fire.
        /// </summary>
        private void ClearObjects()
        {
            if (_projectilePool != null)
            {
                _projectilePool.Clear();
            }
            if (_spawnedFacades != null)
            {
                List<NetworkEntityID> toBeRemoved = new List<NetworkEntityID>();
                //Check to see if it is a gamemode facade
                foreach (KeyValuePair<NetworkEntityID, IEntityFacade> item in _spawnedFacades)
                {
                    //if not, remove
                    if (!(item.Value is GameModeFacade))
                    {
                        toBeRemoved.Add(item.Key);
                    }
                }
                for (int i = 0, len = toBeRemoved.Count; i < len; i++)
                {
                    _spawnedFacades.Remove(toBeRemoved[i]);
                }
            }
        }

        private void OnNetworkStatusChanged(InternetReachabilityVerifier.Status newStatus)
        {
            // Acts when there is no FTUE instance or it is inactive, since a null Instance makes
            // the comparison true. Every status change suspends the client, and any status other
            // than Offline resumes it straight away.
            if (FTUEService.Instance?.IsActive != true)
            {
                _logger.LogWarning($"Detected network status change to {newStatus}");
                _client.SuspendClient();
                
                if (newStatus != InternetReachabilityVerifier.Status.Offline)
                {
                    _client.ResumeClient();
                }
            }
        }

        private void OnServerShutdown(bool userTriggered)
        {
            _logger.LogWarning($"Detected server shutdown. User triggered: {userTriggered} Client exists: {_client != null}");
            // Only a shutdown the user did not trigger disconnects the client, and only while it
            // is Connecting or Connected.
            if (_client != null && !userTriggered)
            {
                if (_client.Status == ConnectionStatus.Connecting ||
                    _client.Status == ConnectionStatus.Connected)
                {
                    _client.Disconnect();
                }
            }
        }

        private void OnApplicationPaused(bool paused)
        {
            if (_client != null)
            {
                if (paused)
                {
                    _client.SuspendClient();
                }
                else
                {
                    _client.ResumeClient();
                }

                // On resume, resetting _lastUpdate keeps the pause out of the next tick. For
                // example, after a 30 s pause the next delta would otherwise be about 30 s added
                // to NetworkTime in one step.
                if (!paused)
                {
                    _lastUpdate = _stopwatch.Elapsed.TotalSeconds;
                    _client.UpdateNetworkTime();
                }
            }
        }

        /// <summary>
        /// This and the following handlers through OnLeftRoom relay client events unchanged to
        /// their signals; a missing signal is skipped through ?.
        /// </summary>
        private void OnConnectedToServer()
        {
            _connectedToServerSignal?.Fire();
        }

        private void OnConnectionFailed(ConnectionStatus status, string message)
        {
            _logger.LogError("Failed to connect to game server: " + status.ToString() + ": " + message);
            _connectionFailedSignal?.Fire(status, message);
        }

        private void OnDisconnected(ConnectionStatus status, string message)
        {
            _disconnectedSignal?.Fire(status, message);
        }

        private void OnReconnecting()
        {
            _reconnectingSignal?.Fire();
        }

        private void OnReconnected()
        {
            _reconnectedSignal?.Fire();
        }

        private void OnJoinedRoom(DataReader.ReaderState readerState, DataReader reader)
        {
            _joinedRoomSignal?.Fire(readerState, reader);
        }

        private void OnLeftRoom()
        {
            _leftRoomSignal?.Fire();
        }

        /// <summary>
        /// Checks the template's IEntityFacade before instantiating, so no object is created that
        /// cannot act as a facade. The new facade is added to the map, but its OnEntitySpawned is
        /// left to OnPostEntitySpawned or SpawnAllFacades.
        /// </summary>
        private IEntityFacade SpawnEntityFacade(INetworkedEntity entity)
        {
            IEntityFacade facade = null;
            if (_spawnFacades && (int)entity.SpawnID < _neonSettings.EntityManifestAsset.Entities.Length)
            {
                GameObject template = _neonSettings.EntityManifestAsset.Entities[entity.SpawnID].Facade;
                if (template != null && template.GetComponent<IEntityFacade>() != null)
                {
                    GameObject obj = GameObject.Instantiate(template);
                    facade = obj.GetComponent<IEntityFacade>();
                    facade.SetEntity(entity);
                    _spawnedFacades.Add(entity.NetworkID, facade);
                }
            }
            return facade;
        }

        /// <summary>
        /// Same template lookup as SpawnEntityFacade, but the facade is not put in the map, so
        /// snapshot and despawn events never reach it and the caller owns it.
        /// </summary>
        public IEntityFacade SpawnFakeEntityFacade(INetworkedEntity entity)
        {
            IEntityFacade facade = null;
            if (_spawnFacades && (int)entity.SpawnID < _neonSettings.EntityManifestAsset.Entities.Length)
            {
                GameObject template = _neonSettings.EntityManifestAsset.Entities[entity.SpawnID].Facade;
                if (template != null && template.GetComponent<IEntityFacade>() != null)
                {

                    GameObject obj = GameObject.Instantiate(template);
                    facade = obj.GetComponent<IEntityFacade>();
                    facade.SetEntity(entity);
                }
            }
            return facade;
        }

        private void OnEntitySpawned(INetworkedEntity entity)
        {
            // Special case for the game mode
            if (entity is IGameMode)
            {
                RegisterFacade(entity, _gameModeFacade);
            }

            IEntityFacade facade = SpawnEntityFacade(entity);

            _entitySpawnedSignal?.Fire(entity);
        }

        /// <summary>
        /// Runs after the spawn step. It fires the post-entity signal first, then makes sure the
        /// entity has a facade, and finally gives the facade its spawn callback.
        /// </summary>
        public void OnPostEntitySpawned(INetworkedEntity entity)
        {
            ProjectileEntity projectileEntity = entity as ProjectileEntity;//Casting ahead of time to make sure we dont have to accidentally assign twice
            IEntityFacade facade = null;
            _postEntitySpawnedSignal?.Fire(entity);

            if (!_spawnedFacades.TryGetValue(entity.NetworkID, out facade))
            {
                // Special case for projectiles. These need to be pooled, so create a pool with this prefab
                // if one doesn't already exist, then spawn a new instance from the pool
                if (projectileEntity != null && projectileEntity.VisualID > 0)
                {
                    _projectilePool.AddProjectileEntity(entity);
                    ProjectileFacade projectileFacade = _projectilePool.Spawn(entity);
                    if (projectileFacade != null)
                    {
                        projectileFacade.SetEntity(entity);
                        _spawnedFacades.Add(entity.NetworkID, projectileFacade);
                        facade = projectileFacade;
                    }
                }
            }
            else
            {
                // A projectile that already has a facade gets the reassignment hook and the
                // post-facade signal, and returns without calling OnEntitySpawned a second time.
                if (projectileEntity != null)
                {
                    ProjectileFacade projectileFacade = facade as ProjectileFacade;
                    projectileFacade.OnPostReassignedProjectile();

                    _postFacadeSpawnedSignal?.Fire(entity);
                    return;
                }
            }

            // Facade can still be null if no visual is defined (headless server)
            if (facade != null)
            {
                facade.OnEntitySpawned();
                _postFacadeSpawnedSignal?.Fire(entity);
            }
        }

        /// <summary>
        /// Pooled projectile visual outside the facade map. The post-entity signal fires even when
        /// the entity is null or no facade was spawned.
        /// </summary>
        public ProjectileFacade SpawnFakeProjectile(ProjectileEntity entity)
        {
            ProjectileFacade facade = null;
            if (entity != null && entity.VisualID > 0)
            {
                _projectilePool.AddProjectileEntity(entity);
                facade = _projectilePool.Spawn(entity);
                if (facade != null)
                {
                    facade.SetEntity(entity);
                    facade.OnEntitySpawned();
                }
            }

            _postEntitySpawnedSignal?.Fire(entity);
            return facade;
        }

        /// <summary>
        /// Order matters: listeners see the removal signal while the facade is still mapped, then
        /// the facade runs its despawn. The entry is checked again because the callback may already
        /// have removed it, for example through UnregisterFacade. The despawn signal fires with or
        /// without a facade.
        /// </summary>
        private void OnEntityDespawned(INetworkedEntity entity)
        {
            NetworkEntityID id = entity.NetworkID;

            IEntityFacade facade = null;
            if (_spawnedFacades.TryGetValue(id, out facade))
            {
                _entityFacadeRemovedSignal?.Fire(entity);
                facade.OnEntityDespawned();
                
                if (_spawnedFacades.ContainsKey(id))
                {
                    _spawnedFacades.Remove(id);
                }
            }

            _entityDespawnedSignal?.Fire(entity);
        }

        /// <summary>
        /// Snapshot events for entities without a facade are dropped, and their signals never fire;
        /// OnSnapshotReceived follows the same rule.
        /// </summary>
        private void OnPreSnapshotReceived(INetworkedEntity entity, ISerializable prevState, ISerializable newState)
        {
            IEntityFacade facade = null;
            if (_spawnedFacades.TryGetValue(entity.NetworkID, out facade))
            {
                facade.OnPreSnapshotReceived(prevState, newState);
                _preEntitySnapshotReceivedSignal?.Fire(entity, prevState, newState);
            }
        }

        private void OnSnapshotReceived(INetworkedEntity entity)
        {
            IEntityFacade facade = null;
            if (_spawnedFacades.TryGetValue(entity.NetworkID, out facade))
            {
                facade.OnSnapshotReceived();
                _entitySnapshotReceivedSignal?.Fire(entity);
            }
        }

        /// <summary>
        /// Disconnect throws when no client was injected, in which case ClearObjects does not run.
        /// </summary>
        private void OnApplicationReload(SceneLocation location)
        {
            Disconnect();
            ClearObjects();
        }

        /// <summary>
        /// Facades are cleared only when leaving the gameplay scene, but network time is refreshed
        /// on every scene change.
        /// </summary>
        private void OnSceneChanged(string oldScene, string newScene)
        {
            if (oldScene == SceneNames.Gameplay)
            {
                ClearObjects();
            }
            _client.UpdateNetworkTime();
        }

        private void OnNetworkMonitorToggled(bool enabled)
        {
            if (_client != null)
            {
                _client.MonitorTraffic = enabled;
            }
        }

        /// <summary>
        /// On success the base64 token is decoded and used to connect; a malformed token makes
        /// FromBase64String throw FormatException before the callback runs. The callback gets the
        /// response whether or not it succeeded, and is then cleared.
        /// </summary>
        private void OnGameServerRequestResponse(JoinGameResponse response)
        {

            if (response.Success)
            {
                var connectTokenBytes = Convert.FromBase64String(response.ConnectToken);
                Connect(connectTokenBytes);
            }

            _requestGameServerCallback?.Invoke(response);
            _requestGameServerCallback = null;
        }

        /// <summary>
        /// On failure only the connecting-failed signal fires; the callback receives the response
        /// in both cases and is then cleared.
        /// </summary>
        private void OnCreateCustomGameResponse(CreateGameResponse response)
        {
            if (response.Success)
            {
                _logger.Log("Got create custom game connect token: {0}", response.ResponseData);
                var connectTokenBytes = Convert.FromBase64String(response.ResponseData);
                ConnectToNewCustomGame(_customGameParams, connectTokenBytes);
            }
            else
            {
                _connectingToGameFailedSignal?.Fire();
            }
            _createCustomGameCallback?.Invoke(response);
            _createCustomGameCallback = null;
        }
    }
}
