// Stand-in for Unity's SpriteAtlas (the engine is not served by any registry): holds its packed sprites and finds them by name.
namespace UnityEngine.U2D
{
	public class SpriteAtlas : Object
	{
		[SerializeField] private Sprite[] m_PackedSprites = new Sprite[0];

		public SpriteAtlas()
		{
		}

		public SpriteAtlas(params Sprite[] sprites)
		{
			m_PackedSprites = sprites;
		}

		public int spriteCount => m_PackedSprites.Length;

		public int GetSprites(Sprite[] sprites)
		{
			int count = System.Math.Min(sprites.Length, m_PackedSprites.Length);
			System.Array.Copy(m_PackedSprites, sprites, count);
			return count;
		}

		public Sprite GetSprite(string name)
		{
			for (int i = 0; i < m_PackedSprites.Length; i++)
			{
				Sprite sprite = m_PackedSprites[i];
				if (sprite != null && sprite.name == name)
				{
					return sprite;
				}
			}

			return null;
		}
	}
}
