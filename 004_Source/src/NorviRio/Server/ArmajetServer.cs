/*
 * Runs a game server that admits clients, authenticates them against a web API and spreads them
 * across game rooms it creates, scales and shuts down. The constructor builds the GameServer and
 * hooks its approve, connect and disconnect events. Start then optionally authenticates the server
 * and calls InternalStart, which requests one room per playlist and starts the network server. A
 * client first passes ServerOnApproveClient, which records its profile in _userData and _userID
 * and sometimes a target room in _roomRequests; ServerOnClientConnected then places it in a room.
 * Rooms call back into UpdateRoom, ShutdownRoom, ScaleRooms, MergeRoom and RefreshUserData, and
 * API responses are handed to the CallbackDispatcher before they touch shared state.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text;
using NorviRio.Core;
using NetcodeIO.NET;
using NetcodeIO.NET.Utils.IO;
using Neon.Core.Client;
using Neon.Core.Server;
using Neon.Debug;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Server;
using SYBEVAN.Dispatching;
using SYBEVAN.Logging;

namespace NorviRio.Server
{
    /// <summary>
    /// Sits between the network GameServer, the web API service and the rooms. Every backend call
    /// is gated on _isAuthenticated; without it, rooms get local IDs and users are only admitted
    /// with locally built profiles.
    /// </summary>
    public sealed class ArmajetServer
    {
        #region Public Properties

        public IGameServer Server { get { return _server; } }

        /// <summary>
        /// Set only by Start. It stays false when authentication is skipped, fails or gets a null
        /// response, and it decides whether rooms are created, updated and destroyed through the
        /// API.
        /// </summary>
        public bool Authenticated { get { return _isAuthenticated; } }

        public bool GlobalCheatsEnable { get { return _globalCheatsAllowed; } }

        /// <summary>
        /// Copied into each room inside CreateRoom, so a change only affects rooms created
        /// afterwards.
        /// </summary>
        public bool RandomizeLoadouts { get { return _randomizeLoadouts; } set { _randomizeLoadouts = value; } }

        public string Region { get { return _region; } }

        public int GameVersion { get { return _gameVersion; } }

        /// <summary>
        /// Returns the _userData dictionary itself. That is the object this class locks while it
        /// changes _userData and _userID, so outside code must lock on it to stay consistent with
        /// those updates.
        /// </summary>
        public object UserDataLock { get { return _userData; } }

        /// <summary>
        /// Stays zero until authentication succeeds. It is embedded in room names and create
        /// requests and passed to the room log factory.
        /// </summary>
        public int ServerID { get { return _serverID; } }

        /// <summary>
        /// InternalStart only requests playlist rooms while this is false, and MergeRoom does
        /// nothing unless it is true.
        /// </summary>
        public bool MatchmakingActive { get { return _matchmakingActive; } }

        /// <summary>
        /// Holds the visible playlists copied in the constructor. When load testing is enabled,
        /// InternalStart can replace them with copies of the first one.
        /// </summary>
        public List<Playlist> Playlists { get { return _playlists; } }

        #endregion

        #region Private Properties

        private IGameServer _server;

        private string _region;

        private int _gameVersion;

        private IStorageService _storageService;

        private IDataService _gameData;

        private IAPIService _apiService;

        private int _serverID;

        private bool _isAuthenticated;

        private bool _globalCheatsAllowed;

        private bool _randomizeLoadouts;

        private bool _enableLoadTesting;

        private CallbackDispatcher _dispatcher;

        /// <summary>
        /// Profile per connected client. Entries are added when a client is approved and removed on
        /// disconnect, always under a lock on this dictionary.
        /// </summary>
        private Dictionary<IServerClient, ServerUser> _userData = new Dictionary<IServerClient, ServerUser>();

        /// <summary>
        /// User ID per client, kept in step with _userData under the same lock. GetUserID falls
        /// back to -1 when a client has no entry.
        /// </summary>
        private Dictionary<IServerClient, int> _userID = new Dictionary<IServerClient, int>();

        /// <summary>
        /// The room a client was approved into. ServerOnClientConnected takes the entry out again
        /// and joins that room.
        /// </summary>
        private Dictionary<IServerClient, int> _roomRequests = new Dictionary<IServerClient, int>();

        /// <summary>
        /// Builds a logger from a server ID and a room ID. CreateRoom calls it once per room.
        /// </summary>
        private Func<int, int, ISBMLog> _logFactory;

        private IGameClient _matchmakerConnection;

        private TokenFactory _matchmakerTokenFactory;

        private List<Playlist> _playlists = new List<Playlist>();

        private System.Random _rand;

        private bool _matchmakingActive;

        /// <summary>
        /// Increments each time a room name is built. Names look like Key-counter-serverID, for
        /// example "K-100-7" for the first room when the server ID is 7.
        /// </summary>
        private int _nextRoomNameID = 100;

        /// <summary>
        /// Room IDs handed out locally when the server is not authenticated, starting at 1.
        /// Authenticated rooms take their IDs from the API response instead.
        /// </summary>
        private int _nextRoomID = 1;

        private bool _offlineMode;

        /// <summary>
        /// Passed to every room as it is added to the GameServer.
        /// </summary>
        private int _serverTickrate;

        /// <summary>
        /// ScaleRooms requests another room when the average fill reaches this ratio. With 4 rooms
        /// of 8 max players and 28 players, 28 / 4 / 8 = 0.875, so a room is created.
        /// </summary>
        private const float MAX_RATIO_TO_CREATE = 0.875f;

        /// <summary>
        /// At or below this average fill, and with more than one room, ScaleRooms destroys the
        /// emptiest room. With 2 rooms of 8 and 6 players, 6 / 2 / 8 = 0.375, so one room goes.
        /// </summary>
        private const float MIN_RATIO_TO_DESTROY = 0.4f;

        #endregion



        #region Constructor

        /// <summary>
        /// Wires the server together without starting anything: it builds the GameServer,
        /// subscribes its client events, loads entity types, names messages and filters playlists.
        /// Nothing listens until Start reaches InternalStart.
        /// </summary>
        public ArmajetServer(int maxConnections, int tickrate, IAPIService apiService, 
            IDataService dataService, bool offlineMode, string region, int gameVersion, 
            string entityManifestData, ulong protocolID, byte[] privateKey, string ipv4, string ipv6, int port, 
            ulong matchmakerProtocolID, byte[] matchmakerPrivateKey, string matchmakerIP, int matchmakerPort, 
            IStorageService storageService, CallbackDispatcher callbackDispatcher, ISBMLog logger, 
            IDebugDrawer debugDrawer, Func<int, int, ISBMLog> roomLogFactory)
        {
            this._logFactory = roomLogFactory;
            this._offlineMode = offlineMode;
            this._serverTickrate = tickrate;

            // When no room log factory is given, every room shares the single logger passed in.
            if (this._logFactory == null)
            {
                this._logFactory = ((int serverID, int roomID) => { return logger; });
            }

            this._region = region;

            _rand = new System.Random();
            _matchmakingActive = false;

            // IPv6 wins whenever it is non-empty; otherwise the IPv4 string is used as given.
            string addressToUse = ipv4;

            if (!string.IsNullOrEmpty(ipv6))
            {
                addressToUse = ipv6;
            }

            _server = new GameServer(maxConnections, addressToUse, port, protocolID, privateKey);
            _server.DebugLogger = logger;
            _server.DebugDrawer = debugDrawer;
            _storageService = storageService;
            _apiService = apiService;
            _dispatcher = callbackDispatcher;
            // These three handlers form the whole admission path: approval decides and records the
            // user, connection places the client in a room, and disconnection clears the user's
            // entries.
            _server.OnClientConnected += ServerOnClientConnected;
            _server.OnClientDisconnected += ServerOnClientDisconnected;
            _server.OnApproveClient += ServerOnApproveClient;

            // Entity types must be loaded here, before any room is created in InternalStart.
            this.Server.EntityTable.LoadTypes(entityManifestData);

            _gameData = dataService;
            _gameVersion = gameVersion;

            // Gives readable names to three message IDs on the GameServer.
            _server.DefineMessageName((ushort)MessageIDs.Chat, "Chat");
            _server.DefineMessageName((ushort)MessageIDs.ChatWindow, "ChatWindow");
            _server.DefineMessageName((ushort)MessageIDs.Input, "Input");

            // Only visible playlists are kept. These are the ones InternalStart creates rooms for,
            // and the ones exposed through Playlists.
            for (int i = 0; i < _gameData.Playlists.Count; i += 1)
            {
                if (_gameData.Playlists[i].IsVisible)
                {
                    _playlists.Add(_gameData.Playlists[i]);
                }
            }
        }

        #endregion


        /// <summary>
        /// Shortcut for a single room with cheats and load testing off.
        /// </summary>
        public void Start(bool authenticate = false)
        {
            this.Start(1, authenticate, false, false);
        }

        /// <summary>
        /// The cheat flag is stored first. With authenticate set, InternalStart runs only inside
        /// the API callback, so rooms are requested after _isAuthenticated and _serverID are known.
        /// </summary>
        public void Start(int roomCount, bool authenticate, bool globalCheatEnable, bool enableLoadTesting)
        {
            _globalCheatsAllowed = globalCheatEnable;

            if (authenticate)
            {
                string serverIP = "127.0.0.1";

                // On success, the backend's server ID is stored; it later prefixes room names and
                // goes into create requests.
                _apiService.AuthenticateServer(_gameVersion, serverIP, new ResponseHandler<AuthenticateServerResponse>(response => {
                    if (response != null)
                    {
                        if (response.Success)
                        {
                            _server.DebugLogger.Log("Server authenticated! Server ID: {0}", response.Data.ServerID);
                            _serverID = response.Data.ServerID;
                            _isAuthenticated = true;
                        }
                        else
                        {
                            _server.DebugLogger.LogWarning("Failed to authenticate server: {0} {1}", response.StatusCode, response.Error.Message);
                            _isAuthenticated = false;
                        }
                    }
                    else
                    {
                        _server.DebugLogger.LogWarning("Failed to authenticate server: Null response from API service");
                        _isAuthenticated = false;
                    }

                    // Runs for success, failure and a null response alike, so the server always
                    // starts. After a failure, rooms are created locally with their own IDs.
                    InternalStart(roomCount, enableLoadTesting);
                }));
            }
            else
            {
                // Skipping authentication leaves every later backend call disabled.
                _isAuthenticated = false;
                InternalStart(roomCount, enableLoadTesting);
            }
        }


        /// <summary>
        /// Returns null for a client that was never approved or has already disconnected.
        /// </summary>
        public ServerUser GetUserData(IServerClient client)
        {
            ServerUser data = null;
            _userData.TryGetValue(client, out data);
            return data;
        }


        /// <summary>
        /// Re-authenticates a room's authenticated clients and replaces their stored profiles. It
        /// works in four steps: collect the clients, read their tokens through GetUsersToRefresh,
        /// call AuthenticateUsers, then apply the results on the dispatcher. The handler gets false
        /// when nothing can be refreshed or the call fails, and true otherwise, even when some
        /// users were missing from the response.
        /// </summary>
        internal void RefreshUserData(ArmajetRoom roomToRefresh, UserDataRefreshedHandler onUserDataRefreshed)
        {
            var clientsToRefresh = new List<IServerClient>(roomToRefresh.Clients.Count);

            // if an authenticated user needs an update, add them to our list
            for (var i = 0; i < roomToRefresh.Clients.Count; ++i)
            {
                var client = roomToRefresh.Clients[i];
                var clientData = GetUserData(client);
                if (clientData != null && clientData.IsAuthenticated)
                {
                    clientsToRefresh.Add(client);
                }
                else
                {
                     // Clients with locally built profiles have IsAuthenticated false in their
                     // ServerUser, so they are skipped here.
                     _server.DebugLogger.Log("Skipping client to refresh, clientData null? " + (clientData == null) + ", authenticated? " + (clientData != null && clientData.IsAuthenticated));
                }
            }
            // The count is captured so that the response callback loops over the same number of
            // entries the request was built from.
            var usersToRefreshCount = clientsToRefresh.Count;
            var usersToRefresh = GetUsersToRefresh(clientsToRefresh, usersToRefreshCount, roomToRefresh.RoomID, roomToRefresh.GameInstance.GameMode.ModeInfo.ID);

            if (usersToRefresh.Count == 0)
            {
                _server.DebugLogger.LogWarning("RefreshUserData failed, there were no users to refresh, client count = " + roomToRefresh.Clients.Count);
                if (onUserDataRefreshed != null)
                {
                    onUserDataRefreshed(false);
                }
                return;
            }

            // ask the gateway to give us updated data on the users we need
            _apiService.AuthenticateUsers(usersToRefresh, response =>
            {
                if (!response.Success)
                {
                    _dispatcher.Dispatch(() =>
                    {
                        _server.DebugLogger.LogWarning("Failed to refresh users, code: " + response.StatusCode);
                        if (onUserDataRefreshed != null)
                        {
                            onUserDataRefreshed(false);
                        }
                    });
                    return;
                }

                // on success, check the returned data
                _dispatcher.Dispatch(() =>
                {
                    // usersToRefresh[i] and clientsToRefresh[i] refer to the same client because
                    // GetUsersToRefresh builds its list in the same order. The response itself is
                    // searched by user ID.
                    for (var i = 0; i < usersToRefreshCount; ++i)
                    {
                        ServerAuthenticateUserData toRefresh = usersToRefresh[i];
                        var userID = toRefresh.Auth.UserID;
                        var indexOf = response.IndexOf(userID);
                        if (indexOf >= 0)
                        {
                            ServerUserData newClientData = response.Data[indexOf];
                            IServerClient client = clientsToRefresh[i];
                            // Only existing entries are overwritten, so a client that disconnected
                            // while the request was in flight is not added back.
                            lock (_userData)
                            {
                                ServerUser data;
                                if (_userData.TryGetValue(client, out data))
                                {
                                    _userData[client].Data = newClientData;
                                }
                                int existingID;
                                if (_userID.TryGetValue(client, out existingID))
                                {
                                    _userID[client] = userID;
                                }
                            }
                            _server.DebugLogger.Log("Refreshed user: " + newClientData.Alias);
                        }
                        else
                        {
                            _server.DebugLogger.LogWarning("Failed to refresh user data for user " + userID);
                        }
                    }
                    if (onUserDataRefreshed != null)
                    {
                        onUserDataRefreshed(true);
                    }
                });
            });
        }


        /// <summary>
        /// Parses the front of each client's connect user data in the same layout
        /// ServerOnApproveClient reads: an int32 user ID, an int32 token length, then that many
        /// UTF-8 token bytes. With a length of 12, the next 12 bytes become the token. The
        /// remaining fields are not read.
        /// </summary>
        private List<ServerAuthenticateUserData> GetUsersToRefresh(List<IServerClient> clientsToRefresh, int usersToRefreshCount, int roomID, int gameModeID)
        {
            var usersToRefresh = new List<ServerAuthenticateUserData>(usersToRefreshCount);
            for (var i = 0; i < usersToRefreshCount; ++i)
            {
                var client = clientsToRefresh[i];
                using (var byteReaderWriter = ByteArrayReaderWriter.Get(client.UserData))
                {
                    int userID = byteReaderWriter.ReadInt32();
                    int userTokenByteCount = byteReaderWriter.ReadInt32();
                    byte[] userTokenByteArray = byteReaderWriter.ReadBytes(userTokenByteCount);
                    string userToken = Encoding.UTF8.GetString(userTokenByteArray);
                    usersToRefresh.Add(new ServerAuthenticateUserData()
                    {
                        Auth = new ServerAuthenticateUserAuth() { UserID = userID, UserToken = userToken },
                        RoomID = roomID,
                        GameModeID = gameModeID,
                        IsPrivate = false,
                    });
                    _server.DebugLogger.Log("Adding {0} user to refresh id:{1}, roomID:{2}, gameModeID:{3}", i, userID, roomID, gameModeID);
                }
            }
            return usersToRefresh;
        }

        /// <summary>
        /// Returns -1 for clients without a recorded user ID.
        /// </summary>
        public int GetUserID(IServerClient client)
        {
            if (!_userID.ContainsKey(client))
            {
                return -1;
            }
            return _userID[client];
        }


        /// <summary>
        /// Runs on the dispatcher. It sends the final destroy to the API with Destroy = 1, where
        /// DestroyRoom sends 0, then removes the room from the GameServer under the _server lock.
        /// The playlist is read before removal so that ScaleRooms can top the playlist up again,
        /// for example by creating a room when none are left.
        /// </summary>
        internal void ShutdownRoom(ArmajetRoom room)
        {
            _dispatcher.Dispatch(() =>
            {
                Playlist playlist = room.GameInstance.Playlist;
                if (_isAuthenticated)
                {
                    // set room to destroy
                    _apiService.DestroyRooms(new List<ServerDestroyRoomInfo>() { new ServerDestroyRoomInfo() { RoomID = room.RoomID, Destroy = 1 } }, response =>
                    {
                        if (!response.Success)
                        {
                            if (response.Error == null)
                            {
                                _server.DebugLogger.LogWarning("Final destroy room call failed with code {0}, but error was null!", response.StatusCode);
                            }
                            else
                            {
                                _server.DebugLogger.LogError("Final destroy room call failed! Code: {0} Message: {1}", response.StatusCode, response.Error.Message);
                            }
                        }
                    });
                }
                lock (_server)
                {
                    _server.RemoveRoom(room);
                }

                // Custom rooms do not take part in automatic scaling.
                if (room.GameInstance.IsCustom == false)
                {
                    ScaleRooms(playlist);
                }
            });
        }

        /// <summary>
        /// Stops the game server first, then drops the matchmaker link if it is connected.
        /// </summary>
        public void Stop()
        {
            _server.Stop();
            if (_matchmakerConnection != null && _matchmakerConnection.Status == ConnectionStatus.Connected)
            {
                _matchmakerConnection.Disconnect();
            }
        }


        #region Private Methods

        /// <summary>
        /// With load testing and more than one room, the playlist list becomes roomCount copies of
        /// the first playlist, so one identical room is requested per copy. For example, roomCount
        /// 4 gives four rooms of playlist 0. Without load testing, roomCount has no effect. This
        /// changes the same list that Playlists exposes.
        /// </summary>
        private void InternalStart(int roomCount, bool enableLoadTesting)
        {
            _enableLoadTesting = enableLoadTesting;
            if (roomCount > 1)
            {
                if (_enableLoadTesting)
                {
                    var classicPlaylist = _playlists[0];
                    _playlists.Clear();

                    for (int i = 0; i < roomCount; ++i)
                    {
                        _playlists.Add(classicPlaylist);
                    }
                }
            }

            // Rooms are requested before the network server starts. Without authentication they
            // exist synchronously before any client can connect; with it, they appear later
            // through the dispatcher.
            if (_matchmakingActive == false)
            {
                RequestCreatePlaylistRooms(_playlists, false);
            }

            _server.Start();
            _server.DebugLogger.Log("[SERVER] Server started!");
        }

        /// <summary>
        /// Linear scan of the GameServer rooms. Entries that are not ArmajetRoom are skipped, and
        /// null comes back when no room has the ID.
        /// </summary>
        private ArmajetRoom FindRoomByID(int id)
        {
            for (int j = 0; j < _server.Rooms.Count; j += 1)
            {
                ArmajetRoom room = _server.Rooms[j] as ArmajetRoom;

                if (room != null)
                {
                    if (room.RoomID == id)
                    {
                        return room;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds one create request per playlist. Each uses the first entry of the comma-separated
        /// GameModeList (a non-numeric entry makes int.Parse throw) and a random map from that
        /// mode's ParsedMapIDs. A playlist whose mode is unknown is logged and left out.
        /// </summary>
        private void RequestCreatePlaylistRooms(List<Playlist> playlists, bool sendToMatchmaker, Action<ArmajetRoom> onRoomCreatedHandler = null)
        {
            List<ServerCreateRoomInfo> rooms = new List<ServerCreateRoomInfo>();

            for (int i = 0; i < playlists.Count; i += 1)
            {
                ServerCreateRoomInfo room = new ServerCreateRoomInfo();
                Playlist playlist = playlists[i];
                int gameModeToCreate = int.Parse(playlist.GameModeList.Split(',')[0]);
                GameMode gameMode = _gameData.GetGameMode(gameModeToCreate);
                if (gameMode == null)
                {
                    _server.DebugLogger.LogError("Mode not found {0} in playlist {1}", gameModeToCreate, playlist.Name);
                    continue;
                }
                // Random.Next excludes its upper bound, so for three map IDs the index is 0, 1 or
                // 2.
                int randomMapID = gameMode.ParsedMapIDs[_rand.Next(0, gameMode.ParsedMapIDs.Length)];
                // The post-increment uses the current counter and then advances it, so each
                // request gets a distinct name.
                room.RoomName = playlist.Key + "-" + _nextRoomNameID++ + "-" + _serverID;
                room.ServerID = _serverID;
                room.PlaylistID = playlist.ID;
                room.GameModeID = gameModeToCreate;
                room.MapID = randomMapID;
                room.HostID = 0; // no host, managed by server
                room.MinPlayers = playlist.MinPlayers;
                room.MaxPlayers = playlist.MaxPlayers;
                room.MaxSpectators = playlist.MaxSpectators;
                room.IsPrivate = false;
                room.IsCustom = false;
                room.AllowSpectators = true;
                rooms.Add(room);
            }
            // No override playlist is given, so CreateRoom looks up each room's playlist by the
            // PlaylistID set above.
            RequestAndCreateRooms(rooms, sendToMatchmaker, null, onRoomCreatedHandler);
        }

        /// <summary>
        /// Creates rooms by one of two paths. When authenticated, the API assigns room IDs and
        /// data, and the rooms are built on the dispatcher with the handler called once per room,
        /// or once with null when the call fails. Otherwise a ServerRoomInfo is built locally with
        /// the next local ID and empty code and name, and the room is created at once on the
        /// caller's thread.
        /// </summary>
        private void RequestAndCreateRooms(List<ServerCreateRoomInfo> roomsToCreate, bool sendToMatchmaker, Playlist overridePlaylist = null, Action<ArmajetRoom> onRoomCreatedHandler = null)
        {            
            if (roomsToCreate == null || roomsToCreate.Count == 0)
            {
                _server.DebugLogger.LogError("Called RequestAndCreateRooms with invalid roomsToCreate (null or empty)!");
                return;
            }

            if (_isAuthenticated)
            {
                _apiService.CreateRooms(roomsToCreate, new ResponseHandler<ServerCreateRoomsResponse>(response =>
                {
                    if (response.Success)
                    {
                        var rooms = response.Data;
                        _dispatcher.Dispatch(() =>
                        {
                            for (var i = 0; i < rooms.Count; ++i)
                            {
                                ArmajetRoom room = CreateRoom(rooms[i], overridePlaylist, sendToMatchmaker);
                                onRoomCreatedHandler?.Invoke(room);
                            }
                        });
                    }
                    else
                    {
                        if (onRoomCreatedHandler != null)
                        {
                            _dispatcher.Dispatch(() => onRoomCreatedHandler(null));
                        }
                        _server.DebugLogger.LogError("Failed to create rooms. Code: {0} Message: {1}", response.StatusCode, response.Error.Message);
                    }
                }));
            }
            else
            {
                // testing without authentication
                for (var i = 0; i < roomsToCreate.Count; ++i)
                {
                    var createRoom = roomsToCreate[i];
                    // ServerRoomInfo carries the flags as 1 or 0, which CreateRoom turns back into
                    // bools by comparing with 1.
                    var roomInfo = new ServerRoomInfo()
                    {
                        RoomID = _nextRoomID++,
                        IsPrivate = createRoom.IsPrivate ? 1 : 0,
                        IsCustom = createRoom.IsCustom ? 1 : 0,
                        GameModeID = createRoom.GameModeID,
                        MapID = createRoom.MapID,
                        MaxPlayers = createRoom.MaxPlayers,
                        MaxSpectators = createRoom.MaxSpectators,
                        MinPlayers = createRoom.MinPlayers,
                        HostID = createRoom.HostID,
                        PlaylistID = createRoom.PlaylistID,
                        RoomCode = string.Empty,
                        RoomName = string.Empty
                    };

                    ArmajetRoom room = CreateRoom(roomInfo, overridePlaylist, sendToMatchmaker);
                    onRoomCreatedHandler?.Invoke(room);
                }
            }
        }

        /// <summary>
        /// While matchmaking is active, moves this room's clients into the first other room that is
        /// in GameOver or Skirmish and accepts all of them through CanAddClients. It stops after
        /// that first match, and the whole search runs under the _server lock.
        /// </summary>
        internal void MergeRoom(ArmajetRoom room)
        {
            if (_matchmakingActive)
            {
                lock (_server)
                {
                    for (int rooms = 0; rooms < _server.Rooms.Count; rooms += 1)
                    {
                        ArmajetRoom other = _server.Rooms[rooms] as ArmajetRoom;
                        if (other != null && other != room)
                        {
                            GameState otherState = other.GameInstance.GameMode.State;
                            if (otherState == GameState.GameOver || otherState == GameState.Skirmish)
                            {
                                if (other.CanAddClients(room.Clients) == true)
                                {
                                    for (int clientIndex = 0; clientIndex < room.Clients.Count; clientIndex += 1)
                                    {
                                        IServerClient swap = room.Clients[clientIndex];
                                        room.RemoveClient(swap);
                                        other.AddClient(swap);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher and reports a room's state to the API, but only when
        /// authenticated and the room is neither marked for delete nor destroyed. Spectators are
        /// clients minus humans and bots are players minus humans: 10 clients, 8 humans and 12
        /// players give 2 spectators and 4 bots. A missing mode or map is sent as 0.
        /// </summary>
        internal void UpdateRoom(ArmajetRoom room, GameState newState)
        {
            _dispatcher.Dispatch(() =>
            {
                if (_isAuthenticated)
                {
                    if (room.MarkForDelete || room.IsDestroyed)
                    {
                        return;
                    }

                    int modeInfoID = 0;
                    var modeInfo = room.GameInstance.GameMode.ModeInfo;
                    if (modeInfo != null)
                    {
                        modeInfoID = modeInfo.ID;
                    }
                    else
                    {
                        this.Server.DebugLogger.LogError("Mode info object on room's game mode was null! Sending 0 game mode instead. Room has any clients? " + room.Clients.Count);
                    }
                    int mapInfoID = 0;
                    var mapInfo = room.GameInstance.Map;
                    if (mapInfo != null)
                    {
                        mapInfoID = mapInfo.ID;
                    }
                    else
                    {
                        this.Server.DebugLogger.LogError("Map info object on room is null! Sending 0 map ID instead. Room has any clients? " + room.Clients.Count);
                    }
                    var humanPlayers = room.GameInstance.HumanPlayerCount;
                    var spectators = room.Clients.Count - humanPlayers;
                    var bots = room.GameInstance.Players.Count - humanPlayers;
                    _apiService.UpdateRoom(room.RoomID, modeInfoID, mapInfoID, humanPlayers, bots, spectators, (int)newState, RoomUpdatedHandler);
                }
            });
        }

        /// <summary>
        /// Queues a Connect call on the API service through the dispatcher.
        /// </summary>
        internal void UpdateStaticData()
        {
            _dispatcher.Dispatch(() =>
            {
                _apiService.Connect(null);
            });
        }

        /// <summary>
        /// Runs on the dispatcher and adjusts the number of public rooms for one playlist. It
        /// counts the non-custom rooms of that playlist that are not marked for delete, totals
        /// their clients and remembers the first room holding the fewest. It then creates a room
        /// when there are none or the average fill is high enough, and destroys the remembered room
        /// when the fill is low and more than one room exists.
        /// </summary>
        public void ScaleRooms(Playlist playlist)
        {
            if (playlist == null)
            {
                return;
            }

            _dispatcher.Dispatch(() =>
            {
                // Serialises scaling passes so that two passes cannot both decide to create or
                // destroy from the same counts.
                lock (this)
                {
                    int roomCount = 0, playerCount = 0;

                    // Starting at MaxPlayers means only a room strictly below capacity is ever
                    // remembered. Any fill at or below 0.4 needs such a room, so the destroy
                    // branch always has one.
                    int fewestPlayers = playlist.MaxPlayers;

                    ArmajetRoom roomToDelete = null;

                    for (int i = _server.Rooms.Count, j = 0; j < i; j += 1)
                    {
                        ArmajetRoom room = _server.Rooms[j] as ArmajetRoom;

                        if (room == null || room.MarkForDelete)
                        {
                            continue;
                        }

                        // only public games of this playlist should auto scale
                        if (room.GameInstance.IsCustom || room.GameInstance.Playlist.ID != playlist.ID)
                        {
                            continue;
                        }

                        int roomPlayerCount = room.Clients.Count;
                        roomCount += 1;
                        playerCount += roomPlayerCount;

                        if (roomPlayerCount < fewestPlayers)
                        {
                            fewestPlayers = roomPlayerCount;
                            roomToDelete = room;
                        }
                    }

                    // if no rooms exist, create one
                    if (roomCount == 0)
                    {
                        _server.DebugLogger.LogWarning("No rooms in playlist {0}, creating new room!", playlist.Name);
                        RequestCreatePlaylistRooms(new List<Playlist>() { playlist }, false);
                        return;
                    }

                    // Average clients per room divided by the playlist's maximum. For example, 3
                    // rooms holding 12 players with a maximum of 8 gives 12 / 3 / 8 = 0.5, so
                    // nothing changes.
                    float fill = (float)playerCount / (float)roomCount / playlist.MaxPlayers;

                    if (fill >= MAX_RATIO_TO_CREATE)
                    {
                        _server.DebugLogger.Log("CREATING ROOMS. Players: {0} Existing Rooms: {1}", playerCount, roomCount);
                        RequestCreatePlaylistRooms(new List<Playlist>() { playlist }, false);
                    }
                    else if (fill <= MIN_RATIO_TO_DESTROY && roomCount > 1)
                    {
                        _server.DebugLogger.Log("DELETING ROOMS. Players: {0} Existing Rooms: {1}", playerCount, roomCount);
                        DestroyRoom(roomToDelete);
                    }
                }
            });
        }

        /// <summary>
        /// Flags the room for deletion and, when authenticated, tells the API with Destroy = 0. A
        /// second call for the same room returns early. The room stays in the GameServer; the flag
        /// makes ScaleRooms and UpdateRoom skip it.
        /// </summary>
        private void DestroyRoom(ArmajetRoom room)
        {
            if (room.MarkForDelete)
            {
                return;
            }

            room.MarkForDelete = true;

            if (_isAuthenticated)
            {
                // set room to destroy
                _apiService.DestroyRooms(new List<ServerDestroyRoomInfo>() { new ServerDestroyRoomInfo() { RoomID = room.RoomID, Destroy = 0 } }, response =>
                {
                    if (response == null)
                    {
                        _server.DebugLogger.LogError("Destroy room call for room ID {0} failed, response was null.", room.RoomID);
                        return;
                    }

                    if (!response.Success)
                    {
                        if (response.Error == null)
                        {
                            _server.DebugLogger.LogError("Destroy room call for room ID {0} failed with code {1}, but error was null!", room.RoomID, response.StatusCode);
                        }
                        else
                        {
                            _server.DebugLogger.LogError("Destroy room call for room ID {0} failed! Code: {1} Message: {2}", room.RoomID, response.StatusCode, response.Error.Message);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Callback for UpdateRoom. It only logs failures and changes no state.
        /// </summary>
        private void RoomUpdatedHandler(Response response)
        {
            if (response.HasData == false)
            {
                _server.DebugLogger.LogError("Failed to update room. Null response object. Code: {0}", response.StatusCode);
                return;
            }

            if (!response.Success)
            {
                if (response.Error == null)
                {
                    _server.DebugLogger.LogError("Failed to update room, response error is null. Code: {0}", response.StatusCode);
                }
                else
                {
                    _server.DebugLogger.LogError("Failed to update room. Code: {0} Message: {1}", response.StatusCode, response.Error.Message);
                }
            }
        }

        /// <summary>
        /// Builds and starts a room under the _server lock. The room gets its services and settings
        /// first, then the game instance gets the data service, custom flags, playlist, map and
        /// game mode in that order. InitGame and Start run last, so they see a fully configured
        /// game. Offline mode sets the room's idle time to 0.
        /// </summary>
        private ArmajetRoom CreateRoom(ServerRoomInfo roomInfo, Playlist overridePlaylist, bool sendToMatchmaker)
        {
            _server.DebugLogger.Log("Creating room: " + roomInfo.RoomID);

            lock (_server)
            {
                ArmajetRoom room = _server.AddRoom<ArmajetRoom>(_serverTickrate, _logFactory(_serverID, roomInfo.RoomID));
                room.APIService = _apiService;
                room.EnableLoadTesting = _enableLoadTesting;
                room.StorageService = _storageService;
                room.GameServer = this;
                room.RoomID = roomInfo.RoomID;
                room.RandomizeLoadouts = _randomizeLoadouts;
                room.RoomCode = roomInfo.RoomCode;
                room.RoomName = roomInfo.RoomName;
                room.IsPrivate = roomInfo.IsPrivate == 1;

                if (_offlineMode)
                {
                    room.CmdIdleTime(0);
                }

                NorviRioCore game = room.GameInstance;
                game.InitDataService(_gameData);

                // Custom rooms pass their own playlist here, because their ID of 0 is not looked
                // up in the data service.
                Playlist playlistRef = overridePlaylist;
                if (playlistRef == null)
                {
                    playlistRef = _gameData.GetPlaylist(roomInfo.PlaylistID);
                    if (playlistRef == null)
                    {
                        _server.DebugLogger.LogError("ArmajetServer.CreateRoom called with roomInfo with invalid PlaylistID");
                    }
                }
                game.IsCustom = roomInfo.IsCustom == 1;
                game.AllowSpectatorsPastSkirmish = roomInfo.AllowSpectators;
                game.CustomGameHostUserID = roomInfo.HostID;
                game.LoadPlaylist(playlistRef);
                game.LoadMap(roomInfo.MapID);
                game.InitGameMode(_gameData.GetGameMode(roomInfo.GameModeID));
                room.InitGame();
                room.Start();

                return room;
            }
        }

        /// <summary>
        /// A client approved for a specific room is sent there, and the request entry is removed
        /// even when that room has since gone. Other clients join the first ArmajetRoom whose
        /// CanAddClient returns None. A client left without a room is disconnected.
        /// </summary>
        private void ServerOnClientConnected(IServerClient client)
        {
            _server.DebugLogger.Log("[SERVER] Client connected " + client.ClientID);

            if (_roomRequests.TryGetValue(client, out int room) == true)
            {
                _server.DebugLogger.Log("Client requested room: " + room);
                _roomRequests.Remove(client);
                ArmajetRoom foundRoom = FindRoomByID(room);

                if (foundRoom == null)
                {
                    _server.DebugLogger.LogWarning("Client was approved with a room that no longer exists");
                }
                else
                {
                    foundRoom.AddClient(client);
                }
            }
            else
            {
                for (int rooms = 0; rooms < _server.Rooms.Count; rooms += 1)
                {
                    IServerRoom server = _server.Rooms[rooms];
                    if (server is ArmajetRoom && (server as ArmajetRoom).CanAddClient(client) == InvalidAddClientFlags.None)
                    {
                        server.AddClient(client);
                        break;
                    }
                }
            }

            if (client.Room == null)
            {
                client.Disconnect("No rooms available");
            }
        }

        /// <summary>
        /// When authenticated, the client's ClientID, cast to int, is reported to the API as
        /// disconnected. The profile and user ID entries are then removed under the user-data lock,
        /// whether or not the report succeeds.
        /// </summary>
        private void ServerOnClientDisconnected(IServerClient client)
        {
            _server.DebugLogger.Log("[SERVER] Client disconnected " + client.ClientID);
            if (_isAuthenticated)
            {
                _apiService.DisconnectUsers(new List<int>() { (int)client.ClientID }, response =>
                {
                    if (response == null)
                    {
                        _server.DebugLogger.LogError("Failed to send user disconnect to platform, null response");
                    }
                    else if (response.Success == false)
                    {
                        _server.DebugLogger.LogError("Failed to send user disconnect to platform: {0}", response.Error.Message);
                    }
                    else
                    {
                        _server.DebugLogger.Log("Sent user disconnect to platform");
                    }
                });
            }
            lock (_userData)
            {
                _userData.Remove(client);
                _userID.Remove(client);
            }
        }

        /// <summary>
        /// Suspends the approval so it can be completed later from an API callback. It reads the
        /// connect data as an int32 user ID, an int32 token length, the token bytes, a uint16
        /// client version and an int32 room ID. Malformed data throws and the client is denied. An
        /// empty token in offline mode gets a locally built profile; every other case is sent to
        /// AuthenticateUsers before the room choice.
        /// </summary>
        private void ServerOnApproveClient(ServerClientApproval approval)
        {
            approval.Suspend();

            int userID = 0, roomID = 0;
            string userToken;

            int roomIDForServerRoomInfo = 0, gameModeIDForServerRoomInfo = 0;
            try
            {
                using (var byteReaderWriter = approval.GetUserDataSimpleReader())
                {
                    userID = byteReaderWriter.ReadInt32();
                    int userTokenByteCount = byteReaderWriter.ReadInt32();
                    byte[] userTokenByteArray = byteReaderWriter.ReadBytes(userTokenByteCount);
                    userToken = Encoding.UTF8.GetString(userTokenByteArray);
                    // Read only to move past the version field to the room ID.
                    ushort clientVersion = byteReaderWriter.ReadUInt16();
                    roomID = byteReaderWriter.ReadInt32(); // -1 = match for me, -2 = create new custom, >=0 join a specific room by id
                    // Only a room that exists here adds its ID and mode to the authentication
                    // request; otherwise both stay 0.
                    if (roomID >= 0)
                    {
                        ArmajetRoom foundRoom = FindRoomByID(roomID);
                        if (foundRoom != null)
                        {
                            roomIDForServerRoomInfo = foundRoom.RoomID;
                            gameModeIDForServerRoomInfo = foundRoom.GameInstance.GameMode.ModeInfo.ID;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _server.DebugLogger.LogError(string.Format("Exception occurred while attempting to read user data, denying user: {0}", e));
                approval.Deny();
                return;
            }

            var authUserData = new ServerAuthenticateUserData()
            {
                Auth = new ServerAuthenticateUserAuth()
                {
                    UserID = userID,
                    UserToken = userToken
                },
                RoomID = roomIDForServerRoomInfo,
                GameModeID = gameModeIDForServerRoomInfo,
                IsPrivate = false
            };

            // Both conditions are required: an empty token on an online server still goes to the
            // API.
            if (string.IsNullOrEmpty(userToken) && _offlineMode)
            {
                // A fixed default profile with the alias "Player" plus the user ID, for example
                // "Player42", and three preset loadouts.
                var fakeUserData = new ServerUserData()
                {
                    IsAdmin = 0,
                    UserID = userID,
                    Alias = "Player" + userID,
                    LevelID = 1,
                    XP = 0,
                    LeagueID = 1,
                    Valor = 1000,
                    BadgeID = 1,
                    AvatarID = 1,
                    AvatarSkinID = 1,
                    JetID = 1,
                    PerkID = 1,
                    Clan = null,
                    HasBounty = false,
                    BountyRarity = 0,
                    BountyTime = 0,
                    DirectiveIDs = new[] { 1, 2, 3 },
                    Loadout = new List<UserLoadoutData>()
                    {
                        new UserLoadoutData()
                        {
                            ID = 0,
                            PrimaryID = 2,
                            SecondaryID = 21
                        },
                        new UserLoadoutData()
                        {
                            ID = 1,
                            PrimaryID = 6,
                            SecondaryID = 21
                        },
                        new UserLoadoutData()
                        {
                            ID = 2,
                            PrimaryID = 9,
                            SecondaryID = 21
                        }
                    }
                };

                _server.DebugLogger.Log("Created non-authenticated test player: {0}", fakeUserData.Alias);

                // Any value other than -1 and -2, including other negative numbers, goes to
                // ApproveForSpecificRoom, which denies when FindRoomByID finds no such room.
                switch (roomID)
                {
                    case -1:
                        ApproveForAnyRoom(approval, fakeUserData, false, userID);
                        break;
                    case -2:
                        _server.DebugLogger.LogError("Custom games for non-authenticated users not supported");
                        break;
                    default:
                        ApproveForSpecificRoom(approval, roomID, false, fakeUserData, userID);
                        break;
                }
            }
            else
            {
                _apiService.AuthenticateUsers(new List<ServerAuthenticateUserData>() { authUserData }, response =>
                {
                    _server.DebugLogger.Log("Authenticate users response: {0}", response.ResponseText);
                    if (response.Success)
                    {
                        // The response is searched by user ID; a user missing from it is denied.
                        var indexOf = response.IndexOf(userID);
                        if (indexOf >= 0)
                        {
                            ServerUserData data = response.Data[indexOf];
                            _dispatcher.Dispatch(() =>
                            {
                                _server.DebugLogger.Log("Authenticated user: " + data.Alias);
                                // The approval may already have been denied by the time the
                                // dispatched work runs, so it is not approved or recorded again.
                                if (approval.ApprovalState == ClientApprovalState.Denied)
                                {
                                    _server.DebugLogger.LogError("User was already denied? ({1}) {0}", data.Alias, data.UserID);
                                    return;
                                }
                                switch (roomID)
                                {
                                    case -1:
                                        ApproveForAnyRoom(approval, data, true, userID);
                                        break;
                                    case -2:
                                        ApproveForNewCustomRoom(approval, data, true);
                                        break;
                                    default:
                                        ApproveForSpecificRoom(approval, roomID, true, data, userID);
                                        break;
                                }
                            });
                        }
                        else
                        {
                            _dispatcher.Dispatch(() =>
                            {
                                _server.DebugLogger.LogWarning("Failed to authenticate user: {0}", userID);
                                approval.Deny();
                            });
                        }
                    }
                    else
                    {
                        _dispatcher.Dispatch(() =>
                        {
                            _server.DebugLogger.LogWarning("Failed to authenticate user: {0}", response.StatusCode);
                            approval.Deny();
                        });
                    }
                });
            }
        }

        // will drop the user in the first room available
        private void ApproveForAnyRoom(ServerClientApproval approval, ServerUserData data, bool isAuthenticated, int userID)
        {
            bool approved = false;
            ReadOnlyCollection<IServerRoom> rooms = _server.Rooms;
            var roomCount = rooms.Count;
            for (int roomIndex = 0; roomIndex < roomCount; roomIndex += 1)
            {
                ArmajetRoom server = _server.Rooms[roomIndex] as ArmajetRoom;
                if (server != null && server.CanAddClient(approval.Client) == InvalidAddClientFlags.None)
                {
                    lock (_userData)
                    {
                        _userData.Add(approval.Client, new ServerUser(data, isAuthenticated));
                        _userID.Add(approval.Client, userID);
                    }
                    approved = true;
                    break;
                }
            }
            if (approved)
            {
                approval.Approve();
            }
            else
            {
                _server.DebugLogger.LogWarning(string.Format("No room found, denying user {0}", userID));
                approval.Deny();
            }
        }

        // will drop user into the room with the ID they requested (if it exists)
        private void ApproveForSpecificRoom(ServerClientApproval approval, int roomID, bool isAuthenticated, ServerUserData data, int userID)
        {
            var possibleRoom = FindRoomByID(roomID);
            if (possibleRoom == null)
            {
                _server.DebugLogger.LogWarning("User attempted to request room which does not exist, denying user");
                approval.Deny();
                return;
            }

            approval.Approve();
            IServerClient client = approval.Client;
            lock (_userData)
            {
                _userData.Add(client, new ServerUser(data, isAuthenticated));
                _userID.Add(client, userID);
            }
            _roomRequests.Add(client, roomID);
        }

        /// <summary>
        /// Reads the connect data again from the start, skipping the token bytes, version and room
        /// ID, then reads five bytes: mode, map, max players, private flag and spectator flag. The
        /// request is denied when the mode is unknown, the map is not one of that mode's maps, or
        /// max players is outside 1 to the template's maximum. The room is created from a custom
        /// playlist built from the data service playlist with ID 3.
        /// </summary>
        private void ApproveForNewCustomRoom(ServerClientApproval approval, ServerUserData data, bool isAuthenticated)
        {
            int userID = 0;
            int gamemode, map, maxPlayers;
            bool isPrivate;
            bool allowSpectators;

            try
            {
                using (var byteReaderWriter = approval.GetUserDataSimpleReader())
                {
                    userID = byteReaderWriter.ReadInt32();
                    int userTokenByteCount = byteReaderWriter.ReadInt32();
                    for (int byteIndex = 0; byteIndex < userTokenByteCount; ++byteIndex)
                    {
                        byteReaderWriter.ReadByte();
                    }
                    byteReaderWriter.ReadUInt16(); // version
                    byteReaderWriter.ReadInt32(); // -1
                    gamemode = byteReaderWriter.ReadByte();
                    map = byteReaderWriter.ReadByte();
                    maxPlayers = byteReaderWriter.ReadByte();
                    isPrivate = byteReaderWriter.ReadByte() != 0;
                    allowSpectators = byteReaderWriter.ReadByte() != 0;
                }
            }
            catch (Exception e)
            {
                _server.DebugLogger.LogError(string.Format("Exception while trying to read user data, denying user: {0}", e.ToString()));
                approval.Deny();
                return;
            }

            var playlist = _gameData.GetPlaylist(3);

            GameMode requestedMode = _gameData.GetGameMode(gamemode);
            if (requestedMode == null)
            {
                _server.DebugLogger.LogWarning("Custom room requested with unknown game mode {0}, denying user {1}", gamemode, userID);
                approval.Deny();
                return;
            }

            if (requestedMode.ParsedMapIDs == null || Array.IndexOf(requestedMode.ParsedMapIDs, map) < 0)
            {
                _server.DebugLogger.LogWarning("Custom room requested with map {0} not available for game mode {1}, denying user {2}", map, gamemode, userID);
                approval.Deny();
                return;
            }

            // Max players is read as a byte, so it ranges from 0 to 255. With a template maximum
            // of 8, a request for 0 or 10 is denied and a request for 6 is allowed.
            if (maxPlayers <= 0 || maxPlayers > playlist.MaxPlayers)
            {
                _server.DebugLogger.LogWarning("Custom room requested with invalid player count {0}, denying user {1}", maxPlayers, userID);
                approval.Deny();
                return;
            }

            // The custom playlist has ID 0, is hidden and unranked, and uses MinPlayers -1. It is
            // passed as the override, so CreateRoom does not look a playlist up by ID.
            var customPlaylist = new Playlist()
            {
                ConfigID = playlist.ConfigID,
                GameModeList = gamemode.ToString(),
                IsRanked = false,
                IsVisible = false,
                ID = 0,
                Key = "CST",
                MaxPlayers = maxPlayers,
                MaxSpectators = playlist.MaxSpectators,
                MinPlayers = -1
            };

            // The requesting user becomes the host, and the name follows the same counter pattern,
            // for example "CST-101-7".
            var createRoomInfo = new ServerCreateRoomInfo()
            {
                IsCustom = true,
                IsPrivate = isPrivate,
                GameModeID = gamemode,
                MapID = map,
                RoomName = customPlaylist.Key + "-" + _nextRoomNameID++ + "-" + _serverID,
                MaxPlayers = customPlaylist.MaxPlayers,
                MinPlayers = -1,
                MaxSpectators = customPlaylist.MaxSpectators,
                HostID = userID,
                PlaylistID = customPlaylist.ID,
                ServerID = _serverID,
                AllowSpectators = allowSpectators
            };

            // The client is approved only after the room exists. If the backend create call fails,
            // this handler receives a null room and the client is denied.
            RequestAndCreateRooms(new List<ServerCreateRoomInfo>() { createRoomInfo }, false, customPlaylist, (ArmajetRoom room) =>
            {
                if (room == null)
                {
                    _server.DebugLogger.LogWarning("Custom room could not be created, denying user {0}", userID);
                    approval.Deny();
                    return;
                }
                approval.Approve();
                IServerClient client = approval.Client;
                lock (_userData)
                {
                    _userData.Add(client, new ServerUser(data, isAuthenticated));
                    _userID.Add(client, userID);
                }
                // The new room's ID is stored so that ServerOnClientConnected places the creator
                // in the room it just asked for.
                _roomRequests.Add(client, room.RoomID);
            });
        }

        #endregion
    }
}
