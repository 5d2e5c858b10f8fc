/*
 * Each test builds a fresh GameHost that logs in as a guest on its own port, then runs engine
 * frames until the Menus scene is loaded. The tests then reach the services through
 * ProjectContext.ProjectContainer and check what they do. Private fields and Unity messages are
 * reached by reflection where the services expose no public way in. Waits go through _host.Run,
 * which returns whether its condition came true, so each wait asserts on that result. The "Engine"
 * collection makes xUnit run these tests one after another, because they share the engine and the
 * project container.
 */
using System;
using Game.Tests.Foundation;
using Host;
using Source.Core.Caches;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.Connectivity;
using Source.Core.Overlays;
using Source.Core.Scenes;
using Source.Core.Debugging;
using Source.Core.FTUE;
using Source.Core.AssetBundleServices;
using Source.Core.ResourceServices;
using Source.Game.Data;
using SYBEVAN.DependencyInjection.Context;
using UnityEngine;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// The project-wide services in the running program, as the host starts it and a guest logs
    /// in: the debug menu, scene loading, the application's state, audio volumes and the tutorial.
    /// </summary>
    [Collection("Engine")]
    public sealed class ServicesRunningTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so every test gets its own EngineState, and
        /// its DataFolder is handed to the host.
        /// </summary>
        private readonly EngineState _engine = new EngineState();
        private readonly GameHost _host;

        public ServicesRunningTests()
        {
            _host = new GameHost(new HostOptions { Guest = true, MaxFrames = 3000, DataFolder = _engine.DataFolder, Port = BootTests.FreePort() });
            // The constructor fails every test unless the boot reaches the Menus scene, and
            // BootDescription is added to the failure message.
            Assert.True(_host.Run(() => _host.LoadedScenes.Contains("Menus")), "the Menus scene was not reached: " + _host.BootDescription);
        }

        public void Dispose()
        {
            // The host is disposed before the EngineState whose data folder it was given.
            _host.Dispose();
            _engine.Dispose();
        }

        [Fact]
        public void DebugMenuOpensOnlyForAnAdminProfile()
        {
            var debug = ProjectContext.ProjectContainer.Get<IDebugService>();

            // The guest is no admin: the boot validated that, so the menu stays shut.
            debug.Display(true);
            // Without the admin flag, Display(true) leaves the menu hidden.
            Assert.False(debug.Visible);

            // Setting the flag on the cached profile is not enough on its own: ValidateAccess is
            // called so the service checks again before the second Display.
            ProjectContext.ProjectContainer.Get<IPlayerCache>().UserData.Profile.IsAdmin = true;
            debug.ValidateAccess();
            debug.Display(true);

            Assert.True(debug.Visible);
        }

        [Fact]
        public void TutorialResumesItsCheckpointUntilItExpiresAndThenPlaysOnTheLoopback()
        {
            var ftue = ProjectContext.ProjectContainer.Get<FTUEService>();
            // Checkpoint save times are written in the same clock that TryGetServerTime reports.
            Assert.True(ProjectContext.ProjectContainer.Get<ServerTime>().TryGetServerTime(out long now));

            // A fresh checkpoint at a menu step resumes there, in the menus.
            PlayerPrefs.SetString("FTUECheckpointSaveTime", now.ToString());
            // The step is stored as the enum's int value.
            PlayerPrefs.SetInt("FTUECheckpointStep", (int)FTUEStepIndex.GoToArmoryStep);
            // Start reads both checkpoint keys written just above.
            ftue.Start();
            Assert.True(ftue.IsActive);
            Assert.Equal(FTUEStepIndex.GoToArmoryStep, ftue.BaseStepIndex);

            // Three days and a second later it has expired: the tutorial starts over in its
            // offline practice match on the loopback server.
            PlayerPrefs.SetString("FTUECheckpointSaveTime", (now - 259201).ToString());
            // 259201 is 3 × 86400 + 1, so the save time is counted in seconds and now lies one
            // second past three days; this second Start reads the prefs again.
            ftue.Start();
            Assert.Equal(FTUEStepIndex.FirstStep, ftue.BaseStepIndex);
            var loopback = ProjectContext.ProjectContainer.Get<IArmajetLoopbackService>();
            Assert.True(loopback.IsRunning);

            // The loopback that Start launched is stopped before the test ends.
            loopback.Stop();
        }

        [Fact]
        public void ApplicationPauseResumeAndLostInternetReachTheGame()
        {
            // The list records every value the signal sends, in order.
            var paused = new System.Collections.Generic.List<bool>();
            ProjectContext.ProjectContainer.Get<ApplicationPausedSignal>().Register(paused.Add);
            // ApplicationService is found as a scene component rather than taken from the
            // container.
            var application = UnityEngine.Object.FindObjectOfType<ApplicationService>();
            Assert.NotNull(application);
            // OnApplicationPause is a non-public Unity message, so it is invoked by reflection as
            // the engine would call it.
            System.Reflection.MethodInfo pause = typeof(ApplicationService).GetMethod("OnApplicationPause", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            // The engine tells of a pause and the resume that follows it.
            pause.Invoke(application, new object[] { true });
            pause.Invoke(application, new object[] { false });
            // The pause and the resume each reach the signal once, in the order they were sent.
            Assert.Equal(new[] { true, false }, paused);

            // Losing the internet outside a match asks the player to check the connection.
            var messageBox = ProjectContext.ProjectContainer.Get<IMessageBox>();
            Assert.False(messageBox.Visible);
            // No frame runs between setting the status and the check, so the change is handled as
            // soon as it is set.
            InternetReachabilityVerifier.Instance.status = InternetReachabilityVerifier.Status.Offline;
            Assert.True(messageBox.Visible);
        }

        [Fact]
        public void VolumesGoToTheMixerAndTheSettings()
        {
            var audio = ProjectContext.ProjectContainer.Get<IAudioService>();
            // The mixer is read from AudioService's private _audioMixer field, so the cast assumes
            // the bound IAudioService is an AudioService.
            var mixer = (UnityEngine.Audio.AudioMixer)typeof(AudioService).GetField("_audioMixer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(audio);

            audio.SetMusicVolume(40f);
            // Zero is the edge case checked below.
            audio.SetSoundEffectVolume(0f);

            // The settings keep the volumes as they were passed, while the mixer gets its own
            // values.
            Assert.Equal(40f, audio.AudioVolumes.MusicVolume);
            Assert.Equal(0f, audio.AudioVolumes.SFXVolume);
            // The music value is only checked to exist; only the effects value is compared.
            Assert.True(mixer.GetFloat(AudioConstants.MusicVolumeParam, out float _));
            Assert.True(mixer.GetFloat(AudioConstants.SFXVolumeParam, out float sfx));
            // A volume of zero is the mute level.
            Assert.Equal(-80f, sfx);
        }

        [Fact]
        public void SceneLoaderRunsOneLoadAtATime()
        {
            var loader = ProjectContext.ProjectContainer.Get<ISceneLoader>();
            // The boot's own load must finish first, or the LoadScene below would be dropped like
            // the second one.
            Assert.True(_host.Run(() => !loader.IsLoading), "the boot's load did not finish");
            var changes = new System.Collections.Generic.List<string>();
            // Each change is recorded as "old>new".
            loader.SceneChanged += (oldScene, newScene) => changes.Add(oldScene + ">" + newScene);

            loader.LoadScene(SceneNames.Menus);
            // Asked again while the first load runs: dropped, not queued.
            loader.LoadScene(SceneNames.Menus);
            // No frame has run yet, so the first load is still in progress.
            Assert.True(loader.IsLoading);

            Assert.True(_host.Run(() => !loader.IsLoading), "the load did not finish");
            // A single "Menus>Menus" entry shows that the second request never ran; reloading
            // Menus while in Menus reports the same name on both sides.
            Assert.Equal(new[] { "Menus>Menus" }, changes);
        }

        /// <summary>Starts the tutorial from a fresh checkpoint at the armory step, once the menus have loaded.</summary>
        private FTUEService StartTheTutorialAtTheArmoryStep()
        {
            var ftue = ProjectContext.ProjectContainer.Get<FTUEService>();
            var loader = ProjectContext.ProjectContainer.Get<ISceneLoader>();
            // Start loads a scene, and a busy loader would drop that load.
            Assert.True(_host.Run(() => !loader.IsLoading), "the boot's load did not finish");
            Assert.True(ProjectContext.ProjectContainer.Get<ServerTime>().TryGetServerTime(out long now));
            // A save time of now keeps the checkpoint fresh, so Start resumes at the armory step.
            PlayerPrefs.SetString("FTUECheckpointSaveTime", now.ToString());
            PlayerPrefs.SetInt("FTUECheckpointStep", (int)FTUEStepIndex.GoToArmoryStep);
            ftue.Start();
            // The scene load that Start began must finish before the caller goes on.
            Assert.True(_host.Run(() => !loader.IsLoading), "the menus did not load");
            return ftue;
        }

        [Fact]
        public void CompletingATutorialStepMovesToTheNextAndShowsItAtItsAnchor()
        {
            // The anchors are plain GameObjects found by their names; only the text anchor is
            // checked below.
            var ftue = StartTheTutorialAtTheArmoryStep();
            // The armory's anchors, as the Menus scene holds them.
            var textAnchor = new GameObject("SelectPrimaryTextAnchor");
            new GameObject("SelectPrimaryArrowAnchor");

            // The move to the next step takes frames: right after the call the index is unchanged.
            ftue.CompleteStep();
            // The step's out-transition runs first.
            Assert.Equal(FTUEStepIndex.GoToArmoryStep, ftue.CurrentStepIndex);

            var overlay = ProjectContext.ProjectContainer.Get<FTUEOverlay>();
            // The body text and the text box are private fields of the overlay, read by
            // reflection.
            var body = (TMPro.TMP_Text)typeof(FTUEOverlay).GetField("_textBoxBodyText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(overlay);
            var textBox = (Transform)typeof(FTUEOverlay).GetField("_textBoxTransform", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(overlay);
            // Frames run until the next step's text appears.
            Assert.True(_host.Run(() => body.text == "Select your primary weapon to equip a new one!"), "the next step's text was not shown");
            Assert.Equal(FTUEStepIndex.SelectPrimaryWeaponInArmoryStep, ftue.CurrentStepIndex);
            // The text box is moved under the anchor found by name.
            Assert.Same(textAnchor.transform, textBox.parent);
            Assert.True(textBox.gameObject.activeSelf);
        }

        [Fact]
        public void AnOverlayAffecteeMadeWhileItsTutorialStepRunsMasksItsFilteredObjects()
        {
            var ftue = StartTheTutorialAtTheArmoryStep();
            // The step is already running before the affectee exists.
            Assert.Equal(FTUEStepIndex.GoToArmoryStep, ftue.CurrentStepIndex);

            // The armory button of the home screen, made after the step began, with a target under it.
            var button = new GameObject("Armory Button");
            MenusBadgesTests.Child<AffecteeTarget>(button, "Target");
            var affectee = button.AddComponent<FTUEOverlayAffectee>();
            // The serialized fields are set by hand. The step matches the running GoToArmory step,
            // and the button itself is the only filtered object.
            EngineState.SetField(affectee, "_affecteeStep", FTUEOverlayAffecteeStep.GoToArmory);
            EngineState.SetField(affectee, "_filteredCompositeObjects", new System.Collections.Generic.List<GameObject> { button });
            EngineState.SetField(affectee, "_compositeObjects", new System.Collections.Generic.List<GameObject>());
            EngineState.SetField(affectee, "_images", new System.Collections.Generic.List<UnityEngine.UI.Image>());
            EngineState.SetField(affectee, "_texts", new System.Collections.Generic.List<TMPro.TMP_Text>());

            // Its label, which takes the step's override material.
            var label = MenusBadgesTests.Child<TMPro.TextMeshProUGUI>(button, "Label");
            var labelOverride = label.gameObject.AddComponent<FTUEOverlayAffecteeOverride>();
            // Activator is given nonPublic true, so Material's non-public parameterless
            // constructor is used.
            var overrideMaterial = (Material)Activator.CreateInstance(typeof(Material), true);
            EngineState.SetField(labelOverride, "_affecteeStep", FTUEOverlayAffecteeStep.GoToArmory);
            EngineState.SetField(labelOverride, "_texts", new System.Collections.Generic.List<TMPro.TMP_Text> { label });
            EngineState.SetField(labelOverride, "_overrideMaterial", overrideMaterial);

            // Injection is what brings the two components in while their step is already running.
            ProjectContext.ProjectContainer.Inject(affectee);
            ProjectContext.ProjectContainer.Inject(labelOverride);

            Assert.True(MenusLoginTests.Field<bool>(affectee, "_activated"));
            Assert.True(MenusLoginTests.Field<bool>(labelOverride, "_activated"));
            // Only that the label has a shared material is checked, not which one.
            Assert.NotNull(label.fontSharedMaterial);
        }

        [Fact]
        public void ApplicationReloadLoadsTheMenusAgain()
        {
            var loader = ProjectContext.ProjectContainer.Get<ISceneLoader>();
            Assert.True(_host.Run(() => !loader.IsLoading), "the boot's load did not finish");
            // FindAll counts every time Menus was loaded, since LoadedScenes keeps repeats.
            int loads = _host.LoadedScenes.FindAll(scene => scene == SceneNames.Menus).Count;

            ProjectContext.ProjectContainer.Get<ApplicationReloadSignal>().Fire(SceneLocation.Home);

            // The count must grow and the loader must be idle again.
            Assert.True(_host.Run(() => _host.LoadedScenes.FindAll(scene => scene == SceneNames.Menus).Count > loads && !loader.IsLoading), "the menus were not loaded again");
        }

        [Fact]
        public void AudioPlaysOnAPooledSourceUpToItsLimitAndStops()
        {
            var audio = ProjectContext.ProjectContainer.Get<IAudioService>();
            // A clip of the audio bundle, as the resource cache holds it once loaded.
            ProjectContext.ProjectContainer.Get<IResourceService>().CacheAsset("Blank", AudioClip.Create("Blank", 44100, 1, 44100, false));
            // The clip made above has 44100 samples at 44100 Hz, so it is one second long; the
            // event finds it by the key "Blank" in the audio bundle.
            var audioEvent = ScriptableObject.CreateInstance<AudioEvent>();
            audioEvent.name = "BlankEvent";
            audioEvent.AudioClips = new System.Collections.Generic.List<AssetReference> { new AssetReference("Blank", AssetBundleTypesStrings.Audio) };
            // The pool's size before playing, counting inactive sources too.
            int sources = UnityEngine.Object.FindObjectsOfType<PoolableAudioSource>(true).Length;

            int id = audio.Play(audioEvent);
            // A non-negative id means the play started; the id is used later to stop it.
            Assert.True(id >= 0);
            // One source at a time for this event.
            Assert.Equal(-3, audio.Play(audioEvent));
            // Frames run until an engine AudioSource is actually playing the clip.
            Assert.True(_host.Run(() => System.Array.Exists(UnityEngine.Object.FindObjectsOfType<AudioSource>(), source => source.clip != null && source.clip.name == "Blank" && source.isPlaying)), "the clip was not played");
            Assert.True(audio.IsPlaying("BlankEvent"));

            audio.Stop(id);
            Assert.False(audio.IsPlaying("BlankEvent"));
            // The next play takes the released source from the pool.
            Assert.True(audio.Play(audioEvent) >= 0);
            // An unchanged count of sources shows that no new source was made.
            Assert.Equal(sources, UnityEngine.Object.FindObjectsOfType<PoolableAudioSource>(true).Length);
        }

        [Fact]
        public void TheOnlyDebugOverlayIsTheInjectedOneAndItIsDestroyedCleanly()
        {
            var overlay = ProjectContext.ProjectContainer.Get<Overlay>();
            // The prefab the installer binds is no part of the context: its one live copy is the bound one.
            Assert.Same(overlay, Assert.Single(UnityEngine.Object.FindObjectsOfType<Overlay>(true)));
            var exceptions = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (message, stack, type) =>
            {
                if (type == LogType.Exception) exceptions.Add(message);
            };

            UnityEngine.Object.Destroy(overlay.gameObject);
            // Unity carries out Destroy at the end of a frame, so one frame is run before the
            // check.
            FrameLoop.RunFrame();

            // No exception was logged while the overlay was destroyed.
            Assert.Empty(exceptions);
        }
    }
}
