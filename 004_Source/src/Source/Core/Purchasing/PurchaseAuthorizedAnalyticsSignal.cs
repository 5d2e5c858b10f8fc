/*
 * Declares a signal whose payload is a ulong, an int and a bool.
 */
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Logging;
using UnityEngine;

namespace Source.Core.Purchasing
{
    public class PurchaseAuthorizedAnalyticsSignal : Signal<ulong, int, bool>
    {
    }
}
