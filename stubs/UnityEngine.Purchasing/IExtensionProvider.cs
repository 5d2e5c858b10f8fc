// Stand-in for Unity IAP's IExtensionProvider (Unity IAP is not served by any registry).
namespace UnityEngine.Purchasing
{
    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }
}
