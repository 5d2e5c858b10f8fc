/*
 * Tests a hand-built DeepLinkController: a fresh container binds the deep-link context, the reload
 * signal, the notification-opened event and a scene-loader double, then injects the controller.
 * Links reach it three ways: OpenDeepLink with a JSON payload, firing PushNotificationOpenedEvent
 * with a bare link, and OnApplicationResumed after the test raises scene changes through the
 * double. Each test reads the result back from the DeepLinkContext the container resolves.
 */
using System;
using Game.Tests.Foundation;
using Source.Core.Connectivity;
using Source.Core.Scenes;
using Source.Core.ThirdParty;
using Source.Game.UI.Menus;
using SYBEVAN.DependencyInjection.Containers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// DeepLinkController as a context injects it: links from the platform and from opened push
    /// notifications become pending entries on the DeepLinkContext.
    /// </summary>
    [Collection("Engine")]
    public sealed class LooseDeepLinkTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        private readonly Container _container = new Container();
        private readonly SceneLoaderDouble _sceneLoader = new SceneLoaderDouble();
        private readonly DeepLinkController _controller;

        public LooseDeepLinkTests()
        {
            // Container.Logger is static, so each test instance replaces the process-wide logger.
            Container.Logger = new RecordingLog();
            _container.BindSelf<DeepLinkContext>();
            _container.BindSelf<ApplicationReloadSignal>();
            _container.BindSelf<PushNotificationOpenedEvent>();
            // The double is bound as the ISceneLoader, so scene changes the test raises through
            // Change reach the controller.
            _container.Bind<ISceneLoader>().AsSingle<ISceneLoader>(_sceneLoader);
            _controller = new GameObject("DeepLinks").AddComponent<DeepLinkController>();
            // All bindings above must be in place before this call, because nothing else injects a
            // component created this way.
            _container.Inject(_controller);
        }

        public void Dispose()
        {
            // The controller is disposed before the engine state it was created under.
            _controller.Dispose();
            _engine.Dispose();
        }

        private DeepLinkContext Context => _container.Get<DeepLinkContext>();

        /// <summary>
        /// The custom scheme cases expect Scroll and the https case expects Push; the link path
        /// "WeaponSelection" is expected to open ScreenId.Armory.
        /// </summary>
        [Theory]
        [InlineData("game://profile/1234", ScreenId.Profile, ScreenTransitionType.Scroll, "1234")]
        [InlineData("game://clan/77", ScreenId.Clan, ScreenTransitionType.Scroll, "77")]
        [InlineData("https://play.game.example/leaderboard", ScreenId.Leaderboard, ScreenTransitionType.Push, null)]
        [InlineData("game://WeaponSelection", ScreenId.Armory, ScreenTransitionType.Scroll, null)]
        [InlineData("game://store", ScreenId.Store, ScreenTransitionType.Scroll, null)]
        public void ScreenLinksBecomePendingScreens(string link, ScreenId screen, ScreenTransitionType transition, string context)
        {
            // The payload is built by concatenation into {"link":"…"}; this only yields valid JSON
            // because none of these links contain quotes or backslashes.
            _controller.OpenDeepLink("{\"link\":\"" + link + "\"}");

            Assert.True(Context.HasPendingDeeplink);
            Assert.Equal(screen, Context.ScreenDeepLink.ID);
            Assert.Equal(transition, Context.ScreenDeepLink.TransitionType);
            Assert.Equal(context, Context.ScreenDeepLink.Context);
            Assert.Null(Context.GameDeepLink);
        }

        [Fact]
        public void AnOpenedNotificationsPlayLinkBecomesAPendingGameByRoomCode()
        {
            // The notification path takes the bare URL, not JSON; the code "ab12" after '#' is
            // expected back upper-cased as "AB12".
            _container.Get<PushNotificationOpenedEvent>().Fire("https://play.game.example/play/#ab12");

            Assert.True(Context.HasPendingDeeplink);
            Assert.Equal("AB12", Context.GameDeepLink.RoomCode);
            Assert.Null(Context.ScreenDeepLink);
        }

        [Fact]
        public void APlayLinkWithoutACodeStaysWithoutAGame()
        {
            // Nothing follows "play/", so there is no room code and no game link is expected.
            _controller.OpenDeepLink("{\"link\":\"game://play/\"}");

            Assert.Null(Context.GameDeepLink);
        }

        [Fact]
        public void OnlyOutsideBootAndGameplayALinkReloadsTheAppFromBoot()
        {
            var reloads = new System.Collections.Generic.List<SceneLocation>();
            // Every SceneLocation the reload signal carries is appended to reloads, in order.
            _container.Get<ApplicationReloadSignal>().Register(reloads.Add);

            // Boot to Menus makes Menus the scene the controller sees when the link arrives.
            _sceneLoader.Change(SceneNames.Boot, SceneNames.Menus);
            _controller.OnApplicationResumed("game://store");
            // Exactly one reload, to Boot.
            Assert.Equal(new[] { SceneLocation.Boot }, reloads);

            // In a match links are not taken at all.
            Context.HasPendingDeeplink = false;
            // The pending state from the first link is cleared so the asserts below show only what
            // happens during Gameplay.
            Context.ScreenDeepLink = null;
            _sceneLoader.Change(SceneNames.Menus, SceneNames.Gameplay);
            _controller.OnApplicationResumed("game://leaderboard");
            Assert.False(Context.HasPendingDeeplink);
            Assert.Null(Context.ScreenDeepLink);
            // Still one entry: the link during Gameplay caused no further reload.
            Assert.Single(reloads);
        }

        /// <summary>
        /// A scene loader whose scene changes the test raises.
        /// </summary>
        private sealed class SceneLoaderDouble : ISceneLoader
        {
            public event SceneLoadedHandler SceneLoaded;
            public event SceneChangedHandler SceneChanged;

            /// <summary>
            /// Always false, so the loader never reports a load in progress.
            /// </summary>
            public bool IsLoading => false;

            public void Change(string oldScene, string newScene)
            {
                // Both handlers get the same pair, with SceneLoaded raised before SceneChanged.
                SceneLoaded?.Invoke(oldScene, newScene);
                SceneChanged?.Invoke(oldScene, newScene);
            }

            /// <summary>
            /// The remaining members do nothing; only the two events matter to these tests.
            /// </summary>
            public void LoadMenuScene(ScreenId menu) { }
            public void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { }
            public UnityEngine.AsyncOperation UnloadScene(string sceneName) => null;
            public bool HasScene(string sceneName) => false;
            public void Dispose() { }
        }
    }
}
