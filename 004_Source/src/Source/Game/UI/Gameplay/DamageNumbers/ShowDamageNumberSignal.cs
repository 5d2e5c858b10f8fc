/*
 * Signal carrying whether damage numbers should be shown.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay.DamageNumbers
{
    public sealed class ShowDamageNumberSignal : Signal<bool>
    {
    }
}
