/*
 * Checks that user settings saved to storage in a test folder load back in a later container:
 * rebound keys, the offline flag, a key cleared to none, and scroll-wheel bindings sent through
 * JSON. SettingsContainer binds the log, the storage, the save signal, the input device settings
 * holding the default desktop buttons, the build settings and the user settings. Each call builds
 * a new container on the same folder, so resolving UserSettingsData a second time reads whatever
 * the first one saved, as the next session would.
 */
using System;
using Game.Tests.Foundation;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Game.InputDevices;
using Source.Game.UI.Menus.Settings;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Logging;
using UnityEngine;
using Xunit;

namespace Game.Tests.Client
{
    [Collection("Engine")]
    public sealed class GameplaySettingsTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        /// <summary>
        /// The user settings as the settings installer binds them, on a storage in the test's folder.
        /// </summary>
        internal static IContainer SettingsContainer(string folder, RecordingLog log)
        {
            // The default bindings that loaded settings fall back to; later tests expect them,
            // such as S for MoveDown and A for MoveLeft.
            var buttons = new DesktopButtons
            {
                MoveUp = new Key(KeyCode.W),
                MoveLeft = new Key(KeyCode.A),
                MoveRight = new Key(KeyCode.D),
                MoveDown = new Key(KeyCode.S),
                UsePerk = new Key(KeyCode.Q),
                Fire = new Key(KeyCode.Mouse0),
                FireSecondary = new Key(KeyCode.Mouse1),
                Dodge = new Key(KeyCode.Space),
            };
            var inputSettings = ScriptableObject.CreateInstance<InputDeviceSettings>();
            // The buttons go into the private _desktopButtons field, because the settings asset is
            // created empty with CreateInstance.
            EngineState.SetField(inputSettings, "_desktopButtons", buttons);

            var container = new Container();
            container.Bind<ISBMLog>().AsSingle<ISBMLog>(log);
            // Both storage paths point at the same folder, so a second container built on that
            // folder reads the file the first one saved.
            container.Bind<IStorageService>().AsSingle<IStorageService>(new StorageService(folder, folder));
            container.Bind<SaveUserSettingsSignal>().AsSingle<SaveUserSettingsSignal>();
            container.Bind<InputDeviceSettings>().AsSingle(inputSettings);
            container.Bind<BuildSettings>().AsSingle(new BuildSettings(null, null, null, new FeatureSettings(), null, null, null));
            // UserSettingsData is resolved by the container from the bindings above when Get asks
            // for it.
            container.Bind<UserSettingsData>().AsSingle<UserSettingsData>();
            return container;
        }

        [Fact]
        public void SavedKeyBindingsAndSettingsLoadIntoTheNextSession()
        {
            var log = new RecordingLog();
            var first = SettingsContainer(_engine.DataFolder, log).Get<UserSettingsData>();
            // Fire and MoveDown are rebound through SetKey by action name, and the offline flag is
            // changed too, before one Save writes all of them.
            first.ControllerSetttings.DesktopButtons.SetKey(ActionNames.Fire, new Key(KeyCode.F));
            first.ControllerSetttings.DesktopButtons.SetKey(ActionNames.MoveDown, new Key(KeyCode.X));
            first.OfflineMode = true;
            first.Save();

            var second = SettingsContainer(_engine.DataFolder, log).Get<UserSettingsData>();

            Assert.Equal(KeyCode.F, second.ControllerSetttings.DesktopButtons.GetKey(ActionNames.Fire).Button);
            Assert.Equal(KeyCode.X, second.ControllerSetttings.DesktopButtons.GetKey(ActionNames.MoveDown).Button);
            // MoveLeft was never changed, so after the reload it still reads as the default A.
            Assert.Equal(KeyCode.A, second.ControllerSetttings.DesktopButtons.MoveLeft.Button);
            Assert.True(second.OfflineMode);
            // No error was logged while saving or loading.
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void AFileSavedWithoutADownKeyTakesTheDefaultOne()
        {
            var log = new RecordingLog();
            var first = SettingsContainer(_engine.DataFolder, log).Get<UserSettingsData>();
            // MoveDown is saved as KeyCode.None; the reload gives back the default S in its place.
            first.ControllerSetttings.DesktopButtons.MoveDown = new Key(KeyCode.None);
            first.Save();

            var second = SettingsContainer(_engine.DataFolder, log).Get<UserSettingsData>();

            Assert.Equal(KeyCode.S, second.ControllerSetttings.DesktopButtons.MoveDown.Button);
        }

        [Fact]
        public void AScrollWheelBindingKeepsItsDirectionWhenReserialised()
        {
            // Both scroll-wheel keys go through a JSON round trip. Equality with fresh keys shows
            // both flags survive the round trip, and the up key stays distinct from an unbound
            // key.
            Key scrollDown = JsonUtility.FromJson<Key>(JsonUtility.ToJson(new Key(true, false)));
            Key scrollUp = JsonUtility.FromJson<Key>(JsonUtility.ToJson(new Key(true, true)));

            Assert.Equal(new Key(true, false), scrollDown);
            Assert.Equal(new Key(true, true), scrollUp);
            Assert.NotEqual(new Key(KeyCode.None), scrollUp);
        }
    }
}
