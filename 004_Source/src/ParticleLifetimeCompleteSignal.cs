/*
 * Signal type whose payload is a ParticleAttractor.ParticleType value; it adds no members of its
 * own.
 */
using SYBEVAN.DependencyInjection.Signals;

public class ParticleLifetimeCompleteSignal : Signal<ParticleAttractor.ParticleType>
{
}
