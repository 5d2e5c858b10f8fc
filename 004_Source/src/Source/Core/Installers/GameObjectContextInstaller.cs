/*
 * Binds the GameObjectContext assigned in the inspector as a single instance, so classes resolved
 * from this container can receive that context.
 */
using UnityEngine;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Context;
using SYBEVAN.DependencyInjection.Installers;

namespace Source.Core.Installers {
	public sealed class GameObjectContextInstaller : MonoInstaller {
		[SerializeField] private GameObjectContext _context = null;

		public override void InstallBindings(IContainer container) {
			container.Bind<GameObjectContext>().AsSingle<GameObjectContext>(_context);
		}
	}
}
