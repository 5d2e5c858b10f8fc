// Stand-in for the app store behind Unity IAP (no store is reachable here): a purchase is declined as unpaid unless a test approved payments.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    internal sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions, ITransactionHistoryExtensions
    {
        private readonly IStoreListener _listener;
        private readonly StandardPurchasingModule _module;
        private readonly Dictionary<string, Product> _products = new Dictionary<string, Product>();
        private readonly HashSet<string> _pending = new HashSet<string>();
        private PurchaseFailureDescription _lastFailure;
        private StoreSpecificPurchaseErrorCode _lastErrorCode;

        internal StandInStore(IStoreListener listener, ConfigurationBuilder builder)
        {
            _listener = listener;
            _module = builder.Module as StandardPurchasingModule;
            foreach (ProductDefinition definition in builder.Products)
            {
                _products[definition.id] = new Product(definition);
            }
        }

        public void InitiatePurchase(string productId, string payload)
        {
            Product product;
            if (productId == null || !_products.TryGetValue(productId, out product))
            {
                Fail(null, productId, PurchaseFailureReason.ProductUnavailable, StoreSpecificPurchaseErrorCode.Unknown, "Unknown product");
                return;
            }

            if (_pending.Contains(productId))
            {
                Fail(product, productId, PurchaseFailureReason.ExistingPurchasePending, StoreSpecificPurchaseErrorCode.Unknown, "A purchase of this product is pending");
                return;
            }

            // No payment dialog appears as it would in a real store: the purchase fails at once as
            // PaymentDeclined unless ApprovePayments is set.
            if (_module == null || !_module.ApprovePayments)
            {
                Fail(product, productId, PurchaseFailureReason.PaymentDeclined, StoreSpecificPurchaseErrorCode.PaymentNotAllowed, "No payment was made");
                return;
            }

            product.transactionID = Guid.NewGuid().ToString("N");
            product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"{}\"}";
            // ProcessPurchase runs before InitiatePurchase returns, whereas Unity IAP calls it
            // later, once the store has answered.
            if (_listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
            {
                _pending.Add(productId);
            }
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (product != null)
            {
                _pending.Remove(product.definition.id);
            }
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return (T)(object)this;
        }

        /// <summary>
        /// The callback is dropped, while Unity IAP calls it when an Apple purchase is deferred for
        /// approval.
        /// </summary>
        public void RegisterPurchaseDeferredListener(Action<Product> callback)
        {
            // No purchase is ever deferred here.
        }

        public PurchaseFailureDescription GetLastPurchaseFailureDescription()
        {
            return _lastFailure;
        }

        public StoreSpecificPurchaseErrorCode GetLastStoreSpecificPurchaseErrorCode()
        {
            return _lastErrorCode;
        }

        private void Fail(Product product, string productId, PurchaseFailureReason reason, StoreSpecificPurchaseErrorCode code, string message)
        {
            _lastFailure = new PurchaseFailureDescription(productId, reason, message);
            _lastErrorCode = code;
            _listener.OnPurchaseFailed(product, reason);
        }
    }
}
