/*
 * Registers the serialized BaseProjectileTrail instance with the container as the single
 * IProjectileTrail binding, so resolving that interface yields this scene object.
 */
using SYBEVAN.DependencyInjection.Installers;
using Source.Game.Weapons.Trails;
using SYBEVAN.DependencyInjection.Containers;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Trajectory
{
    public sealed class ProjectileTrailInstaller : MonoInstaller
    {
        [SerializeField]
        BaseProjectileTrail _projectileTrail;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<IProjectileTrail>().AsSingle<BaseProjectileTrail>(_projectileTrail);
        }
    }
}
