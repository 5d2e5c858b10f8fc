/// <summary>
/// Event for signifying the end of an emitter's lifetime
/// </summary>
public delegate void ParticleAttractorComplete(ParticleAttractor attractor);
