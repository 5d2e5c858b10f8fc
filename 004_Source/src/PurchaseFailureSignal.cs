/*
 * Declares a signal type that carries a PurchaseFailState value to its listeners.
 */
using Source.Core.Purchasing;
using SYBEVAN.DependencyInjection.Signals;

public class PurchaseFailureSignal : Signal<PurchaseFailState>{}
