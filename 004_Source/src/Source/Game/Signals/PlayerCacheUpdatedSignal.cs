/*
 * Declares a signal type with no payload, named for player cache updates.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.Signals
{
    public sealed class PlayerCacheUpdatedSignal : Signal{}
}
