/*
 * Binds dependencies for the robot facade object; InstallBindings only defers to the base
 * ActorFacadeInstaller, so robots get exactly the generic actor facade bindings.
 */
using Source.Game.Objects.Robots.View;
using SYBEVAN.DependencyInjection.Containers;
using Source.Game.Objects.Pawns.Client;
using UnityEngine;
using SYBEVAN.DependencyInjection;

namespace Source.Game.Objects.Robots.Client
{
    /// <summary>
    /// Robot facade installer.
    /// </summary>
    public sealed class RobotFacadeInstaller : ActorFacadeInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            base.InstallBindings(container);
        }
    }
}
