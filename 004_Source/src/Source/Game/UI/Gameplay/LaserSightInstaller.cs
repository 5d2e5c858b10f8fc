/*
 * Registers LaserSight with the dependency container, backed by the prefab assigned in the
 * inspector, so other code can have it supplied by the container.
 */
using Source.Game.UI.Gameplay.Player;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.Gameplay
{
    public sealed class LaserSightInstaller : MonoInstaller
    {
        [SerializeField] private LaserSight _laserSightPrefab;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<LaserSight>().AsPrefab<LaserSight>(_laserSightPrefab, false);
        }
    }
}
