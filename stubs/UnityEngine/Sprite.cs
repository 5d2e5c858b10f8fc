// Stand-in for Unity's Sprite (the engine is not served by any registry): a region of a texture.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		private Sprite()
		{
		}

		public Texture2D texture { get; private set; }

		public Rect textureRect { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0u, SpriteMeshType.Tight);

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
		{
			return new Sprite
			{
				texture = texture,
				textureRect = rect,
				name = texture != null ? texture.name : string.Empty,
			};
		}
	}
}
