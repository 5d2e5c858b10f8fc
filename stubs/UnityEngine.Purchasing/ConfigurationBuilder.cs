// Stand-in for Unity IAP's ConfigurationBuilder (Unity IAP is not served by any registry): the products to offer.
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public class ConfigurationBuilder
    {
        internal IPurchasingModule Module { get; private set; }
        internal List<ProductDefinition> Products { get; private set; }

        private ConfigurationBuilder(IPurchasingModule module)
        {
            Module = module;
            Products = new List<ProductDefinition>();
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder(first);
        }

        /// <summary>
        /// This stub ignores storeIDs, while Unity IAP keeps each store's ID with the product.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }
}
