// Stand-in for Unity's Touch (the engine is not served by any registry): one finger on the screen.

namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId { get; set; }

		public Vector2 position { get; set; }

		public TouchPhase phase { get; set; }
	}
}
