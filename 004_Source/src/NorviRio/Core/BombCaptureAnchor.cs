namespace NorviRio.Core
{
	/// <summary>
	/// A point where a carried bomb is captured.
	/// </summary>
	public class BombCaptureAnchor : SceneAnchor
	{
	}
}
