using System;
using System.Collections;
using System.Collections.Generic;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Context;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;
using Xunit;

namespace Game.Tests.Foundation
{
    /// <summary>
    /// Runs alone with a fresh EngineState, the same as the other "Engine" tests.
    /// </summary>
    [Collection("Engine")]
    public sealed class ContextTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        public sealed class ScoreBoard { }

        public sealed class Radar { }

        public sealed class ProjectInstaller : MonoInstaller
        {
            /// <summary>
            /// Static; the test resets it to 0 so it can check that installing happened exactly
            /// once.
            /// </summary>
            public static int Installs;

            public override void InstallBindings(IContainer container)
            {
                Installs++;
                container.Bind<ScoreBoard>().AsSingle(new ScoreBoard());
            }
        }

        public sealed class RadarInstaller : MonoInstaller
        {
            public override void InstallBindings(IContainer container)
            {
                container.Bind<Radar>().AsSingle(new Radar());
            }
        }

        public sealed class RadarView : MonoBehaviour
        {
            [Inject] public Radar Radar { get; set; }
            [Inject] public ScoreBoard ScoreBoard { get; set; }
        }

        public sealed class Minimap : IDelayedInitialize
        {
            [DelayInject] public Radar Radar { get; set; }
            public bool Ready;
            public void DelayedInitialize() => Ready = true;
        }

        public sealed class MinimapInstaller : DelayInstaller
        {
            public Radar Radar = new Radar();

            public override void InstallBindings(IContainer container)
            {
                // The Minimap test expects its Radar to be this installer's own instance and
                // DelayedInitialize to have run.
                DelayInstallInject<Radar, Minimap>(Radar);
            }
        }

        /// <summary>
        /// Registers the ProjectContext prefab under "Context/ProjectContext"; every test calls
        /// this before touching ProjectContext.
        /// </summary>
        private static void RegisterProjectContext(params Type[] installers)
        {
            using (FrameLoop.PrefabScope())
            {
                var prefab = new GameObject("ProjectContext");
                var context = prefab.AddComponent<ProjectContext>();
                var list = new List<MonoInstaller>();
                foreach (Type installer in installers)
                {
                    list.Add((MonoInstaller)prefab.AddComponent(installer));
                }
                // The installer and component lists are private fields, so they are set by
                // reflection. The project context gets an empty component list.
                EngineState.SetField(context, "_installers", list);
                EngineState.SetField(context, "_components", new List<MonoBehaviour>());
                FrameLoop.RegisterResource("Context/ProjectContext", prefab);
            }
        }

        private static T BuildContext<T>(string name, Type[] components, params Type[] installers) where T : Context
        {
            GameObject template;
            using (FrameLoop.PrefabScope())
            {
                template = new GameObject(name);
                var context = template.AddComponent<T>();
                var list = new List<MonoInstaller>();
                foreach (Type installer in installers)
                {
                    list.Add((MonoInstaller)template.AddComponent(installer));
                }
                var own = new List<MonoBehaviour>();
                foreach (Type component in components)
                {
                    own.Add((MonoBehaviour)template.AddComponent(component));
                }
                EngineState.SetField(context, "_installers", list);
                EngineState.SetField(context, "_components", own);
            }
            // Returns the instantiated copy. The GameObjectContext test reads injected values
            // right after this call, without running a frame.
            return UnityEngine.Object.Instantiate(template).GetComponent<T>();
        }

        [Fact]
        public void ProjectContainerLoadsThePrefabAndInstallsOnce()
        {
            ProjectInstaller.Installs = 0;
            RegisterProjectContext(typeof(ProjectInstaller));

            IContainer first = ProjectContext.ProjectContainer;
            IContainer second = ProjectContext.ProjectContainer;

            Assert.Same(first, second);
            // The second ProjectContainer access returns the cached container and does not install
            // again.
            Assert.Equal(1, ProjectInstaller.Installs);
            Assert.True(ProjectContext.Ready);
            Assert.NotNull(first.Get<ScoreBoard>());
            // The loaded context lives in the DontDestroyOnLoad scene.
            Assert.Equal("DontDestroyOnLoad", UnityEngine.Object.FindObjectOfType<ProjectContext>().gameObject.scene.name);
        }

        [Fact]
        public void SceneContextGivesTheSceneAChildContainer()
        {
            RegisterProjectContext(typeof(ProjectInstaller));
            SceneContext scene = BuildContext<SceneContext>("SceneContext", new[] { typeof(RadarView) }, typeof(RadarInstaller));

            // The scene assertions come only after one frame has run.
            FrameLoop.RunFrame();

            Assert.Same(scene.Container, ProjectContext.SceneContainer);
            Assert.NotNull(scene.Container.Get<Radar>());
            // Bindings from the scene installer stay in the child container; the project container
            // cannot see them.
            Assert.Null(ProjectContext.ProjectContainer.Get(typeof(Radar)));
            RadarView view = scene.GetComponent<RadarView>();
            Assert.Same(scene.Container.Get<Radar>(), view.Radar);
            // ScoreBoard is resolved through the parent, the project container.
            Assert.Same(ProjectContext.ProjectContainer.Get<ScoreBoard>(), view.ScoreBoard);
        }

        [Fact]
        public void GameObjectContextInjectsItsComponentsFromItsOwnContainer()
        {
            RegisterProjectContext(typeof(ProjectInstaller));

            GameObjectContext context = BuildContext<GameObjectContext>("Actor", new[] { typeof(RadarView) }, typeof(RadarInstaller));

            RadarView view = context.GetComponent<RadarView>();
            Assert.NotNull(view.Radar);
            Assert.Same(ProjectContext.ProjectContainer.Get<ScoreBoard>(), view.ScoreBoard);
            Assert.Null(ProjectContext.ProjectContainer.Get(typeof(Radar)));
        }

        [Fact]
        public void DelayInstallerBindsIntoTheSceneAndDelayInjects()
        {
            RegisterProjectContext(typeof(ProjectInstaller));
            var minimap = new Minimap();
            // The Minimap is bound in the project container, yet the scene's DelayInstaller fills
            // its Radar and runs DelayedInitialize.
            ProjectContext.ProjectContainer.Bind<Minimap>().AsSingle(minimap);

            SceneContext scene = BuildContext<SceneContext>("SceneContext", Type.EmptyTypes, typeof(MinimapInstaller));
            FrameLoop.RunFrame();

            Assert.Same(scene.GetComponent<MinimapInstaller>().Radar, minimap.Radar);
            Assert.True(minimap.Ready);
        }

        [Fact]
        public void CoroutineInstallerBindsTheStarterThatRunsRoutinesOnTheFrameLoop()
        {
            GameObject template;
            using (FrameLoop.PrefabScope())
            {
                template = new GameObject("Coroutines");
                var starter = template.AddComponent<CoroutineStarter>();
                var installer = template.AddComponent<CoroutineInstaller>();
                // Wired before Instantiate, so the copy's installer points at the copy's own
                // starter, which is what the Same check expects.
                EngineState.SetField(installer, "_starter", starter);
            }
            var live = UnityEngine.Object.Instantiate(template);
            var container = new Container();
            live.GetComponent<CoroutineInstaller>().InstallBindings(container);
            ICoroutine coroutines = container.Get<ICoroutine>();
            Assert.Same(live.GetComponent<CoroutineStarter>(), coroutines);

            int steps = 0;
            IEnumerator Routine()
            {
                steps++;
                yield return null;
                steps++;
                yield return "done";
            }
            // Starting runs the routine up to its first yield at once, so steps is 1 before any
            // frame.
            SYBEVANCoroutine<string> routine = coroutines.SYBEVANStartCoroutine<string>(Routine());

            Assert.Equal(1, steps);
            // One frame resumes it. The last yielded "done" becomes Value and the routine stops
            // running.
            FrameLoop.RunFrame();
            Assert.Equal(2, steps);
            Assert.Equal("done", routine.Value);
            Assert.False(routine.IsRunning);
        }
    }
}
