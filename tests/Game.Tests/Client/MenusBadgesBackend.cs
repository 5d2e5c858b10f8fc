/*
 * Sets up a BackendServer over a static data file the test writes, plus one user created directly
 * in the server's store. It also builds a container of the client's API services but leaves the
 * player cache and client API unbound until Login. Login must therefore be called after
 * construction and before any request. It binds those two and writes the stored user's id and
 * token into the client API by reflection, in place of a sign-in. Profile, Inject and PumpUntil
 * give tests a snapshot of the server-side profile, property injection into screens, and a bounded
 * wait that drives callbacks and frames.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Backend;
using Game.Tests.Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Source.Core.Caches;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Dispatching;
using SYBEVAN.Logging;
using UnityEngine;

namespace Game.Tests.Client
{
    /// <summary>
    /// The backend stand-in on 127.0.0.1 with one logged-in player, and a container holding the
    /// client's own web services (APIService, ClientAPIService) speaking to it, with the static
    /// data the test gives loaded into a DataService.
    /// </summary>
    internal sealed class MenusBadgesBackend : IDisposable
    {
        /// <summary>
        /// Private, so PumpUntil is the only place that updates it.
        /// </summary>
        private readonly CallbackDispatcher _dispatcher = new CallbackDispatcher();
        private readonly string _staticFile;

        public BackendServer Server { get; }
        public BackendUser User { get; }
        public Container Container { get; } = new Container();
        public RecordingLog Log { get; } = new RecordingLog();
        public DataService Data { get; }

        public MenusBadgesBackend(string folder, JObject staticData)
        {
            // The file is written into the test's folder before the server starts, so the server
            // reads this test's data.
            _staticFile = Path.Combine(folder, "StaticData.json");
            File.WriteAllText(_staticFile, staticData.ToString());
            Server = new BackendServer(0, _staticFile);
            Server.Start();
            lock (Server.Store.Lock)
            {
                // The same static data goes to CreateUser as well as to the server.
                User = Server.Store.CreateUser("device-menus", null, staticData);
            }

            Data = new DataService(Log);
            Data.Configure(JsonConvert.DeserializeObject<StaticData>(staticData.ToString()));
            // Every base URL points at the started server.
            var apiSettings = new APISettings(Server.URL + "/cdn/", "StaticData", Server.URL, Server.URL, "1", 1, AuthenticationType.Standard);

            Container.Bind<ISBMLog>().AsSingle<ISBMLog>(Log);
            Container.Bind<CallbackDispatcher>().AsSingle(_dispatcher);
            Container.Bind<GameCache>().AsSingle(new GameCache());
            Container.Bind<APISettings>().AsSingle(apiSettings);
            Container.Bind<IDataService>().AsSingle<IDataService>(Data);
            Container.Bind<IStorageService>().AsSingle<IStorageService>(new StorageService(folder, folder));
            Container.Bind<ICoroutine>().AsSingle<ICoroutine>(new GameObject("Coroutines").AddComponent<CoroutineStarter>());
            // Unlike the session's, this payload is constructed by the container.
            Container.Bind<AccountAccessPayload>().AsSingle<AccountAccessPayload>();
            Container.Bind<ServerTime>().AsSingle<ServerTime>();
            Container.BindSelf<RequestingGameSignal>();
            Container.BindSelf<RequestingGameFailedSignal>();
            Container.Bind<IAPIService>().AsSingle<APIService>();
        }

        /// <summary>
        /// Binds the client API with the player cache the screens read; the player has logged in,
        /// so it sends the login's user and token.
        /// </summary>
        public IClientAPIService Login(IPlayerCache playerCache)
        {
            // The given cache is bound as an instance, so the client API and the screens built by
            // the test share one object.
            Container.Bind<IPlayerCache>().AsSingle(playerCache);
            Container.Bind<IClientAPIService>().AsSingle<ClientAPIService>();
            IClientAPIService api = Container.Get<IClientAPIService>();
            // The field is looked up by its private name. If no such field exists, GetField
            // returns null and the SetValue call throws.
            typeof(ClientAPIService).GetField("_authenticationPayload", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(api, new AuthPayload { UserID = User.UserID, UserToken = User.Token });
            return api;
        }

        /// <summary>The player as the backend keeps them.</summary>
        public JObject Profile()
        {
            lock (Server.Store.Lock)
            {
                // The profile is deep-cloned under the lock, so the caller gets a copy that later
                // server requests cannot change.
                return (JObject)User.Profile.DeepClone();
            }
        }

        /// <summary>Sets an injected property, as the scene's context would.</summary>
        public static void Inject(object target, string property, object value)
        {
            // Walks from the runtime type up through its base types using DeclaredOnly, so a
            // private property declared on a base class is still found and the most derived
            // declaration wins. If no type declares the property, MissingMemberException names the
            // type and the property.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetProperty(property, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new MissingMemberException(target.GetType().Name, property);
        }

        /// <summary>
        /// Works like the session's pump but with a configurable limit, 5000 ms by default.
        /// </summary>
        public bool PumpUntil(Func<bool> done, int timeoutMs = 5000)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                _dispatcher.Update();
                FrameLoop.RunFrame();
                if (done())
                {
                    return true;
                }
                Thread.Sleep(2);
            }
            return false;
        }

        public void Dispose()
        {
            // Only the server is stopped; the written static data file stays in the folder.
            Server.Dispose();
        }
    }
}
