// Stand-in for Unity's RawImage (the engine is not served by any registry): holds its texture.
namespace UnityEngine.UI
{
	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;
		[SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get => m_Texture; set => m_Texture = value; }

		public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
	}
}
