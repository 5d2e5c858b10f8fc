// Stand-in for Unity's GUIUtility (the engine is not served by any registry): the clipboard text, held in memory.
namespace UnityEngine
{
	public static class GUIUtility
	{
		public static string systemCopyBuffer { get; set; } = string.Empty;
	}
}
