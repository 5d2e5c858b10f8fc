/*
 * Defines a signal type that carries a bool and a WeaponVisualData payload.
 */
using SYBEVAN.DependencyInjection.Signals;
using Source.Game.Data;

namespace Source.Game.UI.Gameplay.HUD
{
    public sealed class UpdateWeaponImageSignal : Signal<bool, WeaponVisualData>
    {

    }
}
