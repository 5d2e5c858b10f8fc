/*
 * Installs no bindings; on Start it calls DelayInject for UIRootController and
 * SettingsControlsView.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;

namespace Source.Game.UI.Menus.Settings
{
  public sealed class SettingsUIInstaller : DelayInstaller
  {
    public override void InstallBindings(IContainer container)
    {
    }

    public void Start()
    {
      DelayInject<UIRootController, SettingsControlsView>();
    }
  }
}
