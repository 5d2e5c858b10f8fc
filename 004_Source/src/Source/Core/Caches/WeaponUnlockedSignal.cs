/*
 * Declares a signal type whose listeners receive a single int.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.Caches
{
	public sealed class WeaponUnlockedSignal : Signal<int> { }
}
