// Stand-in for Unity's ParticleSystemRenderer (the engine is not served by any registry): a renderer of a particle system; draws nothing.

namespace UnityEngine
{
	public class ParticleSystemRenderer : Renderer
	{
	}
}
