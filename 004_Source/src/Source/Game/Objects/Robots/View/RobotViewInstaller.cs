/*
 * Binds the robot view's dependencies on top of the base actor visual bindings with RobotAnimator.
 * It adds the robot weapon, the bones assigned in the inspector, and the Animator that RobotView
 * and RobotAnimator receive.
 */
using SYBEVAN.DependencyInjection.Containers;
using UnityEngine;
using Source.Game.Objects.Pawns.View;

namespace Source.Game.Objects.Robots.View
{
    /// <summary>
    /// Robot view installer.
    /// </summary>
    public class RobotViewInstaller : ActorVisualInstaller<RobotAnimator>
    {
        [SerializeField]
        private RobotBones _actorbones = null;

        public override void InstallBindings(IContainer container)
        {
            base.InstallBindings(container);
            container.Bind<IPawnWeapon>().AsSingle<RobotWeapon>();
            container.Bind<IPawnBones>().AsSingle<RobotBones>(_actorbones);
            container.Bind<Animator>().AsSingle<Animator>(_animator);
        }
    }
}
