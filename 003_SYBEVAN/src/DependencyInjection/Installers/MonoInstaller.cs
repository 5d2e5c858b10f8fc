namespace SYBEVAN.DependencyInjection.Installers
{
	using Containers;

	/// <summary>
	///	Handles installing bindings into the injection container.
	/// </summary>
	public abstract class MonoInstaller : SYBEVANBehaviour, IInstaller
	{
		/// <summary>
		/// Called by a context with its own container; each installer adds its bindings there.
		/// </summary>
		public abstract void InstallBindings(IContainer container);
	}
}
