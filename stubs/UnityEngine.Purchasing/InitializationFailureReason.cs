// Stand-in for Unity IAP's InitializationFailureReason (Unity IAP is not served by any registry).
namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }
}
