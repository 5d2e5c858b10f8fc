using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Tests.Foundation;
using Newtonsoft.Json.Linq;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.FTUE;
using Source.Core.Overlays;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.User;
using SYBEVAN.WebServices.Data;
using Source.Game.UI.Menus;
using Source.Game.Data;
using Source.Game.UI.Menus.BountyBoxOpen;
using Source.Game.UI.Menus.Challenges;
using Source.Game.UI.Menus.Lobby;
using Source.Game.UI.Menus.Lobby.EndRound;
using Source.Game.UI.OmniMenu;
using Source.Game.UI.Signals;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// Rewards of the rounds played: the end-of-round rewards collected, the bounty boxes of the
    /// omni menu unlocked and opened, and directives and challenges collected, against the backend
    /// stand-in.
    /// </summary>
    [Collection("Engine")]
    public sealed class MenusRewardsTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        private readonly MenusBackendSession _session;

        public MenusRewardsTests()
        {
            _session = new MenusBackendSession(_engine, "004_Source/src/Resources/StaticData.json");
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

        private static void Inject(object target, string property, object value)
        {
            target.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        /// <summary>The omni menu's bounty panel with its three slots, given what its scene injects.</summary>
        private BountyCollection Bounties(RequestActiveMenuSignal requestActiveMenu, out MenusRecordingService<IMessageBox> messages)
        {
            var root = new GameObject("Bounty Collection");
            root.SetActive(false);
            var entries = new BountyEntry[3];
            for (int i = 0; i < entries.Length; i++)
            {
                var slot = new GameObject("Slot " + (i + 1));
                slot.transform.SetParent(root.transform);
                slot.SetActive(false);
                entries[i] = slot.AddComponent<BountyEntry>();
                EngineState.SetField(entries[i], "_button", Child<PressedButton>(slot, "Button"));
                EngineState.SetField(entries[i], "_timerText", Child<TextMeshProUGUI>(slot, "Timer"));
                slot.SetActive(true);
            }
            BountyCollection bounties = root.AddComponent<BountyCollection>();
            EngineState.SetField(bounties, "_entries", entries);
            Inject(bounties, "ServerTime", _session.Container.Get<ServerTime>());
            Inject(bounties, "DataService", _session.Container.Get<IDataService>());
            Inject(bounties, "BountyCollectionViewModel", _session.Container.Get<IBountyCollectionViewModel>());
            Inject(bounties, "FTUEService", new FTUEService());
            Inject(bounties, "AudioService", FakeService<IAudioService>.Create(new Dictionary<string, object>()));
            Inject(bounties, "RequestActiveMenuSignal", requestActiveMenu);
            Inject(bounties, "MessageBox", MenusRecordingService<IMessageBox>.Create(out messages));
            root.SetActive(true);
            return bounties;
        }

        [Fact]
        public void ABountyBoxBoughtInTheStoreIsUnlockedThenOpenedForItsReward()
        {
            // A new player buys the store's bounty box for gold; it waits in the first slot.
            StoreBundleData box = _session.Container.Get<IDataService>().StoreBundles.Single(b => b.Items.Any(i => i.ItemTypeID == (int)StoreBundleItemType.Pack));
            PurchaseWithGameCurrencyResponse bought = null;
            _session.Api.PurchaseWithGameCurrency(StoreBundleItemType.Gold, box.ID, response => bought = response);
            Assert.True(_session.PumpUntil(() => bought != null) && bought.Success, "the box was not bought");
            _session.PlayerCache.ProcessInventoryUpdates(bought.InventoryUpdates);
            _session.Container.Bind<IBountyOpenContext>().AsSingle<BountyOpenContext>();
            _session.Container.Bind<IBountyCollectionViewModel>().AsSingle<BountyCollectionViewModel>();
            var requestActiveMenu = new RequestActiveMenuSignal();
            var screens = new List<(ScreenTransitionType, ScreenId)>();
            requestActiveMenu.Register((transition, screen, animate, argument) => screens.Add((transition, screen)));

            BountyCollection bounties = Bounties(requestActiveMenu, out MenusRecordingService<IMessageBox> messages);
            BountyEntry first = MenusLoginTests.Field<BountyEntry[]>(bounties, "_entries")[0];
            Assert.Equal(BountyEntryLayout.AvailableToDecrypt, first.Layout);
            Assert.Equal(BountyEntryLayout.Empty, MenusLoginTests.Field<BountyEntry[]>(bounties, "_entries")[1].Layout);

            // Unlock: the backend starts the pack's countdown.
            MenusLoginTests.Click(MenusLoginTests.Field<PressedButton>(first, "_button"));
            Assert.True(_session.PumpUntil(() => first.Layout != BountyEntryLayout.AvailableToDecrypt));
            Assert.Equal(BountyEntryLayout.Decrypting, first.Layout);
            Assert.True(_session.PlayerCache.GetBountySlot(1).IsDecrypting);
            // Once the server's clock reaches the ready time, the panel's tick shows the box ready.
            _session.Container.Get<ServerTime>().ServerTimestamp = _session.PlayerCache.GetBountySlot(1).ReadyBy;
            Assert.True(_session.PumpUntil(() => { bounties.Tick(); return first.Layout == BountyEntryLayout.Decrypted; }));

            // Open: the reward comes back and the box opening screen is pushed to show it.
            MenusLoginTests.Click(MenusLoginTests.Field<PressedButton>(first, "_button"));
            Assert.True(_session.PumpUntil(() => screens.Count > 0));
            Assert.Equal((ScreenTransitionType.Push, ScreenId.BountyBoxOpen), Assert.Single(screens));
            IBountyOpenContext opened = _session.Container.Get<IBountyOpenContext>();
            Assert.Equal(BountyRewardType.WeaponBlueprint, opened.RewardType);
            Assert.Equal(1, opened.BlueprintsCollected);
            Assert.Equal(BountyEntryLayout.Empty, first.Layout);
            Assert.Empty(messages.Calls);
            lock (_session.Server.Store.Lock)
            {
                Assert.False((bool)_session.Me.Data["bounty_slots"][0]["is_full"]);
            }
        }

        [Fact]
        public void ADirectiveAndAChallengeCollectedGiveTheGoldThatTheirRowsName()
        {
            // The first challenge has reached its second level, none collected yet.
            lock (_session.Server.Store.Lock)
            {
                ((JArray)_session.Me.Data["challenges"]).Add(new JObject { ["id"] = 1, ["progress_amount"] = 30, ["current_level"] = 2, ["last_level_collected"] = 0 });
            }
            bool reloaded = false;
            _session.Api.Initialize(response => reloaded = response.Success);
            Assert.True(_session.PumpUntil(() => reloaded));
            IDataService data = _session.Container.Get<IDataService>();
            Assert.True(ChallengesView.HasChallengesToCollect(_session.PlayerCache, data));
            int gold = _session.PlayerCache.UserData.Profile.Gold;

            // The new player's directive, at its first tier, gives that tier's gold to the cache.
            DirectiveResponse directive = null;
            _session.Api.CollectDirective(1, response => directive = response);
            Assert.True(_session.PumpUntil(() => directive != null));
            Assert.True(directive.Success);
            Assert.Equal(gold + 50, _session.PlayerCache.UserData.Profile.Gold);

            // Each level of the challenge gives its gold, doubled from level to level; the player's
            // data, loaded again, holds it and nothing is left to collect.
            CollectChallengeResponse challenge = null;
            _session.Api.CollectChallenge(1, response => challenge = response);
            Assert.True(_session.PumpUntil(() => challenge != null));
            Assert.True(challenge.Success);
            Assert.Contains(challenge.InventoryUpdates, u => u.Path == "profile.gold" && Convert.ToInt32(u.Amount) == gold + 50 + 100 + 200);
            reloaded = false;
            _session.Api.Initialize(response => reloaded = response.Success);
            Assert.True(_session.PumpUntil(() => reloaded));
            Assert.Equal(gold + 350, _session.PlayerCache.UserData.Profile.Gold);
            Assert.False(ChallengesView.HasChallengesToCollect(_session.PlayerCache, data));
        }

        [Fact]
        public void CollectingTheEndOfRoundRewardsReturnsToTheLobbyAndAwardsTheBountyWon()
        {
            // The round was won with the bounty killed, and the box it earned sits in slot 2.
            var stats = new RoundEndStats { RoundResult = RoundResult.Won, HasBounty = true, KilledBounty = true, PreviousLevelID = 1 };
            IEndRoundRewardsViewModel viewModel = FakeService<IEndRoundRewardsViewModel>.Create(new Dictionary<string, object>
            {
                { nameof(IEndRoundRewardsViewModel.RoundEndStats), stats },
                { nameof(IEndRoundRewardsViewModel.NewBounty), new BountySlot { SlotID = 2, PackID = 1, IsFull = true } },
                { nameof(IEndRoundRewardsViewModel.LevelID), 1 }
            });
            var requestActiveMenu = new RequestActiveMenuSignal();
            var screens = new List<(ScreenTransitionType, ScreenId)>();
            requestActiveMenu.Register((transition, screen, animate, argument) => screens.Add((transition, screen)));
            var award = new BountyAwardSignal();
            var awarded = new List<int>();
            award.Register(awarded.Add);
            var collectContext = new BountyCollectContext();

            var root = new GameObject("End Round Rewards");
            root.SetActive(false);
            root.AddComponent<RectTransform>();
            var bountyObject = new GameObject("Bounty Rewards");
            bountyObject.transform.SetParent(root.transform);
            BountyRewardsView bountyView = bountyObject.AddComponent<BountyRewardsView>();
            EngineState.SetField(bountyView, "_collectButtonText", Child<TextMeshProUGUI>(bountyObject, "Collect Text"));
            PressedButton collect = Child<PressedButton>(bountyObject, "Collect");
            EngineState.SetField(bountyView, "_collectButton", collect);
            AE_PlayAnimation play = root.AddComponent<AE_PlayAnimation>();
            EngineState.SetField(play, "_animator", new Animator[6]);
            EndRoundRewardsView view = root.AddComponent<EndRoundRewardsView>();
            EngineState.SetField(view, "_animator", root.AddComponent<Animator>());
            EngineState.SetField(view, "_bountyRewardsView", bountyView);
            EngineState.SetField(view, "_playAnimation", play);
            EngineState.SetField(view, "_avatarLocator", new GameObject("Avatar").transform);
            Inject(view, "SetActiveMenuSignal", requestActiveMenu);
            Inject(view, "DataService", _session.Container.Get<IDataService>());
            Inject(view, "VisualDataService", FakeService<IVisualDataService>.Create(new Dictionary<string, object>()));
            Inject(view, "BountyCollectContext", collectContext);
            Inject(view, "BountyAwardSignal", award);
            Inject(view, "IEndRoundRewardsViewModel", viewModel);
            Inject(view, "AudioService", FakeService<IAudioService>.Create(new Dictionary<string, object>()));
            Inject(view, "FTUEService", new FTUEService());
            root.SetActive(true);

            // The menu controller brings the screen into view.
            typeof(EndRoundRewardsView).GetMethod("OnMenuActive", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, null);
            Assert.Equal("Collect", MenusLoginTests.Field<TMP_Text>(bountyView, "_collectButtonText").text);
            Assert.True(collectContext.HasBountyToAward);

            // The first press claims the box; the second collects and leaves for the lobby.
            MenusLoginTests.Click(collect);
            Assert.Empty(screens);
            MenusLoginTests.Click(collect);

            Assert.Equal((ScreenTransitionType.Pop, ScreenId.Lobby), Assert.Single(screens));
            Assert.Equal(new[] { 2 }, awarded);
            Assert.False(collectContext.HasBountyToAward);
        }
    }
}
