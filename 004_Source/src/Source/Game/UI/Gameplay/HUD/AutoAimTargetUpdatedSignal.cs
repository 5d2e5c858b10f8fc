/*
 * Declares a dependency-injection signal carrying one PawnFacade to listeners.
 */
using SYBEVAN.DependencyInjection.Signals;
using Source.Game.Objects.Pawns.Client;

namespace Source.Game.UI.Gameplay.HUD
{
    public sealed class AutoAimTargetUpdatedSignal : Signal<PawnFacade> { }
}
