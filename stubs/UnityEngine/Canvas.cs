// Stand-in for Unity's Canvas (the engine is not served by any registry): holds its render values; nothing is drawn.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

		public Camera worldCamera { get; set; }

		public int sortingOrder { get; set; }

		public int sortingLayerID { get; set; }

		public static void ForceUpdateCanvases()
		{
		}
	}
}
