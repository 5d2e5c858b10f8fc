// Stand-in for Unity IAP's IAppleExtensions (Unity IAP is not served by any registry).
using System;

namespace UnityEngine.Purchasing
{
    public interface IAppleExtensions : IStoreExtension
    {
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }
}
