/*
 * Registers the five actor signal types with the dependency container, each bound to its own type,
 * so the objects built under an actor installer can inject them.
 */
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.Objects
{
    public abstract class ActorFacadeInstaller : MonoInstaller
    {
        public override void InstallBindings(SYBEVAN.DependencyInjection.Containers.IContainer container)
        {
            container.BindSelf<ActorAngleChangedSignal>();
            container.BindSelf<ActorInclineChangedSignal>();
            
            container.BindSelf<ActorSpawnedSignal>();
            container.BindSelf<ActorDiedSignal>();
            container.BindSelf<ActorCurrentVelocitySignal>();
        }
    }
}
