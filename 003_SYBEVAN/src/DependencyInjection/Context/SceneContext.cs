/*
 * Creates the scene-level container in Start as a child of the project container and publishes it
 * as ProjectContext.SceneContainer so other contexts can parent to it. Installation and injection
 * run at once when the project context is ready, otherwise when ReadySignal fires, and the
 * components are then delay-injected. On destroy the context unregisters that callback and clears
 * the shared slot before disposing its container.
 */
namespace SYBEVAN.DependencyInjection.Context
{
	using Containers;

	/// <summary>
	/// Handles installing level specific bindings.
	/// </summary>
	public sealed class SceneContext : Context
	{
		private IContainer _container;
		public IContainer Container
		{
			get { return _container; }
		}

		private void Start()
		{
			Log("Starting SceneContext: {0}", name);

			// Reading ProjectContainer here builds the project context on first use.
			_container = new Container(ProjectContext.ProjectContainer);
			ProjectContext.SceneContainer = _container;

			if (!ProjectContext.Ready)
			{
				ProjectContext.ReadySignal.Register(OnProjectInstalled);
			}
			else
			{
				InstallInject();
			}

			for (int i = 0; i < _components.Count; i++)
			{
				UnityEngine.Component monoBehaviour = _components[i];

				_container.DelayInject<UnityEngine.Component>(monoBehaviour);
			}
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();

			Log("Destroying SceneContext: {0}", name);

			if (ProjectContext.ReadySignal != null)
			{
				ProjectContext.ReadySignal.UnRegister(OnProjectInstalled);
			}

			if (_container != null)
			{
				// The shared slot is cleared only while it still holds this container, so one set
				// by another scene context is left alone.
				if (ProjectContext.SceneContainer == _container)
				{
					ProjectContext.SceneContainer = null;
				}

				_container.Dispose();
			}
		}
		protected override void InstallBindings()
		{
			if (_installers != null && _installers.Count > 0)
			{
				int size = _installers.Count;

				for (int i = 0; i < size; i++)
				{
					global::SYBEVAN.DependencyInjection.Installers.MonoInstaller monoInstaller = _installers[i];

					if (monoInstaller != null)
					{
						monoInstaller.InstallBindings(_container);
					}
					else
					{
						LogWarning("Missing installer found at Index: {0}", i);
					}
				}
			}
		}
		protected override void Inject()
		{
			if (_container != null)
			{
				_container.Inject<SceneContext>(this);
				_container.CreateNoNLazyObjects();
			}

			if (_components != null && _components.Count > 0 && _container != null)
			{
				int size = _components.Count;

				for (int i = 0; i < size; i++)
				{
					UnityEngine.Component monoBehaviour = _components[i];
					_container.Inject(monoBehaviour);
				}

				_container.LateInitialize();
			}
		}

		private void OnProjectInstalled()
		{
			// Publishes this container again before installing, since the slot may have changed
			// while waiting for the signal.
			ProjectContext.SceneContainer = _container;
			InstallInject();
		}
	}
}
