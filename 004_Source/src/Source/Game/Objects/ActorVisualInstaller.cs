/*
 * Binds IActorAnimator to a single instance of the concrete animator type T, built with the
 * Animator set in the inspector and created at install time because of NonLazy.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.Objects
{
    public abstract class ActorVisualInstaller<T> : MonoInstaller where T : class, IActorAnimator
    {
        [SerializeField] protected Animator _animator;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<IActorAnimator>()
                .AsSingle<T>()
                .WithArguments(_animator)
                .NonLazy();
        }
    }
}
