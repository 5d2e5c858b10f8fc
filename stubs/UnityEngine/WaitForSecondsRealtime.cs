// Stand-in for Unity's WaitForSecondsRealtime (the engine is not served by any registry): waits for unscaled seconds.
namespace UnityEngine
{
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private float _waitUntil = -1f;

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
		}

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (_waitUntil < 0f) _waitUntil = Time.realtimeSinceStartup + waitTime;
				bool wait = Time.realtimeSinceStartup < _waitUntil;
				if (!wait) _waitUntil = -1f;
				return wait;
			}
		}
	}
}
