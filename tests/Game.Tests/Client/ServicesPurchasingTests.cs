using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Backend;
using Game.Tests.Foundation;
using Source.Core.Caches;
using Source.Core.Purchasing;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Responses.User;
using SYBEVAN.WebServices.Data;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Dispatching;
using SYBEVAN.Logging;
using UnityEngine;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// Purchases as the store menus make them: money purchases through UnityPurchasingService and
    /// the billing stand-in, game-currency purchases through the client API, both against the
    /// backend stand-in on 127.0.0.1.
    /// </summary>
    [Collection("Engine")]
    public sealed class ServicesPurchasingTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        private readonly Container _container = new Container();
        private readonly CallbackDispatcher _dispatcher = new CallbackDispatcher();
        /// <summary>
        /// Started in the constructor and disposed in Dispose; every request it receives is
        /// recorded in Requests.
        /// </summary>
        private readonly BackendServer _backend = new BackendServer(0, null);

        public ServicesPurchasingTests()
        {
            _backend.Start();
            var apiSettings = new APISettings(_backend.URL + "/cdn/", "StaticData.dat", _backend.URL, _backend.URL, "v1", 1, AuthenticationType.Standard);
            var log = new RecordingLog();
            var data = new DataService(log);
            data.Configure(Newtonsoft.Json.JsonConvert.DeserializeObject<StaticData>(File.ReadAllText(StaticDataFile())));
            // The fake cache answers only UserData, with user ID 7.
            IPlayerCache playerCache = FakeService<IPlayerCache>.Create(new Dictionary<string, object> { { "UserData", new UserData { Profile = new ProfileData { UserID = 7 } } } });

            _container.Bind<ISBMLog>().AsSingle<ISBMLog>(log);
            _container.Bind<APISettings>().AsSingle(apiSettings);
            _container.Bind<CallbackDispatcher>().AsSingle(_dispatcher);
            _container.Bind<GameCache>().AsSingle(new GameCache());
            _container.Bind<IDataService>().AsSingle<IDataService>(data);
            _container.Bind<IStorageService>().AsSingle<IStorageService>(new StorageService(_engine.DataFolder, _engine.DataFolder));
            _container.Bind<IPlayerCache>().AsSingle(playerCache);
            _container.Bind<ICoroutine>().AsSingle<ICoroutine>(new GameObject("Coroutines").AddComponent<CoroutineStarter>());
            _container.Bind<AccountAccessPayload>().AsSingle<AccountAccessPayload>();
            _container.Bind<ServerTime>().AsSingle<ServerTime>();
            // The request and purchase signals are bound before the installer runs, so the
            // services it installs find them when they are resolved.
            _container.BindSelf<RequestingGameSignal>();
            _container.BindSelf<RequestingGameFailedSignal>();
            _container.Bind<IAPIService>().AsSingle<APIService>();
            _container.Bind<IClientAPIService>().AsSingle<ClientAPIService>();
            _container.BindSelf<PurchaseSuccessSignal>();
            _container.BindSelf<PurchaseFailureSignal>();
            _container.BindSelf<PurchaseDeferredSignal>();
            _container.BindSelf<PurchaseInitializeAnalyticsSignal>();
            _container.BindSelf<PurchaseFinalizedAnalyticsSignal>();
            // The installer is added to a new object and binds IPurchasingService into this
            // container.
            new GameObject("Purchasing").AddComponent<PurchasingServiceInstaller>().InstallBindings(_container);
        }

        private static string StaticDataFile()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test binary folder to the one holding Game.csproj, then points at
            // the test static data.
            while (!File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "tests/Game.Tests/NorviRio/Data/MatchStaticData.json");
        }

        public void Dispose()
        {
            _backend.Dispose();
            _engine.Dispose();
        }

        /// <summary>
        /// Like the match tests' loop but with no match-server dispatcher and a fixed ten-second
        /// limit.
        /// </summary>
        private bool PumpUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < 10000)
            {
                _dispatcher.Update();
                FrameLoop.RunFrame();
                if (done())
                {
                    return true;
                }
                Thread.Sleep(5);
            }
            return false;
        }

        [Fact]
        public void PurchaseWithMoneyFailsAsUnpaid()
        {
            IPurchasingService purchasing = _container.Get<IPurchasingService>();
            PurchaseFailState? failure = null;
            bool succeeded = false;
            _container.Get<PurchaseFailureSignal>().Register(state => failure = state);
            _container.Get<PurchaseSuccessSignal>().Register(bundle => succeeded = true);

            // The service reports itself initialized straight after install, with no pumping.
            Assert.True(purchasing.IsInitialized);
            purchasing.Purchase(3);

            Assert.True(PumpUntil(() => failure.HasValue), "the purchase neither failed nor succeeded");
            // A purchase paid with money ends as InitializationError, never as a success.
            Assert.Equal(PurchaseFailState.InitializationError, failure);
            Assert.False(succeeded);
            // The failure comes only after the backend received the initialize request.
            Assert.Contains("POST /purchase/initialize", _backend.Requests);

            // The service takes a new purchase once the failed one is over.
            failure = null;
            // A second purchase of the same item is taken and fails the same way.
            purchasing.Purchase(3);
            Assert.True(PumpUntil(() => failure.HasValue));
            Assert.Equal(PurchaseFailState.InitializationError, failure);
        }

        [Fact]
        public void GameCurrencyPurchaseGoesToTheBackend()
        {
            PurchaseWithGameCurrencyResponse answer = null;

            _container.Get<IClientAPIService>().PurchaseWithGameCurrency(StoreBundleItemType.Gold, 3, response => answer = response);

            Assert.True(PumpUntil(() => answer != null), "the backend did not answer");
            // Only the request's arrival is checked; the answer's content is not.
            Assert.Contains("POST /api/user/purchase/with-game-currency", _backend.Requests);
        }
    }
}
