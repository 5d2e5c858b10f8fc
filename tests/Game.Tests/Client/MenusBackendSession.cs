/*
 * Builds a container of the client's real web services pointed at a local BackendServer, then
 * signs a new guest in and loads that guest's data before any test code runs. The constructor
 * first authenticates, pumps until the response reports success, then calls Initialize and pumps
 * again. Only after both steps does it look up the server-side user by the UserID the load put in
 * the player cache. Network results only reach test code through PumpUntil, which advances the
 * dispatcher and the frame loop. OtherPlayer and PostAs add and act for further players directly
 * through the store and raw HTTP, bypassing the client.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Backend;
using Game.Tests.Foundation;
using Newtonsoft.Json;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.ThirdParty;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.UI.Menus.Settings;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Dispatching;
using SYBEVAN.Logging;
using UnityEngine;

namespace Game.Tests.Client
{
    /// <summary>
    /// A guest player signed in to the backend stand-in on 127.0.0.1 through the client API, with
    /// the player cache filled from the backend, as the menus find them after the boot.
    /// </summary>
    internal sealed class MenusBackendSession : IDisposable
    {
        public readonly BackendServer Server;
        /// <summary>
        /// Tests add their menu-specific bindings to this same container.
        /// </summary>
        public readonly Container Container = new Container();
        /// <summary>
        /// Bound into the container and updated on every PumpUntil pass.
        /// </summary>
        public readonly CallbackDispatcher Dispatcher = new CallbackDispatcher();
        public readonly RecordingLog Log = new RecordingLog();

        public IClientAPIService Api { get; }
        public IPlayerCache PlayerCache { get; }
        /// <summary>The other players, clans and inbox, filled when the player's data arrives.</summary>
        public RemoteCache RemoteCache { get; }
        /// <summary>The signed-in player as the backend keeps them.</summary>
        public BackendUser Me { get; }

        /// <summary>
        /// staticData is a path under the project root. The same file both seeds the server and
        /// configures the client's DataService, so both sides read the same static data.
        /// </summary>
        public MenusBackendSession(EngineState engine, string staticData = "tests/Game.Tests/NorviRio/Data/MatchStaticData.json")
        {
            string staticDataFile = StaticDataFile(staticData);
            Server = new BackendServer(0, staticDataFile);
            Server.Start();
            var data = new DataService(Log);
            data.Configure(JsonConvert.DeserializeObject<StaticData>(File.ReadAllText(staticDataFile)));

            Container.Bind<ISBMLog>().AsSingle<ISBMLog>(Log);
            // The CDN, API and other base URLs all point at the started server.
            Container.Bind<APISettings>().AsSingle(new APISettings(Server.URL + "/cdn/", "StaticData.dat", Server.URL, Server.URL, "v1", 1, AuthenticationType.Standard));
            Container.Bind<CallbackDispatcher>().AsSingle(Dispatcher);
            Container.Bind<GameCache>().AsSingle(new GameCache());
            Container.Bind<IDataService>().AsSingle<IDataService>(data);
            // Storage lives in the engine's data folder, so files a test writes stay inside that
            // EngineState.
            Container.Bind<IStorageService>().AsSingle<IStorageService>(new StorageService(engine.DataFolder, engine.DataFolder));
            Container.Bind<Pathing>().AsSingle(new Pathing(Log));
            Container.BindSelf<WeaponUnlockedSignal>();
            Container.BindSelf<PerkUnlockedSignal>();
            Container.BindSelf<CurrencyUpdatedSignal>();
            Container.BindSelf<NameChangedSignal>();
            // User settings are taken from a separately built settings container over the same
            // data folder and log.
            Container.Bind<UserSettingsData>().AsSingle(GameplaySettingsTests.SettingsContainer(engine.DataFolder, Log).Get<UserSettingsData>());
            Container.BindSelf<AlertService>();
            // Services bound by type are constructed by the container, with their own
            // dependencies, on their first Get.
            Container.Bind<IPlayerCache>().AsSingle<PlayerCache>();
            Container.Bind<ICoroutine>().AsSingle<ICoroutine>(new GameObject("Coroutines").AddComponent<CoroutineStarter>());
            Container.Bind<AccountAccessPayload>().AsSingle(new AccountAccessPayload { Data = new AccountAccessPayloadData() });
            Container.Bind<TelemetryService>().AsSingle<TelemetryService>();
            Container.Bind<ServerTime>().AsSingle<ServerTime>();
            Container.BindSelf<RequestingGameSignal>();
            Container.BindSelf<RequestingGameFailedSignal>();
            Container.Bind<IAPIService>().AsSingle<APIService>();
            Container.Bind<IClientAPIService>().AsSingle<ClientAPIService>();
            Container.BindSelf<RTNEventReceivedSignal>();
            Container.BindSelf<ApplicationReloadSignal>();
            Container.BindSelf<ApplicationPausedSignal>();
            Container.Bind<BuildSettings>().AsSingle(new BuildSettings(null, null, null, new FeatureSettings(), null, null, null));
            Container.Bind<RemoteCache>().AsSingle<RemoteCache>();

            // The player cache first, as the project context builds it: the client API it leads to needs it back.
            PlayerCache = Container.Get<IPlayerCache>();
            Api = Container.Get<IClientAPIService>();
            RemoteCache = Container.Get<RemoteCache>();

            bool signedIn = false;
            bool loaded = false;
            // A new GUID-based device id gives each session its own guest account, so no two
            // sessions share one.
            Api.Authenticate("device-" + Guid.NewGuid().ToString("N"), null, null, response => signedIn = response.Success);
            // A failed sign-in or load throws from the constructor, so the test fails before its
            // body runs.
            if (!PumpUntil(() => signedIn))
            {
                throw new InvalidOperationException("The guest could not sign in to the backend stand-in.");
            }
            string error = null;
            // error keeps the status code and message so the exception can say why loading failed.
            // With no error object, the ?. leaves only the status code.
            Api.Initialize(response => { loaded = response.Success; error = response.StatusCode + " " + response.Error?.Message; });
            if (!PumpUntil(() => loaded))
            {
                throw new InvalidOperationException("The player's data did not load from the backend stand-in: " + error);
            }
            lock (Server.Store.Lock)
            {
                // Me is the server-side record of the same player, found through the UserID the
                // load put in the cache.
                Me = Server.Store.Users[PlayerCache.UserData.Profile.UserID];
            }
        }

        /// <summary>Another player of the backend, as a second device would create them.</summary>
        public BackendUser OtherPlayer(string alias)
        {
            lock (Server.Store.Lock)
            {
                // The user is created directly in the store with a new device id, and the alias is
                // written into its profile without any client call.
                BackendUser user = Server.Store.CreateUser("device-" + Guid.NewGuid().ToString("N"), null, null);
                user.Profile["alias"] = alias;
                return user;
            }
        }

        /// <summary>A request of another player's client to the backend, sent with their sign-in; answers the status code.</summary>
        public int PostAs(BackendUser user, string path)
        {
            using (var http = new System.Net.Http.HttpClient())
            {
                // The JSON body is built by concatenation. For example, user 5 with token abc
                // gives {"auth":{"user_id":5,"user_token":"abc"}}.
                string body = "{\"auth\":{\"user_id\":" + user.UserID + ",\"user_token\":\"" + user.Token + "\"}}";
                // .Result blocks the test thread until the server answers. The request does not go
                // through the dispatcher, so it completes without pumping.
                return (int)http.PostAsync(Server.URL + path, new System.Net.Http.StringContent(body)).Result.StatusCode;
            }
        }

        /// <summary>Runs frames and the callback dispatcher until the condition holds (at most ten seconds).</summary>
        public bool PumpUntil(Func<bool> done)
        {
            // Each pass first updates the dispatcher and runs a frame, then tests the condition,
            // so both callbacks and the frame work they trigger are seen. The 2 ms sleep yields
            // between passes, and false is returned once 10000 ms have passed.
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < 10000)
            {
                Dispatcher.Update();
                FrameLoop.RunFrame();
                if (done())
                {
                    return true;
                }
                Thread.Sleep(2);
            }
            return false;
        }

        /// <summary>A static data file by its path under the project root.</summary>
        private static string StaticDataFile(string path)
        {
            // Walks up from the test binary's folder to the first folder that holds Game.csproj.
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, path);
        }

        /// <summary>
        /// Only the server is disposed here; the EngineState passed in belongs to the caller.
        /// </summary>
        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
