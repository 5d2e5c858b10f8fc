// Stand-in for Unity's QualitySettings (the engine is not served by any registry): holds the quality values set.

namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}
}
