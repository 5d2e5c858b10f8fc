using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Backend;
using Game.Tests.Foundation;
using Host;
using Newtonsoft.Json.Linq;
using Source.Core.Caches;
using Source.Core.Overlays;
using Source.Core.Purchasing;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Store;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Context;
using SYBEVAN.DependencyInjection.Installers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// Buying a store bundle with game currency, on the store screen and through the purchase
    /// helper that the Menus scene's installers bind, confirmed in the project context's message
    /// box, against the backend stand-in.
    /// </summary>
    [Collection("Engine")]
    public sealed class MenusStoreTests : IDisposable
    {
        private const int CrateID = 9001;
        private const int VaultID = 9002;

        private readonly EngineState _engine = new EngineState();
        private readonly List<PurchaseWithGameCurrencyResponse> _replies = new List<PurchaseWithGameCurrencyResponse>();

        public void Dispose() => _engine.Dispose();

        /// <summary>
        /// The shipped static data with two bundles of the test's own: a crate of one Blacktusk
        /// for 60 gold, and a vault for more gold than a new player holds.
        /// </summary>
        private string StaticData(string root)
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(root, "004_Source/src/Resources/StaticData.json")));
            var items = new JArray(new JObject { ["item_id"] = 6, ["item_type_id"] = 3, ["amount"] = 1 });
            ((JArray)data["storebundles"]).Add(new JObject { ["id"] = CrateID, ["name"] = "Rifle Crate", ["category_id"] = 2, ["price_gold"] = 60, ["items"] = items });
            ((JArray)data["storebundles"]).Add(new JObject { ["id"] = VaultID, ["name"] = "Vault", ["category_id"] = 2, ["price_gold"] = 900, ["items"] = items.DeepClone() });
            string file = Path.Combine(_engine.DataFolder, "StaticData.json");
            File.WriteAllText(file, data.ToString());
            return file;
        }

        /// <summary>
        /// The Menus scene's installers, bound on the host's scene once it is reached: the coin
        /// factory, the valid render area, the given ones, and the menu system with the screens that
        /// <paramref name="screens"/> gives it, their references as the scene holds them.
        /// </summary>
        internal static IContainer MenusScene(GameHost host, Action<MenuSystemInstaller> screens, params Type[] installers)
        {
            Assert.True(host.Run(() => host.LoadedScenes.Contains("Menus")), "the Menus scene was not reached: " + host.BootDescription);
            // The scene's context starts on its first frame.
            int loaded = host.Frame;
            host.Run(() => host.Frame > loaded + 1);
            IContainer scene = ProjectContext.SceneContainer;
            var owner = new GameObject("Menus");
            owner.SetActive(false);
            var menuSystem = owner.AddComponent<MenuSystemInstaller>();
            screens(menuSystem);
            var bound = new List<MonoInstaller> { owner.AddComponent<CoinFactoryInstaller>(), owner.AddComponent<ValidRenderAreaInstaller>() };
            bound.AddRange(installers.Select(type => (MonoInstaller)owner.AddComponent(type)));
            bound.Add(menuSystem);
            foreach (MonoInstaller installer in bound)
            {
                GameHost.FillReferences(owner, installer);
                installer.InstallBindings(scene);
            }
            // The spinner blocks with the scene's one blocker.
            EngineState.SetField(MenusLoginTests.Field<Spinner>(menuSystem, "_spinner"), "_spinnerBlocker", MenusLoginTests.Field<SpinnerBlocker>(menuSystem, "_spinnerBlocker"));
            owner.SetActive(true);
            return scene;
        }

        /// <summary>
        /// The host in the menus after a guest login, with the Menus scene's installers bound on
        /// its scene (the store among its screens), their references as the scene holds them. The
        /// purchase is asked for, confirmed in the project context's message box and answered.
        /// </summary>
        private void Buy(Action<IContainer, GameHost> purchase, Action<BackendUser, IMessageBox> bought)
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Game.csproj")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            using (var backend = new BackendServer(0, StaticData(root)) { ContentFolder = Path.Combine(root, "004_Source/src/Resources/CDN") })
            {
                backend.Start();
                using (var host = new GameHost(new HostOptions { MaxFrames = 3000, DataFolder = _engine.DataFolder, Port = backend.Port }, backend))
                {
                    IContainer scene = MenusScene(host, menuSystem =>
                    {
                        using (FrameLoop.PrefabScope())
                        {
                            var screen = new GameObject("Store");
                            screen.AddComponent<RectTransform>();
                            var store = screen.AddComponent<StoreView>();
                            GameHost.FillReferences(store.gameObject, store);
                            // The buy spinner is placed on a UI element of the screen.
                            EngineState.SetField(MenusLoginTests.Field<SpinnerTarget>(store, "_spinnerTarget"), "_spinnerLocator", screen.GetComponent<RectTransform>());
                            EngineState.SetField(menuSystem, "_menus", new List<MenuView> { store });
                        }
                    });
                    foreach (MenuView screen in scene.Get<List<MenuView>>())
                    {
                        scene.Inject(screen);
                    }
                    var purchased = new List<CurrencyType>();
                    scene.Get<PurchasedWithGameCurrencySignal>().Register((bundle, items, currency) => purchased.Add(currency));

                    purchase(scene, host);
                    var messageBox = ProjectContext.ProjectContainer.Get<IMessageBox>();
                    TextMeshProUGUI title = MenusLoginTests.Field<TextMeshProUGUI>(messageBox, "_titleText");
                    Assert.Equal("CONFIRM PURCHASE?", title.text);
                    Assert.DoesNotContain("POST /api/user/purchase/with-game-currency", backend.Requests);
                    MenusLoginTests.Click(MenusLoginTests.Field<Button>(messageBox, "_okButton"));
                    Assert.True(host.Run(() => purchased.Count > 0 || title.text == "Purchase Failed"), "the purchase was not answered");
                    Assert.Equal(purchased.Count > 0 ? new[] { CurrencyType.Gold } : new CurrencyType[0], purchased);
                    bought(backend.Store.Users.Values.Single(), messageBox);
                }
            }
        }

        private void BuyWithTheHelper(IContainer scene, int bundleID)
        {
            scene.Get<PurchaseHelper>().Purchase(scene.Get<IDataService>().GetStoreBundleData(bundleID), null, _replies.Add);
        }

        [Fact]
        public void AGoldPurchaseOnTheStoreScreenLeavesTheGoldLessItsPrice()
        {
            Buy((scene, host) => scene.Get<List<MenuView>>().OfType<StoreView>().Single().Purchase(CrateID), (user, messageBox) =>
            {
                Assert.Equal(440, ProjectContext.ProjectContainer.Get<IPlayerCache>().UserData.Profile.Gold);
                Assert.Equal(440, user.Profile.Value<int>("gold"));
            });
        }

        [Fact]
        public void ANewPlayerBuysADynamicStoreSlotOnTheStoreScreenAndTheSlotShowsBought()
        {
            var entries = new List<StoreEntry>();
            Buy((scene, host) =>
            {
                // The screen opens with the store slots filled in from the player's data.
                StoreView store = scene.Get<List<MenuView>>().OfType<StoreView>().Single();
                typeof(StoreView).GetMethod("OnMenuTransitionIn", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(store, new object[] { null });
                StoreCategoryView dynamic = null;
                Assert.True(host.Run(() => (dynamic = MenusLoginTests.Field<StoreCategoryView>(store, "_dynamicCategory")) != null && !MenusLoginTests.Field<SYBEVAN.SYBEVANCoroutine>(store, "_populateCoroutine").IsRunning), "the store did not open");
                entries.AddRange(MenusLoginTests.Field<List<StoreEntry>>(dynamic, "_storeEntries"));
                Assert.Equal("300", MenusLoginTests.Field<TMP_Text>(entries[0], "_costText").text);
                MenusLoginTests.Click(MenusLoginTests.Field<PressedButton>(entries[0], "_button"));
            }, (user, messageBox) =>
            {
                UserData userData = ProjectContext.ProjectContainer.Get<IPlayerCache>().UserData;
                Assert.Equal(200, userData.Profile.Gold);
                Assert.Equal(200, user.Profile.Value<int>("gold"));
                Assert.True(userData.Avatars.Single(a => a.ID == 4).IsOwned);
                Assert.True(userData.DynamicStoreSlots[0].IsPurchased);
                Assert.Equal("Purchased", MenusLoginTests.Field<TMP_Text>(entries[0], "_costText").text);
            });
        }

        [Fact]
        public void AConfirmedGoldPurchaseLeavesTheGoldLessItsPriceAndGivesTheBundle()
        {
            Buy((scene, host) => BuyWithTheHelper(scene, CrateID), (user, messageBox) =>
            {
                var playerCache = ProjectContext.ProjectContainer.Get<IPlayerCache>();
                Assert.Single(_replies);
                Assert.Equal(440, playerCache.UserData.Profile.Gold);
                Assert.Equal(440, user.Profile.Value<int>("gold"));
                Assert.Equal(2, playerCache.UserData.Weapons.Single(w => w.ID == 6).Amount);
            });
        }

        [Fact]
        public void APurchaseThePlayerCannotAffordIsRefusedAndChangesNothing()
        {
            Buy((scene, host) => BuyWithTheHelper(scene, VaultID), (user, messageBox) =>
            {
                Assert.Empty(_replies);
                Assert.Equal(500, ProjectContext.ProjectContainer.Get<IPlayerCache>().UserData.Profile.Gold);
                Assert.Equal(500, user.Profile.Value<int>("gold"));
                Assert.Equal(1, user.Data["weapons"].Single(w => w.Value<int>("id") == 6).Value<int>("amount"));
            });
        }
    }
}
