/*
 * Gives a single GameObject its own container, parented to the current scene container or, when
 * there is none, to the project container. Its installers' bindings are installed once the project
 * context is ready, either in Awake or later through the ReadySignal callback. Injection follows
 * at once unless manual injection is set, in which case ManualInject triggers it. Start
 * delay-injects the components and late-initializes the container. After each active scene change,
 * a coroutine re-parents the container and delay-injects again. OnDestroy disposes the container,
 * stops that coroutine and drops the scene handler.
 */
namespace SYBEVAN.DependencyInjection.Context
{
	using Containers;
	using System;
	using UnityEngine;
	using UnityEngine.Events;
	using System.Collections;
	using UnityEngine.SceneManagement;

	/// <summary>
	/// This handles the level of individual GameObject DI.
	/// Its important to use this if we need to initialize specific items.
	/// </summary>
	public sealed class GameObjectContext : Context
	{
		private IContainer _container;
		private SYBEVANCoroutine _delayInjectionRoutine;
		private Action _projectContextReady;

		[SerializeField]
		private bool _manualInjection;

		protected override void Awake()
		{
			base.Awake();

			// When no scene container exists, reading ProjectContainer creates and installs the
			// project context on first use.
			IContainer container = ProjectContext.SceneContainer;
			if (container == null)
			{
				container = ProjectContext.ProjectContainer;
			}

			_container = new Container(container);

			if (ProjectContext.Ready)
			{
				if (!_manualInjection)
				{
					InstallInject();
				}
				else
				{
					InstallBindings();
				}
			}
			else
			{
				// The delegate is kept in a field so OnProjectContextReady can unregister the same
				// instance.
				_projectContextReady = new Action(OnProjectContextReady);
				ProjectContext.ReadySignal.Register(_projectContextReady);
			}
		}

		private void Start()
		{
			if (_components != null && _components.Count > 0 && _container != null)
			{
				int size = _components.Count;
				for (int i = 0; i < size; i++)
				{
					Component monoBehaviour = _components[i];
					_container.DelayInject<Component>(monoBehaviour);
				}

				_container.LateInitialize();
				// Subscribed only when there are components and a container, so otherwise scene
				// changes trigger nothing here.
				SceneManager.activeSceneChanged += OnSceneChanged;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_container != null)
			{
				_container.Dispose();
			}

			if (_delayInjectionRoutine != null && _delayInjectionRoutine.IsRunning)
			{
				_delayInjectionRoutine.Stop();
			}

			SceneManager.activeSceneChanged -= OnSceneChanged;

			_container = null;
			_delayInjectionRoutine = null;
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
				}
			}
		}
		protected override void Inject()
		{
			if (_container != null)
			{
				_container.Inject(this);
				_container.CreateNoNLazyObjects();
			}

			if (_components != null && _components.Count > 0 && _container != null)
			{
				int size = _components.Count;
				for (int i = 0; i < size; i++)
				{
					Component monoBehaviour = _components[i];
					if (monoBehaviour != null)
					{
						_container.Inject(monoBehaviour);
					}
					else
					{
						LogError("Component at index: {0} is null! GameObject: {1}", i, name);
					}
				}
			}
		}

		/// <summary>
		/// Acts only when manual injection is set; if it is called before the project context is
		/// ready, the installers have not bound anything yet.
		/// </summary>
		public void ManualInject ()
		{
			if (_manualInjection)
			{
				Inject();
			}
		}

		/// <summary>
		/// Creates a cross link so that it can use another instances container as a parent.
		/// </summary>
		/// <param name="crossLink"></param>
		public void CreateCrossLink (GameObjectContext crossLink)
		{
			// Both contexts must have run Awake, since the other context's container field is read
			// directly.
			_container.CreateCrossLink(crossLink._container);
		}

		/// <summary>
		/// Used to Inject into all MonoBehaviours even if they are disabled.
		/// </summary>
		/// <returns></returns>
		private IEnumerator DelayInjection()
		{
			// Yielding null defers the re-parenting and injection by one frame after the
			// scene-change callback.
			yield return null;

			if (_container != null)
			{
				// Re-parents to the current scene container after a scene change, or to the project
				// container while the new scene has none yet.
				_container.Parent(ProjectContext.SceneContainer ?? ProjectContext.ProjectContainer);
			}

			if (_components != null && _components.Count > 0 && _container != null)
			{
				int size = _components.Count;
				for (int i = 0; i < size; i++)
				{
					Component monoBehaviour = _components[i];
					_container.DelayInject<Component>(monoBehaviour);
				}
			}
		}

		private void OnSceneChanged(Scene previous, Scene next)
		{
			// A disabled or inactive context skips the re-injection for this scene change.
			if (isActiveAndEnabled)
			{
				_delayInjectionRoutine = SYBEVANStartCoroutine(DelayInjection());
			}
		}

		private void OnProjectContextReady()
		{
			// Unregistering first means this callback runs only once.
			ProjectContext.ReadySignal.UnRegister(_projectContextReady);

			if (!_manualInjection)
			{
				InstallInject();
			}
			else
			{
				InstallBindings();
			}
		}
	}
}
