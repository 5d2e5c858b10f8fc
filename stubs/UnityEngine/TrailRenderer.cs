// Stand-in for Unity's TrailRenderer (the engine is not served by any registry): holds its colours and widths; draws nothing.

namespace UnityEngine
{
	public class TrailRenderer : Renderer
	{
		public Color startColor { get; set; } = Color.white;

		public Color endColor { get; set; } = Color.white;

		public float startWidth { get; set; } = 1f;

		public float endWidth { get; set; } = 1f;

		public void Clear()
		{
		}
	}
}
