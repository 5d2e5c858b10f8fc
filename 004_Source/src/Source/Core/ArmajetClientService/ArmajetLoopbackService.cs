using System;
using System.Net;
using Neon.Core.Entities;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Tickers;
using SYBEVAN.Dispatching;
using SYBEVAN.Logging;
using Source.Core.Caches;
using NeonUnityClient;
using Source.Core.WebServices;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.NeonService;
using Source.Game.UI.Menus.Settings;
using NeonUnityClient.Debugging;
using NetcodeIO.NET;
using Source.Core.Connectivity;
using System.Text;
using NetcodeIO.NET.Utils.IO;
using Source.Core.WebServices.Data;
using NorviRio.Server;

namespace Source.Core.ArmajetClientService
{
    public class ArmajetLoopbackService : IArmajetLoopbackService, IEarlyDisposable, IGizmoTicker
    {
        /// <summary>
        /// Tick rate passed to every server that the Start overloads create.
        /// </summary>
        const int LOOPBACK_TICKRATE = 30;
        /// <summary>
        /// A non-null _server is the only running flag: IsRunning, Stop, OnDrawGizmos, the pause
        /// and reload handlers and the room-based GetConnectToken all branch on it.
        /// </summary>
        ArmajetServer _server;

        CallbackDispatcher _callbackDispatcher;

        /// <summary>
        /// Listen address and port are null and -1 after construction and are set only by a Start
        /// overload that gets past its running check; Stop does not reset them.
        /// </summary>
        string _listenAddressv4;
        string _listenAddressv6;
        int _listenPort;
        /// <summary>
        /// Read only by GetServerEndpoints, to pick which address family goes first in a connect
        /// token; it is set from outside through ClientIP.
        /// </summary>
        string _clientIP;

        NeonSettings _neonSettings;
        BuildSettings _buildSettings;
        IAPIService _apiService;
        IDataService _dataService;
        IStorageService _storageService;
        IPlayerCache _playerCache;
        ISBMLog _logger;

        /// <summary>
        /// Built from the protocol ID and loopback private key, the same two values that every
        /// Start overload passes to the server.
        /// </summary>
        TokenFactory _tokenFactory;

        LoopbackServerShutdownSignal _serverShutdownSignal;
        ApplicationReloadSignal _reloadSignal;
        ApplicationPausedSignal _pauseSignal;

        UserSettingsData _userSettingsData;

        /// <summary>
        /// The API service is constructed here from the injected pieces rather than injected
        /// itself. A missing dependency is only logged, and construction carries on.
        /// </summary>
        public ArmajetLoopbackService(CallbackDispatcher callbackDispatcher,
            GameCache gameCache,
            APISettings apiSettings,
            IDataService dataService,
            IPlayerCache playerCache,
            BuildSettings buildSettings,
            NeonSettings neonSettings,
            IStorageService storageService,
            ISBMLog logger,
            LoopbackServerShutdownSignal serverShutdownSignal,
            ApplicationReloadSignal reloadSignal,
            ApplicationPausedSignal pauseSignal,
            UserSettingsData userSettingsData)
        {
            _apiService = new APIService(logger, storageService, gameCache, dataService, apiSettings, callbackDispatcher);

            _callbackDispatcher = callbackDispatcher;
            _playerCache = playerCache;
            _buildSettings = buildSettings;
            _neonSettings = neonSettings;
            _dataService = dataService;
            _storageService = storageService;
            _logger = logger;
            _reloadSignal = reloadSignal;
            _pauseSignal = pauseSignal;
            _userSettingsData = userSettingsData;

            _serverShutdownSignal = serverShutdownSignal;

            if (_playerCache == null)
            {
                _logger.LogError("Player cache not injected");
            }

            if (_neonSettings == null)
            {
                _logger.LogError("Neon settings not injected");
            }

            if (_dataService == null)
            {
                _logger.LogError("Data service not injected");
            }

            if (_storageService == null)
            {
                _logger.LogError("Resource loader not injected");
            }

            _tokenFactory = new TokenFactory(_neonSettings.ProtocolID, _neonSettings.LoopbackPrivateKey);

            _listenAddressv4 = null;
            _listenPort = -1;

            // A running server is stopped on reload and suspended or resumed with the application;
            // EarlyDispose removes the reload subscription again.
            if (_reloadSignal != null)
            {
                _reloadSignal.Event += OnApplicationReload;
            }
            else
            {
                _logger.LogError("Application reload signal");
            }

            _pauseSignal.Event += OnApplicationPaused;
        }
        
        public string ListenAddress
        {
            get { return _listenAddressv4; }
        }

        public int ListenPort
        {
            get { return _listenPort; }
        }

        public string ClientIP 
        { 
            get
            {
                return _clientIP;
            }
            set
            {
                _clientIP = value;
            }
        }

        public bool IsRunning
        {
            get { return _server != null; }
        }

        /// <summary>
        /// The check avoids Stop's error log when no server exists; the reload handler is detached
        /// either way.
        /// </summary>
        public void EarlyDispose()
        {
            if (_server != null)
            {
                Stop();
            }

            if (_reloadSignal != null)
            {
                _reloadSignal.Event -= OnApplicationReload;
            }
        }
        
        /// <summary>
        /// Refuses to replace a running server: a second call logs an error and leaves the existing
        /// one untouched. Offline mode comes from the user settings.
        /// </summary>
        public void Start()
        {
            if (_server != null)
            {
                _logger.LogError("Tried to start an instance of loopback server while one is already running");
                return;
            }

            _server = new ArmajetServer(
                1,
                LOOPBACK_TICKRATE,
                _apiService,
                _dataService,
                _userSettingsData.OfflineMode,
                "NA",
                _buildSettings.APISettings.GameVersion,
                _neonSettings.EntityManifestFile.text,
                _neonSettings.ProtocolID,
                _neonSettings.LoopbackPrivateKey,
                "127.0.0.1",
                string.Empty,
                0,
                0,
                null,
                null,
                0,
                _storageService,
                _callbackDispatcher,
                _logger, new UnityDebugDrawer(),
                null);

            // The port is read back from the server after it has started, not taken from a
            // constructor argument.
            _server.Start(false);

            _listenAddressv4 = "127.0.0.1";
            _listenAddressv6 = "::1";
            _listenPort = _server.Server.Port;

            // Latency, jitter, loss and duplication for the server's simulator are copied from the
            // client network simulation settings once the server is running.
            if (_neonSettings != null)
            {
                _server.Server.Simulator.Enabled = _neonSettings.ClientNetworkSim.Enabled;
                _server.Server.Simulator.BaseLatency = _neonSettings.ClientNetworkSim.BaseLatency;
                _server.Server.Simulator.PingJitter = _neonSettings.ClientNetworkSim.LatencyVariance;
                _server.Server.Simulator.PacketLoss = _neonSettings.ClientNetworkSim.PacketLoss;
                _server.Server.Simulator.PacketDuplication = _neonSettings.ClientNetworkSim.PacketDuplication;
            }
        }

        /// <summary>
        /// Like Start() but can force offline mode and replace the playlists. forceOfflineMode can
        /// only add offline mode; it cannot switch off the user setting.
        /// </summary>
        public void Start(Playlist playlistOverride, bool forceOfflineMode = false)
        {
            if (_server != null)
            {
                _logger.LogError("Tried to start an instance of loopback server while one is already running");
                return;
            }

            _server = new ArmajetServer(
                1,
                LOOPBACK_TICKRATE,
                _apiService,
                _dataService,
                forceOfflineMode || _userSettingsData.OfflineMode,
                "NA",
                _buildSettings.APISettings.GameVersion,
                _neonSettings.EntityManifestFile.text,
                _neonSettings.ProtocolID,
                _neonSettings.LoopbackPrivateKey,
                "127.0.0.1",
                string.Empty,
                0,
                0,
                null,
                null,
                0,
                _storageService,
                _callbackDispatcher,
                _logger, 
                new UnityDebugDrawer(),
                null);

            // Subscribed before Start, so a stop raised by the server reaches OnServerStopped;
            // Stop removes the handler.
            _server.Server.Server.OnServerStopped += OnServerStopped;

            // The playlists are replaced before Start, so the server begins with only the
            // override; a null override keeps the server's own list.
            if (playlistOverride != null)
            {
                _server.Playlists.Clear();
                _server.Playlists.Add(playlistOverride);
            }

            _server.Start(false);

            _listenAddressv4 = "127.0.0.1";
            _listenAddressv6 = "::1";
            _listenPort = _server.Server.Port;

            if (_neonSettings != null)
            {
                _server.Server.Simulator.Enabled = _neonSettings.ClientNetworkSim.Enabled;
                _server.Server.Simulator.BaseLatency = _neonSettings.ClientNetworkSim.BaseLatency;
                _server.Server.Simulator.PingJitter = _neonSettings.ClientNetworkSim.LatencyVariance;
                _server.Server.Simulator.PacketLoss = _neonSettings.ClientNetworkSim.PacketLoss;
                _server.Server.Simulator.PacketDuplication = _neonSettings.ClientNetworkSim.PacketDuplication;
            }
        }

        /// <summary>
        /// Binds to caller-supplied IPv4 and IPv6 addresses and port instead of loopback, and
        /// passes 128 where the other overloads pass 1 as the first argument. The listen fields
        /// then hold these addresses, so the room-based GetConnectToken targets them.
        /// </summary>
        public void Start(string addressv4, string addressv6, int port)
        {
            if (_server != null)
            {
                _logger.LogError("Tried to start an instance of loopback server while one is already running");
                return;
            }

            _server = new ArmajetServer(
                128,
                LOOPBACK_TICKRATE,
                _apiService,
                _dataService,
                _userSettingsData.OfflineMode,
                "NA",
                _buildSettings.APISettings.GameVersion,
                _neonSettings.EntityManifestFile.text,
                _neonSettings.ProtocolID,
                _neonSettings.LoopbackPrivateKey,
                addressv4,
                addressv6,
                port,
                0,
                null,
                null,
                0,
                _storageService,
                _callbackDispatcher,
                _logger,
                new UnityDebugDrawer(),
                null);

            _server.Start(false);

            _listenAddressv4 = addressv4;
            _listenAddressv6 = addressv6;
            _listenPort = _server.Server.Port;

            if (_neonSettings != null)
            {
                _server.Server.Simulator.Enabled = _neonSettings.ClientNetworkSim.Enabled;
                _server.Server.Simulator.BaseLatency = _neonSettings.ClientNetworkSim.BaseLatency;
                _server.Server.Simulator.PingJitter = _neonSettings.ClientNetworkSim.LatencyVariance;
                _server.Server.Simulator.PacketLoss = _neonSettings.ClientNetworkSim.PacketLoss;
                _server.Server.Simulator.PacketDuplication = _neonSettings.ClientNetworkSim.PacketDuplication;
            }
        }

        /// <summary>
        /// Order matters: the server is stopped, its stopped handler detached, and only then is
        /// _server cleared, which makes IsRunning false and lets a Start overload run again.
        /// </summary>
        public void Stop()
        {
            if (_server == null)
            {
                _logger.LogError("Tried to stop the loopback server, but there isn't one running");
                return;
            }
            _logger.Log("Shut down loopback server");

            _server.Stop();

            _server.Server.Server.OnServerStopped -= OnServerStopped;
            _server = null;
        }

        /// <summary>
        /// Draws the server's debug display only while a server exists and the overlay setting is
        /// on.
        /// </summary>
        public void OnDrawGizmos()
        {
            if ((_server == null) || (_neonSettings.DrawLoopbackServerDebugOverlay==false))
            {
                return;
            }

            _server.Server.DrawDebugDisplay();
        }
        
        IPEndPoint[] GetServerEndpoints(string addressV4, string addressV6, int port)
        {
            IPEndPoint[] serverEndpoints;

            if( !string.IsNullOrEmpty(addressV6) )
            {
                var clientAddressIsV6 = false;

                // TryParse overwrites the initial Any and leaves null on failure;
                // clientAddressIsV6 then stays false, so IPv4 is listed first.
                var clientAddressAsIP = System.Net.IPAddress.Any;
                var clientAddressParsed = IPAddress.TryParse( ClientIP, out clientAddressAsIP );
                if( clientAddressParsed )
                {
                    clientAddressIsV6 = (clientAddressAsIP.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6);
                }

                //Order IPs by client preference.
                if( clientAddressIsV6 )
                {
                    serverEndpoints = new IPEndPoint[]{
                        new IPEndPoint( IPAddress.Parse( addressV6 ), port ),
                        new IPEndPoint( IPAddress.Parse( addressV4 ), port )
                    };
                }
                else
                {
                    serverEndpoints = new IPEndPoint[]{
                        new IPEndPoint( IPAddress.Parse( addressV4 ), port ),
                        new IPEndPoint( IPAddress.Parse( addressV6 ), port )
                    };
                }
            }
            else
            {
                serverEndpoints = new IPEndPoint[]{
                    new IPEndPoint( IPAddress.Parse( addressV4 ), port )
                };
            }

            return serverEndpoints;
        }

        /// <summary>
        /// Targets the running server's recorded addresses and port and returns null instead of
        /// throwing when no server runs. Offline applies if either the argument or the user setting
        /// asks for it, and -1 is passed as the timeout.
        /// </summary>
        public byte[] GetConnectToken(bool offline, int roomID = -1)
        {
            if (_server == null)
            {
                _logger.LogError("Tried to generate a connect token for the loopback server, but there isn't one running");
                return null;
            }
           
            // The server runs offline in offline mode too (see Start), so its token is offline then.
            return GetConnectToken(_listenAddressv4, _listenAddressv6, offline || _userSettingsData.OfflineMode, _listenPort, -1, roomID);
        }

        /// <summary>
        /// Offline mode here comes only from the user settings.
        /// </summary>
        public byte[] GetConnectToken(string addressv4, string addressv6, int port, int timeout = 10, int roomID = -1)
        {
            return GetConnectToken(addressv4, addressv6, _userSettingsData.OfflineMode, port, timeout, roomID);
        }

        /// <summary>
        /// Throws unless the cached profile has a positive user ID, which becomes the client ID. In
        /// offline mode an empty string replaces the user token, so the token length written is 0
        /// and no token bytes follow.
        /// </summary>
        public byte[] GetConnectToken(string addressv4, string addressv6, bool offline, int port, int timeout = 10, int roomID = -1)
        {
            if(_playerCache.UserData.Profile.UserID <= 0)
            {
                throw new InvalidOperationException("User not authenticated, cannot generate connect token");
            }

            var clientId = _playerCache.UserData.Profile.UserID;

            // Add user-data to the payload
            var userData = new byte[256];

            var token = offline ? string.Empty : _playerCache.UserToken;

            // Write ID
            using (var writer = ByteArrayReaderWriter.Get(userData))
            {
                // The payload is written in this order: client ID, token byte length as an int,
                // token bytes, a ushort fixed at 0, then room ID; everything must fit in the
                // 256-byte buffer, and the unwritten rest stays zero.
                writer.Write(clientId);

                var tokenBytes = Encoding.UTF8.GetBytes(token);

                writer.Write(tokenBytes.Length);
                writer.Write(tokenBytes);
                writer.Write((ushort)0); // GameMode Preference
                writer.Write(roomID);
            }

            var serverEndpoints = GetServerEndpoints(addressv4, addressv6, port);

            // The client ID is cast to ulong and passed twice, along with the endpoints, timeout
            // and payload.
            return _tokenFactory.GenerateConnectToken(serverEndpoints, -1, timeout, (ulong)clientId, (ulong)clientId, userData);
        }

        /// <summary>
        /// Has no offline option, so the cached user token is always written; the user check and
        /// endpoint building match the room-based overload.
        /// </summary>
        public byte[] GetConnectToken(string addressV4, string addressV6, int port, CustomGameParameters customGameParams, int timeout = 10)
        {
            if(_playerCache.UserData.Profile.UserID <= 0)
            {
                throw new InvalidOperationException("User not authenticated, cannot generate connect token");
            }

            var clientId = _playerCache.UserData.Profile.UserID;
            var tokenStr = _playerCache.UserToken;

            // Add user-data to the payload
            var userData = new byte[256];

            // Write ID
            using (var writer = ByteArrayReaderWriter.Get(userData))
            {
                writer.Write(clientId);

                var tokenBytes = Encoding.UTF8.GetBytes(tokenStr);

                writer.Write(tokenBytes.Length);
                writer.Write(tokenBytes);

                // The prefix matches the room-based payload field for field; only the room value
                // and the trailing custom-game fields differ.
                writer.Write((ushort)0);
                writer.Write(-2); // RoomID: -2 for custom game

                // Custom game params
                writer.Write(customGameParams.GameModeID);
                writer.Write(customGameParams.MapID);
                writer.Write(customGameParams.MaxPlayerCount);
                // Each flag is written as one byte, 1 for true and 0 for false.
                writer.Write((byte)(customGameParams.IsPrivate ? 1 : 0));
                writer.Write((byte)(customGameParams.AllowSpectators ? 1 : 0));
            }

            var serverEndpoints = GetServerEndpoints(addressV4, addressV6, port);

            return _tokenFactory.GenerateConnectToken(serverEndpoints, -1, timeout, (ulong)clientId, (ulong)clientId, userData);
        }

        /// <summary>
        /// Any reload stops a running server, whatever the scene location.
        /// </summary>
        void OnApplicationReload(SceneLocation location)
        {
            if (_server != null)
            {
                Stop();
            }
        }

        /// <summary>
        /// On pause every room is flagged and then the server is suspended; on unpause the rooms
        /// are unflagged before Resume is tried. If Resume fails, the shutdown signal fires with
        /// false and the server is stopped.
        /// </summary>
        void OnApplicationPaused(bool isPaused)
        {
            if (_server == null)
            {
                return;
            }

            for (int i = 0; i < _server.Server.Rooms.Count; ++i)
            {
                _server.Server.Rooms[i].IsPaused = isPaused;
            }

            if (isPaused)
            {
                _server.Server.Suspend();
            }
            else
            {
                var success = _server.Server.Resume();
                if (!success)
                {
                    _logger.LogError("Failed to resume loopback server, shutting down");
                    _serverShutdownSignal.Fire(false);
                    Stop();
                }
            }
        }

        /// <summary>
        /// Passes the server's stop on, keeping whether the user triggered it.
        /// </summary>
        void OnServerStopped(bool userTriggered)
        {
            _serverShutdownSignal.Fire(userTriggered);
        }
    }
}
