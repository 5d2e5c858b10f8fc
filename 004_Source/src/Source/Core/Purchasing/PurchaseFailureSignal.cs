/*
 * Signal carrying one PurchaseFailState value to its listeners.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.Purchasing
{
    public class PurchaseFailureSignal : Signal<PurchaseFailState>
    {

    }
}
