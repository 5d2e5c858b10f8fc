using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Dispatching;
using Source.Core.Caches;
using Source.Core.ThirdParty;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.WebServices;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;

namespace Source.Core.Installers
{
    /// <summary>
    /// Binds the web API: the backend client (offline or online), the static data, the client
    /// calls made on top of it and the signals the backend's answers and notifications raise.
    /// Called by SettingsInstaller after the settings it reads are bound.
    /// </summary>
    public static class APIInstaller
    {
        public static void InstallBindings(IContainer container)
        {
            // Answers of requests sent off the main thread are queued here and run on the main
            // loop.
            container.BindSelf<CallbackDispatcher>();
            container.BindSelf<ServerTime>();
            container.Bind<AccountAccessPayload>().AsSingle(new AccountAccessPayload { Data = new AccountAccessPayloadData() });
            container.BindSelf<DeepLinkContext>();

            container.Bind<IDataService>().AsSingle<DataService>();

            // Offline mode is read from the saved user settings, so it holds until the next start.
            var userSettingsData = container.Get<UserSettingsData>();
            if (userSettingsData != null && userSettingsData.OfflineMode)
            {
                container.Bind<IAPIService>().AsSingle<OfflineAPIService>();
            }
            else
            {
                container.Bind<IAPIService>().AsSingle<APIService>();
            }

            container.Bind<IClientAPIService>().AsSingle<ClientAPIService>();
            container.Bind<TelemetryService>().AsSingle<TelemetryService>();

            // Signals
            container.BindSelf<RequestingGameSignal>();
            container.BindSelf<RequestingGameFailedSignal>();
            container.BindSelf<RTNEventReceivedSignal>();
            container.BindSelf<PusherEventReceivedSignal>();
            container.BindSelf<PushNotificationOpenedEvent>();
        }
    }
}
