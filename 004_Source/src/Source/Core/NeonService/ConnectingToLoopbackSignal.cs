/*
 * Declares a signal type with no payload, named for connecting to loopback.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    
    
    public class ConnectingToLoopbackSignal : Signal{}
}
