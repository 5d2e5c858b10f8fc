/*
 * Binds the damage-number pieces: a pre-built pool factory of 10 instances, the show/hide signal,
 * and DamageNumberService as a singleton. The service is created eagerly through NonLazy and is
 * given the hit-confirm audio event as an extra argument.
 */
using Source.Core.Audio;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;


namespace Source.Game.UI.Gameplay.DamageNumbers
{
    public sealed class DamageNumberInstaller : MonoInstaller
    {
        private const int PoolSize = 10;

        [SerializeField]
        private DamageNumber _damageNumberPrefab;

        [SerializeField]
        private AudioEvent _hitConfirm;

        public override void InstallBindings(IContainer container)
        {
            DamageNumberFactory factory = new DamageNumberFactory(_damageNumberPrefab, PoolSize);
            container.BindSelf<ShowDamageNumberSignal>();
            container.Bind<DamageNumberFactory>().AsSingle<DamageNumberFactory>(factory);
            container.Bind<DamageNumberService>().AsSingle<DamageNumberService>().WithArguments(_hitConfirm).NonLazy();
        }
    }
}
