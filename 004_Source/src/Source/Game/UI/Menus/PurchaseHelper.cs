/*
 * Runs a store purchase for one bundle. Bundles priced in gold or paragon first show a
 * confirmation box; BUY plays a sound, starts the spinner and sends the purchase through
 * ClientAPIService. The response returns to OnPurchaseWithGameCurrency, which stops the spinner,
 * writes the remaining balance and inventory changes into PlayerCache, announces the result, fires
 * PurchasedWithGameCurrencySignal and then calls the caller's handler. Other bundles go to
 * PurchasingService, except in the Unity editor. The callback and spinner target are kept in
 * fields per Purchase call, so a later call replaces what a pending response will use.
 */
using Source.Core.Audio;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using SYBEVAN.WebServices.Data;
using Source.Core.Caches;
using Source.Core.Overlays;
using Source.Core.Purchasing;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus.Armory;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus
{
    public class PurchaseHelper
    {
        /// <summary>
        /// Set on every Purchase call, before any validation, and invoked only after a successful
        /// game-currency response.
        /// </summary>
        private ResponseHandler<PurchaseWithGameCurrencyResponse> _callback;
        private SpinnerTarget _spinnerTarget;

        private AudioEvent _purchaseSuccessAudioEvent;
        private AudioEvent _purchaseDeniedAudioEvent;
        private AudioEvent _purchaseCompletedAudioEvent;
        private IAudioService _audioService; 
        
        /// <summary>
        /// These are filled by injection rather than by the constructor, so Purchase relies on the
        /// helper having been injected first.
        /// </summary>
        [Inject] private ISBMLog logger { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private IMessageBox MessageBox { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private CustomColors CustomColors { get; set; }
        [Inject] private Spinner Spinner { get; set; }

        [Inject] private IPurchasingService PurchasingService { get; set; }
        [Inject] private IClientAPIService ClientAPIService { get; set; }
        [Inject] private CurrencyView CurrencyView { get; set; }
        [Inject] private BlockingMessage BlockingMessage { get; set; }
        [Inject] private PurchasedWithGameCurrencySignal PurchasedWithGameCurrencySignal { get; set; }
        
        public PurchaseHelper(AudioEvent purchaseSuccess, AudioEvent purchaseDenied, IAudioService audioService, AudioEvent purchaseCompleted)
        {
            _audioService = audioService;
            _purchaseSuccessAudioEvent = purchaseSuccess;
            _purchaseDeniedAudioEvent = purchaseDenied;
            _purchaseCompletedAudioEvent = purchaseCompleted;
        }

        public void Purchase(StoreBundleData bundle, SpinnerTarget spinnerTarget, ResponseHandler<PurchaseWithGameCurrencyResponse> callback)
        {
            _callback = callback; 
            _spinnerTarget = spinnerTarget;
            if (bundle == null)
            {
                logger.LogError($"Null bundle: {nameof(bundle)}");
                return;
            }           

            // Setups bundles are left alone here: nothing is bought and the callback is not
            // invoked.
            if (bundle.CategoryID == (int)StoreBundleCategoryType.Setups)
            {
                return;
            }

            if (bundle.PriceGold > 0 || bundle.PriceParagon > 0)
            {
                // Gold wins when both prices are set. For example, PriceGold 0 and PriceParagon 50
                // gives a paragon purchase whose message ends in "50 Paragon", colored with the
                // paragon hex.
                var isGoldPurchase = bundle.PriceGold > 0;

                var bundleName = bundle.GetColoredName(DataService, PlayerCache, CustomColors);
                var colorHex = isGoldPurchase ? StoreBundleColorSet.Gold.GetColorHex(CustomColors) : StoreBundleColorSet.Paragon.GetColorHex(CustomColors);
                var message =
                    $"Buy {bundleName} using <COLOR=#{colorHex}>{(isGoldPurchase ? bundle.PriceGold : bundle.PriceParagon)} {(isGoldPurchase ? "Gold" : "Paragon")}</COLOR>?";

                if (isGoldPurchase)
                {
                    // The sound, spinner and request all sit in the confirm action passed to
                    // MessageBox; the two branches differ only in the item type sent.
                    MessageBox.Show("CONFIRM PURCHASE?", message, MessageBoxType.ConfirmCancel, "BUY", "CANCEL", () =>
                    {
                        _audioService.Play(_purchaseSuccessAudioEvent);
                        Spinner.SetIsSpinning(true, spinnerTarget);
                        ClientAPIService.PurchaseWithGameCurrency(StoreBundleItemType.GoldBundle, bundle.ID, OnPurchaseWithGameCurrency);
                    });
                }
                else
                {
                    MessageBox.Show("CONFIRM PURCHASE?", message, MessageBoxType.ConfirmCancel, "BUY", "CANCEL", () =>
                    {
                        _audioService.Play(_purchaseSuccessAudioEvent);
                        Spinner.SetIsSpinning(true, spinnerTarget);
                        ClientAPIService.PurchaseWithGameCurrency(StoreBundleItemType.ParagonBundle, bundle.ID, OnPurchaseWithGameCurrency);
                    });
                }
            }
            else
            {
                // Real-money purchases are skipped entirely in the Windows, macOS and Linux
                // editors. Elsewhere the spinner starts and PurchasingService receives the bundle
                // ID, and _callback is not used on this path.
                if (Application.platform != RuntimePlatform.WindowsEditor &&
                    Application.platform != RuntimePlatform.OSXEditor &&
                    Application.platform != RuntimePlatform.LinuxEditor)
                {
                    Spinner.SetIsSpinning(true, spinnerTarget);
                    PurchasingService.Purchase(bundle.ID);
                }
            }
        }

        public void DisplayCantAffordDialog(bool isParagon)
        {
            string currencyText = isParagon ? "paragon" : "gold";
            // Paragon gives the title "NOT ENOUGH paragon", with the currency word in lower case.
            // The box gets no action, and the denied sound plays after it is shown.
            MessageBox.Show($"NOT ENOUGH {currencyText}", $"You don't have enough {currencyText}. Visit the store to get more!",
                MessageBoxType.Confirm, "OK", "CANCEL", null);
            _audioService.Play(_purchaseDeniedAudioEvent);
        }

        private void OnPurchaseWithGameCurrency(PurchaseWithGameCurrencyResponse response)
        {  
            // Stops the spinner on the target stored by the latest Purchase call, which matches
            // the one started in the confirm action unless Purchase was called again in between.
            if (_spinnerTarget != null)
            {
                Spinner.SetIsSpinning(false, _spinnerTarget);
            }
            
            // A failed response is reported as InitializationError, which maps to the
            // not-available message. PlayerCache is left unchanged and _callback is not invoked.
            if (!response.Success)
            {
                OnPurchaseFailure(PurchaseFailState.InitializationError);
                _audioService.Play(_purchaseDeniedAudioEvent);
                return;
            }
            
            var data = response.Data;
            var currency = (StoreBundleItemType)data.Currency;
            var currencyLeft = data.CurrencyAmountLeft;
            // -1 lies outside the named values and remains only if the response currency is
            // neither gold nor paragon bundle; it is then passed to the signal as is.
            CurrencyType currencyType = (CurrencyType)(-1);

            if (currency == StoreBundleItemType.GoldBundle)
            {
                currencyType = CurrencyType.Gold;
            }
            else if (currency == StoreBundleItemType.ParagonBundle)
            {
                currencyType = CurrencyType.Paragon;
            }

            // Every currency other than gold is written to the Paragon balance. The server's
            // remaining amount replaces the local value rather than being subtracted from it.
            if (currency == StoreBundleItemType.GoldBundle)
            {
                PlayerCache.UserData.Profile.Gold = currencyLeft;
                CurrencyView.Refresh(true);
            }
            else
            {
                PlayerCache.UserData.Profile.Paragon = currencyLeft;
                CurrencyView.Refresh(true);
            }

            PlayerCache.ProcessInventoryUpdates(response.InventoryUpdates);
            
            // The bundle is looked up again from the response's BundleID, not taken from the
            // bundle passed to Purchase.
            var bundleData = DataService.GetStoreBundleData(data.BundleID);
            var bundleName = bundleData.GetColoredName(DataService, PlayerCache, CustomColors);
            BlockingMessage.Display($"{bundleName} successfully purchased!", 1.5f);
            
            PurchasedWithGameCurrencySignal.Fire(bundleData, bundleData.Items, currencyType);
            
            _audioService.Play(_purchaseCompletedAudioEvent);
            _callback.Invoke(response);
        }

        private void OnPurchaseFailure(PurchaseFailState failState)
        {
            var error = GetErrorMessage(failState);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show("Purchase Failed", error, MessageBoxType.Confirm, "CONFIRM", "CANCEL");
                _audioService.Play(_purchaseDeniedAudioEvent);
            }
        }

        /// <summary>
        /// States without a message return an empty string, and OnPurchaseFailure then shows no box
        /// and plays no sound.
        /// </summary>
        private static string GetErrorMessage(PurchaseFailState failState)
        {
            switch (failState)
            {
                case PurchaseFailState.PurchasingServiceNotInitialized:
                case PurchaseFailState.InitializationError:
                    return "Purchasing is currently not available, please try again later!";
                case PurchaseFailState.VerificationError:
                    return "Purchase could not be verified, please restart the game to try again.";
                case PurchaseFailState.RedemptionError:
                    return "Purchase could not be redeemed, please restart the game to try again.";
                default:
                    return string.Empty;
            }
        }
    }
}
