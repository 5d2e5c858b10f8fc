/*
 * Binds SYBEVANScreenRect in the container as one shared instance, flagged NonLazy, so consumers
 * can have it injected.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

public class SYBEVANScreenRectInstaller : MonoInstaller
{
    public override void InstallBindings(IContainer container)
    {
        container.Bind<SYBEVANScreenRect>().AsSingle<SYBEVANScreenRect>().NonLazy();
    }
}
