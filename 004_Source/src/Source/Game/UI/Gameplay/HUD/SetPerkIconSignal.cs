/*
 * Declares the signal type that carries the PerkVisualData used for the perk icon.
 */
using Source.Game.Data;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay.HUD
{
    public sealed class SetPerkIconSignal : Signal<PerkVisualData> { }
}
