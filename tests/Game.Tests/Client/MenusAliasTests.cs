/*
 * Drives the alias-entry menu end to end against a live backend session. The menu is assembled by
 * hand, opened through the other-menu system, and given two OK clicks: the first with an empty
 * input and the second with a name. After each click the test pumps frames and dispatcher
 * callbacks until the backend's answer shows up. Each test instance owns a fresh engine state and
 * a signed-in session, both disposed when the test ends.
 */
using System;
using System.Collections.Generic;
using Game.Tests.Foundation;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.Overlays;
using Source.Core.Scenes;
using Source.Core.Tweens;
using Source.Core.WebServices;
using Source.Game.UI;
using Source.Game.UI.OtherMenus;
using SYBEVAN.DependencyInjection.Containers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// The name picker that the menus open for a player who has no alias yet, against the backend stand-in.
    /// </summary>
    [Collection("Engine")]
    public sealed class MenusAliasTests : IDisposable
    {
        /// <summary>
        /// Initialized before the constructor body runs, because the session's storage and settings
        /// are built on this engine's data folder.
        /// </summary>
        private readonly EngineState _engine = new EngineState();
        private readonly MenusBackendSession _session;

        public MenusAliasTests()
        {
            _session = new MenusBackendSession(_engine);
        }

        public void Dispose()
        {
            _session.Dispose();
            _engine.Dispose();
        }

        /// <summary>
        /// Each call makes a new child object holding one component of type T, so every serialized
        /// reference of the menu points at its own object.
        /// </summary>
        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        /// <summary>
        /// The private serialized fields are set by reflection, the way a prefab would fill them,
        /// inside FrameLoop.PrefabScope, which ends when the using block returns.
        /// </summary>
        private static EnterAliasName AliasPrefab()
        {
            using (FrameLoop.PrefabScope())
            {
                var menu = new GameObject("Enter Alias Name");
                EnterAliasName alias = menu.AddComponent<EnterAliasName>();
                EngineState.SetField(alias, "_titleText", Child<TextMeshProUGUI>(menu, "Title"));
                EngineState.SetField(alias, "_descriptionText", Child<TextMeshProUGUI>(menu, "Description"));
                EngineState.SetField(alias, "_okButton", Child<Button>(menu, "OK"));
                EngineState.SetField(alias, "_inputField", Child<TMP_InputField>(menu, "Input"));
                EngineState.SetField(alias, "_okSpinnerTarget", Child<SpinnerTarget>(menu, "OK Spinner"));
                return alias;
            }
        }

        [Fact]
        public void TheEnteredAliasIsSavedAndAnEmptyOneIsRefused()
        {
            Container container = _session.Container;
            // These are the services the menu needs that the session does not bind: a scene
            // loader, tweens, the menu signals, the blocking message and the spinner.
            container.Bind<ISceneLoader>().AsSingle(FakeService<ISceneLoader>.Create(new Dictionary<string, object>()));
            new GameObject("Tweens").AddComponent<TweenInstaller>().InstallBindings(container);
            container.BindSelf<OtherMenuOpenedSignal>();
            container.BindSelf<OtherMenuClosedSignal>();
            BlockingMessage message = MenusLoginTests.Message();
            container.Bind<BlockingMessage>().AsSingle(message);
            container.Bind<Spinner>().AsSingle(new GameObject("Spinner").AddComponent<Spinner>());
            var names = new List<string>();
            // Every alias announced through NameChangedSignal is collected here, so the list shows
            // whether and how often a name was accepted.
            container.Get<NameChangedSignal>().Register(names.Add);
            // The profile starts out flagged as needing an alias, and the last assertions check
            // that a successful save clears the flag.
            _session.PlayerCache.UserData.Profile.NeedNewAlias = true;

            OtherMenuSystem otherMenus = MenusLoginTests.OtherMenus(container, AliasPrefab());
            EnterAliasName menu = otherMenus.Open<EnterAliasName>();
            container.Inject(menu);
            FrameLoop.RunFrame();
            TMP_InputField input = MenusLoginTests.Field<TMP_InputField>(menu, "_inputField");
            Button ok = MenusLoginTests.Field<Button>(menu, "_okButton");
            TMP_Text shown = MenusLoginTests.Field<TMP_Text>(message, "_text");

            // OK with nothing entered: the backend refuses it and the popup says why and stays.
            MenusLoginTests.Click(ok);
            // PumpUntil gives up after ten seconds, so the assertion fails instead of hanging if
            // the refusal never arrives.
            Assert.True(_session.PumpUntil(() => !string.IsNullOrEmpty(shown.text)));
            Assert.Contains("name is required", shown.text);
            // The refused menu must still be the open one.
            Assert.Same(menu, otherMenus.OpenMenu);
            Assert.Empty(names);

            input.text = "Nova";
            // Setting text does not raise onEndEdit, so the event is invoked by hand with the same
            // text.
            input.onEndEdit.Invoke(input.text);
            MenusLoginTests.Click(ok);

            // The test waits for both the signal and the menu closing, so neither is checked
            // before it has happened.
            Assert.True(_session.PumpUntil(() => names.Count > 0 && otherMenus.OpenMenu == null));
            Assert.Equal(new[] { "Nova" }, names);
            Assert.Equal("Nova", _session.PlayerCache.UserData.Profile.Alias);
            Assert.False(_session.PlayerCache.UserData.Profile.NeedNewAlias);
            // The backend's user store is shared with the server's request handling, so it is read
            // under Store.Lock.
            lock (_session.Server.Store.Lock)
            {
                Assert.Equal("Nova", (string)_session.Me.Profile["alias"]);
            }
        }
    }
}
