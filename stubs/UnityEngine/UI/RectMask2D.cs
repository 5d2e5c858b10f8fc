// Stand-in for Unity's RectMask2D (the engine is not served by any registry): a clipping component; nothing is clipped.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class RectMask2D : UIBehaviour
	{
	}
}
