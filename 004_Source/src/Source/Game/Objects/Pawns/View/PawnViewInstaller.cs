/*
 * Registers bindings for a pawn's visuals on top of the base actor-visual installer: a weapon
 * implementation and the serialized bones component, which is supplied as the instance behind
 * IPawnBones.
 */
using SYBEVAN.DependencyInjection.Containers;
using Source.Game.Graphics;
using UnityEngine;

namespace Source.Game.Objects.Pawns.View
{
    public sealed class PawnViewInstaller : ActorVisualInstaller<PawnAnimator>
    {
        [SerializeField]
        private PawnBones   _actorbones;

        public override void InstallBindings(IContainer container)
        {
            base.InstallBindings(container);
            container.Bind<IPawnWeapon>().AsTransient<PawnWeapon>();
            container.Bind<IPawnBones>().AsSingle<PawnBones>(_actorbones);
            // One batch entry per pawn, shared by its view and its ragdoll.
            container.BindSelf<BatchInstanceInfo>();
        }
    }
}
