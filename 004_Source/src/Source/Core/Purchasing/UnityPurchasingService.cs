/*
 * Drives in-app purchases through Unity IAP with a server round trip on each side of the store
 * transaction. Initialize registers one consumable product per store bundle, and once Unity IAP
 * reports back, Purchase asks the server for an order. OnInitializePurchase then starts the store
 * purchase with that order ID, ProcessPurchase sends the receipt for verification,
 * OnVerifyPurchase asks for redemption, and OnRedeemPurchase confirms the store transaction and
 * grants inventory. These callbacks share a single in-flight purchase flag, the last order ID and
 * a map of unconfirmed products by transaction ID. Outcomes leave through the injected success,
 * failure and deferred signals.
 */
using System;
using System.Collections.Generic;
using SYBEVAN;
using UnityEngine;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using SYBEVAN.Utility;
using SYBEVAN.WebServices.Data;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Store;
using Source.Core.WebServices.Responses.User;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace Source.Core.Purchasing
{
    /// <summary>
    /// Acts as its own IStoreListener, so Unity IAP calls back into this instance for
    /// initialization results, purchase processing and purchase failures.
    /// </summary>
    public sealed class UnityPurchasingService : IPurchasingService, IInitialize, IDisposable, IStoreListener
    {
        [Inject] private ISBMLog Logger { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private IClientAPIService ClientAPIService { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private PurchaseSuccessSignal PurchaseSuccessSignal { get; set; }
        [Inject] private PurchaseFailureSignal PurchaseFailureSignal { get; set; }
        [Inject] private PurchaseDeferredSignal PurchaseDeferredSignal { get; set; }
        [Inject] private PurchaseInitializeAnalyticsSignal PurchaseInitializeAnalyticsSignal { get; set; }
        [Inject] private PurchaseFinalizedAnalyticsSignal PurchaseFinalizedAnalyticsSignal { get; set; }

        /// <summary>
        /// Set only in OnInitialized, so it stays false if Initialize threw or the store reported
        /// OnInitializeFailed, and Purchase refuses to start until it is true.
        /// </summary>
        public bool IsInitialized { get; private set; }

        private IStoreController _controller;
        /// <summary>
        /// Products the store has handed over but that are not yet confirmed, keyed by store
        /// transaction ID. The map is created in OnInitialized and filled in ProcessPurchase, and
        /// an entry is removed only after a successful redeem.
        /// </summary>
        private Dictionary<string, Product> _pendingPurchases;
        /// <summary>
        /// Order ID from the latest successful InitializePurchase response. It is passed both as
        /// the store payload and to VerifyPurchase, and is reset to 0 after verification is
        /// requested.
        /// </summary>
        private ulong _lastInitializedOrderID;
        /// <summary>
        /// Blocks a second Purchase call. It is set in Purchase and cleared by OnPurchaseFailed, by
        /// a failed initialize or verify response, and at the start of every redeem response.
        /// </summary>
        private bool _isCurrentlyProcessingPurchase;

        /// <summary>
        /// The handlers are stored once in the constructor, so the same delegate instance is passed
        /// on every API call instead of converting the method group anew each time.
        /// </summary>
        private readonly ResponseHandler<VerifyPurchaseResponse> _onVerifyPurchase;
        private readonly ResponseHandler<RedeemPurchaseResponse> _onRedeemPurchase;
        private readonly ResponseHandler<InitializePurchaseResponse> _onInitializePurchase;

        private ITransactionHistoryExtensions _transactionHistoryExtensions;  // For logging purchasing failures

        public UnityPurchasingService()
        {
            _onVerifyPurchase = OnVerifyPurchase;
            _onRedeemPurchase = OnRedeemPurchase;
            _onInitializePurchase = OnInitializePurchase;
        }

        public void Initialize()
        {
            // The standard module picks the store for the running platform, and the builder
            // collects the product list handed to UnityPurchasing.Initialize below.
            var module = StandardPurchasingModule.Instance();
            var builder = ConfigurationBuilder.Instance(module);

            List<StoreBundleData> storeBundles = DataService.StoreBundles;
            // Store-specific IDs already registered. A later bundle reusing the same Google or
            // iTunes ID is skipped, so if bundles 5 and 9 both name one GoogleID, only bundle 5 is
            // added.
            var productIdsAdded = new List<string>(storeBundles.Count);
            for (var i = 0; i < storeBundles.Count; ++i)
            {
                StoreBundleData storeBundle = storeBundles[i];
                // This string becomes the Unity product ID. ProcessPurchase only sends products
                // for verification when their ID parses as an int, so a bundle is purchasable only
                // if this string is numeric.
                string stringID = LUTUtility.GetIntStringFromLUT(storeBundle.ID);
                var ids = new IDs();

                // On Android a bundle is registered only with a non-empty, unseen GoogleID, and on
                // iPhone and tvOS the same rule applies to ITunesID. On any other platform no
                // products are added.
                if (Application.platform == RuntimePlatform.Android &&
                    !string.IsNullOrEmpty(storeBundle.GoogleID) &&
                    !productIdsAdded.Contains(storeBundle.GoogleID))
                {
                    ids.Add(storeBundle.GoogleID, GooglePlay.Name);

                    // Cache the product id added so we don't add it again
                    productIdsAdded.Add(storeBundle.GoogleID);
                    builder.AddProduct(stringID,
                        ProductType.Consumable,
                        ids);
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer ||
                         Application.platform == RuntimePlatform.tvOS)
                {
                    if (!string.IsNullOrEmpty(storeBundle.ITunesID) &&
                        !productIdsAdded.Contains(storeBundle.ITunesID))
                    {
                        ids.Add(storeBundle.ITunesID, AppleAppStore.Name);
                        // Cache the product id added so we don't add it again
                        productIdsAdded.Add(storeBundle.ITunesID);
                        builder.AddProduct(stringID,
                            ProductType.Consumable,
                            ids);
                    }
                }
            }

            try
            {
                // Initialization is asynchronous; the result arrives later through OnInitialized
                // or OnInitializeFailed, not from this call.
                UnityPurchasing.Initialize(this, builder);
            }
            catch (Exception e)
            {
                // A thrown exception is only logged, so IsInitialized stays false and Purchase
                // reports PurchasingServiceNotInitialized.
                Logger.LogError("[STORE] UnityPurchasing.Initialize failed! Exception:");
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Drops the injected references only; the store controller and the pending purchases map
        /// are left as they are.
        /// </summary>
        public void Dispose()
        {
            Logger = null;
            DataService = null;
            ClientAPIService = null;
            PlayerCache = null;
            PurchaseSuccessSignal = null;
            PurchaseFailureSignal = null;
            PurchaseDeferredSignal = null;
            PurchaseInitializeAnalyticsSignal = null;
            PurchaseFinalizedAnalyticsSignal = null;
        }

        #region ISTORELISTENER METHODS
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            IAppleExtensions appleExt = extensions.GetExtension<IAppleExtensions>();
            // Purchases awaiting approval on Apple stores are reported through OnPurchaseDeferred.
            appleExt.RegisterPurchaseDeferredListener(OnPurchaseDeferred);
            // Kept for OnPurchaseFailed, which reads the last store-specific error code and
            // failure description from it.
            _transactionHistoryExtensions = extensions.GetExtension<ITransactionHistoryExtensions>();

            _controller = controller;
            // The pending map is created here, before IsInitialized becomes true, because
            // ProcessPurchase writes into it for every delivered transaction.
            _pendingPurchases = new Dictionary<string, Product>();
            IsInitialized = true;
        }

        public void OnInitializeFailed(InitializationFailureReason failReason)
        {
            // Only logged; IsInitialized stays false, so later Purchase calls fail with
            // PurchasingServiceNotInitialized.
            Logger.LogError($"[STORE] {nameof(UnityPurchasingService)} Initialization failed! Fail Reason: {failReason}");
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failReason)
        {
            // The purchase lock is cleared first so the player can retry after a cancel or
            // decline.
            _isCurrentlyProcessingPurchase = false;
            string productID = product?.definition?.id ?? "NULL";
            
            // Log the error result for debugging
            // While getting the Purchasing Error Code, we can ASSUME the UnityPurchasing is initialized so don't bother checking IsInitialized
            if (IsInitialized && _transactionHistoryExtensions != null)
            {
                StoreSpecificPurchaseErrorCode lastStoreSpecificPurchaseError = _transactionHistoryExtensions.GetLastStoreSpecificPurchaseErrorCode();
                PurchaseFailureDescription lastPurchaseFailureDescription = _transactionHistoryExtensions.GetLastPurchaseFailureDescription();
                Logger.LogError($"[STORE] Purchase failed! Product ID: {productID} - Reason: {failReason} " +
                                $"- Store Error: {lastStoreSpecificPurchaseError} - Error Description: {lastPurchaseFailureDescription?.message ?? "NULL"}");
            }
            else
            {
                Logger.LogError($"[STORE] Purchase failed! Product ID: {productID} - Reason: {failReason}");
            }

            // GetFailState translates the store reason into the game's own fail state before the
            // signal fires.
            PurchaseFailureSignal.Fire(GetFailState(failReason));
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEventArgs)
        {
            Product purchasedProduct = purchaseEventArgs.purchasedProduct;

            // The product is recorded by transaction ID so that OnRedeemPurchase can find it to
            // confirm, using the TransactionID that comes back in the redeem response.
            _pendingPurchases.Add(purchasedProduct.transactionID, purchasedProduct);
            Logger.Log($"[STORE] Processing purchase result for product with ID: {purchasedProduct.definition.id}");
            Logger.Log($"[STORE] HasReceipt: {purchasedProduct.hasReceipt}");
            Logger.Log(purchasedProduct.receipt);

            // Check if the productID is a number - if it is, it's from DB.
            bool isDBProduct = int.TryParse(purchasedProduct.definition.id, out _);
            if (isDBProduct)
            {
                string retailer = RetailerUtility.GetCurrentRetailer();
                // The receipt is sent with the order ID from the preceding InitializePurchase and
                // the store transaction ID. The order ID is then zeroed so it cannot attach to a
                // later transaction, so a transaction delivered without a fresh order is verified
                // with 0.
                ClientAPIService.VerifyPurchase(retailer, purchasedProduct.receipt, _lastInitializedOrderID, purchasedProduct.transactionID, string.Empty, string.Empty, _onVerifyPurchase);
                _lastInitializedOrderID = 0;
            }
            else
            {
                // A non-numeric ID is only logged; no server call is made and the product stays in
                // the pending map.
                Logger.LogError($"[STORE] No valid bundleID could be parsed out of Unity product definition: {purchasedProduct.definition.id}");
            }

            // Pending tells Unity IAP not to finish the transaction yet. It is finished only by
            // ConfirmPendingPurchase in OnRedeemPurchase, after the server has redeemed it.
            return PurchaseProcessingResult.Pending;
        }
        #endregion

        public void Purchase(int productID)
        {
            // A purchase already in flight is rejected and reported as InitializationError, before
            // the initialization check runs.
            if (_isCurrentlyProcessingPurchase)
            {
                Logger.LogError($"[STORE] {nameof(UnityPurchasingService)}.{nameof(Purchase)} called while another purchase is processing!");
                PurchaseFailureSignal.Fire(PurchaseFailState.InitializationError);
                return;
            }

            if (!IsInitialized)
            {
                Logger.LogError($"[STORE] {nameof(Purchase)} called while the purchasing service was not initialized!");
                PurchaseFailureSignal.Fire(PurchaseFailState.PurchasingServiceNotInitialized);
                return;
            }

            _isCurrentlyProcessingPurchase = true;  // cache that we're currently performing a purchase so that we don't try and perform any mores purchases while we're waiting to hear back.

            string retailer = RetailerUtility.GetCurrentRetailer();

            // This fires before the server request, so analytics records the attempt even when the
            // order request fails.
            PurchaseInitializeAnalyticsSignal?.Fire(productID);
            // The server creates an order first; the store purchase starts only in
            // OnInitializePurchase, and only if that request succeeds.
            ClientAPIService.InitializePurchase(retailer, productID, _onInitializePurchase);
        }

        /// <summary>
        /// Any store reason not listed here maps to Unknown.
        /// </summary>
        private static PurchaseFailState GetFailState(PurchaseFailureReason failReason)
        {
            switch (failReason)
            {
                case PurchaseFailureReason.PurchasingUnavailable:
                    return PurchaseFailState.PurchasingUnavailable;
                case PurchaseFailureReason.ExistingPurchasePending:
                    return PurchaseFailState.ExistingPurchasePending;
                case PurchaseFailureReason.ProductUnavailable:
                    return PurchaseFailState.ProductUnavailable;
                case PurchaseFailureReason.SignatureInvalid:
                    return PurchaseFailState.SignatureInvalid;
                case PurchaseFailureReason.UserCancelled:
                    return PurchaseFailState.UserCancelled;
                case PurchaseFailureReason.PaymentDeclined:
                    return PurchaseFailState.PaymentDeclined;
                case PurchaseFailureReason.DuplicateTransaction:
                    return PurchaseFailState.DuplicateTransaction;
                default:
                    return PurchaseFailState.Unknown;
            }
        }

        /// <summary>
        /// Called by the Apple extension when a purchase awaits approval. The purchase flag is left
        /// set, so Purchase stays blocked while the purchase is deferred.
        /// </summary>
        private void OnPurchaseDeferred(Product deferredProduct)
        {
            Logger.Log($"[STORE] {nameof(deferredProduct)}! id : {deferredProduct.definition.id} | localTitle: {deferredProduct.metadata.localizedTitle}");
            PurchaseDeferredSignal.Fire();
        }

        #region RESONCES
        private void OnInitializePurchase(InitializePurchaseResponse response)
        {
            if (!response.Success)
            {
                Logger.LogError("[STORE] InitializePurchase Error: " + response.Error);
                _isCurrentlyProcessingPurchase = false;
                PurchaseFailureSignal.Fire(PurchaseFailState.InitializationError);
                return;
            }

            InitializePurchaseResponseData data = response.Data;
            // Stored for ProcessPurchase and also given to the store as the payload string; for
            // example, order 1234 becomes "1234".
            _lastInitializedOrderID = data.OrderID;
            // The server's bundle ID goes through the same LUT call used in Initialize, so it
            // matches the product ID registered with the builder.
            string stringBundleID = LUTUtility.GetIntStringFromLUT(data.BundleID);
            _controller.InitiatePurchase(stringBundleID, _lastInitializedOrderID.ToString());
        }

        private void OnVerifyPurchase(VerifyPurchaseResponse response)
        {
            if (!response.Success)
            {
                Logger.LogError("[STORE] VerifyPurchase Error: " + response.Error);
                _isCurrentlyProcessingPurchase = false;

                // A receipt already claimed by another account gets its own fail state; every
                // other verify error becomes VerificationError.
                if (response.Error?.PlatformCode == (int)RetailerErrorCodes.ReceiptBelongsToAnotherUser)
                {
                    PurchaseFailureSignal.Fire(PurchaseFailState.ReceiptBelongsToOtherUser);
                    Logger.LogWarning("[STORE] ReceiptBelongsToOtherUser Error!");
                    return;
                }

                PurchaseFailureSignal.Fire(PurchaseFailState.VerificationError);
                return;
            }

            VerifyPurchaseResponseData data = response.Data;
            // Redemption uses the order and transaction IDs as returned by the server, not the
            // locally stored values.
            ClientAPIService.RedeemPurchase(data.OrderID, data.TransactionID, _onRedeemPurchase);
        }

        private void OnRedeemPurchase(RedeemPurchaseResponse response)
        {
            // NOTE: We never confirm any pending purchases if we can't redeem the purchase! Therefore a bundle might be owed once connectivity is restored.
            _isCurrentlyProcessingPurchase = false;

            RedeemPurchaseResponseData data = response.Data;
            // A success with no data is handled as a failure, and the store product stays
            // unconfirmed in the pending map.
            if (!response.Success || data == null)
            {
                Logger.LogError("[STORE] RedeemPurchase Error: " + response.Error);
                if (data?.TransactionID == null)
                {
                    Logger.LogError($"[STORE] {nameof(data)} == null: {data == null} | {nameof(data)}.{nameof(data.TransactionID)} == null: {data?.TransactionID == null}");
                }
                PurchaseFailureSignal.Fire(PurchaseFailState.RedemptionError);
                return;
            }

            string transactionID = data.TransactionID;
            // The server's TransactionID selects the Product that ProcessPurchase stored. Its
            // product ID must still parse as an int, and that int becomes the bundle ID in the
            // analytics params.
            _pendingPurchases.TryGetValue(transactionID, out Product purchase);
            if (purchase != null && int.TryParse(purchase.definition.id, out int ID))
            {
                // Finishes the transaction that ProcessPurchase left Pending, now that the server
                // has redeemed it.
                _controller.ConfirmPendingPurchase(purchase);
                GooglePlayReceiptPayload googleReceiptPayload = null;
                // The product receipt is JSON shaped like Receipt, and its Payload string is
                // parsed again as a Google Play payload for analytics.
                var productReceipt = JsonUtility.FromJson<Receipt>(purchase.receipt);
                googleReceiptPayload = JsonUtility.FromJson<GooglePlayReceiptPayload>(productReceipt.Payload);
                var analyticsParams = new PurchaseFinalizedAnalyticsSignalParams(response.Data.OrderID, ID, purchase.transactionID, googleReceiptPayload);
                PurchaseFinalizedAnalyticsSignal.Fire(analyticsParams);
                // The entry is removed only after confirmation, so a failed redeem keeps the
                // Product here.
                _pendingPurchases.Remove(transactionID);
            }
            else
            {
                Logger.LogError($"[STORE] TransactionID: {transactionID} doesn't match to a {nameof(Product)} in {nameof(_pendingPurchases)}");
            }

            // Inventory updates and the success signal run even when no pending Product matched
            // the transaction ID.
            PlayerCache.ProcessInventoryUpdates(response.InventoryUpdates);
            StoreBundleData bundleData = DataService.GetStoreBundleData(data.BundleID);
            if (bundleData == null)
            {
                Logger.LogError($"[STORE] No bundle found for BundleID received from RedeemPurchase ({data.BundleID}).");
            }

            // bundleData is null when the data service has no bundle for the ID, and the signal
            // still fires with that null.
            PurchaseSuccessSignal.Fire(bundleData);
        }
        #endregion

        #region GOOGLEPLAY RECEIPT
        /// <summary>
        /// Public fields named to match the receipt JSON keys, since JsonUtility fills public
        /// fields by matching names.
        /// </summary>
        public class Receipt
        {
            public string Store;
            public string TransactionID;
            public string Payload;
        }
        #endregion
    }
}
