// Stand-in for Unity's Handheld (the engine is not served by any registry): no device motor here, it counts the pulses asked for.
namespace UnityEngine
{
	public static class Handheld
	{
		public static int VibrationCount { get; private set; }

		public static void Vibrate() => VibrationCount++;
	}
}
