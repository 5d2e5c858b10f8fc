/*
 * Binds each ITween<T> interface to the concrete tweener for that value type with AsTransient.
 * This is how components such as BlockingMessage and SpinnerBlocker receive the ITween<float> they
 * inject.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Core.Tweens
{
	public sealed class TweenInstaller : MonoInstaller
	{
		public override void InstallBindings(IContainer container)
		{
			container.Bind<ITween<float>>().AsTransient<FloatTweener>();
			container.Bind<ITween<int>>().AsTransient<IntTweener>();
			container.Bind<ITween<Vector2>>().AsTransient<Vector2Tweener>();
			container.Bind<ITween<Vector3>>().AsTransient<Vector3Tweener>();
			container.Bind<ITween<Color>>().AsTransient<ColorTweener>();
		}
	}
}
