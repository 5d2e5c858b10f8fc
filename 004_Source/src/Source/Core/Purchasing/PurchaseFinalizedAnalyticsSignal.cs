/*
 * Immutable parameter struct for a finalized purchase, plus the signal that carries it. The order
 * id, bundle id and transaction id are required. The Google Play receipt defaults to null, so
 * listeners must allow for it being absent.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.Purchasing
{
	public struct PurchaseFinalizedAnalyticsSignalParams
	{
		public readonly ulong OrderID;
		public readonly int BundleID;
		public readonly string TransactionID;

		public readonly GooglePlayReceiptPayload GooglePlayPayload;

		/// <summary>
		/// All fields are readonly, so they can be set only here.
		/// </summary>
		public PurchaseFinalizedAnalyticsSignalParams(
			ulong orderID, 
			int bundleID, 
			string transactionID,
			GooglePlayReceiptPayload googlePlayPayload = null)
		{
			OrderID = orderID;
			BundleID = bundleID;
			TransactionID = transactionID;
			GooglePlayPayload = googlePlayPayload;
		}
	}

    public class PurchaseFinalizedAnalyticsSignal
        : Signal<PurchaseFinalizedAnalyticsSignalParams>
    {
    }
}
