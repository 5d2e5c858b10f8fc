/*
 * Tests for the leaderboard menus, built by hand from bare GameObjects instead of scenes. Each
 * test fills the components' private serialized fields by reflection with EngineState.SetField,
 * supplies dependencies through a container or an injection helper, then drives the view and reads
 * private text fields back to check what is shown. One test covers clan rows: their order, place
 * numbers, member text, the highlight on the player's clan, and replacement of rows on refresh.
 * The other covers reopening the leaderboard on its friends tab before data arrives.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Tests.Foundation;
using Source.Core.Caches;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus.Leaderboard;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// xUnit does not run tests in the same collection in parallel, so these tests never share the
    /// engine state with another test running at the same time.
    /// </summary>
    [Collection("Engine")]
    public sealed class MenusLeaderboardTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own EngineState, and
        /// Dispose releases it.
        /// </summary>
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        /// <summary>
        /// Creates a named child under parent and adds T to it; the tests use it for text, image,
        /// button and RectTransform children alike.
        /// </summary>
        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        /// <summary>
        /// The field names must match LeaderboardClanEntry's private fields exactly, because
        /// SetField looks them up by string.
        /// </summary>
        private static LeaderboardClanEntry RowPrefab(CustomColors colors)
        {
            using (FrameLoop.PrefabScope())
            {
                var row = new GameObject("Clan Row");
                LeaderboardClanEntry entry = row.AddComponent<LeaderboardClanEntry>();
                EngineState.SetField(entry, "_leaderboardPlaceText", Child<TextMeshProUGUI>(row, "Place"));
                EngineState.SetField(entry, "_nameText", Child<TextMeshProUGUI>(row, "Name"));
                EngineState.SetField(entry, "_membersText", Child<TextMeshProUGUI>(row, "Members"));
                EngineState.SetField(entry, "_valorText", Child<TextMeshProUGUI>(row, "Valor"));
                EngineState.SetField(entry, "_backgroundImage", Child<Image>(row, "Background"));
                // An empty array of gradients, not null, so the entry has no gradient images to
                // work with.
                EngineState.SetField(entry, "_gradients", new Image[0]);
                EngineState.SetField(entry, "_customColors", colors);
                return entry;
            }
        }

        [Fact]
        public void TheClanTabListsTheFetchedClansInRankOrderAndMarksThePlayersClan()
        {
            // The profile's ClanID 22 matches the Comets row below, so only the second row should
            // use the yellow highlight.
            var colors = ScriptableObject.CreateInstance<CustomColors>();
            EngineState.SetField(colors, "_leaderboardHighlightColor", Color.yellow);
            var profile = new ProfileData { UserID = 9, ClanID = 22 };

            var container = new Container();
            container.Bind<ISBMLog>().AsSingle<ISBMLog>(new RecordingLog());
            container.Bind<LeaderboardClanEntryFactory>().AsSingle(new LeaderboardClanEntryFactory(RowPrefab(colors), 0));
            // The fake cache answers only the UserData member, and it returns the profile above.
            container.Bind<IPlayerCache>().AsSingle(FakeService<IPlayerCache>.Create(new Dictionary<string, object> { { nameof(IPlayerCache.UserData), new UserData { Profile = profile } } }));

            var root = new GameObject("Clan List");
            ClanList list = root.AddComponent<ClanList>();
            Transform content = Child<RectTransform>(root, "Content");
            // The content root must be set before Populate runs, because rows are created under
            // it.
            EngineState.SetField(list, "_contentRoot", content);
            container.Inject(list);

            list.Populate(new[]
            {
                new ClanData { ClanID = 21, Name = "Apex", MemberAmount = 12, Valor = 900 },
                new ClanData { ClanID = 22, Name = "Comets", MemberAmount = 7, Valor = 650 }
            });

            // Rows keep the input order and are numbered from 1, so Apex is place 1 and Comets is
            // place 2.
            Assert.Equal(2, content.childCount);
            LeaderboardClanEntry first = content.GetChild(0).GetComponent<LeaderboardClanEntry>();
            LeaderboardClanEntry second = content.GetChild(1).GetComponent<LeaderboardClanEntry>();
            Assert.Equal("1", MenusLoginTests.Field<TMP_Text>(first, "_leaderboardPlaceText").text);
            Assert.Equal("Apex", MenusLoginTests.Field<TMP_Text>(first, "_nameText").text);
            Assert.Equal("2", MenusLoginTests.Field<TMP_Text>(second, "_leaderboardPlaceText").text);
            // The expected member text pairs Comets' 7 members with 20.
            Assert.Equal("7/20", MenusLoginTests.Field<TMP_Text>(second, "_membersText").text);
            Assert.Equal(Color.white, MenusLoginTests.Field<TMP_Text>(first, "_nameText").color);
            Assert.Equal(Color.yellow, MenusLoginTests.Field<TMP_Text>(second, "_nameText").color);

            // A refresh replaces the rows rather than adding to them; the old rows go back to the pool.
            list.Populate(new[] { new ClanData { ClanID = 23, Name = "Drift", MemberAmount = 3, Valor = 100 } });
            // Count reports only the current row, but content can still hold pooled rows, so the
            // loop below reads only active ones.
            Assert.Equal(1, list.Count);
            var shown = new List<string>();
            foreach (Transform row in content)
            {
                if (row.gameObject.activeSelf)
                {
                    shown.Add(MenusLoginTests.Field<TMP_Text>(row.GetComponent<LeaderboardClanEntry>(), "_nameText").text);
                }
            }
            Assert.Equal(new[] { "Drift" }, shown);
        }

        [Fact]
        public void TheLeaderboardReopenedOnItsFriendsTabFillsTheFriendsTab()
        {
            var root = new GameObject("Leaderboard");
            // Unity delays Awake and OnEnable on an inactive object, so the view stays inactive
            // until all its fields are set.
            root.SetActive(false);
            root.AddComponent<RectTransform>();
            LeaderboardView view = root.AddComponent<LeaderboardView>();
            // Three tabs, each with a PressedButton and an Image; the test treats index 2 as the
            // friends tab.
            var tabs = new TabButton[3];
            for (int i = 0; i < tabs.Length; i++)
            {
                tabs[i] = Child<TabButton>(root, "Tab " + i);
                PressedButton button = Child<PressedButton>(tabs[i].gameObject, "Button");
                button.image = Child<Image>(tabs[i].gameObject, "Image");
                EngineState.SetField(tabs[i], "_button", button);
            }
            EngineState.SetField(view, "_tabButtons", tabs);
            SeasonView season = Child<SeasonView>(root, "Season");
            EngineState.SetField(season, "_topEntries", new SeasonTopEntry[0]);
            EngineState.SetField(view, "_seasonView", season);
            TMP_Text refresh = Child<TextMeshProUGUI>(root, "Refresh");
            EngineState.SetField(view, "_refreshText", refresh);
            // Keeps the handler the view registers, so the test can deliver leaderboard data
            // later, after the view has been reopened.
            LeaderboardReceivedHandler deliver = null;
            MenusBadgesBackend.Inject(view, "LeaderboardContext", FakeService<ILeaderboardContext>.Create(new Dictionary<string, object>
            {
                { nameof(ILeaderboardContext.RegisterForLeaderboardUpdates), (Action<LeaderboardReceivedHandler>)(handler => deliver = handler) }
            }));
            root.SetActive(true);
            // OnMenuTransitionIn is non-public, so it is called through reflection with a single
            // null argument.
            MethodInfo transitionIn = typeof(LeaderboardView).GetMethod("OnMenuTransitionIn", BindingFlags.Instance | BindingFlags.NonPublic);

            // Opened, moved to the friends tab, closed and opened again; then the friendless data arrives.
            transitionIn.Invoke(view, new object[] { null });
            MenusLoginTests.Click(MenusLoginTests.Field<PressedButton>(tabs[2], "_button"));
            typeof(LeaderboardView).GetMethod("OnMenuTransitionOut", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, null);
            transitionIn.Invoke(view, new object[] { null });
            // Every collection is empty, so the friends tab has nothing to list when the data
            // arrives.
            deliver(new LeaderboardContextData
            {
                SeasonData = new SeasonData { PreviousWinners = new UserProfile[0] },
                Users = new ProfileData[0],
                Friends = new ProfileData[0],
                ClanLookup = new Dictionary<int, ClanData>(),
                ReceivedTimestamp = 1
            });

            // The reopened view must keep the friends tab selected and show the empty-friends
            // message, not the content of another tab.
            Assert.True(tabs[2].IsSelected);
            Assert.Equal("You have no friends", refresh.text);
        }
    }
}
