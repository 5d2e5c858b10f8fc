// Stand-in for Unity IAP's UnityPurchasing (Unity IAP is not served by any registry): initializes the stand-in store.
namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, builder);
            listener.OnInitialized(store, store);
        }
    }
}
