/*
 * Builds one PawnSpawnController and one SpawnPodFactory, made from the serialized spawn pod
 * prefab and the number 5. These already-created objects are then registered as the container's
 * single IPawnSpawnController and SpawnPodFactory.
 */
using UnityEngine;

using Source.Game.VisualEffects;
using Source.Game.Factories;

using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;

namespace Source.Game.Installers
{
  public sealed class SpawnControllerInstaller : MonoInstaller
  {
    [SerializeField] private SpawnPod _spawnPodPrefab = null;

    public override void InstallBindings(IContainer container)
    {
      SpawnPodFactory spawnPodFactory = new(_spawnPodPrefab, 5);
      IPawnSpawnController spawnController = new PawnSpawnController();

      container.Bind<IPawnSpawnController>().AsSingle<IPawnSpawnController>(spawnController);
      container.Bind<SpawnPodFactory>().AsSingle<SpawnPodFactory>(spawnPodFactory);
    }
  }
}
