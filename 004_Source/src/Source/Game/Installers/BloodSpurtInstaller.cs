/*
 * Binds one BloodSpurtFactory, given the serialized blood squib prefab and the number 10 as
 * arguments, and one BloodSquibService, marked NonLazy, in the dependency container.
 */
using UnityEngine;

using Source.Game.Factories;
using Source.Game.VisualEffects;

using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;

namespace Source.Game.Installers
{
  public sealed class BloodSpurtInstaller : MonoInstaller
  {
    [SerializeField] private BloodSquib _bloodSquibPrefab = null;

    public override void InstallBindings(IContainer container)
    {
      container.Bind<BloodSpurtFactory>().AsSingle<BloodSpurtFactory>().WithArguments(_bloodSquibPrefab, 10);
      container.Bind<BloodSquibService>().AsSingle<BloodSquibService>().NonLazy();
    }
  }
}
