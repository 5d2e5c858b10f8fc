/*
 * InstallBindings binds nothing, so this installer adds no services to the container.
 */
using UnityEngine;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;

namespace Source.Game.Installers
{
    public sealed class OptimizerInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {

        }
    }
}
