/*
 * Runs the Armory screens (the weapon menu, the mod screen and the Pilot screen) against a local
 * backend seeded from the shipped static data. Each test checks that equipping, buying, crafting
 * or recycling changes both the backend's stored player and the client's player cache. The
 * constructor adds perk 99 and a recipe for weapon 6, gives the player jets 1 and 2 and three of
 * weapon 1, logs in, and sets a tutorial service as the static instance; Dispose clears that
 * instance before disposing the backend and the engine. Most tests build a screen by hand, inject
 * its services by member name, call its non-public handlers by reflection and pump the backend
 * until the answer arrives. The rest run a whole GameHost in the Menus scene through InTheMenus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Game.Tests.Foundation;
using Host;
using Newtonsoft.Json.Linq;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.FTUE;
using Source.Core.Overlays;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.UI;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Armory;
using Source.Game.UI.Menus.Settings;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Context;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// The Armory's screens equipping into the player's loadout against the backend stand-in,
    /// with the player cache as the client keeps it.
    /// </summary>
    [Collection("Engine")]
    public sealed class MenusArmoryTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        /// <summary>
        /// The backend holds the stored player, the static data, the container and the server; each
        /// test gets its own.
        /// </summary>
        private readonly MenusBadgesBackend _backend;
        /// <summary>
        /// The client's view of the player, filled from the backend's user data and changed by the
        /// screens as answers arrive.
        /// </summary>
        private readonly PlayerCache _cache;
        private readonly IClientAPIService _api;
        /// <summary>
        /// One alert service is bound in the container and injected into the screens that take one,
        /// so all of them share it.
        /// </summary>
        private readonly AlertService _alerts = new AlertService();

        public MenusArmoryTests()
        {
            // Perk 0 is cloned under id 99, which gives the tests a perk other than the equipped
            // one to select.
            JObject staticData = MenusBadgesTests.ShippedStaticData();
            var perk = (JObject)staticData["perks"][0].DeepClone();
            perk["id"] = 99;
            ((JArray)staticData["perks"]).Add(perk);
            ((JArray)staticData["weaponrecipes"]).Add(JObject.Parse(@"{ 'id': 6, 'recycle_reward': 30,
                'recipe': { 'currencies': [{ 'type': 0, 'amount': 50 }], 'weapons': [{ 'id': 1, 'amount': 2 }] },
                'recycle_cost': { 'currencies': [] } }"));
            // The backend is built after the static data is changed, so it serves perk 99 and the
            // weapon 6 recipe: 50 of one currency plus two of weapon 1 makes one, and recycling
            // one gives 30.
            _backend = new MenusBadgesBackend(_engine.DataFolder, staticData);
            lock (_backend.Server.Store.Lock)
            {
                // The player owns jets 1 and 2 and holds three of weapon 1: enough for one craft
                // of weapon 6, since it needs two, but not for a second.
                _backend.User.Data["jets"] = JArray.Parse("[{ 'id': 1, 'is_owned': true }, { 'id': 2, 'is_owned': true }]");
                _backend.User.Data["weapons"].First(w => w.Value<int>("id") == 1)["amount"] = 3;
            }

            // The player cache with what the storage installer binds beside it.
            _cache = new PlayerCache(_backend.Log, new Pathing(_backend.Log), _backend.Data);
            // The cache starts from the backend's copy of the user data, so both sides agree
            // before any request.
            _cache.UserData = MenusBadgesTests.UserDataOf(_backend);
            _backend.Container.BindSelf<WeaponUnlockedSignal>();
            _backend.Container.BindSelf<PerkUnlockedSignal>();
            _backend.Container.BindSelf<CurrencyUpdatedSignal>();
            // GetUninitializedObject creates the settings object without running any constructor,
            // and the container then hands out this one instance.
            _backend.Container.Bind<UserSettingsData>().AsSingle((UserSettingsData)RuntimeHelpers.GetUninitializedObject(typeof(UserSettingsData)));
            _backend.Container.Bind<AlertService>().AsSingle(_alerts);
            // The API service is logged in as the test's player and works against this cache.
            _api = _backend.Login(_cache);
            // The project context holds one tutorial service; it is idle here.
            var ftue = new FTUEService();
            MenusBadgesBackend.Inject(ftue, "DataService", _backend.Data);
            // FTUEService.Instance is static, so the constructor sets it by reflection and Dispose
            // clears it.
            typeof(FTUEService).GetProperty(nameof(FTUEService.Instance)).SetValue(null, ftue);
        }

        public void Dispose()
        {
            // Cleared before the backend is disposed, so no later test finds this test's tutorial
            // service.
            typeof(FTUEService).GetProperty(nameof(FTUEService.Instance)).SetValue(null, null);
            _backend.Dispose();
            _engine.Dispose();
        }

        /// <summary>
        /// Only non-public instance methods are found. GetMethod throws if the name matches more
        /// than one overload, and Invoke fails on the null it returns when nothing matches.
        /// </summary>
        private static void Call(object target, string method, params object[] arguments)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);
        }

        private JObject Loadout(int id)
        {
            lock (_backend.Server.Store.Lock)
            {
                // Takes a deep copy under the lock, so the caller can read a snapshot after the
                // lock is released.
                return (JObject)_backend.User.Data["loadouts"].First(l => l.Value<int>("id") == id).DeepClone();
            }
        }

        /// <summary>The weapon menu on its perk list, with perk 99 selected.</summary>
        private ArmoryWeaponMenu PerkMenu()
        {
            var menuObject = new GameObject("Armory Weapons");
            // The object stays inactive while its services and private fields are set.
            menuObject.SetActive(false);
            menuObject.AddComponent<RectTransform>();
            ArmoryWeaponMenu menu = menuObject.AddComponent<ArmoryWeaponMenu>();
            MenusBadgesBackend.Inject(menu, "PlayerCache", _cache);
            MenusBadgesBackend.Inject(menu, "DataService", _backend.Data);
            MenusBadgesBackend.Inject(menu, "ApiService", _api);
            MenusBadgesBackend.Inject(menu, "AudioService", FakeService<IAudioService>.Create(new Dictionary<string, object>()));
            MenusBadgesBackend.Inject(menu, "ArmoryContext", new ArmoryContext { SelectionType = ArmorySelectionType.Perk });
            // The list is created on the menu's own transform, with the backend's log.
            EngineState.SetField(menu, "_list", new MaximizableList<ArmoryWeaponEntry>(_backend.Log, menuObject.transform, null));
            // With 99 selected, EquipPerk sends the perk added in the constructor.
            EngineState.SetField(menu, "_selectedID", 99);
            return menu;
        }

        [Fact]
        public void AWeaponsXPShowsAgainstTheSpanOfItsLevel()
        {
            var weaponType = new WeaponType();
            weaponType.WeaponGoals[3] = new WeaponGoal { XPRequired = 500 };
            weaponType.WeaponGoals[4] = new WeaponGoal { XPRequired = 900 };

            // Level 3 starts at 500 XP and level 4 at 900, so 650 XP is shown as 650 - 500 = 150
            // out of a span of 900 - 500 = 400.
            WeaponUtils.CalculateDisplayXPForLevel(weaponType, 3, 650, out int xp, out int goal);

            Assert.Equal(150, xp);
            Assert.Equal(400, goal);
        }

        [Fact]
        public void TheWeaponMenuEquipsAPerk()
        {
            ArmoryWeaponMenu menu = PerkMenu();

            Call(menu, "EquipPerk");

            // The backend's profile must show perk 99 first. Then _rollbackLoadoutID must come
            // back to 0, which the test takes as the answer having been handled, before the cache
            // is checked.
            Assert.True(_backend.PumpUntil(() => _backend.Profile().Value<int>("perk_id") == 99), "the perk was not equipped on the backend");
            Assert.True(_backend.PumpUntil(() => MenusLoginTests.Field<int>(menu, "_rollbackLoadoutID") == 0), "the answer did not come back");
            Assert.Equal(99, _cache.UserData.Profile.PerkID);
        }

        [Fact]
        public void APerkTheBackendRefusesLeavesThePreviousPerkEquipped()
        {
            int previous = _cache.UserData.Profile.PerkID;
            ArmoryWeaponMenu menu = PerkMenu();
            // The player's session has ended on the backend, which refuses the change.
            lock (_backend.Server.Store.Lock)
            {
                // The backend refuses requests that carry this token.
                _backend.User.Token = "expired";
            }

            Call(menu, "EquipPerk");

            Assert.True(_backend.PumpUntil(() => MenusLoginTests.Field<int>(menu, "_rollbackLoadoutID") == 0), "the answer did not come back");
            // With the change refused, both the backend and the cache keep the perk read at the
            // start of the test.
            Assert.Equal(previous, _backend.Profile().Value<int>("perk_id"));
            Assert.Equal(previous, _cache.UserData.Profile.PerkID);
        }

        [Fact]
        public void TheModScreenListsEveryModOfANewPlayersWeaponType()
        {
            // The primary weapon of loadout 0 decides which weapon type's mods are listed.
            LoadoutData loadout = _cache.UserData.Loadouts[0];
            Weapon primary = _backend.Data.GetWeapon(loadout.PrimaryID);
            ModEntry entryPrefab;
            using (FrameLoop.PrefabScope())
            {
                var entryObject = new GameObject("Mod Entry");
                entryObject.AddComponent<RectTransform>();
                MenusBadgesTests.Child<RectTransform>(entryObject, "Card");
                // The WeaponCard goes on the entry's first child, the Card object made just above.
                WeaponCard card = entryObject.transform.GetChild(0).gameObject.AddComponent<WeaponCard>();
                GameHost.FillReferences(card.gameObject, card);
                entryPrefab = entryObject.AddComponent<ModEntry>();
                EngineState.SetField(entryPrefab, "_card", card);
                GameHost.FillReferences(entryObject, entryPrefab);
            }
            var menuObject = new GameObject("Mods");
            menuObject.SetActive(false);
            menuObject.AddComponent<RectTransform>();
            ModSelection menu = menuObject.AddComponent<ModSelection>();
            var list = MenusBadgesTests.Child<ModListView>(menuObject, "Mod List");
            // Three rarity groups are created, and each is given an empty array of list roots.
            EngineState.SetField(list, "_rarityLists", Enumerable.Range(0, 3).Select(rarity => new ModRarityGroup()).ToArray());
            foreach (ModRarityGroup group in MenusLoginTests.Field<ModRarityGroup[]>(list, "_rarityLists"))
            {
                EngineState.SetField(group, "_listRoots", new LayoutGroup[0]);
            }
            // The menu is handed the list view that was just set up.
            EngineState.SetField(menu, "_modListView", list);
            // Where the ingredients of a recipe are laid out.
            EngineState.SetField(menu, "_craftingDependencyLocators", new[] { MenusBadgesTests.Child<RectTransform>(menuObject, "Ingredient").transform });
            GameHost.FillReferences(menuObject, menu);
            // The context says the primary slot of loadout 0 is being edited, with its current
            // weapon selected.
            MenusBadgesBackend.Inject(menu, "Context", new ArmoryContext { SelectionType = ArmorySelectionType.PrimaryWeapon, SelectionID = primary.ID, Loadout = loadout, WeaponID = primary.ID });
            MenusBadgesBackend.Inject(menu, "DataService", _backend.Data);
            MenusBadgesBackend.Inject(menu, "APIService", _api);
            MenusBadgesBackend.Inject(menu, "PlayerCache", _cache);
            MenusBadgesBackend.Inject(menu, "ModEntryFactory", new ModEntryFactory(entryPrefab, 0));
            MenusBadgesBackend.Inject(menu, "AudioService", FakeService<IAudioService>.Create(new Dictionary<string, object>()));
            MenusBadgesBackend.Inject(menu, "VisualDataService", FakeService<Source.Game.Data.IVisualDataService>.Create(new Dictionary<string, object>()));
            MenusBadgesBackend.Inject(menu, "AlertService", _alerts);
            MenusBadgesBackend.Inject(menu, "CustomColors", ScriptableObject.CreateInstance<Source.Core.Util.CustomColors>());
            // The sidebar's card and stats with their parts; the sidebar made from it is injected as the scene does.
            var sidebar = MenusLoginTests.Field<ModSidebarView>(menu, "_sidebarPrefab");
            foreach (Component part in new Component[] { MenusLoginTests.Field<WeaponCard>(sidebar, "_cardView"), MenusLoginTests.Field<WeaponStatsView>(sidebar, "_statsView") })
            {
                GameHost.FillReferences(part.gameObject, part);
            }
            // The menu is activated only after the injections above, and its list is initialised
            // afterwards.
            menuObject.SetActive(true);
            list.Initialize();
            // _sidebarView is read only after activation; this is the sidebar made from the
            // prefab, and it gets its own services below.
            sidebar = MenusLoginTests.Field<ModSidebarView>(menu, "_sidebarView");
            MenusBadgesBackend.Inject(sidebar, "FTUEService", FTUEService.Instance);
            var stats = MenusLoginTests.Field<WeaponStatsView>(sidebar, "_statsView");
            MenusBadgesBackend.Inject(stats, "DataService", _backend.Data);
            MenusBadgesBackend.Inject(stats, "CustomColors", ScriptableObject.CreateInstance<Source.Core.Util.CustomColors>());

            // Casting null to object makes Call receive one null argument instead of a null
            // argument array.
            Call(menu, "OnMenuTransitionIn", (object)null);
            var entries = MenusLoginTests.Field<List<ModEntry>>(menu, "_entries");
            // The cards are spawned in the first step; the scene injects them before the next.
            entries.ForEach(entry => MenusBadgesBackend.Inject(entry, "CustomColors", ScriptableObject.CreateInstance<Source.Core.Util.CustomColors>()));
            // Waits until at least one entry exists and every entry's card is active; the Count
            // check keeps an empty list from passing All.
            Assert.True(_backend.PumpUntil(() => entries.Count > 0 && entries.All(e => e.Card.gameObject.activeSelf)), "the mods were not all shown");
            Call(menu, "OnMenuActive");

            // The listed cards must match, in order, the data's weapons of the primary's weapon
            // type.
            Assert.Equal(_backend.Data.Weapons.Where(w => w.WeaponTypeID == primary.WeaponTypeID).Select(w => w.ID), entries.Select(e => e.Card.Weapon.ID));

            // Tapping the craftable card lays out its recipe's ingredients beside it.
            List<string> exceptions = Exceptions();
            // The entry for weapon 101 is selected; Single fails unless it is listed exactly once.
            Call(menu, "OnModSelected", entries.Single(e => e.Card.Weapon.ID == 101));
            // Waits until the menu's running-animation counter returns to 0 before reading the
            // laid-out ingredients.
            Assert.True(_backend.PumpUntil(() => MenusLoginTests.Field<int>(menu, "_runningAnimations") == 0));
            // The recipe's one ingredient, weapon 1, is laid out as the only dependency entry.
            Assert.Equal(new[] { 1 }, MenusLoginTests.Field<List<ModEntry>>(menu, "_craftingDependencyEntries").Select(e => e.Card.Weapon.ID));
            // Only exceptions logged after the collector was started are counted, and their text
            // becomes the failure message.
            Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        }

        [Fact]
        public void TheModScreenEquipsAWeaponIntoTheSlotItEdits()
        {
            LoadoutData loadout = _cache.UserData.Loadouts[1];
            // The secondary weapon is read before the change so the test can check it afterwards.
            int secondary = loadout.SecondaryID;
            // Any weapon other than the current primary, so the change shows in the loadout.
            Weapon weapon = _backend.Data.Weapons.First(w => w.ID != loadout.PrimaryID);
            var context = new ArmoryContext { SelectionType = ArmorySelectionType.PrimaryWeapon, Loadout = loadout };

            var menuObject = new GameObject("Mods");
            menuObject.SetActive(false);
            menuObject.AddComponent<RectTransform>();
            ModSelection menu = menuObject.AddComponent<ModSelection>();
            MenusBadgesBackend.Inject(menu, "Context", context);
            MenusBadgesBackend.Inject(menu, "APIService", _api);
            MenusBadgesBackend.Inject(menu, "PlayerCache", _cache);
            MenusBadgesBackend.Inject(menu, "AudioService", FakeService<IAudioService>.Create(new Dictionary<string, object>()));
            var card = new GameObject("Card").AddComponent<WeaponCard>();
            EngineState.SetField(card, "_weapon", weapon);
            var entry = new GameObject("Entry").AddComponent<ModEntry>();
            EngineState.SetField(entry, "_card", card);
            // OnModEquipped equips the weapon carried by the card of the crafting target entry.
            EngineState.SetField(menu, "_craftingTargetEntry", entry);

            Call(menu, "OnModEquipped");

            // Waits for the cache to show the new primary, then checks that the backend's stored
            // loadout holds it too.
            Assert.True(_backend.PumpUntil(() => _cache.GetLoadout(loadout.ID).PrimaryID == weapon.ID), "the loadout was not changed");
            Assert.Equal(weapon.ID, Loadout(loadout.ID).Value<int>("primary_id"));
            // The other slot, sent as 0, keeps its weapon.
            Assert.Equal(secondary, Loadout(loadout.ID).Value<int>("secondary_id"));
            // The cache's loadout also keeps the secondary weapon.
            Assert.Equal(secondary, _cache.GetLoadout(loadout.ID).SecondaryID);
        }

        /// <summary>The exceptions logged from now on.</summary>
        internal static List<string> Exceptions()
        {
            var exceptions = new List<string>();
            // Collects only messages of type Exception, each with its stack trace appended, into
            // the list returned to the caller.
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message + stack); };
            return exceptions;
        }

        /// <summary>
        /// The host in the menus, logged in as the test's player, with the Menus scene's
        /// installers bound on its scene (the screen among them), as MenusStoreTests has it; the
        /// exceptions logged are empty at the end.
        /// </summary>
        private void InTheMenus<T>(Action<IContainer, GameHost, T> act) where T : MenuView
        {
            // The host loads its content from the CDN resources folder under the repository root.
            _backend.Server.ContentFolder = Path.Combine(MenusBadgesTests.Root(), "004_Source/src/Resources/CDN");
            // The host uses the test's data folder and the backend's port; MaxFrames caps how many
            // frames it may run.
            using (var host = new GameHost(new HostOptions { MaxFrames = 1500, DataFolder = _engine.DataFolder, Port = _backend.Server.Port }, _backend.Server))
            {
                // The guest login finds the test's player on this device.
                _backend.User.DeviceID = SystemInfo.deviceUniqueIdentifier;
                IContainer scene = MenusStoreTests.MenusScene(host, menuSystem =>
                {
                    // The menu system holds only the screen under test, built as a prefab; one
                    // entry prefab serves the weapon, flight suit and skin lists.
                    EngineState.SetField(menuSystem, "_menus", new List<MenuView> { Prefab<T>(typeof(T).Name) });
                    ArmoryWeaponEntry entry = Prefab<ArmoryWeaponEntry>("Entry");
                    // Its spinner is placed on a UI element of the entry.
                    EngineState.SetField(MenusLoginTests.Field<SpinnerTarget>(entry, "_spinnerTarget"), "_spinnerLocator", entry.GetComponent<RectTransform>());
                    EngineState.SetField(menuSystem, "_weaponEntryPrefab", entry);
                    EngineState.SetField(menuSystem, "_flightSuitEntryPrefab", entry);
                    EngineState.SetField(menuSystem, "_skinEntryPrefab", entry);
                }, typeof(MenuContextInstaller));
                // The screen is the first MenuView bound in the scene, the only one placed in the
                // menu system above.
                var screen = (T)scene.Get<List<MenuView>>()[0];
                // The scene's context injects the screen and what it holds.
                foreach (MonoBehaviour component in screen.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    scene.Inject(component);
                }
                // Its parts start on the next frame; the log is watched from then on.
                int loaded = host.Frame;
                // Runs until one frame has passed since the injection, so the screen's parts have
                // started before act runs.
                host.Run(() => host.Frame > loaded);
                List<string> exceptions = Exceptions();
                act(scene, host, screen);
                // Any exception logged while act ran fails the test, with the collected messages
                // as its text.
                Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
            }
        }

        /// <summary>
        /// The Pilot screen opened, the avatar loaded as the home screen loads it with the
        /// player's skin and jet.
        /// </summary>
        private void OpenPilotScreen(IContainer scene, GameHost host, ArmoryPilotMenu menu)
        {
            // The host's player cache lives in the project container, not in the test's _cache.
            IPlayerCache cache = ProjectContext.ProjectContainer.Get<IPlayerCache>();
            ProfileData profile = cache.UserData.Profile;
            bool loaded = false;
            scene.Get<MenuAvatarShowcase>().SetAvatarAndWeapon(profile.AvatarID, profile.AvatarSkinID, cache.UserData.Loadouts[0].PrimaryID, profile.JetID, () => loaded = true);
            // host.Run returns false if it stops before the load callback sets loaded.
            Assert.True(host.Run(() => loaded), "the avatar did not load");
            Call(menu, "OnMenuTransitionIn", (object)null);
        }

        /// <summary>The Pilot screen opened on its jet tab, and Sparks (jet 2) chosen.</summary>
        private void ChooseSparks(IContainer scene, GameHost host, ArmoryPilotMenu menu)
        {
            OpenPilotScreen(scene, host, menu);
            // Tab 1 is the jet tab, and its entries are kept in _avatarList.
            Call(menu, "OnTabChanged", 1);

            var trails = MenusLoginTests.Field<MaximizableList<ArmoryWeaponEntry>>(menu, "_avatarList");
            // The list is read by index from 0 to Count - 1, and Single picks the one entry with
            // id 2.
            Call(menu, "OnAvatarEntrySelected", Enumerable.Range(0, trails.Count).Select(i => trails[i]).Single(entry => entry.ID == 2));
        }

        /// <summary>The Pilot screen opened on its flight suit's skins, and Tiger (skin 2) chosen.</summary>
        private void ChooseTiger(IContainer scene, GameHost host, ArmoryPilotMenu menu)
        {
            OpenPilotScreen(scene, host, menu);
            Call(menu, "OnTabChanged", 0);
            // On tab 0, pressing the edit-skin button opens the skin list of the equipped flight
            // suit.
            Call(menu, "OnEditSkinPressed");

            var skins = MenusLoginTests.Field<MaximizableList<ArmoryWeaponEntry>>(menu, "_skinList");
            Call(menu, "OnSkinEntrySelected", Enumerable.Range(0, skins.Count).Select(i => skins[i]).Single(entry => entry.ID == 2));
        }

        [Fact]
        public void ThePilotScreensJetTabEquipsAChosenOwnedJet()
        {
            InTheMenus<ArmoryPilotMenu>((scene, host, menu) =>
            {
                ChooseSparks(scene, host, menu);

                // Waits for the host's cache to show jet 2, then checks that the backend stored it
                // as well.
                Assert.True(host.Run(() => ProjectContext.ProjectContainer.Get<IPlayerCache>().UserData.Profile.JetID == 2), "the jet was not equipped");
                Assert.Equal(2, _backend.Profile().Value<int>("jet_id"));
            });
        }

        /// <summary>
        /// A new player who holds <paramref name="gold"/> chooses an item they do not own on the
        /// Pilot screen and presses Buy; the message box it opens is handed on.
        /// </summary>
        private void Buy(int gold, Action<IContainer, GameHost, ArmoryPilotMenu> choose, Action<GameHost, IPlayerCache, IMessageBox> then)
        {
            lock (_backend.Server.Store.Lock)
            {
                // Gold and a single owned jet are set before the host logs in, so the host's cache
                // starts from these values.
                _backend.User.Profile["gold"] = gold;
                _backend.User.Data["jets"] = JArray.Parse("[{ 'id': 1, 'is_owned': true }]");
            }
            InTheMenus<ArmoryPilotMenu>((scene, host, menu) =>
            {
                choose(scene, host, menu);
                // The buy spinner is placed on a UI element of the screen.
                EngineState.SetField(MenusLoginTests.Field<SpinnerTarget>(menu, "_buyButtonSpinnerTarget"), "_spinnerLocator", menu.GetComponent<RectTransform>());
                // Pressing Buy opens the message box that then receives the remaining steps.
                MenusLoginTests.Click(MenusLoginTests.Field<Button>(menu, "_buyButton"));
                then(host, ProjectContext.ProjectContainer.Get<IPlayerCache>(), ProjectContext.ProjectContainer.Get<IMessageBox>());
            });
        }

        [Fact]
        public void BuyingTheShippedSkinTigerOnThePilotScreenAsANewPlayerTakesItsGoldAndEquipsIt()
        {
            Buy(500, ChooseTiger, (host, cache, messageBox) =>
            {
                // Pressing OK in the confirmation box sends the purchase.
                Assert.Equal("CONFIRM PURCHASE?", MenusLoginTests.Field<TextMeshProUGUI>(messageBox, "_titleText").text);
                MenusLoginTests.Click(MenusLoginTests.Field<Button>(messageBox, "_okButton"));

                Assert.True(host.Run(() => cache.UserData.Profile.AvatarSkinID == 2), "the bought skin was not equipped");
                Assert.True(cache.GetSkinData(2).IsOwned);
                // 500 gold less Tiger's price leaves 300 in both the cache and the backend, so the
                // skin costs 200.
                Assert.Equal(300, cache.UserData.Profile.Gold);
                Assert.Equal(300, _backend.Profile().Value<int>("gold"));
                Assert.Equal(2, _backend.Profile().Value<int>("avatar_skin_id"));
            });
        }

        [Fact]
        public void ThePilotScreenRefusesAJetThePlayerHasTooLittleGoldFor()
        {
            // With 100 gold the screen shows a refusal instead of a confirmation and sends no
            // purchase request, so the cache has no jet 2 and the gold stays at 100.
            Buy(100, ChooseSparks, (host, cache, messageBox) =>
            {
                Assert.Equal("NOT ENOUGH gold", MenusLoginTests.Field<TextMeshProUGUI>(messageBox, "_titleText").text);
                Assert.DoesNotContain("POST /api/user/purchase/with-game-currency", _backend.Server.Requests);
                Assert.Null(cache.GetJetData(2));
                Assert.Equal(100, _backend.Profile().Value<int>("gold"));
            });
        }

        [Fact]
        public void TheArmorysWeaponListShowsTheModelOfEachWeaponChosen()
        {
            InTheMenus<ArmoryWeaponMenu>((scene, host, menu) =>
            {
                LoadoutData loadout = ProjectContext.ProjectContainer.Get<IPlayerCache>().UserData.Loadouts[0];
                ArmoryContext context = scene.Get<ArmoryContext>();
                // The scene's context is pointed at the primary slot of loadout 0 before the
                // screen opens on it.
                context.SelectionType = ArmorySelectionType.PrimaryWeapon;
                context.SelectionID = loadout.PrimaryID;
                context.Loadout = loadout;
                Call(menu, "OnMenuTransitionIn", (object)null);

                var list = MenusLoginTests.Field<MaximizableList<ArmoryWeaponEntry>>(menu, "_list");
                // More than one entry, so selecting each one shows that the model changes from
                // weapon to weapon.
                Assert.True(list.Count > 1);
                for (int i = 0; i < list.Count; i++)
                {
                    Call(menu, "OnEntrySelected", list[i]);
                    // Each selection must end with a weapon model set; the message names the
                    // weapon that had none.
                    Assert.True(host.Run(() => MenusLoginTests.Field<MenuAvatarWeapon>(menu, "_weaponModel") != null), "no model of weapon " + list[i].ID);
                }
            });
        }

        [Fact]
        public void TheArmorysWeaponPanelShowsTheModCountsOfARarityListShorterThanItsSlots()
        {
            InTheMenus<ArmoryWeaponMenu>((scene, host, menu) =>
            {
                // The panel has more count slots than the shipped data has rarities.
                TMP_Text[] slots = Enumerable.Range(0, 4).Select(i => (TMP_Text)new GameObject("Count " + i).AddComponent<TextMeshProUGUI>()).ToArray();
                EngineState.SetField(menu, "_inventoryItems", slots);
                IPlayerCache cache = ProjectContext.ProjectContainer.Get<IPlayerCache>();
                LoadoutData loadout = cache.UserData.Loadouts[0];
                ArmoryContext context = scene.Get<ArmoryContext>();
                context.SelectionType = ArmorySelectionType.PrimaryWeapon;
                context.SelectionID = loadout.PrimaryID;
                context.Loadout = loadout;

                Call(menu, "OnMenuTransitionIn", (object)null);

                int weaponType = _backend.Data.GetWeapon(loadout.PrimaryID).WeaponTypeID;
                List<PlayerWeaponRarityData> totals = cache.GetPlayerWeaponTotals(weaponType).OrderBy(t => t.RarityID).ToList();
                // The shipped data has two rarity totals for this type; the first slot shows the
                // higher one's count against its maximum, for example 1/3.
                Assert.Equal(2, totals.Count);
                Assert.Equal(totals[1].Count + "/" + totals[1].MaxNumberOfMods, slots[0].text);
            });
        }

        private static T Prefab<T>(string name) where T : Component
        {
            // The component is taken before the scope is disposed, and it is returned after that.
            using (FrameLoop.PrefabScope())
            {
                var prefab = new GameObject(name);
                prefab.AddComponent<RectTransform>();
                T component = prefab.AddComponent<T>();
                // The component's references are filled from the objects built under this prefab.
                GameHost.FillReferences(prefab, component);
                return component;
            }
        }

        [Fact]
        public void ThePilotMenuShowsTheJetTrailsOfANewPlayer()
        {
            var menuObject = new GameObject("Armory Pilot");
            menuObject.SetActive(false);
            menuObject.AddComponent<RectTransform>();
            ArmoryPilotMenu menu = menuObject.AddComponent<ArmoryPilotMenu>();
            GameHost.FillReferences(menuObject, menu);
            // The showcase with the player's avatar loaded, as the menus keep it.
            var visuals = FakeService<Source.Game.Data.IVisualDataService>.Create(new Dictionary<string, object>());
            // The showcase is given an animator on its own 3D root object.
            var showcase = new MenuAvatarShowcase(new GameObject("3D Root").AddComponent<Animator>());
            MenuAvatar avatar = Prefab<MenuAvatar>("Menu Avatar");
            // The avatar's jet trail attacher needs the visual data service before the menu shows
            // trails.
            MenusBadgesBackend.Inject(MenusLoginTests.Field<Source.Game.Objects.JetTrailAttacher>(avatar, "_jetTrailAttacher"), "VisualDataService", visuals);
            EngineState.SetField(showcase, "_avatar", avatar);
            MenusBadgesBackend.Inject(menu, "PlayerCache", _cache);
            MenusBadgesBackend.Inject(menu, "DataService", _backend.Data);
            MenusBadgesBackend.Inject(menu, "APIService", _api);
            MenusBadgesBackend.Inject(menu, "AlertService", _alerts);
            MenusBadgesBackend.Inject(menu, "AvatarShowcase", showcase);
            var colors = ScriptableObject.CreateInstance<Source.Core.Util.CustomColors>();
            // Each of the four rarity palettes on the colours asset is set before the asset is
            // injected.
            foreach (string palette in new[] { "_common", "_rare", "_epic", "_legendary" })
            {
                EngineState.SetField(colors, palette, new Source.Core.Util.WeaponCardPalette());
            }
            MenusBadgesBackend.Inject(menu, "CustomColors", colors);
            MenusBadgesBackend.Inject(menu, "VisualDataService", visuals);
            MenusBadgesBackend.Inject(menu, "AudioService", FakeService<IAudioService>.Create(new Dictionary<string, object>()));
            // Each factory is made from its own entry prefab, with 0 as its second argument.
            MenusBadgesBackend.Inject(menu, "PilotFactory", new ArmoryPilotEntryFactory(Prefab<PilotEntry>("Pilot Entry"), 0));
            MenusBadgesBackend.Inject(menu, "FlightSuitFactory", new ArmoryFlightSuitEntryFactory(Prefab<ArmoryWeaponEntry>("Flight Suit Entry"), 0));
            MenusBadgesBackend.Inject(menu, "SkinFactory", new ArmorySkinEntryFactory(Prefab<ArmoryWeaponEntry>("Skin Entry"), 0));
            MenusBadgesBackend.Inject(menu, "Roots", new UIRootController(new GameObject("2D").transform, new GameObject("Menus").transform, new GameObject("3D").transform, new GameObject("Camera").AddComponent<Camera>()));
            menuObject.SetActive(true);
            // Initialize runs after activation, once every service above is injected.
            menu.Initialize();

            Call(menu, "OnMenuTransitionIn", (object)null);
            Call(menu, "OnTabChanged", 1);

            var trails = MenusLoginTests.Field<MaximizableList<ArmoryWeaponEntry>>(menu, "_avatarList");
            // Both sides are sorted by id, so the order in which the trails are listed does not
            // matter.
            Assert.Equal(_backend.Data.JetpackTrails.Select(j => j.ID).OrderBy(id => id), Enumerable.Range(0, trails.Count).Select(i => trails[i].ID).OrderBy(id => id));
            // A new player has the first jet trail in the data equipped.
            Assert.Equal(_backend.Data.JetpackTrails[0].ID, MenusLoginTests.Field<JetTrailData>(menu, "_equippedJetTrail").ID);
        }

        private int Owned(int weaponID)
        {
            lock (_backend.Server.Store.Lock)
            {
                return _backend.User.Data["weapons"].First(w => w.Value<int>("id") == weaponID).Value<int>("amount");
            }
        }

        /// <summary>
        /// The mod screen with the weapon 6 card open in its crafting layout, as selecting it leaves it.
        /// </summary>
        private ModSelection CraftingLayout()
        {
            // Weapon 6 is the one that the constructor's recipe makes.
            Weapon weapon = _backend.Data.GetWeapon(6);
            var menuObject = new GameObject("Mods");
            menuObject.SetActive(false);
            menuObject.AddComponent<RectTransform>();
            ModSelection menu = menuObject.AddComponent<ModSelection>();
            // The context edits the primary slot of loadout 0 with its current weapon.
            MenusBadgesBackend.Inject(menu, "Context", new ArmoryContext { SelectionType = ArmorySelectionType.PrimaryWeapon, Loadout = _cache.UserData.Loadouts[0], WeaponID = _cache.UserData.Loadouts[0].PrimaryID });
            MenusBadgesBackend.Inject(menu, "DataService", _backend.Data);
            MenusBadgesBackend.Inject(menu, "APIService", _api);
            MenusBadgesBackend.Inject(menu, "PlayerCache", _cache);
            MenusBadgesBackend.Inject(menu, "AudioService", FakeService<IAudioService>.Create(new Dictionary<string, object>()));
            MenusBadgesBackend.Inject(menu, "AlertService", _alerts);
            MenusBadgesBackend.Inject(menu, "CustomColors", ScriptableObject.CreateInstance<Source.Core.Util.CustomColors>());
            MenusBadgesBackend.Inject(menu, "TelemetryService", new Source.Core.ThirdParty.Telemetry.TelemetryService(_backend.Log));
            var cardView = new GameObject("Card View").AddComponent<CardView>();
            EngineState.SetField(cardView, "_image", new GameObject("Art").AddComponent<UnityEngine.UI.Image>());
            var card = new GameObject("Card").AddComponent<WeaponCard>();
            EngineState.SetField(card, "_weapon", weapon);
            EngineState.SetField(card, "_cardView", cardView);
            var entry = new GameObject("Entry").AddComponent<ModEntry>();
            EngineState.SetField(entry, "_card", card);
            var animation = new GameObject("Crafting Animation").AddComponent<WeaponCraftingAnimation>();
            var slam = new GameObject("Slam");
            slam.AddComponent<RectTransform>();
            EngineState.SetField(animation, "_weaponSlamRoot", slam.AddComponent<UnityEngine.UI.Image>());
            EngineState.SetField(animation, "_animator", animation.gameObject.AddComponent<Animator>());
            EngineState.SetField(animation, "_sequenceDone", animation.gameObject.AddComponent<AE_SequenceDone>());
            var list = new GameObject("Mod List").AddComponent<ModListView>();
            EngineState.SetField(list, "_rarityLists", new ModRarityGroup[0]);
            EngineState.SetField(menu, "_entries", new List<ModEntry>());
            EngineState.SetField(menu, "_craftingTargetEntry", entry);
            // The mod context is weapon 6, so crafting and recycling act on it.
            EngineState.SetField(menu, "_modContext", weapon);
            EngineState.SetField(menu, "_sidebarView", new GameObject("Sidebar").AddComponent<ModSidebarView>());
            EngineState.SetField(menu, "_modListView", list);
            EngineState.SetField(menu, "_craftingAnimation", animation);
            menuObject.SetActive(true);
            return menu;
        }

        [Fact]
        public void TheModScreenCraftsAModFromItsRecipe()
        {
            ModSelection menu = CraftingLayout();
            var craftEntry = new GameObject("Craft").AddComponent<CraftEntry>();

            // One craft uses two of weapon 1 and 50 gold.
            menu.GetType().GetMethod("OnCraftSelected", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { craftEntry });

            Assert.True(_backend.PumpUntil(() => _cache.GetWeaponIngredient(6) == 2), "the mod was not crafted");
            Assert.Equal(1, _cache.GetWeaponIngredient(1));
            // Gold goes from 500 to 450, weapon 1 from 3 to 1 in both cache and backend, and
            // weapon 6 ends at 2.
            Assert.Equal(450, _cache.UserData.Profile.Gold);
            Assert.Equal(2, Owned(6));
            Assert.Equal(1, Owned(1));

            // Two more would need four of its ingredient: the backend refuses and the player is told.
            var messages = MenusRecordingService<Source.Core.Overlays.IMessageBox>.Create(out var recorder);
            MenusBadgesBackend.Inject(menu, "MessageBox", messages);
            menu.GetType().GetMethod("OnCraftSelected", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { craftEntry });
            Assert.True(_backend.PumpUntil(() => recorder.Last(nameof(Source.Core.Overlays.IMessageBox.Show)) != null), "the refusal was not shown");
            // The second argument to Show holds the refusal text.
            Assert.Equal("Not enough materials.", recorder.Last(nameof(Source.Core.Overlays.IMessageBox.Show))[1]);
            // The refused craft leaves the backend holding two of weapon 6.
            Assert.Equal(2, Owned(6));
        }

        [Fact]
        public void TheModScreenRecyclesAModForXPOfItsType()
        {
            ModSelection menu = CraftingLayout();
            var craftEntry = new GameObject("Craft").AddComponent<CraftEntry>();
            EngineState.SetField(craftEntry, "_recycleButton", MenusBadgesTests.Child<PressedButton>(craftEntry.gameObject, "Recycle"));
            EngineState.SetField(craftEntry, "_craftButton", MenusBadgesTests.Child<PressedButton>(craftEntry.gameObject, "Craft"));
            EngineState.SetField(craftEntry, "_glow", MenusBadgesTests.Child<Image>(craftEntry.gameObject, "Glow"));
            var xpView = new GameObject("XP").AddComponent<WeaponXPView>();
            EngineState.SetField(xpView, "_attractorTarget", MenusBadgesTests.Child<RectTransform>(xpView.gameObject, "Target"));
            EngineState.SetField(menu, "_craftEntry", craftEntry);
            EngineState.SetField(menu, "_xpView", xpView);
            EngineState.SetField(menu, "_animator", menu.gameObject.AddComponent<Animator>());
            MenusBadgesBackend.Inject(menu, "CoinFountainFactory", new CoinFountainFactory(FrameLoop.CreatePrefab("Fountain", typeof(ParticleAttractor)).GetComponent<ParticleAttractor>(), 0));

            // Recycling acts on weapon 6, the menu's mod context.
            menu.GetType().GetMethod("OnRecycleSelected", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { craftEntry });

            Assert.True(_backend.PumpUntil(() => _cache.GetWeaponIngredient(6) == 0), "the mod was not recycled");
            Assert.Equal(0, Owned(6));
            // Recycling takes weapon 6 to 0 and gives its type 30 XP, the recipe's recycle_reward,
            // while weapon 1 stays at 3.
            Assert.Equal(30, _cache.GetWeaponType(6).XP);
            Assert.Equal(3, _cache.GetWeaponIngredient(1));
        }

        [Fact]
        public void ThePilotMenuEquipsAnOwnedSkinOfTheEquippedFlightSuit()
        {
            lock (_backend.Server.Store.Lock)
            {
                ((JArray)_backend.User.Data["avatar_skins"]).Add(JObject.Parse("{ 'id': 2, 'is_owned': true }"));
            }
            // The owned skin is added to both the backend and the cache, so the two agree before
            // the menu reads it.
            _cache.UserData.AvatarSkins = _cache.UserData.AvatarSkins.Append(new PlayerSkinData { ID = 2, IsOwned = true }).ToArray();
            var menuObject = new GameObject("Armory Pilot");
            menuObject.SetActive(false);
            menuObject.AddComponent<RectTransform>();
            ArmoryPilotMenu menu = menuObject.AddComponent<ArmoryPilotMenu>();
            var confirmed = new List<int>();
            var signal = new AvatarChangeConfirmedSignal();
            // Each confirmation records the skin id it carries.
            signal.Register((avatar, skin, jet) => confirmed.Add(skin));
            MenusBadgesBackend.Inject(menu, "PlayerCache", _cache);
            MenusBadgesBackend.Inject(menu, "DataService", _backend.Data);
            MenusBadgesBackend.Inject(menu, "APIService", _api);
            MenusBadgesBackend.Inject(menu, "AvatarChangeConfirmedSignal", signal);
            EngineState.SetField(menu, "_skinList", new MaximizableList<ArmoryWeaponEntry>(_backend.Log, menuObject.transform, null));
            EngineState.SetField(menu, "_equippedPilotToAvatarTable", new Dictionary<int, Source.Core.WebServices.Data.Avatar>());
            EngineState.SetField(menu, "_equippedAvatarToSkinTable", new Dictionary<int, AvatarSkinData>());
            // The equipped avatar, skin 1 and trail 1 are set directly, and skin 2 is selected so
            // that EquipSkin sends it.
            EngineState.SetField(menu, "_equippedAvatar", _backend.Data.GetAvatar(_cache.UserData.Profile.AvatarID));
            EngineState.SetField(menu, "_equippedSkin", _backend.Data.GetAvatarSkin(1));
            EngineState.SetField(menu, "_equippedJetTrail", _backend.Data.GetJetTrail(1));
            EngineState.SetField(menu, "_selectedSkin", _backend.Data.GetAvatarSkin(2));

            Call(menu, "EquipSkin");

            // Exactly one confirmation, carrying skin 2, must arrive; the backend and the cache
            // must then both show skin 2.
            Assert.True(_backend.PumpUntil(() => confirmed.Count == 1), "the skin was not confirmed");
            Assert.Equal(new[] { 2 }, confirmed);
            Assert.Equal(2, _backend.Profile().Value<int>("avatar_skin_id"));
            Assert.Equal(2, _cache.UserData.Profile.AvatarSkinID);
        }
    }
}
