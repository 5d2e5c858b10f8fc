/*
 * Checks that the desktop input device turns held keys into a player's input state through the key
 * bindings in the user settings, and that the input controller chooses the primary or secondary
 * weapon from the allowed input of the current tutorial step. Device builds a device and sets its
 * FireEngine and UserSettingsData properties by reflection. Read runs one frame and then asks the
 * device to fill a fresh state, so keys set with Input.SetKey before the call are the ones it
 * sees. The settings come from GameplaySettingsTests.SettingsContainer on the data folder of this
 * test's EngineState.
 */
using System;
using System.Reflection;
using Game.Tests.Foundation;
using NorviRio.Core;
using Source.Core.FTUE;
using Source.Game.InputDevices;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so the process-wide key and frame state
    /// that each test here changes does not overlap with other tests in the Engine collection.
    /// </summary>
    [Collection("Engine")]
    public sealed class GameplayInputTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one class instance per test, so each test gets its own engine state and
        /// data folder, and Dispose releases them after that test.
        /// </summary>
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        /// <summary>
        /// The property is looked up on DesktopInputDevice rather than on the target's runtime
        /// type, with both public and non-public instance bindings. A name that matches no property
        /// makes GetProperty return null, and the call then throws.
        /// </summary>
        private static void SetProperty(object target, string name, object value)
        {
            typeof(DesktopInputDevice).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        private DesktopInputDevice Device(UserSettingsData settings)
        {
            // Both constructor arguments are null; the two properties that reading input needs are
            // set below by reflection.
            var device = new DesktopInputDevice(null, null);
            SetProperty(device, "FireEngine", new FireEngine());
            SetProperty(device, "UserSettingsData", settings);
            return device;
        }

        private static PlayerInputState Read(DesktopInputDevice device, bool canControlPawn)
        {
            // One frame runs before the read, so every key change made since the last read reaches
            // the device first.
            FrameLoop.RunFrame();
            var state = new PlayerInputState();
            // The device writes into the state passed by reference; the state starts with every
            // flag false.
            device.ProcessPawnInput(canControlPawn, ref state);
            return state;
        }

        [Fact]
        public void KeysMapToMovesThroughTheRebindingInTheSettings()
        {
            var settings = GameplaySettingsTests.SettingsContainer(_engine.DataFolder, new RecordingLog()).Get<UserSettingsData>();
            // MoveLeft moves from its default A to J, while MoveRight stays on D, so holding J and
            // D sets both left and right in the same read.
            settings.ControllerSetttings.DesktopButtons.SetKey(ActionNames.MoveLeft, new Key(KeyCode.J));
            var device = Device(settings);

            Input.SetKey(KeyCode.J, true);
            Input.SetKey(KeyCode.D, true);
            PlayerInputState state = Read(device, true);
            Assert.True(state.MoveLeft);
            Assert.True(state.MoveRight);
            Assert.False(state.MoveDown);

            // With J released and A held, MoveLeft stays false, so the rebinding replaced A rather
            // than adding J beside it.
            Input.SetKey(KeyCode.J, false);
            Input.SetKey(KeyCode.A, true);
            state = Read(device, true);
            Assert.False(state.MoveLeft);
        }

        /// <summary>A device whose player holds the secondary fire.</summary>
        private sealed class SecondaryHeldDevice : IInputDevice
        {
            /// <summary>
            /// Both flags are set on every call, so any secondary fire missing from the result was
            /// removed by the controller, not by this device.
            /// </summary>
            public void ProcessPawnInput(bool canControlPawn, ref PlayerInputState state)
            {
                state.IsSecondary = true;
                state.Fire = true;
            }

            public float ProcessLocalPlayerAngle(bool canControlPawn) => 0f;
            public void ProcessNonPawnInput() { }
            public void ShowDeviceUI(bool visible) { }
        }

        [Fact]
        public void ATutorialStepThatBlocksWeaponSwitchingKeepsThePrimaryWeapon()
        {
            // InputController is built through a non-public constructor, with this device as the
            // first argument and null as the second.
            var controller = (InputController)Activator.CreateInstance(typeof(InputController), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { new SecondaryHeldDevice(), null }, null);
            controller.InputStateContainer = new InputStateContainer();
            controller.FtueService = new FTUEService();
            // OnFTUEStepChanged is non-public and is invoked by reflection with the new step and
            // false.
            MethodInfo stepChanged = typeof(InputController).GetMethod("OnFTUEStepChanged", BindingFlags.Instance | BindingFlags.NonPublic);

            // With a step that allows only primary firing, the secondary fire the device reports
            // does not reach the controller's input.
            stepChanged.Invoke(controller, new object[] { new FTUEStep(inputAvailability: FTUEInputAvailability.PrimaryFiring), false });
            Assert.False(controller.GetInput().IsSecondary);

            // The grenade step allows only secondary firing, which needs the secondary weapon.
            stepChanged.Invoke(controller, new object[] { new FTUEStep(inputAvailability: FTUEInputAvailability.SecondaryFiring), false });
            Assert.True(controller.GetInput().IsSecondary);
        }

        [Fact]
        public void NothingMovesWhileThePawnCannotBeControlled()
        {
            var settings = GameplaySettingsTests.SettingsContainer(_engine.DataFolder, new RecordingLog()).Get<UserSettingsData>();
            var device = Device(settings);

            // A and S are the default left and down keys, so only the false canControlPawn flag
            // can keep these moves out of the state.
            Input.SetKey(KeyCode.A, true);
            Input.SetKey(KeyCode.S, true);
            PlayerInputState state = Read(device, false);

            Assert.False(state.MoveLeft);
            Assert.False(state.MoveDown);
        }
    }
}
