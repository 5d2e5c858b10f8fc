/*
 * Binds SBIDLoginController in the container as a single shared instance, marked NonLazy.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;

public class SBIDLoginControllerInstaller : MonoInstaller
{
    public override void InstallBindings(IContainer container)
    {
        container.Bind<SBIDLoginController>().AsSingle<SBIDLoginController>().NonLazy();
    }
}
