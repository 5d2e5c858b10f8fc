// Stand-in for Unity IAP's IStoreExtension (Unity IAP is not served by any registry).
namespace UnityEngine.Purchasing
{
    public interface IStoreExtension
    {
    }
}
