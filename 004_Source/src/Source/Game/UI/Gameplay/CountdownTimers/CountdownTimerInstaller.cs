/*
 * Registers the three scene views as single instances taken from its serialized fields, then binds
 * CountdownTimerController to itself as NonLazy so it is created eagerly rather than on first
 * request.
 */
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;
using UnityEngine;

namespace Source.Game.UI.Gameplay.CountdownTimers
{
	public sealed class CountdownTimerInstaller : MonoInstaller
	{
		[SerializeField] private CountdownTimerView _view;
		[SerializeField] private TeamCountdownView _teamCountdownView;
		[SerializeField] private ModeIntroView _modeIntroView;

		public override void InstallBindings(IContainer container)
		{
			container.Bind<CountdownTimerView>().AsSingle<CountdownTimerView>(_view);
			container.Bind<TeamCountdownView>().AsSingle<TeamCountdownView>(_teamCountdownView);
			container.Bind<ModeIntroView>().AsSingle<ModeIntroView>(_modeIntroView);
			container.BindSelf<CountdownTimerController>().NonLazy();
		}
	}
}
