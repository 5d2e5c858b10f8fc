using System;
using System.Collections.Generic;
using Game.Tests.Foundation;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.FTUE;
using Source.Core.Overlays;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.Tweens;
using Source.Core.WebServices;
using Source.Game.Data;
using Source.Game.UI;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Armory;
using Source.Game.UI.Menus.Clan;
using Source.Game.UI.Chat;
using Source.Game.UI.CozyBar;
using Source.Game.UI.Menus.Lobby;
using Source.Game.UI.OmniMenu;
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Signals;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Logging;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// Tests in the "Engine" collection run one at a time. They share engine state and the static
    /// FTUEService.Instance, so running them in parallel would let one test see another's objects.
    /// </summary>
    [Collection("Engine")]
    public sealed class MenusNavigationTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each fact gets its own engine state, log
        /// and change list, and Dispose tears them down.
        /// </summary>
        private readonly EngineState _engine = new EngineState();
        private readonly RecordingLog _log = new RecordingLog();
        private readonly List<MenuChangeData> _changes = new List<MenuChangeData>();

        /// <summary>
        /// The static tutorial service must be in place before any screen is built, since the
        /// screens reach it through Instance rather than the container.
        /// </summary>
        public MenusNavigationTests()
        {
            // The project context holds one tutorial service; it is idle here.
            typeof(FTUEService).GetProperty(nameof(FTUEService.Instance)).SetValue(null, new FTUEService());
        }

        public void Dispose()
        {
            // The static is cleared before the engine goes away, so the next test in the
            // collection never finds this test's tutorial service.
            typeof(FTUEService).GetProperty(nameof(FTUEService.Instance)).SetValue(null, null);
            _engine.Dispose();
        }

        /// <summary>
        /// The Menus scene as its installer binds it, over the project-wide bindings it relies on,
        /// with one screen prefab per id; the screens are injected as their contexts would.
        /// </summary>
        internal static IContainer MenusScene(RecordingLog log, GameObject backButton, List<MenuChangeData> changes, params ScreenId[] screens)
        {
            // Everything the installer and the screens ask for is bound here, before
            // InstallBindings. A binding left out surfaces only when the container resolves it.
            var container = new Container();
            container.Bind<ISBMLog>().AsSingle<ISBMLog>(log);
            container.Bind<IAudioService>().AsSingle(FakeService<IAudioService>.Create(new Dictionary<string, object>()));
            // The start screen must be one of the ids passed in, otherwise nothing is shown once
            // the scene is up.
            container.Bind<StartScreenContext>().AsSingle(new StartScreenContext { Screen = ScreenId.Home });
            container.BindSelf<RequestActiveMenuSignal>();
            container.BindSelf<MenuChangedSignal>();
            container.BindSelf<BackButtonPressedSignal>();
            container.BindSelf<NavigationToggleSignal>();
            container.BindSelf<OmniMenuStateSignal>();
            container.BindSelf<KeyBindPromptActiveSignal>();
            container.BindSelf<CozyBarPressedSignal>();
            container.BindSelf<GameplayStartRequestedSignal>();
            container.BindSelf<MatchmakingJoinedSignal>();
            container.BindSelf<RequestingGameFailedSignal>();
            container.BindSelf<ApplicationReloadSignal>();
            container.Bind<IMessageBox>().AsSingle(FakeService<IMessageBox>.Create(new Dictionary<string, object>()));
            container.Bind<IChatMenuController>().AsSingle(FakeService<IChatMenuController>.Create(new Dictionary<string, object>()));
            container.Bind<IArmajetClientService>().AsSingle(FakeService<IArmajetClientService>.Create(new Dictionary<string, object>()));
            container.Bind<ICoroutine>().AsSingle(FakeService<ICoroutine>.Create(new Dictionary<string, object>()));
            container.Bind<ISceneLoader>().AsSingle(FakeService<ISceneLoader>.Create(new Dictionary<string, object>()));
            container.Bind<IResourceService>().AsSingle(FakeService<IResourceService>.Create(new Dictionary<string, object>()));
            container.Bind<IPlayerCache>().AsSingle(FakeService<IPlayerCache>.Create(new Dictionary<string, object>()));
            container.Bind<IDataService>().AsSingle(FakeService<IDataService>.Create(new Dictionary<string, object>()));
            container.Bind<IVisualDataService>().AsSingle(FakeService<IVisualDataService>.Create(new Dictionary<string, object>()));
            new GameObject("Tweens").AddComponent<TweenInstaller>().InstallBindings(container);
            var renderArea = new GameObject("Valid Render Area").AddComponent<RectTransform>();
            // ValidRenderArea takes the MenuChangedSignal and ICoroutine from the container, so
            // both must be bound above this line.
            container.Bind<ValidRenderArea>().AsSingle(new ValidRenderArea(renderArea, null, log, container.Get<MenuChangedSignal>(), container.Get<ICoroutine>()));

            var prefabs = new List<MenuView>();
            MenuSystemInstaller installer;
            using (FrameLoop.PrefabScope())
            {
                foreach (ScreenId id in screens)
                {
                    var screen = new GameObject(id.ToString());
                    screen.AddComponent<RectTransform>();
                    // Every screen is a ClanView whatever its id; only the private _id tells them
                    // apart.
                    ClanView view = screen.AddComponent<ClanView>();
                    // SetField goes by the private field's name, so renaming a field in the view
                    // breaks the test only at run time.
                    EngineState.SetField(view, "_id", id);
                    // Each screen gets an empty 3D object list, so no screen has 3D objects to
                    // move.
                    EngineState.SetField(view, "_registered3d", new List<GameObject>());
                    prefabs.Add(view);
                }

                var scene = new GameObject("Menus");
                installer = scene.AddComponent<MenuSystemInstaller>();
                EngineState.SetField(installer, "_currencyView", scene.AddComponent<CurrencyView>());
                EngineState.SetField(installer, "_otherMenuSystem", scene.AddComponent<OtherMenuSystem>());
                var blocker = new GameObject("Spinner Blocker").AddComponent<SpinnerBlocker>();
                EngineState.SetField(blocker, "_text", blocker.gameObject.AddComponent<TMPro.TextMeshProUGUI>());
                EngineState.SetField(installer, "_spinnerBlocker", blocker);
                EngineState.SetField(installer, "_spinner", scene.AddComponent<Spinner>());
                EngineState.SetField(installer, "_blockingMessage", scene.AddComponent<BlockingMessage>());
                EngineState.SetField(installer, "_mapVoteView", scene.AddComponent<MapVoteView>());
                EngineState.SetField(installer, "_3dRootAnimator", scene.AddComponent<Animator>());
            }

            var menusRoot = new GameObject("Menus Root");
            menusRoot.AddComponent<RectTransform>();
            var camera = new GameObject("Menu Camera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0f, 0f, -10f);
            // These roots, the camera and the prefab list are set outside the prefab scope, as
            // scene objects rather than screen templates.
            EngineState.SetField(installer, "_2dRoot", new GameObject("2D Root").transform);
            EngineState.SetField(installer, "_3dRoot", new GameObject("3D Root").transform);
            EngineState.SetField(installer, "_menusRoot", menusRoot.transform);
            EngineState.SetField(installer, "_menuCamera", camera);
            EngineState.SetField(installer, "_backButton", backButton);
            EngineState.SetField(installer, "_menus", prefabs);

            // The listener is registered before the installer runs, so every menu change the scene
            // raises lands in the list, including any at start-up.
            container.Get<MenuChangedSignal>().Register(changes.Add);
            // The order matters: bindings first, then the non-lazy objects, then injection of the
            // screen instances the installer listed, and last LateInitialize. That way no screen
            // is shown before it has its dependencies.
            installer.InstallBindings(container);
            container.CreateNoNLazyObjects();
            foreach (MenuView screen in container.Get<List<MenuView>>())
            {
                container.Inject(screen);
            }
            container.LateInitialize();
            return container;
        }

        private static MenuView Screen(IContainer container, ScreenId id)
        {
            // Find returns null for an id that was not passed to MenusScene, and the callers then
            // fail on .gameObject.
            return container.Get<List<MenuView>>().Find(view => view.Id == id);
        }

        [Fact]
        public void ARequestedScreenIsShownAndTheOthersHiddenAndBackReturnsToThePreviousOne()
        {
            var backButton = new GameObject("Back");
            IContainer menus = MenusScene(_log, backButton, _changes, ScreenId.Home, ScreenId.Clan, ScreenId.Settings);

            // The start screen is shown once the scene is up.
            Assert.True(Screen(menus, ScreenId.Home).gameObject.activeSelf);
            Assert.False(Screen(menus, ScreenId.Clan).gameObject.activeSelf);
            Assert.False(Screen(menus, ScreenId.Settings).gameObject.activeSelf);
            // The start screen has nothing to go back to, so the back button is hidden.
            Assert.False(backButton.activeSelf);

            menus.Get<RequestActiveMenuSignal>().Fire(ScreenTransitionType.Push, ScreenId.Clan);

            Assert.True(Screen(menus, ScreenId.Clan).gameObject.activeSelf);
            Assert.False(Screen(menus, ScreenId.Home).gameObject.activeSelf);
            Assert.True(backButton.activeSelf);
            // Only the last change is checked, since the list may also hold changes raised while
            // the scene started.
            Assert.Equal(ScreenId.Home, _changes[_changes.Count - 1].OldScreen);
            Assert.Equal(ScreenId.Clan, _changes[_changes.Count - 1].NewScreen);

            // Back slides the previous screen in over half a second.
            menus.Get<BackButtonPressedSignal>().Fire();
            // Frames are run so the slide can finish; checking earlier would see both screens
            // part-way through the transition.
            FrameLoop.RunFrames(60);

            Assert.True(Screen(menus, ScreenId.Home).gameObject.activeSelf);
            Assert.False(Screen(menus, ScreenId.Clan).gameObject.activeSelf);
            Assert.False(backButton.activeSelf);
            Assert.Equal(ScreenId.Home, _changes[_changes.Count - 1].NewScreen);
        }

        [Fact]
        public void AScrollToARootScreenClearsTheWayBack()
        {
            var backButton = new GameObject("Back");
            IContainer menus = MenusScene(_log, backButton, _changes, ScreenId.Home, ScreenId.Clan, ScreenId.Settings);

            menus.Get<RequestActiveMenuSignal>().Fire(ScreenTransitionType.Push, ScreenId.Clan);
            // A scroll after a push leaves no way back: the back button is hidden even though Clan
            // was pushed over Home.
            menus.Get<RequestActiveMenuSignal>().Fire(ScreenTransitionType.Scroll, ScreenId.Settings);

            Assert.True(Screen(menus, ScreenId.Settings).gameObject.activeSelf);
            Assert.False(Screen(menus, ScreenId.Clan).gameObject.activeSelf);
            Assert.False(backButton.activeSelf);
        }

        [Fact]
        public void ANoticeArrivingWhileTheCozyBarSlidesOutIsShown()
        {
            var root = new GameObject("Cozy Bar");
            // The root stays inactive while the private fields are set. Unity does not call Awake
            // or OnEnable on an inactive object's components, so the bar only starts once it is
            // wired.
            root.SetActive(false);
            CozyBarView bar = root.AddComponent<CozyBarView>();
            var panel = new GameObject("Panel").AddComponent<RectTransform>();
            panel.transform.SetParent(root.transform);
            var hidden = new GameObject("Hidden").transform;
            // Hidden sits 100 units above the shown locator, so a panel left part-way shows up as
            // a position mismatch.
            hidden.localPosition = new Vector3(0f, 100f, 0f);
            var shown = new GameObject("Shown").transform;
            EngineState.SetField(bar, "_panel", panel);
            EngineState.SetField(bar, "_hiddenLocator", hidden);
            EngineState.SetField(bar, "_shownLocator", shown);
            EngineState.SetField(bar, "_showHideDuration", 0.5f);
            root.SetActive(true);

            bar.Show("FRIEND REQUEST", "Rook");
            FrameLoop.RunFrames(60);
            // Unity's Vector3 == allows a tiny difference, so an eased slide that ends a hair off
            // the target still compares equal.
            Assert.True(panel.localPosition == shown.localPosition);

            // The next notice comes while the first slides away.
            bar.Hide();
            // Five frames is well short of the bar's show/hide duration, so the second notice
            // arrives while the panel is still sliding out.
            FrameLoop.RunFrames(5);
            bar.Show("GAME INVITE", "Wingman");
            FrameLoop.RunFrames(60);
            // The first hide finishing late must not switch off the panel that now carries the
            // second notice.
            Assert.True(panel.gameObject.activeSelf);
            Assert.True(panel.localPosition == shown.localPosition);
        }
    }
}
