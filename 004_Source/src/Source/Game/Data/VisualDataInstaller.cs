/*
 * Binds IVisualDataService to a single VisualDataService, marked NonLazy so it is built eagerly
 * rather than on first resolve.
 */
using UnityEngine;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;

namespace Source.Game.Data
{
    public class VisualDataInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            container.Bind<IVisualDataService>().AsSingle<VisualDataService>().NonLazy();
        }
    }
}
