// Stand-in for the Unity UI Extensions' UILineRenderer (not served by any registry): holds its points; nothing is drawn.
namespace UnityEngine.UI.Extensions
{
	public class UILineRenderer : MaskableGraphic
	{
		[SerializeField] public Vector2[] m_points = new Vector2[0];
	}
}
