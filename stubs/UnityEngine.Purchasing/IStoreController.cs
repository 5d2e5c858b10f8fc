// Stand-in for Unity IAP's IStoreController (Unity IAP is not served by any registry).
namespace UnityEngine.Purchasing
{
    public interface IStoreController
    {
        void InitiatePurchase(string productId, string payload);
        void ConfirmPendingPurchase(Product product);
    }
}
