/*
 * Signal carrying the StoreBundleData of the purchase.
 */
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.WebServices.Data;

namespace Source.Core.Purchasing
{
    public class PurchaseSuccessSignal : Signal<StoreBundleData> { }
}
