/*
 * Tests the Badges screen against a local backend. OpenBadges narrows the shipped static data to
 * two badges in one category, gives the player the second badge, builds the screen and its entry
 * prefab by hand, injects the screen's services by property, and runs its transition-in by
 * reflection. The two tests then click entries and pump until the equip answer reaches the
 * UserData shared with the player cache. They check the server's profile, the selected title, and
 * which entry shows the equipped frame. The second test shows that the frame follows the backend's
 * answer rather than the last click.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Game.Tests.Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.UI;
using Source.Game.UI.Menus.Badges;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    [Collection("Engine")]
    public sealed class MenusBadgesTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        /// <summary>
        /// Null until OpenBadges runs, which is why Dispose uses ?. on it.
        /// </summary>
        private MenusBadgesBackend _backend;

        public void Dispose()
        {
            _backend?.Dispose();
            _engine.Dispose();
        }

        internal static string Root()
        {
            // Walks up from the test binary's folder to the first folder that holds Game.csproj,
            // the project root.
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        /// <summary>The static data the project ships.</summary>
        internal static JObject ShippedStaticData()
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(Root(), "004_Source/src/Resources/StaticData.json")));
        }

        /// <summary>The player's data as the backend hands it to the client at login.</summary>
        internal static UserData UserDataOf(MenusBadgesBackend backend)
        {
            UserData userData;
            lock (backend.Server.Store.Lock)
            {
                // Deserializing under the lock produces a new UserData object separate from the
                // store's JSON, so later server changes do not reach it on their own.
                userData = JsonConvert.DeserializeObject<UserData>(backend.User.Data.ToString());
            }
            return userData;
        }

        internal static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        /// <summary>
        /// Every serialized field of the entry gets its own child, except _burst, which is a loose
        /// GameObject. The colors are passed in so the entries and the view share one CustomColors.
        /// </summary>
        private static BadgeEntry EntryPrefab(CustomColors colors)
        {
            using (FrameLoop.PrefabScope())
            {
                var tile = new GameObject("Badge");
                BadgeEntry entry = tile.AddComponent<BadgeEntry>();
                EngineState.SetField(entry, "_button", Child<PressedButton>(tile, "Button"));
                EngineState.SetField(entry, "_badgeImage", Child<Image>(tile, "Art"));
                EngineState.SetField(entry, "_glowImage", Child<Image>(tile, "Glow"));
                EngineState.SetField(entry, "_equippedFrameImage", Child<Image>(tile, "Frame"));
                EngineState.SetField(entry, "_innerRarityBorderImage", Child<Image>(tile, "Inner"));
                EngineState.SetField(entry, "_outerRarityBorderImage", Child<Image>(tile, "Outer"));
                EngineState.SetField(entry, "_equippedText", Child<TextMeshProUGUI>(tile, "Equipped"));
                EngineState.SetField(entry, "_burst", new GameObject("Burst"));
                EngineState.SetField(entry, "_customColors", colors);
                return entry;
            }
        }

        /// <summary>
        /// The Badges screen opened for a player who wears Rookie and has earned Ace; answers the
        /// player's data and the entries' parent.
        /// </summary>
        private Transform OpenBadges(out BadgesView view, out UserData userData)
        {
            JObject staticData = ShippedStaticData();
            // The categories and badges are replaced with a fixed pair so the outcome is known.
            // Rookie is already owned and Ace is added below, so the completion text should read
            // "2 / 2".
            staticData["badgecategories"] = JArray.Parse("[{ 'id': 1, 'name': 'Combat' }]");
            staticData["badges"] = JArray.Parse(@"[
                { 'id': 1, 'category_id': 1, 'name': 'Rookie', 'asset': 'BadgeRookie', 'rarity_id': 1, 'is_visible': true },
                { 'id': 2, 'category_id': 1, 'name': 'Ace', 'asset': 'BadgeAce', 'rarity_id': 2, 'is_visible': true }]");
            _backend = new MenusBadgesBackend(_engine.DataFolder, staticData);
            lock (_backend.Server.Store.Lock)
            {
                // A new player wears the first badge; Ace they have earned since.
                ((JArray)_backend.User.Data["badges"]).Add(JObject.Parse("{ 'id': 2, 'is_owned': true }"));
            }
            userData = UserDataOf(_backend);
            // The test's waits read this same UserData, so an equip answer applied to it becomes
            // visible through userData.Profile.
            IPlayerCache playerCache = FakeService<IPlayerCache>.Create(new Dictionary<string, object> { { nameof(IPlayerCache.UserData), userData } });
            IClientAPIService api = _backend.Login(playerCache);

            var colors = ScriptableObject.CreateInstance<CustomColors>();
            // Only the _common and _rare palettes are filled in.
            EngineState.SetField(colors, "_common", new WeaponCardPalette());
            EngineState.SetField(colors, "_rare", new WeaponCardPalette());

            var root = new GameObject("Badges");
            // The root stays inactive while its fields are set, so Awake and OnEnable of its
            // components run at SetActive(true) with everything already wired.
            root.SetActive(false);
            root.AddComponent<RectTransform>();
            view = root.AddComponent<BadgesView>();
            var category = Child<BadgeCategoryView>(root, "Combat");
            EngineState.SetField(category, "_nameText", Child<TextMeshProUGUI>(category.gameObject, "Name"));
            EngineState.SetField(category, "_entryListTransform", Child<RectTransform>(category.gameObject, "Entries"));
            EngineState.SetField(view, "_badgeCategoryViews", new List<BadgeCategoryView> { category });
            EngineState.SetField(view, "_selectedBadgeImage", Child<Image>(root, "Selected"));
            EngineState.SetField(view, "_innerRarityBorderImage", Child<Image>(root, "Inner"));
            EngineState.SetField(view, "_outerRarityBorderImage", Child<Image>(root, "Outer"));
            EngineState.SetField(view, "_selectedBadgeTitleText", Child<TextMeshProUGUI>(root, "Title"));
            EngineState.SetField(view, "_selectedBadgeRarityText", Child<TextMeshProUGUI>(root, "Rarity"));
            EngineState.SetField(view, "_badgeCompletionText", Child<TextMeshProUGUI>(root, "Completion"));
            root.SetActive(true);

            // The services the Badges screen takes from its scene, as the contexts inject them.
            var alerts = new AlertService();
            MenusBadgesBackend.Inject(alerts, "PlayerCache", playerCache);
            MenusBadgesBackend.Inject(view, "Roots", new UIRootController(new GameObject("2D").transform, new GameObject("Menus").transform, new GameObject("3D").transform, new GameObject("Camera").AddComponent<Camera>()));
            MenusBadgesBackend.Inject(view, "BadgeEntryFactory", new BadgeEntryFactory(EntryPrefab(colors), 0));
            MenusBadgesBackend.Inject(view, "DataService", _backend.Data);
            MenusBadgesBackend.Inject(view, "PlayerCache", playerCache);
            MenusBadgesBackend.Inject(view, "BadgeAtlas", new BadgeAtlas(new SpriteAtlas()));
            MenusBadgesBackend.Inject(view, "ClientAPIService", api);
            MenusBadgesBackend.Inject(view, "Spinner", new GameObject("Spinner").AddComponent<Spinner>());
            MenusBadgesBackend.Inject(view, "CustomColors", colors);
            MenusBadgesBackend.Inject(view, "AlertService", alerts);
            MenusBadgesBackend.Inject(view, "AudioService", FakeService<IAudioService>.Create(new Dictionary<string, object>()));
            // Initialize is called only after every property has been injected.
            view.Initialize();

            // OnMenuTransitionIn is non-public, so it is invoked by reflection with a null
            // argument; this lays out the entries checked below.
            typeof(BadgesView).GetMethod("OnMenuTransitionIn", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(view, new object[] { null });
            // Asserting here makes both tests start from the same screen state.
            Assert.Equal("2 / 2", MenusLoginTests.Field<TextMeshProUGUI>(view, "_badgeCompletionText").text);
            return MenusLoginTests.Field<Transform>(category, "_entryListTransform");
        }

        [Fact]
        public void ClickingAnOwnedBadgeEquipsItOnTheBackendAndInTheProfile()
        {
            Transform entries = OpenBadges(out BadgesView view, out UserData userData);
            // Entries are expected in the order of the badges array: child 0 is Rookie, worn at
            // the start, and child 1 is Ace, as the BadgeID check confirms.
            Assert.True(MenusLoginTests.Field<Image>(entries.GetChild(0).GetComponent<BadgeEntry>(), "_equippedFrameImage").enabled);
            BadgeEntry ace = entries.GetChild(1).GetComponent<BadgeEntry>();
            Assert.Equal(2, ace.BadgeID);
            MenusLoginTests.Click(MenusLoginTests.Field<PressedButton>(ace, "_button"));

            // The message is what xunit reports if the ten-second pump times out.
            Assert.True(_backend.PumpUntil(() => userData.Profile.BadgeID == 2), "the badge was not equipped");
            // Profile() reads the server's own copy, so this checks the backend and not just the
            // client.
            Assert.Equal(2, _backend.Profile().Value<int>("badge_id"));
            Assert.Equal("Ace", MenusLoginTests.Field<TextMeshProUGUI>(view, "_selectedBadgeTitleText").text);
            Assert.True(MenusLoginTests.Field<Image>(ace, "_equippedFrameImage").enabled);
            Assert.False(MenusLoginTests.Field<Image>(entries.GetChild(0).GetComponent<BadgeEntry>(), "_equippedFrameImage").enabled);
        }

        [Fact]
        public void TheBadgeEquippedByTheBackendIsMarkedWhenAnotherWasSelectedBeforeTheAnswer()
        {
            Transform entries = OpenBadges(out _, out UserData userData);
            BadgeEntry rookie = entries.GetChild(0).GetComponent<BadgeEntry>();
            BadgeEntry ace = entries.GetChild(1).GetComponent<BadgeEntry>();

            // Both clicks happen before any pumping. The Ace request goes out, and Rookie is
            // selected before any answer can be processed.
            MenusLoginTests.Click(MenusLoginTests.Field<PressedButton>(ace, "_button"));
            MenusLoginTests.Click(MenusLoginTests.Field<PressedButton>(rookie, "_button"));

            // BadgeID 2 means the answer to the Ace request was applied. The frame must then be on
            // Ace even though Rookie was selected last.
            Assert.True(_backend.PumpUntil(() => userData.Profile.BadgeID == 2), "the badge was not equipped");
            Assert.True(MenusLoginTests.Field<Image>(ace, "_equippedFrameImage").enabled);
            Assert.False(MenusLoginTests.Field<Image>(rookie, "_equippedFrameImage").enabled);
        }
    }
}
