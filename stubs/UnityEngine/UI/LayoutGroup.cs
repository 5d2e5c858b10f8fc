// Stand-in for Unity's LayoutGroup (the engine is not served by any registry): a layout component; nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
	}
}
