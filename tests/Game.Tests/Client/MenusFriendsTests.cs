/*
 * Runs the friends flow with a signed-in session and two extra players created directly in the
 * backend store. The test binds the menu services the session lacks, opens the add-friend list
 * through the other-menu system, searches, and sends a request. Next, one of the extra players
 * posts a request over raw HTTP. The player's data is reloaded with Initialize, and an inbox list
 * is built that should show that request. Each step waits with PumpUntil and checks the store
 * under its lock, and the test ends once the accepted request's entry has left the inbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Tests.Foundation;
using Backend;
using NorviRio.Core;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Core.Tweens;
using Source.Game.Atlases;
using Source.Game.UI;
using Source.Game.UI.OmniMenu;
using Source.Game.UI.Signals;
using Source.Game.UI.OtherMenus;
using SYBEVAN.DependencyInjection.Containers;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// Friends in the omni menu, against the backend stand-in: the add-friend search and request,
    /// and a received request answered from the inbox.
    /// </summary>
    [Collection("Engine")]
    public sealed class MenusFriendsTests : IDisposable
    {
        /// <summary>
        /// Initialized before the constructor body, because the session is built on this engine's
        /// data folder.
        /// </summary>
        private readonly EngineState _engine = new EngineState();
        private readonly MenusBackendSession _session;

        public MenusFriendsTests()
        {
            _session = new MenusBackendSession(_engine);
        }

        public void Dispose()
        {
            _session.Dispose();
            _engine.Dispose();
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        /// <summary>
        /// The entry is made in the same prefab scope and set as the list's _addFriendEntryPrefab.
        /// _listRoot is a loose GameObject, while _contentsRoot is a child.
        /// </summary>
        private static AddFriendList AddFriendPrefab()
        {
            using (FrameLoop.PrefabScope())
            {
                var entryObject = new GameObject("Add Friend Entry");
                AddFriendEntry entry = entryObject.AddComponent<AddFriendEntry>();
                EngineState.SetField(entry, "_addFriendButton", Child<PressedButton>(entryObject, "Add"));
                EngineState.SetField(entry, "_spinnerTarget", Child<SpinnerTarget>(entryObject, "Spinner"));

                var menu = new GameObject("Add Friend");
                AddFriendList list = menu.AddComponent<AddFriendList>();
                EngineState.SetField(list, "_inputField", Child<TMP_InputField>(menu, "Input"));
                EngineState.SetField(list, "_searchButton", Child<PressedButton>(menu, "Search"));
                EngineState.SetField(list, "_listRoot", new GameObject("List"));
                EngineState.SetField(list, "_addFriendEntryPrefab", entry);
                EngineState.SetField(list, "_contentsRoot", Child<RectTransform>(menu, "Contents"));
                return list;
            }
        }

        /// <summary>
        /// The entry for the InboxEntryFactory that is bound later in the test.
        /// </summary>
        private static InboxEntry InboxEntryPrefab()
        {
            using (FrameLoop.PrefabScope())
            {
                var entryObject = new GameObject("Inbox Entry");
                InboxEntry entry = entryObject.AddComponent<InboxEntry>();
                EngineState.SetField(entry, "_statusText", Child<TextMeshProUGUI>(entryObject, "Status"));
                EngineState.SetField(entry, "_maximizeButton", Child<PressedButton>(entryObject, "Maximize"));
                EngineState.SetField(entry, "_ignoreButton", Child<PressedButton>(entryObject, "Ignore"));
                EngineState.SetField(entry, "_joinButton", Child<PressedButton>(entryObject, "Join"));
                return entry;
            }
        }

        [Fact]
        public void FriendsAreSearchedRequestedAndAnswered()
        {
            Container container = _session.Container;
            new GameObject("Tweens").AddComponent<TweenInstaller>().InstallBindings(container);
            container.Bind<ISceneLoader>().AsSingle(FakeService<ISceneLoader>.Create(new Dictionary<string, object>()));
            container.BindSelf<OtherMenuOpenedSignal>();
            container.BindSelf<OtherMenuClosedSignal>();
            container.BindSelf<RequestActiveMenuSignal>();
            container.BindSelf<OmniMenuStateSignal>();
            container.BindSelf<ConnectionFailedSignal>();
            // The neon service and the badge and rank atlases come from FakeService.Create with no
            // values set.
            container.Bind<INeonService>().AsSingle(FakeService<INeonService>.Create(new Dictionary<string, object>()));
            container.Bind<IBadgeAtlas>().AsSingle(FakeService<IBadgeAtlas>.Create(new Dictionary<string, object>()));
            container.Bind<IRankAtlas>().AsSingle(FakeService<IRankAtlas>.Create(new Dictionary<string, object>()));
            container.Bind<ClanAtlas>().AsSingle(new ClanAtlas(new SpriteAtlas()));
            BlockingMessage message = MenusLoginTests.Message();
            container.Bind<BlockingMessage>().AsSingle(message);
            container.Bind<Spinner>().AsSingle(new GameObject("Spinner").AddComponent<Spinner>());
            // Only Wingman holds "wing", and only if the match ignores case, so the search should
            // list exactly one player.
            BackendUser wingman = _session.OtherPlayer("Wingman");
            BackendUser rook = _session.OtherPlayer("Rook");
            // The session player's id, used in the request path and in the store checks.
            int me = _session.PlayerCache.UserData.Profile.UserID;

            // Search: the players whose alias holds the text are listed.
            OtherMenuSystem otherMenus = MenusLoginTests.OtherMenus(container, AddFriendPrefab());
            AddFriendList search = otherMenus.Open<AddFriendList>();
            container.Inject(search);
            FrameLoop.RunFrame();
            MenusLoginTests.Field<TMP_InputField>(search, "_inputField").text = "wing";
            MenusLoginTests.Click(MenusLoginTests.Field<PressedButton>(search, "_searchButton"));
            Transform contents = MenusLoginTests.Field<RectTransform>(search, "_contentsRoot");
            // The wait ends as soon as any child appears; Assert.Single then fails if more than
            // one entry was listed.
            Assert.True(_session.PumpUntil(() => contents.childCount > 0));
            AddFriendEntry found = Assert.Single(contents.GetComponentsInChildren<AddFriendEntry>());
            Assert.Equal(wingman.UserID, found.ProfileData.UserID);

            // Request: the backend records it for the other player and the button is spent.
            PressedButton add = MenusLoginTests.Field<PressedButton>(found, "_addFriendButton");
            MenusLoginTests.Click(add);
            TMP_Text shown = MenusLoginTests.Field<TMP_Text>(message, "_text");
            Assert.True(_session.PumpUntil(() => shown.text == "Request sent!"));
            // A sent request leaves the add button no longer interactable.
            Assert.False(add.interactable);
            lock (_session.Server.Store.Lock)
            {
                // The recipient's FriendRequestsFrom holds the requester's id.
                Assert.Contains(me, wingman.FriendRequestsFrom);
            }

            // Answer: another player's request arrives in the inbox and is accepted there.
            Assert.Equal(200, _session.PostAs(rook, "/api/friend/" + me + "/add"));
            bool reloaded = false;
            // The client learns of the new request only by reloading the player's data, which
            // refills the caches the inbox reads.
            _session.Api.Initialize(response => reloaded = response.Success);
            Assert.True(_session.PumpUntil(() => reloaded));
            // The factory is bound only now, after the reload and just before the inbox is built.
            container.Bind<InboxEntryFactory>().AsSingle(new InboxEntryFactory(InboxEntryPrefab(), 0));
            var inboxObject = new GameObject("Inbox");
            // The inbox stays inactive until its scroll contents are set and it is injected, so
            // activation builds its entries with everything in place.
            inboxObject.SetActive(false);
            InboxList inbox = inboxObject.AddComponent<InboxList>();
            EngineState.SetField(inbox, "_scrollContents", Child<RectTransform>(inboxObject, "Contents"));
            container.Inject(inbox);
            inboxObject.SetActive(true);

            InboxEntry request = Assert.Single(inboxObject.GetComponentsInChildren<InboxEntry>());
            Assert.Equal(rook.UserID, request.UserID);
            Assert.Equal("SENT YOU A FRIEND REQUEST", MenusLoginTests.Field<TMP_Text>(request, "_statusText").text);
            // Maximize is clicked before Join, and Join is the click that should accept the
            // request.
            MenusLoginTests.Click(MenusLoginTests.Field<PressedButton>(request, "_maximizeButton"));
            MenusLoginTests.Click(MenusLoginTests.Field<PressedButton>(request, "_joinButton"));
            // The condition takes the lock on every poll, because the store is read while the
            // server may be writing to it.
            Assert.True(_session.PumpUntil(() => { lock (_session.Server.Store.Lock) { return _session.Me.Friends.Contains(rook.UserID); } }));
            lock (_session.Server.Store.Lock)
            {
                Assert.Contains(me, rook.Friends);
                // Accepting removes the request from the player's pending list on the server.
                Assert.Empty(_session.Me.FriendRequestsFrom);
            }

            // The answered request leaves the inbox, as an ignored one does.
            Assert.True(_session.PumpUntil(() => inboxObject.GetComponentsInChildren<InboxEntry>().Length == 0));
        }
    }
}
