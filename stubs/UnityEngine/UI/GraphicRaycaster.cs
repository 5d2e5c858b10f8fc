// Stand-in for Unity's GraphicRaycaster (the engine is not served by any registry): nothing is drawn here, so no graphic is hit.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GraphicRaycaster : BaseRaycaster
	{
		public override Camera eventCamera => null;

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
		}
	}
}
