// Stand-in for Unity IAP's AppleAppStore store name (Unity IAP is not served by any registry).
namespace UnityEngine.Purchasing
{
    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }
}
