using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Tests.Foundation;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.FTUE;
using Source.Core.Overlays;
using Source.Core.Purchasing;
using Source.Core.Settings;
using Source.Core.Tweens;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Armory;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Logging;
using SYBEVAN.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// Buying a store bundle with game currency, as the store's purchase helper does it.
    /// </summary>
    [Collection("Engine")]
    public sealed class MenusStoreTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        private readonly UserData _user = new UserData { Profile = new ProfileData { Gold = 100, Paragon = 5 } };
        private readonly StoreBundleData _bundle = new StoreBundleData { ID = 7, Name = "Rifle Crate", CategoryID = StoreBundleData.GoldCategoryID, PriceGold = 60, Items = new List<StoreBundleItemData>() };
        private MenusRecordingService<IMessageBox> _messages;
        private MenusRecordingService<IClientAPIService> _api;
        private readonly List<CurrencyType> _purchases = new List<CurrencyType>();

        public void Dispose() => _engine.Dispose();

        private static void Inject(object target, string property, object value)
        {
            target.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        /// <summary>
        /// The purchase helper with the services the store's scene gives it.
        /// </summary>
        private PurchaseHelper Helper()
        {
            IAudioService audio = FakeService<IAudioService>.Create(new Dictionary<string, object>());
            var helper = new PurchaseHelper(null, null, audio, null);
            var purchased = new PurchasedWithGameCurrencySignal();
            purchased.Register((bundle, items, currency) => _purchases.Add(currency));

            var currency = new GameObject("Currency");
            currency.SetActive(false);
            CurrencyView currencyView = currency.AddComponent<CurrencyView>();
            EngineState.SetField(currencyView, "_goldLocator", new GameObject("Gold").AddComponent<RectTransform>());
            EngineState.SetField(currencyView, "_paragonLocator", new GameObject("Paragon").AddComponent<RectTransform>());
            currency.SetActive(true);

            Inject(helper, "logger", new RecordingLog());
            Inject(helper, "DataService", FakeService<IDataService>.Create(new Dictionary<string, object> { { nameof(IDataService.GetStoreBundleData), _bundle } }));
            Inject(helper, "PlayerCache", FakeService<IPlayerCache>.Create(new Dictionary<string, object> { { nameof(IPlayerCache.UserData), _user } }));
            Inject(helper, "MessageBox", MenusRecordingService<IMessageBox>.Create(out _messages));
            Inject(helper, "ClientAPIService", MenusRecordingService<IClientAPIService>.Create(out _api));
            Inject(helper, "PurchasingService", FakeService<IPurchasingService>.Create(new Dictionary<string, object>()));
            var colors = ScriptableObject.CreateInstance<CustomColors>();
            EngineState.SetField(colors, "_storeEntryGold", new StoreEntryPalette());
            EngineState.SetField(colors, "_storeEntryParagon", new StoreEntryPalette());
            Inject(helper, "CustomColors", colors);
            Inject(helper, "Spinner", new GameObject("Spinner").AddComponent<Spinner>());
            Inject(helper, "CurrencyView", currencyView);
            Inject(helper, "BlockingMessage", MenusLoginTests.Message());
            Inject(helper, "PurchasedWithGameCurrencySignal", purchased);
            return helper;
        }

        private void Confirm()
        {
            object[] show = _messages.Last(nameof(IMessageBox.Show));
            ((MessageCallbackHandler)show[5])();
        }

        private static PurchaseWithGameCurrencyResponse Reply(bool success, int goldLeft)
        {
            var response = new PurchaseWithGameCurrencyResponse
            {
                APISuccess = success,
                Data = new PurchaseWithGameCurrencyResponseData { BundleID = 7, Currency = (int)StoreBundleItemType.GoldBundle, CurrencyAmountLeft = goldLeft }
            };
            response.Initialize(success, success ? 200 : 500);
            return response;
        }

        [Fact]
        public void AConfirmedGoldPurchaseBuysTheBundleAndKeepsTheGoldLeft()
        {
            PurchaseHelper helper = Helper();
            var replies = new List<PurchaseWithGameCurrencyResponse>();

            helper.Purchase(_bundle, null, replies.Add);

            // Nothing is bought before the player confirms the price.
            Assert.Null(_api.Last(nameof(IClientAPIService.PurchaseWithGameCurrency)));
            Assert.Contains("60 Gold", (string)_messages.Last(nameof(IMessageBox.Show))[1]);
            Confirm();

            object[] purchase = _api.Last(nameof(IClientAPIService.PurchaseWithGameCurrency));
            Assert.Equal(StoreBundleItemType.GoldBundle, purchase[0]);
            Assert.Equal(7, purchase[1]);
            ((ResponseHandler<PurchaseWithGameCurrencyResponse>)purchase[2])(Reply(true, 40));

            Assert.Equal(40, _user.Profile.Gold);
            Assert.Equal(new[] { CurrencyType.Gold }, _purchases);
            Assert.Single(replies);
        }

        [Fact]
        public void ARefusedPurchaseTellsThePlayerAndChangesNothing()
        {
            PurchaseHelper helper = Helper();
            var replies = new List<PurchaseWithGameCurrencyResponse>();

            helper.Purchase(_bundle, null, replies.Add);
            Confirm();
            object[] purchase = _api.Last(nameof(IClientAPIService.PurchaseWithGameCurrency));
            ((ResponseHandler<PurchaseWithGameCurrencyResponse>)purchase[2])(Reply(false, 0));

            Assert.Equal(100, _user.Profile.Gold);
            Assert.Empty(_purchases);
            Assert.Empty(replies);
            Assert.Equal("Purchase Failed", _messages.Last(nameof(IMessageBox.Show))[0]);
        }
    }
}
