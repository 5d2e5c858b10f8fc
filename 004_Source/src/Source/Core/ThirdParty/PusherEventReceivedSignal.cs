/*
 * Declares a signal whose payload is a string and an object.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ThirdParty
{
    public sealed class PusherEventReceivedSignal : Signal<string, object>
    {

    }
}
