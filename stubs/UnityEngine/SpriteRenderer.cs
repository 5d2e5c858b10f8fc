// Stand-in for Unity's SpriteRenderer (the engine is not served by any registry): holds the sprite, tint and flips it would draw.

namespace UnityEngine
{
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }

		public Color color { get; set; } = Color.white;

		public bool flipX { get; set; }

		public Vector2 size { get; set; }
	}
}
