/*
 * Signal raised with a Vector2D, the IDamageable that was hit and a BasePlayerController, in that
 * order.
 */
using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	public sealed class PredictedProjectileDamagedSignal : Signal<Vector2D, IDamageable, BasePlayerController>
	{
		public PredictedProjectileDamagedSignal() : base() { }
	}
}
