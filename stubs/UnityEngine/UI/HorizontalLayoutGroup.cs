// Stand-in for Unity's HorizontalLayoutGroup (the engine is not served by any registry): a layout component; nothing is laid out.
namespace UnityEngine.UI
{
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}
}
