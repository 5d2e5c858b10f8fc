// Stand-in for Unity's StencilOp (the engine is not served by any registry): the stencil operations, with the engine's numbers.

namespace UnityEngine.Rendering
{
	public enum StencilOp
	{
		Keep = 0,
		Zero = 1,
		Replace = 2,
		IncrementSaturate = 3,
		DecrementSaturate = 4,
		Invert = 5,
		IncrementWrap = 6,
		DecrementWrap = 7,
	}
}
