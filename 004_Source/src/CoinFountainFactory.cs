/*
 * Sets up a pooled factory for particle attractors and uses it to start coin fountains. The
 * installer binds the lifetime-complete signal and one shared factory built from a serialized
 * prefab. StartNewCoinFountain takes an attractor from the factory, attaches any callbacks it was
 * given, reparents it and resets its scale, and only then starts emission toward the destination.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

public class CoinFactoryInstaller : MonoInstaller
{
    [SerializeField] private ParticleAttractor _particleAttractorPrefab;
    
    public override void InstallBindings(IContainer container)
    {
        container.BindSelf<ParticleLifetimeCompleteSignal>();

        // The factory is built from the inspector-assigned prefab with an initial size of 5, not
        // the constructor's default of 10.
        container.Bind<CoinFountainFactory>().AsSingle<CoinFountainFactory>().WithArguments(_particleAttractorPrefab, 5);
    }
}

public class CoinFountainFactory : MonoFactory<ParticleAttractor>
{
    public CoinFountainFactory(ParticleAttractor prefab, int initialSize = 10) : base(prefab, initialSize) { }

    public ParticleAttractor StartNewCoinFountain (Transform parent, Vector3 sourcePos, Vector3 destPosition, int emissionRate, ParticleAttractor.ParticleType particleType, InitialParticleDeath onInitialParticleDeath = null, ParticleAttractorComplete onParticleAttractorComplete = null)
    {
        ParticleAttractor newCoinFountain = Spawn();
        
        if(onInitialParticleDeath != null)
        {
            newCoinFountain.InitialParticleDeathEvent += onInitialParticleDeath;
        }
        
        if (onParticleAttractorComplete != null)
        {
            newCoinFountain.ParticleAttractorCompleteEvent += onParticleAttractorComplete;
        }
        
        Transform newTransform = newCoinFountain.transform;
        newTransform.SetParent(parent);
        // SetParent keeps the world scale by default and adjusts localScale to do so. Setting
        // localScale back to one makes the fountain take on the new parent's scale.
        newTransform.localScale = Vector3.one;
        
        newCoinFountain.StartCoinFountain(sourcePos, destPosition,emissionRate, particleType);
        return newCoinFountain;
    }
}
