// Stand-in for Unity's Image (the engine is not served by any registry): holds its sprite and fill values.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple,
			Sliced,
			Tiled,
			Filled
		}

		public enum FillMethod
		{
			Horizontal,
			Vertical,
			Radial90,
			Radial180,
			Radial360
		}

		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Type m_Type;
		[SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
		[SerializeField] private float m_FillAmount = 1f;

		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }

		public Type type { get => m_Type; set => m_Type = value; }

		public FillMethod fillMethod { get => m_FillMethod; set => m_FillMethod = value; }

		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
	}
}
