/*
 * InstallBindings is empty, so this installer adds no bindings to the container.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;

namespace Source.Game.Installers
{
  public sealed class MeshCombinerInstaller : MonoInstaller
  {
    public override void InstallBindings(IContainer container)
    {
    }
  }
}
