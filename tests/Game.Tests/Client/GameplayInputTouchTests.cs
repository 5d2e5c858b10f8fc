/*
 * Assembles the touch input path by hand in the test's own container, with no host or scene. It
 * sets up a UI camera, a touch HUD with three sticks, the settings from GameplaySettingsTests, a
 * FakeService client, and menu and auto-aim objects made without constructors. TouchEventService
 * and TouchInputDevice are then built as non-lazy bindings. A hand-built pawn with a character and
 * a gun is announced through LocalPawnCreatedSignal. Fingers are fed one frame at a time through
 * Input.SetTouches, and ProcessPawnInput is read for move, aim and fire.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Game.Tests.Foundation;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.FTUE;
using Source.Core.WebServices.Data;
using Source.Core.Tweens;
using Source.Game.Cameras;
using Source.Game.InputDevices;
using Source.Game.Menus;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Menus.Settings;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// Fingers on the screen reach the pawn's input through the touch event service, the HUD's
    /// virtual sticks and the touch input device.
    /// </summary>
    [Collection("Engine")]
    public sealed class GameplayInputTouchTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        private readonly Container _container = new Container();

        public void Dispose()
        {
            // Touches are cleared first because Input keeps them statically across tests. The
            // container goes next, and the engine state last.
            Input.SetTouches();
            _container.Dispose();
            _engine.Dispose();
        }

        /// <summary>
        /// Besides the binding, the instance is written straight into the container's private
        /// _instances map under T. A Get of T then finds this exact object already made, so the
        /// container never builds these objects itself.
        /// </summary>
        private void Held<T>(T instance)
        {
            _container.Bind<T>().AsSingle(instance);
            ((Dictionary<Type, object>)typeof(Container).GetField("_instances", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_container))[typeof(T)] = instance;
        }

        /// <summary>
        /// A stick whose 400 x 400 pad is centred on the screen point (x, y); the UI camera maps
        /// one pixel to one world unit around the screen's centre.
        /// </summary>
        private static Joystick Stick(Transform hud, float x, float y)
        {
            var stick = new GameObject("Stick");
            stick.transform.SetParent(hud);
            // Worked example: with the screen centre at (960, 540), the screen point (300, 300)
            // becomes world (-660, -240, 0).
            stick.transform.position = new Vector3(x - 960f, y - 540f, 0f);
            var pad = new GameObject("Pad");
            RectTransform area = pad.AddComponent<RectTransform>();
            // The 400 x 400 pad reaches 200 units each way from the stick's centre.
            area.sizeDelta = new Vector2(400f, 400f);
            pad.transform.SetParent(stick.transform);
            Image image = pad.AddComponent<Image>();
            Joystick joystick = stick.AddComponent<Joystick>();
            // The fields the scene would otherwise wire are set by name on the Joystick.
            EngineState.SetField(joystick, "_touchPadAreaImage", image);
            EngineState.SetField(joystick, "_areaSprite", area);
            var nob = new GameObject("Nob");
            nob.transform.SetParent(pad.transform);
            EngineState.SetField(joystick, "_touchPadNobImage", nob.AddComponent<Image>());
            EngineState.SetField(joystick, "_title", new GameObject("Title").AddComponent<TextMeshProUGUI>());
            EngineState.SetField(joystick, "_canvasGroup", stick.AddComponent<CanvasGroup>());
            // The move test below drags the finger 100 pixels left of the stick's centre, which
            // equals this range.
            EngineState.SetField(joystick, "_movementRange", 100f);
            return joystick;
        }

        private static void Finger(int id, float x, float y, TouchPhase phase)
        {
            // Each call replaces all touches with one touch and runs one frame, so each phase is
            // seen in its own frame.
            Input.SetTouches(new Touch { fingerId = id, position = new Vector2(x, y), phase = phase });
            FrameLoop.RunFrame();
        }

        [Fact]
        public void TheVirtualSticksMoveAimAndFireThePawn()
        {
            var uiCamera = new GameObject("UICamera");
            // The object stays inactive while the camera and SceneCameras' fields are set, and it
            // is activated last. This way SceneCameras starts with its cameras in place.
            uiCamera.SetActive(false);
            uiCamera.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = uiCamera.AddComponent<Camera>();
            camera.orthographic = true;
            // This is half of the 1080-pixel height, which gives one world unit per screen pixel.
            camera.orthographicSize = 540f;
            SceneCameras sceneCameras = uiCamera.AddComponent<SceneCameras>();
            EngineState.SetField(sceneCameras, "_uiCamera", camera);
            // One camera serves as both the UI camera and the scene camera.
            EngineState.SetField(sceneCameras, "_sceneCamera", camera);
            uiCamera.SetActive(true);

            var hudObject = new GameObject("TouchHUD");
            TouchHUDPackage hud = hudObject.AddComponent<TouchHUDPackage>();
            // The move stick sits at the lower left, the primary stick at the lower right, and the
            // secondary stick above it, since Unity screen y grows upward.
            Joystick move = Stick(hudObject.transform, 300f, 300f);
            Joystick primary = Stick(hudObject.transform, 1600f, 300f);
            Joystick secondary = Stick(hudObject.transform, 1600f, 800f);
            EngineState.SetField(hud, "_moveStick", move);
            EngineState.SetField(hud, "_primaryStick", primary);
            EngineState.SetField(hud, "_secondaryStick", secondary);
            EngineState.SetField(hud, "_primaryCharge", new GameObject("PrimaryCharge").AddComponent<ChargeIndicator>());
            EngineState.SetField(hud, "_secondaryCharge", new GameObject("SecondaryCharge").AddComponent<ChargeIndicator>());
            // Empty arrays leave the HUD with no elements to flip.
            EngineState.SetField(hud, "_flipAreaElements", new RectTransform[0]);
            EngineState.SetField(hud, "_flipPositionElements", new RectTransform[0]);

            var log = new RecordingLog();
            // Settings come from the container that GameplaySettingsTests builds on this test's
            // data folder, sharing the same log.
            IContainer settings = GameplaySettingsTests.SettingsContainer(_engine.DataFolder, log);
            _container.Bind<ISBMLog>().AsSingle<ISBMLog>(log);
            _container.Bind<UserSettingsData>().AsSingle(settings.Get<UserSettingsData>());
            _container.Bind<InputDeviceSettings>().AsSingle(settings.Get<InputDeviceSettings>());
            _container.Bind<ISceneCameras>().AsSingle<ISceneCameras>(sceneCameras);
            // With no values given, every member of this FakeService client answers its type's
            // default.
            _container.Bind<IArmajetClientService>().AsSingle(FakeService<IArmajetClientService>.Create(new Dictionary<string, object>()));
            // The binding is transient, so each request gets its own FloatTweener.
            _container.Bind<ITween<float>>().AsTransient<FloatTweener>();
            // Every property of these two types whose type name ends in Signal is bound to itself,
            // unless the container already gives that type. A signal named by both types is
            // therefore bound once.
            foreach (Type type in new[] { typeof(TouchInputDevice), typeof(TouchHUDPackage) })
            {
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (property.PropertyType.Name.EndsWith("Signal") && _container.Get(property.PropertyType) == null)
                    {
                        // BindSelf is generic, so it is closed over the property type through
                        // reflection.
                        typeof(IContainer).GetMethod("BindSelf").MakeGenericMethod(property.PropertyType).Invoke(_container, null);
                    }
                }
            }
            // The tutorial and the menus are not built here: held as made, none running or open.
            Held(new FTUEService());
            // GetUninitializedObject makes the object without running any constructor.
            Held((MenuVisibilityController)RuntimeHelpers.GetUninitializedObject(typeof(MenuVisibilityController)));
            Held((AutoAimEngine)RuntimeHelpers.GetUninitializedObject(typeof(AutoAimEngine)));

            // As InputDeviceInstaller binds them on a phone; the scene context injects the sticks.
            _container.Bind<FireEngine>().AsSingle<FireEngine>();
            // Non-lazy bindings are built by CreateNoNLazyObjects below, after the sticks have
            // been injected.
            _container.Bind<ITouchInputService>().AsSingle<TouchEventService>().NonLazy();
            _container.Bind<TouchHUDPackage>().AsSingle<TouchHUDPackage>(hud);
            // The touch device is given two new GameObjects as arguments.
            _container.Bind<IInputDevice>().AsSingle<TouchInputDevice>().WithArguments(new GameObject("VirtualController"), new GameObject("MobileHUD")).NonLazy();
            _container.Inject(move);
            _container.Inject(primary);
            _container.Inject(secondary);
            _container.CreateNoNLazyObjects();
            IInputDevice device = _container.Get<IInputDevice>();
            Assert.IsType<TouchInputDevice>(device);

            var pawn = new GameObject("Pawn").AddComponent<PawnFacade>();
            // The pawn is disabled, so the frame loop runs none of its own updates on this
            // hand-built pawn.
            pawn.enabled = false;
            // A live pawn of a match whose jetpack holds 100 fuel, holding a ten-round gun.
            var match = (NorviRioCore)RuntimeHelpers.GetUninitializedObject(typeof(NorviRioCore));
            EngineState.SetField(match, "_config", new RoomConfig { FuelMax = 100f });
            var character = new CharacterEntity { Health = 100 };
            EngineState.SetField(character, "_game", match);
            var gun = new WeaponContext(match, character, null);
            EngineState.SetField(gun, "_weaponInfo", new Weapon { Ammo = 10 });
            EngineState.SetField(character, "_primaryWeaponContext", gun);
            pawn.SetEntity(character);
            // This announces the pawn as the local one. The aim checks below show that it reached
            // the device.
            _container.Get<LocalPawnCreatedSignal>().Fire(pawn);

            // A finger on the move stick dragged to the left and up.
            Finger(0, 300f, 300f, TouchPhase.Began);
            // Worked example: moving from the stick's centre (300, 300) to (200, 360) is 100 left
            // and 60 up. So MoveLeft is set, and neither MoveRight nor MoveDown is.
            Finger(0, 200f, 360f, TouchPhase.Moved);
            var state = new PlayerInputState();
            // state is passed by ref and reused across calls, so the later false checks also show
            // the device clearing what it set.
            device.ProcessPawnInput(true, ref state);
            Assert.True(state.MoveLeft);
            Assert.False(state.MoveRight);
            Assert.False(state.MoveDown);

            Finger(0, 200f, 360f, TouchPhase.Ended);
            // Clearing the touches leaves no finger at all for this read.
            Input.SetTouches();
            device.ProcessPawnInput(true, ref state);
            Assert.False(state.MoveLeft);

            // A finger held on the aim stick aims and fires until it lifts.
            Finger(1, 1600f, 300f, TouchPhase.Began);
            device.ProcessPawnInput(true, ref state);
            Assert.True(pawn.IsAiming);
            Assert.True(state.Fire);
            // Ending finger 1 stops both aiming and firing on the next read.
            Finger(1, 1600f, 300f, TouchPhase.Ended);
            device.ProcessPawnInput(true, ref state);
            Assert.False(pawn.IsAiming);
            Assert.False(state.Fire);
        }
    }
}
