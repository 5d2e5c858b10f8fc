// Stand-in for Unity IAP's ProductMetadata (Unity IAP is not served by any registry): the store's texts for a product.
namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        public string localizedTitle { get; private set; }

        public ProductMetadata(string localizedTitle)
        {
            this.localizedTitle = localizedTitle;
        }
    }
}
