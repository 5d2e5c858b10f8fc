/*
 * Owns the persistent project container as static state, created lazily the first time
 * ProjectContainer is read. That read makes a root container, instantiates the ProjectContext
 * prefab from Resources, installs and injects it, marks it ready, fires ReadySignal and keeps the
 * object across scene loads. SceneContainer is a static slot that scene contexts fill and clear,
 * and other contexts parent to it. On application quit the project container's tickers and the
 * container itself are disposed, and the statics are reset so a later read rebuilds everything.
 */
namespace SYBEVAN.DependencyInjection.Context
{
	using Containers;
	using Signals;
	using UnityEngine.SceneManagement;
	using UnityEngine;

	/// <summary>
	/// Handles the level of persistent dependencies
	/// Bindings that are meant to persist through the entire gameplay experience are bindings are placed here.
	/// EX: Bindings: Services, HubbableBindings, etc...
	/// </summary>
	public sealed class ProjectContext : Context
	{
		private static readonly string ProjectContextPath = "Context/ProjectContext";

		private static IContainer _projectContext;
		private static IContainer _sceneContext;
		private static ProjectContext _instance;
		private static ProjectInstalledSignal _readySignal;
		private static bool _projectContextReady;

		public static IContainer ProjectContainer
		{
			get
			{
				if (_instance == null)
				{
					_projectContextReady = false;
					_readySignal = new ProjectInstalledSignal();

					// The root container must exist before the prefab is instantiated, because
					// InstallBindings and Inject on the new instance use this static field.
					_projectContext = new Container(null);
					_instance = GameObject.Instantiate(Resources.Load<ProjectContext>(ProjectContextPath));
					_instance.InstallInject();
					// Ready becomes true only after installation and injection, just before the
					// signal reaches any deferred contexts.
					_projectContextReady = true;
					_readySignal.Fire();
					DontDestroyOnLoad(_instance);
				}

				return _projectContext;
			}
		}

		public static ProjectInstalledSignal ReadySignal
		{
			get { return _readySignal; }
		}

		public static bool Ready
		{
			get { return _projectContextReady; }
		}

		public static IContainer SceneContainer
		{
			get { return _sceneContext; }
			set { _sceneContext = value; }
		}

		private void OnApplicationQuit()
		{
			SceneManager.activeSceneChanged -= OnSceneChanged;
			_logger.Log("Project Context Cleanup");

			if (_projectContext != null)
			{
				_projectContext.DisposeTickers();
				_projectContext.Dispose();
			}

			_readySignal = null;
			_instance = null;
			_projectContext = null;

			System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
			System.GC.WaitForPendingFinalizers();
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
						monoInstaller.InstallBindings(_projectContext);
					}
				}
			}
		}
		protected override void Inject()
		{
			if (_projectContext != null)
			{
				// Non-lazy bindings are created before the components are injected, and
				// LateInitialize runs only when there is at least one component.
				_projectContext.CreateNoNLazyObjects();
			}
			
			if (_components != null && _components.Count > 0 && _projectContext != null)
			{
				int size = _components.Count;

				for (int i = 0; i < size; i++)
				{
					Component monoBehaviour = _components[i];

					_projectContext.Inject(monoBehaviour);
				}

				_projectContext.LateInitialize();
			}
		}
		private void OnSceneChanged(Scene previous, Scene next)
		{
			if (_components != null && _components.Count > 0 && _projectContext != null)
			{
				int size = _components.Count;

				for (int i = 0; i < size; i++)
				{
					Component monoBehaviour = _components[i];

					_projectContext.DelayInject(monoBehaviour);
				}
			}
		}
	}
}
