/*
 * Data holder for a Google Play receipt: its json text and signature, as public fields.
 * PurchaseFinalizedAnalyticsSignalParams carries one.
 */
namespace Source.Core.Purchasing
{
	public class GooglePlayReceiptPayload
	{
		public string json;
		public string signature;
	}
}
