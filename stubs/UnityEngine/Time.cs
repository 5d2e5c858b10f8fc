// Stand-in for Unity's Time (the engine is not served by any registry): the clock that the frame loop advances.
using System.Diagnostics;

namespace UnityEngine
{
	/// <summary>
	/// A clock set through internal members; smoothDeltaTime here is the raw frame delta,
	/// unsmoothed unlike Unity's, and timeAsDouble only widens the float time.
	/// </summary>
	public static class Time
	{
		private static readonly Stopwatch _realtime = Stopwatch.StartNew();

		internal static float _deltaTime;
		internal static float _unscaledDeltaTime;
		internal static bool _inFixedTimeStep;

		public static float time { get; internal set; }

		public static float deltaTime => _inFixedTimeStep ? fixedDeltaTime : _deltaTime;

		public static float unscaledTime { get; internal set; }

		public static float unscaledDeltaTime => _unscaledDeltaTime;

		public static float smoothDeltaTime => _deltaTime;

		public static float fixedTime { get; internal set; }

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float fixedUnscaledDeltaTime => fixedDeltaTime;

		public static float maximumDeltaTime { get; set; } = 0.3333333f;

		public static float timeScale { get; set; } = 1f;

		public static int frameCount { get; internal set; }

		public static float timeSinceLevelLoad => time - FrameLoop.LevelLoadTime;

		public static bool inFixedTimeStep => _inFixedTimeStep;

		public static float realtimeSinceStartup => (float)_realtime.Elapsed.TotalSeconds;

		public static double timeAsDouble => time;

		internal static void Reset()
		{
			time = 0f;
			unscaledTime = 0f;
			fixedTime = 0f;
			_deltaTime = 0f;
			_unscaledDeltaTime = 0f;
			_inFixedTimeStep = false;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
