// Stand-in for Unity's CanvasScaler (the engine is not served by any registry): holds its scaling values.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class CanvasScaler : UIBehaviour
	{
		[SerializeField] private float m_MatchWidthOrHeight;

		public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
	}
}
