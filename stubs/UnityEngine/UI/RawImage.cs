// Stand-in for Unity's RawImage (the engine is not served by any registry): holds its texture.
namespace UnityEngine.UI
{
	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;

		public Texture texture { get => m_Texture; set => m_Texture = value; }
	}
}
