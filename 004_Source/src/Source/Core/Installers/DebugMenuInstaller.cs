/*
 * Registers the debug tools with the injection container. The service is bound as a single
 * instance marked NonLazy. The view, FPS menu, overlay and traffic graph are bound from prefabs,
 * and a pool factory is bound for menu items. A concrete scripter subclass fills the DebugScripter
 * slot.
 */
using NorviRio.Unity.Debugging;
using Source.Core.Debugging;
using Source.Core.ThirdParty;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Core.Installers
{
    public sealed class DebugMenuInstaller : MonoInstaller
    {
        [SerializeField]
        private DebugView _view;

        [SerializeField]
        private FPSDebugMenu _fpsMenuPrefab;

        [SerializeField]
        private DebugMenuItem _debugMenuItem;

        [SerializeField]
        private Overlay _overlay;

        [SerializeField]
        private NetworkMonitorGraph _networkMonitorGraph;

        /// <summary>
        /// Explicit constructor
        /// </summary>
        public DebugMenuInstaller()
        { 
        }

        public override void InstallBindings(IContainer container)
        {
            // The factory is built here with a pool size of 10 and bound as a ready instance, so
            // every consumer of the binding receives this one object.
            var debugMenuItemFactory = new DebugMenuItemFactory(_debugMenuItem, 10);

            container.Bind<IDebugService>()
                .AsSingle<DebugService>()
                .NonLazy();

            container.Bind<IDebugView>()
                    .AsPrefab(_view, true);

            container.Bind<DebugMenuItemFactory>()
                    .AsSingle(debugMenuItemFactory);

            container.Bind<FPSDebugMenu>()
                .AsPrefab(_fpsMenuPrefab, true);

            // The bound scripter is a subclass whose tagged public methods become the menu
            // entries.
            container.Bind<DebugScripter>()
                .AsSingle<ArmajetDebugScripter>();

            container.Bind<Overlay>()
                .AsPrefab(_overlay, true);

            // The debug scripter toggles the traffic graph and reaches the device services.
            container.Bind<NetworkMonitorGraph>()
                .AsPrefab(_networkMonitorGraph, true);

            container.Bind<ThirdPartyServices>()
                .AsSingle<ThirdPartyServices>();
        }
    }
}
