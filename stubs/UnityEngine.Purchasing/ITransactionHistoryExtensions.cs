// Stand-in for Unity IAP's ITransactionHistoryExtensions (Unity IAP is not served by any registry).
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public interface ITransactionHistoryExtensions : IStoreExtension
    {
        PurchaseFailureDescription GetLastPurchaseFailureDescription();
        StoreSpecificPurchaseErrorCode GetLastStoreSpecificPurchaseErrorCode();
    }
}
