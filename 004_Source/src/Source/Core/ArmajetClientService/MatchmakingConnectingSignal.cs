/*
 * Declares a signal type with no payload, named for a matchmaking connection attempt.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
    public sealed class MatchmakingConnectingSignal : Signal {}
}
