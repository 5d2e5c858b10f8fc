using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using Game.Tests.Foundation;
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Source.Core.ArmajetClientService;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.Objects.GameMode;
using Source.Game.Signals;
using Source.Game.UI.Menus.Settings;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Dispatching;
using SYBEVAN.Logging;
using UnityEngine;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// Loopback play as the menus start it: NeonService.ConnectToLoopback starts the in-process
    /// match server through ArmajetLoopbackService and connects the game client to it.
    /// </summary>
    [Collection("Engine")]
    public sealed class ServicesLoopbackTests : IDisposable
    {
        /// <summary>
        /// Stands for an entity's presentation; it records what the NeonService tells it.
        /// </summary>
        public sealed class RecordingFacade : MonoBehaviour, IEntityFacade
        {
            public INetworkedEntity Entity;
            public bool Spawned;
            public bool Despawned;

            public bool SupportsEntityType(Type entityType) => true;
            public void SetEntity(INetworkedEntity entity) => Entity = entity;
            public void OnEntitySpawned() => Spawned = true;
            public void OnSnapshotReceived() { }
            public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState) { }
            public void OnEntityDespawned() => Despawned = true;
        }

        private readonly EngineState _engine = new EngineState();
        private readonly Container _container = new Container();
        private readonly CallbackDispatcher _dispatcher = new CallbackDispatcher();
        private readonly RecordingLog _log = new RecordingLog();
        private readonly JoinedRoomSignal _joinedRoom = new JoinedRoomSignal();
        private ArmajetLoopbackService _loopback;
        private NeonService _neon;

        public void Dispose()
        {
            if (_loopback != null && _loopback.IsRunning)
            {
                _loopback.Stop();
            }
            _neon?.Dispose();
            _engine.Dispose();
        }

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
            NeonSettings settings = ScriptableObject.CreateInstance<NeonSettings>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(Root(), "004_Source/src/Source/Core/NeonService/Resources/Settings/NeonSettings.json")), settings);
            GameObject facade = FrameLoop.CreatePrefab("Facade", typeof(RecordingFacade));
            EntityManifest assets = ScriptableObject.CreateInstance<EntityManifest>();
            assets.Entities = JArray.Parse(manifest).Select(entry =>
            {
                EntityAsset asset = ScriptableObject.CreateInstance<EntityAsset>();
                asset.TypeName = (string)entry["$type"];
                asset.Facade = asset.TypeName.Contains("GameMode") ? null : facade;
                return asset;
            }).ToArray();
            EngineState.SetField(settings, "_entityManifestFile", new TextAsset(manifest));
            EngineState.SetField(settings, "_entityManifestAsset", assets);
            return settings;
        }

        private NeonService Build()
        {
            string root = Root();
            string manifest = File.ReadAllText(Path.Combine(root, "004_Source/src/NorviRio/Resources/Neon/EntityManifest.json"));
            NeonSettings settings = Settings(manifest);

            var data = new DataService(_log);
            data.Configure(JsonConvert.DeserializeObject<StaticData>(File.ReadAllText(Path.Combine(root, "tests/Game.Tests/NorviRio/Data/MatchStaticData.json"))));
            string resources = Path.Combine(root, "004_Source/src/NorviRio/Resources");
            var storage = new StorageService(resources, resources);

            var userData = new UserData { Profile = new ProfileData { UserID = 42, Alias = "Pilot" } };
            IPlayerCache playerCache = FakeService<IPlayerCache>.Create(new Dictionary<string, object> { { "UserData", userData }, { "UserToken", string.Empty } });
            var userSettings = (UserSettingsData)RuntimeHelpers.GetUninitializedObject(typeof(UserSettingsData));
            userSettings.OfflineMode = true;
            var apiSettings = new APISettings("http://127.0.0.1:9/", "StaticData", "http://127.0.0.1:9/", "http://127.0.0.1:9/", "1", 1, AuthenticationType.Standard);
            var buildSettings = new BuildSettings(new RealTimeServerSettings(), null, apiSettings, null, null, null, null);

            _container.Bind<ISBMLog>().AsSingle<ISBMLog>(_log);
            _container.Bind<IClientAPIService>().AsSingle<IClientAPIService>(FakeService<IClientAPIService>.Create(new Dictionary<string, object>()));
            _container.BindSelf<LoopbackServerShutdownSignal>();
            _container.BindSelf<MatchmakingJoinedSignal>();
            _container.BindSelf<MatchmakingSearchStateUpdatedSignal>();
            _container.Bind<MatchmakingService>().AsSingle<MatchmakingService>();
            _container.BindSelf<GameStateChangedSignal>();
            _container.BindSelf<RoundChangedSignal>();
            _container.BindSelf<TeamScoreChangedSignal>();
            _container.BindSelf<GameTimerChangedSignal>();
            _container.BindSelf<GameModeChangedSignal>();
            _container.BindSelf<MapChangedSignal>();
            _container.BindSelf<CustomGameHostChangedSignal>();
            _container.BindSelf<PostGameTickSignal>();
            _container.Bind<GameModeFacade>().AsSingle<GameModeFacade>();

            _loopback = new ArmajetLoopbackService(_dispatcher, new GameCache(), apiSettings, data, playerCache, buildSettings, settings, storage, _log,
                _container.Get<LoopbackServerShutdownSignal>(), new ApplicationReloadSignal(), new ApplicationPausedSignal(), userSettings);

            _neon = new NeonService(new GameClient(false), _log, settings,
                new ConnectedToServerSignal(), new ConnectionFailedSignal(), new DisconnectedSignal(), _joinedRoom, new LeftRoomSignal(),
                new EntitySpawnedSignal(), new EntityDespawnedSignal(), new EntityFacadeRemovedSignal(), new PostEntitySpawnedSignal(), new PostFacadeSpawnedSignal(),
                new PreEntitySnapshotReceivedSignal(), new EntitySnapshotReceivedSignal(), new ApplicationReloadSignal(), new ApplicationPausedSignal(),
                FakeService<ISceneLoader>.Create(new Dictionary<string, object>()), new ToggleNetworkMonitorSignal(), null,
                new ReconnectingSignal(), new ReconnectedSignal(), _loopback, buildSettings,
                _container.Get<IClientAPIService>(), data, _container.Get<GameModeFacade>(),
                new ConnectingToGameSignal(), new ConnectingToGameFailedSignal(), new RequestingGameSignal());
            _container.Inject(_neon);
            _neon.Initialize();
            return _neon;
        }

        private bool PumpUntil(Func<bool> done, int timeoutMs = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                _dispatcher.Update();
                _neon.Tick();
                if (done())
                {
                    return true;
                }
                Thread.Sleep(5);
            }
            return false;
        }

        [Fact]
        public void LoopbackPlayJoinsARoomShowsItsEntitiesAndShutsDown()
        {
            NeonService neon = Build();
            bool joined = false;
            _joinedRoom.Register((state, reader) => joined = true);
            bool? shutdownByUser = null;
            _container.Get<LoopbackServerShutdownSignal>().Register(userTriggered => shutdownByUser = userTriggered);

            neon.ConnectToLoopback();

            Assert.True(_loopback.IsRunning);
            Assert.Equal("127.0.0.1", _loopback.ListenAddress);
            Assert.True(PumpUntil(() => joined), "the client did not join a room on the loopback server");

            // Facades come once the arena is ready to show them.
            neon.SpawnFacades = true;
            Assert.True(PumpUntil(() => UnityEngine.Object.FindObjectsOfType<RecordingFacade>().Any(f => f.Spawned)), "no entity was shown");
            RecordingFacade shown = UnityEngine.Object.FindObjectsOfType<RecordingFacade>().First(f => f.Spawned);
            Assert.Same(shown, neon.GetEntityFacade(shown.Entity));

            _loopback.Stop();

            Assert.True(shutdownByUser.HasValue, "the loopback shutdown was not signalled");
            Assert.False(_loopback.IsRunning);
        }
    }
}
