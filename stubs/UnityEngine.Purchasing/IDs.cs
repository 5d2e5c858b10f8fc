// Stand-in for Unity IAP's IDs (Unity IAP is not served by any registry): a product's ID in each store.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class IDs
    {
        private readonly Dictionary<string, string> _storeIDs = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                _storeIDs[store] = id;
            }
        }
    }
}
