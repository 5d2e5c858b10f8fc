/*
 * Builds the configuration bindings. BuildSettings is read from a JSON text asset in Resources.
 * When the asset is present, its APISettings and LogSettings are bound if they are set. When it is
 * absent, a fallback APISettings and BuildSettings are built in code and an error is logged.
 * GameSettings and InputDeviceSettings come from the inspector, user settings and two signals are
 * added, and APIInstaller.InstallBindings runs last with the same container.
 */
using Newtonsoft.Json;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.Logging;
using Source.Core.Caches;
using Source.Core.Settings;
using Source.Core.Util;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.InputDevices;
using Source.Game.Settings;
using Source.Game.UI.Menus.Settings;
using UnityEngine;

namespace Source.Core.Installers
{
    public sealed class SettingsInstaller : MonoInstaller
    {
        [SerializeField] private GameSettings _gameSettings = null;
        [SerializeField] private InputDeviceSettings _inputDeviceSettings = null;

        private static readonly string BuildSettingsPath = "Settings/BuildSettings";

        public override void InstallBindings(IContainer container)
        {
            container.BindSelf<GameCache>();

            var buildSettingsFile = Resources.Load<TextAsset>(BuildSettingsPath);
            if (buildSettingsFile != null)
            {
                // Deserialized from the asset text. The nested APISettings and LogSettings may
                // come back null, so each is checked separately.
                var buildSettings = JsonConvert.DeserializeObject<BuildSettings>(buildSettingsFile.text);
                container.Bind<BuildSettings>().AsSingle(buildSettings);
                
                if (buildSettings.APISettings != null)
                {
                    // The authentication platform is set at runtime from PlatformUtility before
                    // binding, replacing whatever value the JSON held.
                    buildSettings.APISettings.AuthenticationType = PlatformUtility.GetAuthenticationPlatform();
                    container.Bind<APISettings>().AsSingle(buildSettings.APISettings);
                }

                if (buildSettings.LogSettings != null)
                {
                    container.Bind<LogSettings>().AsSingle(buildSettings.LogSettings);
                    // A missing host is only reported, and the LogSettings binding above still
                    // stands.
                    if (buildSettings.LogSettings.Host == null)
                    {
                        Debug.LogError("Log host could not be found.  Publish build settings with a valid host.");
                    }
                }
                else
                {
                    Debug.LogError("Log settings could not be found.  Publish build settings.");
                }
            }
            else
            {
                // Fallback used when the asset is absent. The same instance is bound directly and
                // also wrapped in BuildSettings. LogSettings is not bound in this branch.
                var prodAPISettings = new APISettings(
                    string.Empty,
                    string.Empty,
                    "https://platform-dev.example",
                    "https://store-dev.example",
                    string.Empty,
                    -1,
                    AuthenticationType.Standard);
                container.Bind<APISettings>().AsSingle(prodAPISettings);
                container.Bind<BuildSettings>().AsSingle(new BuildSettings(true, prodAPISettings));
                Debug.LogError("Build settings could not be found.  Publish build settings.");
            }

            // Without an inspector reference, GameSettings stays unbound and only an error naming
            // this GameObject is logged.
            if (_gameSettings != null)
            {
                container.Bind<GameSettings>().AsSingle(_gameSettings);
            }
            else
            {
                Debug.LogError("Game settings reference not set! GameObject: " + name);
            }
            
            // The container constructs UserSettingsData itself, unlike the inspector-assigned
            // settings above.
            container.Bind<UserSettingsData>().AsSingle<UserSettingsData>();
            container.BindSelf<SaveUserSettingsSignal>();
            container.Bind<InputDeviceSettings>().AsSingle(_inputDeviceSettings);
            container.BindSelf<ResolutionChangedSignal>();

            // Runs after every binding above, so whatever APIInstaller registers goes into the
            // same container after APISettings, where one was bound.
            APIInstaller.InstallBindings(container);
        }
    }
}
