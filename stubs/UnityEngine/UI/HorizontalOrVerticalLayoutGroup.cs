// Stand-in for Unity's HorizontalOrVerticalLayoutGroup (the engine is not served by any registry): a layout component; nothing is laid out.
namespace UnityEngine.UI
{
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}
}
