// Stand-in for Unity IAP's GooglePlay store name (Unity IAP is not served by any registry).
namespace UnityEngine.Purchasing
{
    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }
}
