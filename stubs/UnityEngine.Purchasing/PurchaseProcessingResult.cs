// Stand-in for Unity IAP's PurchaseProcessingResult (Unity IAP is not served by any registry).
namespace UnityEngine.Purchasing
{
    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }
}
