// Stand-in for Unity IAP's StandardPurchasingModule (Unity IAP is not served by any registry): no payment is ever made here.
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule _instance;

        /// <summary>
        /// False unless a test sets it: every purchase is then declined as unpaid.
        /// </summary>
        public bool ApprovePayments { get; set; }

        public static StandardPurchasingModule Instance()
        {
            if (_instance == null)
            {
                _instance = new StandardPurchasingModule();
            }
            return _instance;
        }
    }
}
