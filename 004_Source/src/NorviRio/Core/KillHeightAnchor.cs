namespace NorviRio.Core
{
	/// <summary>
	/// Anything below this anchor's height dies; only Position.Y is read.
	/// </summary>
	public class KillHeightAnchor : SceneAnchor
	{
	}
}
