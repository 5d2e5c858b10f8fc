// Stand-in for Unity's Screen (the engine is not served by any registry): a window of a size the host sets (1920x1080 unless told); SetResolution changes it.

namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 1920;

		public static int height { get; private set; } = 1080;

		public static Rect safeArea => new Rect(0f, 0f, width, height);

		public static Resolution[] resolutions => new[] { new Resolution { width = width, height = height, refreshRate = 60 } };

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}
}
