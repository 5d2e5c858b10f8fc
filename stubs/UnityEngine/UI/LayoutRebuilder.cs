// Stand-in for Unity's LayoutRebuilder (the engine is not served by any registry): there is no layout pass here, so a rebuild does nothing.
namespace UnityEngine.UI
{
	public class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
		}
	}
}
