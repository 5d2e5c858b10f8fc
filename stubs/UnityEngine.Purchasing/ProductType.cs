// Stand-in for Unity IAP's ProductType (Unity IAP is not served by any registry).
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }
}
