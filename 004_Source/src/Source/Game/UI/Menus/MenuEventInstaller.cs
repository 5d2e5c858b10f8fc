/*
 * Binds MenuEventController as one shared instance, created eagerly so its signal handlers are
 * live without anything requesting it.
 */
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;

namespace Source.Game.UI.Menus
{
    public sealed class MenuEventInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            container.Bind<MenuEventController>().AsSingle<MenuEventController>().NonLazy();
        }
    }
}
