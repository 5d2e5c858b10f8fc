// Stand-in for Unity's VideoPlayer (the engine is not served by any registry): there is no video decoder here, so a started video ends at once and reports reaching its end.
namespace UnityEngine.Video
{
	public sealed class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		public event EventHandler loopPointReached;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = false;
			loopPointReached?.Invoke(this);
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}
}
