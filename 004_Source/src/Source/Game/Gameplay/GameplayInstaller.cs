/*
 * Binds PickupService as one shared instance, created eagerly, so its signal subscriptions exist
 * without anyone requesting it.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;

using UnityEngine;


namespace Source.Game.Gameplay
{
    public sealed class GameplayInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            container.Bind<PickupService>().AsSingle<PickupService>().NonLazy();
        }
    }
}
