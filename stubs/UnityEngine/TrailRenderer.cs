// Stand-in for Unity's TrailRenderer (the engine is not served by any registry): holds its colours, time and whether it emits; draws nothing.

namespace UnityEngine
{
	public class TrailRenderer : Renderer
	{
		public Color startColor { get; set; } = Color.white;

		public Color endColor { get; set; } = Color.white;

		public float startWidth { get; set; } = 1f;

		public float endWidth { get; set; } = 1f;

		public float time { get; set; } = 5f;

		public bool emitting { get; set; } = true;

		public void Clear()
		{
		}
	}
}
