/*
 * Builds a camera rig by hand, lets the scene's CameraInstaller bind it into a dependency
 * container filled with fake services, then fires the local-pawn and projectile signals and runs
 * frames to see where the camera settles. The rig's components are private fields of the
 * controller, so they are set by reflection as the scene would have serialized them. BindSignals
 * and Held supply bindings the installer needs but this test does not build. Each test owns an
 * engine state and a container, and Dispose tears both down. A second test checks that the sun
 * component reads its light's values when the scene-visible signal fires.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Com.LuisPedroFonseca.ProCamera2D;
using Game.Tests.Foundation;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Core.NeonService;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Cameras;
using Source.Game.Data;
using Source.Game.Gameplay;
using Source.Game.Graphics;
using Source.Game.InputDevices;
using Source.Game.Menus;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Objects.Projectiles;
using Source.Game.Settings;
using Source.Game.Signals;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Logging;
using UnityEngine;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// The gameplay scene's camera rig, bound by its CameraInstaller, following the local pawn.
    /// </summary>
    [Collection("Engine")]
    public sealed class GameplayCameraTests : IDisposable
    {
        /// <summary>
        /// One engine state per test; the xUnit "Engine" collection keeps these tests from running
        /// in parallel with others in that collection.
        /// </summary>
        private readonly EngineState _engine = new EngineState();
        private readonly Container _container = new Container();

        public void Dispose()
        {
            // Torn down in the reverse order of creation: the container first, then the engine
            // state it was built in.
            _container.Dispose();
            _engine.Dispose();
        }

        /// <summary>
        /// Binds, as itself, each concrete property type of the given type that derives from the
        /// generic signal base, so the controller's injected signal properties resolve.
        /// </summary>
        private void BindSignals(Type type)
        {
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type signal = property.PropertyType;
                bool isSignal = false;
                // The whole base chain is walked, so a signal deriving from the generic base
                // through intermediate classes is still found.
                for (Type t = signal; t != null; t = t.BaseType)
                {
                    isSignal |= t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SYBEVAN.DependencyInjection.Signals.SignalBase<>);
                }
                // Types the container already resolves are skipped, so this method adds at most
                // one binding per signal type.
                if (isSignal && !signal.IsAbstract && _container.Get(signal) == null)
                {
                    // The type is known only at run time, so the generic BindSelf is closed over
                    // it through reflection.
                    typeof(IContainer).GetMethod("BindSelf").MakeGenericMethod(signal).Invoke(_container, null);
                }
            }
        }

        /// <summary>
        /// Binds the instance as a singleton and also writes it into the container's private
        /// instance table under T, so lookups find it as already made and never construct one.
        /// </summary>
        private void Held<T>(T instance)
        {
            _container.Bind<T>().AsSingle(instance);
            ((Dictionary<Type, object>)typeof(Container).GetField("_instances", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_container))[typeof(T)] = instance;
        }

        /// <summary>
        /// Runs the frames (180 by default) and returns the camera's x and y; the conversion to
        /// Vector2 drops the z of -10.
        /// </summary>
        private static Vector2 Settle(Camera camera, int frames = 180)
        {
            FrameLoop.RunFrames(frames);
            return camera.transform.position;
        }

        /// <summary>
        /// The audio listener, which the camera's mirror follows, may be missing.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheCameraFollowsTheLocalPawnInsideTheMapAndShakesOnAHit(bool audioListener)
        {
            // The rig as the scene holds it; the map is 80 x 40 around the origin.
            var rig = new GameObject("Camera");
            // A z of -10 puts the camera in front of the 2D plane; the assertions check only x and
            // y.
            rig.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = rig.AddComponent<Camera>();
            camera.orthographic = true;
            // With the orthographic size of 5 checked below, this 16:9 aspect gives a half width
            // of 5 * 16 / 9, about 8.889.
            camera.aspect = 16f / 9f;
            ProCamera2D proCamera = rig.AddComponent<ProCamera2D>();
            ProCamera2DNumericBoundaries boundaries = rig.AddComponent<ProCamera2DNumericBoundaries>();
            ProCamera2DShake shake = rig.AddComponent<ProCamera2DShake>();
            shake.ShakePresets.Add(ScriptableObject.CreateInstance<ShakePreset>());
            ProCamera2DPanAndZoom panAndZoom = rig.AddComponent<ProCamera2DPanAndZoom>();
            ProCamera2DCinematics cinematics = rig.AddComponent<ProCamera2DCinematics>();
            CameraController controller = rig.AddComponent<CameraController>();
            // EngineState.SetField writes each private reference the controller reads.
            EngineState.SetField(controller, "_cameraTransform", rig.transform);
            EngineState.SetField(controller, "_camera", camera);
            EngineState.SetField(controller, "_proCamera", proCamera);
            EngineState.SetField(controller, "_boundaries", boundaries);
            EngineState.SetField(controller, "_shake", shake);
            EngineState.SetField(controller, "_touchPanAndZoom", panAndZoom);
            EngineState.SetField(controller, "_cinematic", cinematics);
            CameraInstaller installer = new GameObject("Installers").AddComponent<CameraInstaller>();
            EngineState.SetField(installer, "_cameraControllerPrefab", controller);

            var bounds = new AABB2D();
            bounds.FromMinMax(new Vector2D(-40f, -20f), new Vector2D(40f, 20f));
            var log = new RecordingLog();
            _container.Bind<ISBMLog>().AsSingle<ISBMLog>(log);
            // The theory runs twice: once with a listener component and once with null.
            _container.Bind<IAudioService>().AsSingle(FakeService<IAudioService>.Create(new Dictionary<string, object> { ["AudioListener"] = audioListener ? new GameObject("Listener").AddComponent<AudioListener>() : null }));
            // Only GetMap answers, with a map whose Asset is "Arena"; every other member returns
            // its type's default.
            _container.Bind<IDataService>().AsSingle(FakeService<IDataService>.Create(new Dictionary<string, object> { ["GetMap"] = new Map { Asset = "Arena" } }));
            _container.Bind<IVisualDataService>().AsSingle(FakeService<IVisualDataService>.Create(new Dictionary<string, object>()));
            _container.Bind<ITouchInputService>().AsSingle(FakeService<ITouchInputService>.Create(new Dictionary<string, object>()));
            _container.Bind<INeonService>().AsSingle(FakeService<INeonService>.Create(new Dictionary<string, object>()));
            _container.Bind<ArenaLoader>().AsSingle(new ArenaLoader(log, null, null, null, null, null, null));
            // The real settings asset, loaded from its Resources path.
            _container.Bind<GameSettings>().AsSingle(Resources.Load<GameSettings>("Settings/GameSettings"));
            _container.Bind<IArmajetClientService>().AsSingle(FakeService<IArmajetClientService>.Create(new Dictionary<string, object>
            {
                ["GameInstance"] = RuntimeHelpers.GetUninitializedObject(typeof(NorviRioCore)),
                ["MapBounds"] = bounds,
                ["PawnFacades"] = new ReadOnlyCollection<PawnFacade>(new List<PawnFacade>()),
            }));
            // Covers every signal property the controller has, whether or not the installer binds
            // it.
            BindSignals(typeof(CameraController));
            // The menus and the tutorial of the project are not built here: their services are
            // held as already made, with no menu open and no tutorial running.
            Held(new FTUEService());
            Held((MenuVisibilityController)RuntimeHelpers.GetUninitializedObject(typeof(MenuVisibilityController)));

            // Bindings first, then the non-lazy objects are built, so the controller is listening
            // before any signal below fires.
            installer.InstallBindings(_container);
            _container.CreateNoNLazyObjects();
            Assert.Same(controller, _container.Get<ICameraController>());
            Assert.Equal(new Rect(-40f, -20f, 80f, 40f), _container.Get<MapContext>().MapSize);

            // The local pawn arrives and spawns near the right edge of the map.
            var pawnObject = new GameObject("Pawn");
            PawnFacade pawn = pawnObject.AddComponent<PawnFacade>();
            pawn.enabled = false;
            pawn.SetEntity(new CharacterEntity { Health = 100 });
            // x = 38 lies 2 inside the map's right edge at 40.
            pawnObject.transform.position = new Vector3(38f, 0f, 0f);
            // The signal hands the pawn to the camera; the next line then invokes the pawn's
            // private spawn handler with false, as a spawn would.
            _container.Get<LocalPawnCreatedSignal>().Fire(pawn);
            ((PawnSpawnedHandler)typeof(PawnFacade).GetField("PawnSpawned", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pawn)).Invoke(false);

            // The screen (5 high each side, 16:9) stays inside the right edge at 40.
            Vector2 atEdge = Settle(camera);
            Assert.Equal(5f, camera.orthographicSize, 3);
            // The centre is clamped to 40 - 8.889 = 31.111, so the screen's right side stops at
            // the map edge although the pawn stands at 38.
            Assert.Equal(40f - 5f * 16f / 9f, atEdge.x, 2);
            Assert.Equal(0f, atEdge.y, 2);

            // At (10, 5) the screen reaches x 1.1 to 18.9 and y 0 to 10, all inside the map, so
            // the camera centres on the pawn.
            pawnObject.transform.position = new Vector3(10f, 5f, 0f);
            Vector2 followed = Settle(camera);
            Assert.Equal(10f, followed.x, 2);
            Assert.Equal(5f, followed.y, 2);

            // A rocket bursts next to the pawn: the camera shakes, then comes back to it.
            var rocketObject = new GameObject("Rocket");
            ProjectileFacade rocket = rocketObject.AddComponent<ProjectileFacade>();
            rocket.enabled = false;
            EngineState.SetField(rocket, "_entity", new ProjectileEntity());
            // The burst at (11, 5) is 1 from the pawn at (10, 5), inside this radius of 5.
            EngineState.SetField(rocket, "_damageRadius", 5f);
            EngineState.SetField(rocket, "_hitKnockback", 16f);
            rocketObject.transform.localPosition = new Vector3(11f, 5f, 0f);
            _container.Get<ProjectileDestroyedSignal>().Fire(rocket);

            // Records the furthest the camera strays from its settled spot over 30 frames; a shake
            // must move it more than 1.
            float furthest = 0f;
            for (int i = 0; i < 30; i++)
            {
                FrameLoop.RunFrame();
                furthest = Mathf.Max(furthest, Vector2.Distance(camera.transform.position, followed));
            }
            Assert.True(furthest > 1f, $"the camera moved only {furthest} on the hit");
            // Sixty more frames must bring it back to the pawn at (10, 5).
            Vector2 after = Settle(camera, 60);
            Assert.Equal(10f, after.x, 2);
            Assert.Equal(5f, after.y, 2);
            EngineState.SetField(rocket, "_entity", null);
        }

        /// <summary>
        /// The sun's values come from the light component, and that light is disabled once they are
        /// registered.
        /// </summary>
        [Fact]
        public void TheSunRegistersAsADirectionalLightWithItsIntensityWhenTheSceneShows()
        {
            var sunObject = new GameObject("Sun");
            Light light = sunObject.AddComponent<Light>();
            light.type = LightType.Directional;
            light.intensity = 0.8f;
            SYBEVANDirectionalLight sun = sunObject.AddComponent<SYBEVANDirectionalLight>();
            EngineState.SetField(sun, "_light", light);
            var visible = new GameplaySceneVisibleSignal();
            EngineState.SetField(sun, "_gameplaySceneVisibleSignal", visible);
            sun.Initialize();

            // Fired after Initialize, so the sun's subscription already exists.
            visible.Fire();

            Assert.Equal(LightType.Directional, sun.LightType);
            Assert.Equal(0.8f, sun.Intensity);
            Assert.False(light.enabled);
        }
    }
}
