/*
 * Signal carrying a single int payload.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.Purchasing
{
	public class PurchaseInitializeAnalyticsSignal
		: Signal<int>{}
}
