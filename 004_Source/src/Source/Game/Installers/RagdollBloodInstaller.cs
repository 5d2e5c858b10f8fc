/*
 * Binds one RagdollBloodFactory in the container, built with the serialized ragdoll blood prefab
 * and the number 20 as constructor arguments.
 */
using UnityEngine;

using Source.Game.Factories;
using Source.Game.Objects;

using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;

namespace Source.Game.Installers
{
  public sealed class RagdollBloodInstaller : MonoInstaller
  {
    [SerializeField] private RagdollBlood _ragDollBloodPrefab = null;

    public override void InstallBindings(IContainer container)
    {
      container.Bind<RagdollBloodFactory>().AsSingle<RagdollBloodFactory>().WithArguments(_ragDollBloodPrefab, 20);
    }
  }
}
