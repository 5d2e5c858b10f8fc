using System;
using System.Collections.Generic;
using Game.Tests.Foundation;
using Host;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Armory;
using Source.Game.UI.Menus.Clan;
using Source.Game.UI.Menus.Leaderboard;
using Source.Game.UI.Menus.Profile;
using Source.Game.UI.OmniMenu;
using Source.Test.UI;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Context;
using SYBEVAN.DependencyInjection.Installers;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Client
{
    /// <summary>
    /// The in-game test harness: a menu test scene (TestMenuInstaller, TestMenuSystemInstaller and
    /// its TestMenuBootLoader) under the project context, against the backend stand-in, opened
    /// in place of the boot scene and without a match.
    /// </summary>
    [Collection("Engine")]
    public sealed class LooseTestMenuTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        [Fact]
        public void TheTestMenusConnectLoadTheServicesAndShowTheStartScreen()
        {
            // Not a guest account, at most 3000 frames, the engine's data folder and a free port.
            using (var host = new GameHost(new HostOptions { Guest = false, MaxFrames = 3000, DataFolder = _engine.DataFolder, Port = BootTests.FreePort() }))
            {
                foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
                {
                    // DestroyImmediate removes the roots at once rather than at frame end, so no
                    // old object is still present when the test scene is built.
                    Object.DestroyImmediate(root);
                }
                // Clan is chosen so the requested start differs from the Home value the
                // StartScreenContext is expected to keep.
                BuildTestMenusScene(ScreenId.Clan);

                // Run steps frames until the condition holds; its result is asserted so a timeout
                // fails with the message.
                Assert.True(host.Run(() => ProjectContext.SceneContainer != null), "the scene context did not start");
                IContainer scene = ProjectContext.SceneContainer;
                var changes = new List<MenuChangeData>();
                // Registered before any further frames run, so the first change is captured.
                scene.Get<MenuChangedSignal>().Register(changes.Add);
                List<MenuView> screens = scene.Get<List<MenuView>>();
                // Until the API answers and the services load, every screen stays hidden.
                Assert.All(screens, screen => Assert.False(screen.gameObject.activeSelf));

                Assert.True(host.Run(() => changes.Count > 0), "the start screen was not requested");

                // Only the first recorded change is checked.
                Assert.Equal(ScreenId.Clan, changes[0].NewScreen);
                Assert.True(screens.Find(s => s.Id == ScreenId.Clan).gameObject.activeSelf);
                Assert.False(screens.Find(s => s.Id == ScreenId.Home).gameObject.activeSelf);
                // The project-level start screen stays Home; the boot loader's start screen does
                // not replace it.
                Assert.Equal(ScreenId.Home, ProjectContext.ProjectContainer.Get<StartScreenContext>().Screen);
                // Static data is requested while account access is not, as the guest-off host here
                // expects.
                Assert.Contains("POST /api/static/data", host.Backend.Requests);
                Assert.DoesNotContain("POST /api/account/access", host.Backend.Requests);
                // The menus run in place; the host records no scene loads.
                Assert.Empty(host.LoadedScenes);
            }
        }

        /// <summary>
        /// The test scene as the editor holds it: a scene context with the test installers, the
        /// screens (each with its own context, as the screen prefabs have), the test contexts
        /// and the UI roots.
        /// </summary>
        private static void BuildTestMenusScene(ScreenId startScreen)
        {
            var screens = new List<MenuView>();
            GameObject entries;
            using (FrameLoop.PrefabScope())
            {
                // Two screens suffice to check that one is shown and the other hidden.
                foreach (ScreenId id in new[] { ScreenId.Home, ScreenId.Clan })
                {
                    var screen = new GameObject(id.ToString());
                    screen.AddComponent<RectTransform>();
                    // Both screens use ClanView; the _id field alone makes one of them Home.
                    var view = screen.AddComponent<ClanView>();
                    EngineState.SetField(view, "_id", id);
                    EngineState.SetField(view, "_registered3d", new List<GameObject>());
                    // Each screen gets its own context with no installers and only its view as a
                    // component.
                    var context = screen.AddComponent<GameObjectContext>();
                    EngineState.SetField(context, "_installers", new List<MonoInstaller>());
                    EngineState.SetField(context, "_components", new List<MonoBehaviour> { view });
                    screens.Add(view);
                }
                // These components are never shown themselves; the installers below take them as
                // references through GetComponent.
                entries = new GameObject("Entries");
                entries.AddComponent<LeaderboardPlayerEntry>();
                entries.AddComponent<LeaderboardClanEntry>();
                entries.AddComponent<CurrencyView>();
            }

            var camera = new GameObject("Menu Camera").AddComponent<Camera>();
            var menusRoot = new GameObject("Menus Root").AddComponent<RectTransform>();
            var validArea = new GameObject("Valid Render Area");
            var spinnerObject = new GameObject("Spinner Blocker");
            // Deactivating first defers Awake and OnEnable of the components added below until
            // after their fields are set.
            spinnerObject.SetActive(false);
            var spinner = spinnerObject.AddComponent<SpinnerBlocker>();
            EngineState.SetField(spinner, "_button", spinnerObject.AddComponent<PressedButton>());
            var warning = new GameObject("Warning");
            warning.transform.SetParent(spinnerObject.transform);
            EngineState.SetField(spinner, "_text", warning.AddComponent<TextMeshProUGUI>());
            var background = new GameObject("Background");
            background.transform.SetParent(spinnerObject.transform);
            EngineState.SetField(spinner, "_backgroundImage", background.AddComponent<Image>());
            // Reactivated only once the button, text and background are assigned.
            spinnerObject.SetActive(true);
            var topBar = new GameObject("Top Bar").AddComponent<TopBarUI>();
            EngineState.SetField(topBar, "_currencyViewCanvas", topBar.gameObject.AddComponent<Canvas>());

            var menuTestObject = new GameObject("Menu Test");
            var bootLoader = menuTestObject.AddComponent<TestMenuBootLoader>();
            EngineState.SetField(bootLoader, "_startScreen", startScreen);

            var contextObject = new GameObject("SceneContext");
            // Kept inactive so the SceneContext does not start before its installers and
            // components are assigned.
            contextObject.SetActive(false);
            var sceneContext = contextObject.AddComponent<SceneContext>();

            var validAreaInstaller = contextObject.AddComponent<ValidRenderAreaInstaller>();
            EngineState.SetField(validAreaInstaller, "_validRenderArea", validArea.AddComponent<RectTransform>());
            EngineState.SetField(validAreaInstaller, "_mask2D", validArea.AddComponent<RectMask2D>());

            var sceneInstaller = contextObject.AddComponent<MenuTestSceneInstaller>();
            // A public field, so it is set directly instead of through SetField.
            sceneInstaller.SpinnerBlocker = spinner;

            var menuInstaller = contextObject.AddComponent<TestMenuInstaller>();
            EngineState.SetField(menuInstaller, "_3dRootAnimator", new GameObject("3D Root Animator").AddComponent<Animator>());
            EngineState.SetField(menuInstaller, "_menuTest", bootLoader);
            EngineState.SetField(menuInstaller, "_bountyOpenContext", menuTestObject.AddComponent<TestBountyOpenContext>());
            EngineState.SetField(menuInstaller, "_rewardsViewModel", menuTestObject.AddComponent<TestEndRoundRewardsViewModel>());
            EngineState.SetField(menuInstaller, "_bountyCollectionModel", menuTestObject.AddComponent<TestBountyCollectionViewModel>());
            EngineState.SetField(menuInstaller, "_directivesTrayModel", menuTestObject.AddComponent<TestDirectivesTrayViewModel>());
            EngineState.SetField(menuInstaller, "_blueprintCompleteContext", menuTestObject.AddComponent<TestBlueprintCompleteContext>());
            EngineState.SetField(menuInstaller, "_leaderboardContext", menuTestObject.AddComponent<TestLeaderboardContext>());
            EngineState.SetField(menuInstaller, "_seasonContext", menuTestObject.AddComponent<TestSeasonContext>());
            EngineState.SetField(menuInstaller, "_profileViewModel", menuTestObject.AddComponent<TestProfileViewModel>());
            EngineState.SetField(menuInstaller, "_leaderboardPlayerEntry", entries.GetComponent<LeaderboardPlayerEntry>());
            EngineState.SetField(menuInstaller, "_leaderboardClanEntry", entries.GetComponent<LeaderboardClanEntry>());

            var systemInstaller = contextObject.AddComponent<TestMenuSystemInstaller>();
            EngineState.SetField(systemInstaller, "_2dRoot", new GameObject("2D Root").transform);
            EngineState.SetField(systemInstaller, "_3dRoot", new GameObject("3D Root").transform);
            EngineState.SetField(systemInstaller, "_menusRoot", menusRoot);
            EngineState.SetField(systemInstaller, "_menuCamera", camera);
            EngineState.SetField(systemInstaller, "_chatButton", new GameObject("Chat").AddComponent<Button>());
            EngineState.SetField(systemInstaller, "_backButton", new GameObject("Back"));
            EngineState.SetField(systemInstaller, "_currencyView", entries.GetComponent<CurrencyView>());
            EngineState.SetField(systemInstaller, "_menus", screens);

            // Installers are listed in this order: render area, scene extras, test menus, then the
            // menu system.
            EngineState.SetField(sceneContext, "_installers", new List<MonoInstaller> { validAreaInstaller, sceneInstaller, menuInstaller, systemInstaller });
            EngineState.SetField(sceneContext, "_components", new List<MonoBehaviour> { topBar });
            // Activation starts the scene context with everything above already in place.
            contextObject.SetActive(true);
        }
    }

    /// <summary>
    /// What the test scene's other objects bind: its spinner blocker and the omni menu's
    /// navigation signal.
    /// </summary>
    public sealed class MenuTestSceneInstaller : MonoInstaller
    {
        /// <summary>
        /// Assigned by the scene builder before the context is activated; InstallBindings binds
        /// whatever instance it holds then.
        /// </summary>
        public SpinnerBlocker SpinnerBlocker;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<SpinnerBlocker>().AsSingle(SpinnerBlocker);
            // The omni menu's navigation signal has no other binding in this scene.
            container.BindSelf<NavSelectedSignal>();
        }
    }
}
