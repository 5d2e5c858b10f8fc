/*
 * Binds the gameplay-scene-visible signal type to itself in the container, so it can be injected
 * elsewhere.
 */
using Source.Game.Signals;

using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;

namespace Source.Game.Installers
{
  public class GameplaySceneSignalInstaller : MonoInstaller
  {
    public override void InstallBindings(IContainer container)
    {
      container.BindSelf<GameplaySceneVisibleSignal>();
    }
  }
}
