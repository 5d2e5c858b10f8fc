/// <summary>
/// Event for signifying the end of an emitter being attached to a player aura's attractor effect
/// </summary>
public delegate void InitialParticleDeath(ParticleAttractor attractor);
