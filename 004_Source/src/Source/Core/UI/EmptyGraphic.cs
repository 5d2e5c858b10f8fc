/*
 * A UI Graphic that draws nothing: every mesh rebuild clears the vertex helper, leaving an empty
 * mesh.
 */
using UnityEngine.UI;

namespace Source.Core.UI
{
	public class EmptyGraphic : Graphic
	{
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}
}
