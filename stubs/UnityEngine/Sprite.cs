// Stand-in for Unity's Sprite (the engine is not served by any registry): a region of a texture with its pivot and scale.

namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		private Sprite()
		{
		}

		public Texture2D texture { get; private set; }

		public Rect rect { get; private set; }

		public Rect textureRect => rect;

		public Vector2 pivot { get; private set; }

		public float pixelsPerUnit { get; private set; }

		public Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f),
			new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0u, SpriteMeshType.Tight);

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0u, SpriteMeshType.Tight);

		/// <summary>
		/// The pivot is given relative to the rect (0..1) and kept in pixels, as the engine does.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
		{
			return new Sprite
			{
				texture = texture,
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				pixelsPerUnit = pixelsPerUnit,
				name = texture != null ? texture.name : string.Empty,
			};
		}
	}
}
