/*
 * Returns the retailer name, which is always "google".
 */
using UnityEngine;

namespace Source.Core.Purchasing
{
	public static class RetailerUtility
	{
        public static string GetCurrentRetailer()
        {
            string result = "google";
            return result;
        }
    }
}
