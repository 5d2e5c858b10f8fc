namespace SYBEVAN.DependencyInjection.Installers
{
	using Containers;
	using Context;

	/// <summary>
	/// Allows Monos to Inject from a Scene
	/// Useful for prefabs in Scene that are spawned by the player.
	/// </summary>
	public abstract class DelayInstaller : MonoInstaller
	{
		protected void DelayInstallInject<TContractor, FInjectable>(TContractor instance)
			where TContractor : class
			where FInjectable : class
		{
			// Binds the instance as a scene singleton first, so it is registered before the
			// delayed injection is queued.
			ProjectContext.SceneContainer.Bind<TContractor>().AsSingle(instance);
			ProjectContext.SceneContainer.DelayInject<TContractor, FInjectable>();
		}

		/// <summary>
		/// Queues delayed injection only; the caller must have bound TContractor into the scene
		/// container already.
		/// </summary>
		protected void DelayInject<TContractor, FInjectable>()
			where TContractor : class
			where FInjectable : class
		{
			ProjectContext.SceneContainer.DelayInject<TContractor, FInjectable>();
		}
	}
}
