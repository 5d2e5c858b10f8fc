// Stand-in for Unity IAP's StoreSpecificPurchaseErrorCode (Unity IAP is not served by any registry).
namespace UnityEngine.Purchasing.Extension
{
    public enum StoreSpecificPurchaseErrorCode
    {
        Unknown,
        PaymentNotAllowed,
        PaymentCancelled
    }
}
