// Stand-in for Unity's LayoutElement (the engine is not served by any registry): holds its size values.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] private float m_MinHeight = -1f;

		public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
	}
}
