// Stand-in for Unity IAP's IPurchasingModule (Unity IAP is not served by any registry).
namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}
