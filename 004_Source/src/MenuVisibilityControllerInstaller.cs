/*
 * Registers MenuVisibilityController with the dependency container as one shared instance, so
 * every injection receives the same controller.
 */
using Source.Game.Menus;

using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;

public class MenuVisibilityControllerInstaller : MonoInstaller
{
  public override void InstallBindings(IContainer container)
  {
    container.Bind<MenuVisibilityController>().AsSingle<MenuVisibilityController>();
  }
}
