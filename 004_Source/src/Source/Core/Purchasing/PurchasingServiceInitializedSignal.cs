/*
 * Declares a signal type with no payload, named for purchasing service initialization.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.Purchasing
{
    public class PurchasingServiceInitializedSignal : Signal{}
}
