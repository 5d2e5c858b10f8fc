/*
 * Signal without a payload. Listeners learn only that the event happened.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.Purchasing
{
    public class PurchaseDeferredSignal : Signal { }
}
