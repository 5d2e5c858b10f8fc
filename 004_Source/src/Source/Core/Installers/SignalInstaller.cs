/*
 * Binds the menu-button-pressed and frame-rate-changed signal types to themselves in the
 * dependency container, so other classes can have them injected.
 */
using Source.Game.InputDevices;
using Source.Core.GenericSignals;

using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;

namespace Source.Core.Installers
{
  public sealed class SignalInstaller : MonoInstaller
  {
    public override void InstallBindings(IContainer container)
    {
      container.BindSelf<MenuButtonPressedSignal>();
      container.BindSelf<FrameRateChangedSignal>();
    }
  }
}
