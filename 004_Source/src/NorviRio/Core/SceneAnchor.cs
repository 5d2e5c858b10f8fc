namespace NorviRio.Core
{
	/// <summary>
	/// A named point of an arena scene. Modes find anchors by type or by tag.
	/// </summary>
	public class SceneAnchor
	{
		public Vector2D Position;
		public string Name = string.Empty;
		public string Tag = string.Empty;
	}
}
