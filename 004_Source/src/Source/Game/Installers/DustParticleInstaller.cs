/*
 * Builds a dust particle factory from the serialized prefab with an initial size of 6 and binds
 * that exact instance, so DustParticleFactory resolves to it.
 */
using Source.Game.VisualEffects;
using Source.Game.Factories;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.Installers
{
    public sealed class DustParticleInstaller : MonoInstaller
    {
        [SerializeField]
        private DustParticle _dustParticlePrefab;

        public override void InstallBindings(SYBEVAN.DependencyInjection.Containers.IContainer container)
        {
            DustParticleFactory factory = new DustParticleFactory(_dustParticlePrefab, 6);
            container.Bind<DustParticleFactory>().AsSingle(factory);
        }
    }
}
