// Stand-in for Unity's Light (the engine is not served by any registry): holds its type, colour, range and intensity; lights nothing.

namespace UnityEngine
{
	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;

		public Color color { get; set; } = Color.white;

		public float range { get; set; } = 10f;

		public float intensity { get; set; } = 1f;
	}
}
