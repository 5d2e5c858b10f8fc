using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System;
using Backend;
using Game.Tests.Foundation;
using Game.Tests.NorviRio;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.IO;
using Neon.Core;
using NeonUnityClient;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NorviRio.Server;
using Source.Core.ArmajetClientService;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Responses.Game;
using Source.Core.WebServices;
using Source.Game.Objects.GameMode;
using Source.Game.Signals;
using Source.Game.UI.Menus.Settings;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Dispatching;
using SYBEVAN.Logging;
using UnityEngine;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// Playing a match as the menus start it: NeonService either starts the in-process loopback
    /// server through ArmajetLoopbackService, or asks the backend stand-in for a connect token to
    /// a match server on 127.0.0.1; ArmajetClientService plays the joined room.
    /// </summary>
    [Collection("Engine")]
    public sealed class ServicesMatchTests : IDisposable
    {
        /// <summary>
        /// Stands for an entity's presentation; it records what the NeonService tells it.
        /// </summary>
        public sealed class RecordingFacade : MonoBehaviour, IEntityFacade
        {
            /// <summary>
            /// Set through SetEntity; the loopback test looks this entity up with
            /// NeonService.GetEntityFacade and expects this same facade back.
            /// </summary>
            public INetworkedEntity Entity;
            /// <summary>
            /// Set when the service reports the entity spawned; the loopback test finds a shown
            /// entity by this flag.
            /// </summary>
            public bool Spawned;
            public bool Despawned;

            /// <summary>
            /// Accepts every entity type, so this single facade can stand in for every non
            /// game-mode asset in the manifest.
            /// </summary>
            public bool SupportsEntityType(Type entityType) => true;
            public void SetEntity(INetworkedEntity entity) => Entity = entity;
            public void OnEntitySpawned() => Spawned = true;
            /// <summary>
            /// Snapshot callbacks are accepted and ignored, since no test checks them.
            /// </summary>
            public void OnSnapshotReceived() { }
            public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState) { }
            public void OnEntityDespawned() => Despawned = true;
        }

        /// <summary>
        /// Keeps the warnings the client and the server thread log.
        /// </summary>
        private sealed class WarningLog : ISBMLog
        {
            /// <summary>
            /// A concurrent queue, because warnings arrive from the client side and from the server
            /// thread while the test thread reads them in PumpUntil conditions.
            /// </summary>
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Warnings = new System.Collections.Concurrent.ConcurrentQueue<string>();

            public void SetLogLevel(LogLevel level) { }
            public void SetUserID(int userID) { }
            public void Log(string format, params object[] args) { }
            public void LogError(string format, params object[] args) { }
            /// <summary>
            /// Formats only when arguments are given; a message with no arguments is kept as it is,
            /// so braces in it never reach string.Format. The chat test searches these lines for
            /// the refused command.
            /// </summary>
            public void LogWarning(string format, params object[] args) => Warnings.Enqueue(args != null && args.Length > 0 ? string.Format(format, args) : format);
            public void LogException(Exception exception) { }
            public void LogException(string format, params object[] args) { }
        }

        /// <summary>
        /// Created for each test instance and disposed last in Dispose, after every service that
        /// uses the engine.
        /// </summary>
        private readonly EngineState _engine = new EngineState();
        private readonly Container _container = new Container();
        private readonly CallbackDispatcher _dispatcher = new CallbackDispatcher();
        private readonly WarningLog _log = new WarningLog();
        /// <summary>
        /// The fields below stay null until Build or StartOnlineServer sets them, so Dispose checks
        /// each one before releasing it.
        /// </summary>
        private ArmajetLoopbackService _loopback;
        private NeonService _neon;
        private IArmajetClientService _client;
        private ServerHarness _harness;
        private BackendServer _backend;

        public void Dispose()
        {
            // The server is stopped only while it still runs; the loopback test stops it itself
            // before Dispose.
            if (_loopback != null && _loopback.IsRunning)
            {
                _loopback.Stop();
            }
            // The services go first, then the match server harness and the backend they talk to,
            // then the engine state.
            _neon?.Dispose();
            (_client as IDisposable)?.Dispose();
            _harness?.Dispose();
            _backend?.Dispose();
            _engine.Dispose();
        }

        /// <summary>
        /// Finds the repository root by walking up from the test binary folder to the first folder
        /// that holds Game.csproj; settings, manifest and static data paths are all built from it.
        /// </summary>
        private static string Root()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        /// <summary>
        /// The settings asset as the project ships it, with the manifest the scene assigns: every
        /// entity that is no game mode shows through the recording facade.
        /// </summary>
        private static NeonSettings Settings(string manifest)
        {
            // A fresh settings asset is filled from the shipped JSON, so its values match what the
            // project uses.
            NeonSettings settings = ScriptableObject.CreateInstance<NeonSettings>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(Root(), "004_Source/src/Source/Core/NeonService/Resources/Settings/NeonSettings.json")), settings);
            // One prefab carrying RecordingFacade is shared by every asset that gets a facade.
            GameObject facade = FrameLoop.CreatePrefab("Facade", typeof(RecordingFacade));
            EntityManifest assets = ScriptableObject.CreateInstance<EntityManifest>();
            assets.Entities = JArray.Parse(manifest).Select(entry =>
            {
                EntityAsset asset = ScriptableObject.CreateInstance<EntityAsset>();
                asset.TypeName = (string)entry["$type"];
                // Types whose name contains GameMode get no facade, so the FindObjectsOfType
                // checks only see entities that are not game modes.
                asset.Facade = asset.TypeName.Contains("GameMode") ? null : facade;
                return asset;
            }).ToArray();
            // The manifest text and the asset built from it go into private fields by reflection;
            // both describe the same manifest.
            EngineState.SetField(settings, "_entityManifestFile", new TextAsset(manifest));
            EngineState.SetField(settings, "_entityManifestAsset", assets);
            return settings;
        }

        /// <summary>
        /// Binds every signal that the type takes or injects, as the installers bind them.
        /// </summary>
        private void BindSignals(Type type)
        {
            // Gathers every constructor parameter type and every instance property type, public or
            // not, as the candidates for signals.
            var types = new List<Type>();
            foreach (var constructor in type.GetConstructors())
            {
                types.AddRange(constructor.GetParameters().Select(p => p.ParameterType));
            }
            foreach (var property in type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                types.Add(property.PropertyType);
            }
            // Distinct and the container check keep a signal shared by several services from being
            // bound twice across the calls in Build.
            foreach (Type signal in types.Distinct())
            {
                if (!signal.IsAbstract && IsSignal(signal) && _container.Get(signal) == null)
                {
                    // BindSelf is generic, so it is invoked through reflection with the signal
                    // type found at run time.
                    typeof(IContainer).GetMethod("BindSelf").MakeGenericMethod(signal).Invoke(_container, null);
                }
            }
        }

        /// <summary>
        /// Walks the base types looking for a constructed SignalBase&lt;&gt;; a class deriving from
        /// SignalBase&lt;string&gt; through an intermediate class still counts, while a type with
        /// no such base ends at null and gives false.
        /// </summary>
        private static bool IsSignal(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SYBEVAN.DependencyInjection.Signals.SignalBase<>))
                {
                    return true;
                }
            }
            return false;
        }

        private NeonService Build(BackendServer backend = null, BackendUser user = null)
        {
            string root = Root();
            // The same manifest text is read once and handed to Settings, which builds both the
            // text asset and the entity assets from it.
            string manifest = File.ReadAllText(Path.Combine(root, "004_Source/src/NorviRio/Resources/Neon/EntityManifest.json"));

            var data = new DataService(_log);
            data.Configure(JsonConvert.DeserializeObject<StaticData>(File.ReadAllText(Path.Combine(root, "tests/Game.Tests/NorviRio/Data/MatchStaticData.json"))));
            string resources = Path.Combine(root, "004_Source/src/NorviRio/Resources");

            // The player's ID comes from the backend user when one is given, else 42.
            var userData = new UserData { Profile = new ProfileData { UserID = user?.UserID ?? 42, Alias = "Pilot" } };
            // UserSettingsData is created without running a constructor; only OfflineMode is set
            // on it.
            var userSettings = (UserSettingsData)RuntimeHelpers.GetUninitializedObject(typeof(UserSettingsData));
            userSettings.OfflineMode = true;
            // Without a backend the API settings point at a fixed local address, and the client
            // API is a fake.
            string url = backend?.URL ?? "http://127.0.0.1:9";
            var apiSettings = new APISettings(url + "/cdn/", "StaticData", url, url, "1", 1, AuthenticationType.Standard);

            _container.Bind<ISBMLog>().AsSingle<ISBMLog>(_log);
            _container.Bind<CallbackDispatcher>().AsSingle(_dispatcher);
            _container.Bind<GameCache>().AsSingle(new GameCache());
            _container.Bind<APISettings>().AsSingle(apiSettings);
            _container.Bind<BuildSettings>().AsSingle(new BuildSettings(new RealTimeServerSettings(), null, apiSettings, null, null, null, null));
            _container.Bind<UserSettingsData>().AsSingle(userSettings);
            _container.Bind<IDataService>().AsSingle<IDataService>(data);
            _container.Bind<IStorageService>().AsSingle<IStorageService>(new StorageService(resources, resources));
            // The fake cache answers UserData and UserToken; offline the token is an empty string.
            _container.Bind<IPlayerCache>().AsSingle(FakeService<IPlayerCache>.Create(new Dictionary<string, object> { { "UserData", userData }, { "UserToken", user?.Token ?? string.Empty } }));
            if (backend == null)
            {
                _container.Bind<IClientAPIService>().AsSingle(FakeService<IClientAPIService>.Create(new Dictionary<string, object>()));
            }
            else
            {
                // Only the backend case binds the real APIService and ClientAPIService, together
                // with the coroutine runner, account payload, server time and failure signal bound
                // beside them.
                _container.Bind<ICoroutine>().AsSingle<ICoroutine>(new GameObject("Coroutines").AddComponent<CoroutineStarter>());
                _container.Bind<AccountAccessPayload>().AsSingle<AccountAccessPayload>();
                _container.Bind<ServerTime>().AsSingle<ServerTime>();
                _container.BindSelf<RequestingGameFailedSignal>();
                _container.Bind<IAPIService>().AsSingle<APIService>();
                _container.Bind<IClientAPIService>().AsSingle<ClientAPIService>();
                // The player has logged in: the client API sends the login's user and token.
                typeof(ClientAPIService).GetField("_authenticationPayload", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(_container.Get<IClientAPIService>(), new AuthPayload { UserID = user.UserID, UserToken = user.Token });
            }
            _container.Bind<ISceneLoader>().AsSingle(FakeService<ISceneLoader>.Create(new Dictionary<string, object>()));
            _container.Bind<GameClient>().AsSingle(new GameClient(false));
            _container.Bind<NeonSettings>().AsSingle(Settings(manifest));
            _container.Bind<RoundEndStats>().AsSingle<RoundEndStats>();
            // Signals are bound before the services, so each service finds its signals in the
            // container when it is resolved.
            foreach (Type type in new[] { typeof(NeonService), typeof(ArmajetLoopbackService), typeof(ArmajetClientService), typeof(MatchmakingService), typeof(GameModeFacade) })
            {
                BindSignals(type);
            }
            _container.Bind<MatchmakingService>().AsSingle<MatchmakingService>();
            _container.Bind<GameModeFacade>().AsSingle<GameModeFacade>();
            _container.Bind<IArmajetLoopbackService>().AsSingle<ArmajetLoopbackService>();
            _container.Bind<INeonService>().AsSingle<NeonService>();
            _container.Bind<IArmajetClientService>().AsSingle<ArmajetClientService>();

            // The casts below give the tests the concrete loopback and NeonService members, such
            // as IsRunning, ListenAddress and Stop.
            _client = _container.Get<IArmajetClientService>();
            _loopback = (ArmajetLoopbackService)_container.Get<IArmajetLoopbackService>();
            _neon = (NeonService)_container.Get<INeonService>();
            return _neon;
        }

        /// <summary>
        /// Each pass delivers queued callbacks, runs one engine frame and then checks the
        /// condition; it returns false once timeoutMs (10000 by default) has passed, and the tests
        /// assert on that with a message.
        /// </summary>
        private bool PumpUntil(Func<bool> done, int timeoutMs = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                _dispatcher.Update();
                // The harness dispatcher exists only after StartOnlineServer, so the offline tests
                // skip it.
                _harness?.Dispatcher.Update();
                FrameLoop.RunFrame();
                if (done())
                {
                    return true;
                }
                // The short sleep leaves time for network threads between frames.
                Thread.Sleep(5);
            }
            return false;
        }

        [Fact]
        public void LoopbackPlayJoinsARoomShowsItsEntitiesAndShutsDown()
        {
            NeonService neon = Build();
            bool joined = false;
            // Registered before connecting, so a join that happens during the first pumped frame
            // is not missed.
            _container.Get<JoinedRoomSignal>().Register((state, reader) => joined = true);
            bool? shutdownByUser = null;
            _container.Get<LoopbackServerShutdownSignal>().Register(userTriggered => shutdownByUser = userTriggered);

            neon.ConnectToLoopback();

            // Checked without pumping: ConnectToLoopback has already started the server and set
            // its listen address by the time it returns.
            Assert.True(_loopback.IsRunning);
            Assert.Equal("127.0.0.1", _loopback.ListenAddress);
            Assert.True(PumpUntil(() => joined), "the client did not join a room on the loopback server");

            // Facades come once the arena is ready to show them.
            neon.SpawnFacades = true;
            Assert.True(PumpUntil(() => UnityEngine.Object.FindObjectsOfType<RecordingFacade>().Any(f => f.Spawned)), "no entity was shown");
            RecordingFacade shown = UnityEngine.Object.FindObjectsOfType<RecordingFacade>().First(f => f.Spawned);
            // The facade the service keeps for the entity must be the same object that reported
            // the spawn.
            Assert.Same(shown, neon.GetEntityFacade(shown.Entity));

            _loopback.Stop();

            // Checked straight after Stop with no pumping, so the shutdown signal fires during
            // Stop itself.
            Assert.True(shutdownByUser.HasValue, "the loopback shutdown was not signalled");
            Assert.False(_loopback.IsRunning);
        }

        [Fact]
        public void ChatAndSlashCommandsTypedInAMatchReachTheServer()
        {
            Build();
            bool joined = false;
            _container.Get<JoinedRoomSignal>().Register((state, reader) => joined = true);
            string echoed = null;
            _container.Get<ChatMessageReceivedSignal>().Register((sender, content, name, userID) => echoed = content);
            _neon.ConnectToLoopback();
            Assert.True(PumpUntil(() => joined), "the client did not join a room on the loopback server");

            SendChatMessageSignal send = _container.Get<SendChatMessageSignal>();
            // A plain chat line travels to the room and comes back through
            // ChatMessageReceivedSignal.
            send.Fire("hello");
            Assert.True(PumpUntil(() => echoed == "hello"), "the chat line did not come back from the server");

            // An offline player is no admin, so the room refuses the command it received.
            send.Fire("/sv_end_game");
            // The refusal shows only as a server warning, caught by WarningLog; the command never
            // comes back as chat, so echoed still holds the first line.
            Assert.True(PumpUntil(() => _log.Warnings.Any(w => w.Contains("Refused command") && w.Contains("/sv_end_game"))), "the command did not reach the server");
            Assert.Equal("hello", echoed);
        }

        /// <summary>
        /// A match server that authenticates its players with the backend stand-in, and a player
        /// the backend knows; the backend sends game requests to that server.
        /// </summary>
        private BackendUser StartOnlineServer()
        {
            // The harness, its backend and its static data file are shared by the whole online
            // test and released in Dispose.
            _harness = new ServerHarness();
            _backend = new BackendServer(0, _harness.StaticDataFile);
            _backend.Start();
            var settings = new APISettings(_backend.URL, "StaticData", _backend.URL, _backend.URL, "1", 1, AuthenticationType.Standard);
            _harness.Create(8, new APIService(_harness.Log, _harness.Storage, new GameCache(), _harness.Data, settings, _harness.Dispatcher), false).Start(1, true, false, false);
            // The server must be authenticated with the backend and hold exactly one room before
            // the backend is told where it listens.
            Assert.True(_harness.PumpUntil(() => _harness.Server.Authenticated && _harness.Server.Server.Rooms.Count == 1), "the match server did not register its room");
            // Tells the backend where the match server listens, with the protocol ID and key, so
            // the connect tokens it hands out lead to that server.
            _backend.SetGameServer(new IPEndPoint(IPAddress.Loopback, _harness.Server.Server.Port), ServerHarness.ProtocolID, _harness.Key);
            // The store is shared with the backend's request handling, so the user is created
            // under its lock.
            lock (_backend.Store.Lock)
            {
                return _backend.Store.CreateUser("device-match", null, JObject.Parse(File.ReadAllText(_harness.StaticDataFile)));
            }
        }

        [Fact]
        public void QuickMatchRoomCodeAndCustomGameConnectToTheServerTheBackendNames()
        {
            // The server and user come first, because Build points the client API at this backend
            // and logs in as this user.
            BackendUser user = StartOnlineServer();
            NeonService neon = Build(_backend, user);
            int joins = 0;
            // Every join of any kind adds one, so the waits below expect 1, 2 and 3 in turn.
            _container.Get<JoinedRoomSignal>().Register((state, reader) => joins++);
            ArmajetRoom publicRoom = _harness.Room();

            JoinGameResponse quickMatch = null;
            neon.QuickMatchConnect(1, response => quickMatch = response);
            Assert.True(PumpUntil(() => joins == 1), "quick match did not join a room");
            Assert.True(quickMatch.Success);
            Assert.Contains("POST /api/game/join", _backend.Requests);
            Assert.Equal(publicRoom.RoomID, _client.RoomID);

            // The client must have left the public room before the next join, so the room code
            // join finds that same room again.
            neon.Disconnect();
            Assert.True(PumpUntil(() => publicRoom.Clients.Count == 0), "the client did not leave");

            JoinGameResponse byCode = null;
            neon.ConnectWithRoomCode(publicRoom.RoomCode, response => byCode = response);
            Assert.True(PumpUntil(() => joins == 2), "the room code did not join its room");
            Assert.True(byCode.Success);
            Assert.Equal(publicRoom.RoomID, _client.RoomID);

            neon.Disconnect();
            Assert.True(PumpUntil(() => publicRoom.Clients.Count == 0), "the client did not leave");

            CreateGameResponse created = null;
            var custom = new CustomGameParameters { GameModeID = 1, MapID = (byte)MatchHarness.MapID, MaxPlayerCount = 4, IsPrivate = true, AllowSpectators = false };
            neon.CreateCustomGame(Region.NA, custom, response => created = response);
            Assert.True(PumpUntil(() => joins == 3), "the custom game was not joined");
            Assert.True(created.Success);
            // Exactly one custom room is expected next to the public room; Single fails otherwise.
            ArmajetRoom customRoom = _harness.Server.Server.Rooms.Cast<ArmajetRoom>().Single(r => r.IsCustom);
            Assert.Equal(customRoom.RoomID, _client.RoomID);
            // The player who created the custom game is its host.
            Assert.Equal(user.UserID, customRoom.HostID);
        }

        [Fact]
        public void MatchmakingThatFindsNoOpenRoomReportsTheRequestFailed()
        {
            // A backend with no match server set and no static data file, so a matchmaking search
            // can find no open room.
            _backend = new BackendServer(0, null);
            _backend.Start();
            BackendUser user;
            lock (_backend.Store.Lock)
            {
                user = _backend.Store.CreateUser("device-match", null, null);
            }
            NeonService neon = Build(_backend, user);
            var failures = new List<string>();
            _container.Get<RequestingGameFailedSignal>().Register(failures.Add);

            neon.ConnectViaMatchmaking(Region.NA);

            Assert.True(PumpUntil(() => failures.Count > 0), "the failed request was not reported");
            Assert.Contains("POST /api/game/search", _backend.Requests);
            // The failure comes from the search itself, without any attempt to join.
            Assert.DoesNotContain("POST /api/game/join", _backend.Requests);
        }
    }
}
