/*
 * InstallBindings binds nothing; instead, Start passes the serialized arena to DelayInstallInject
 * with IArena and ICameraController as type arguments.
 */
using UnityEngine;

using Source.Game.Arenas;
using Source.Game.Cameras;

using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;

namespace Source.Game.Installers
{
  public sealed class ArenaInstaller : DelayInstaller
  {
    [SerializeField] private Arena _arena = null;

    public override void InstallBindings(IContainer container)
    {
    }

    private void Start()
    {
      DelayInstallInject<IArena, ICameraController>(_arena);
    }
  }
}
