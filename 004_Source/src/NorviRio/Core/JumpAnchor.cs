namespace NorviRio.Core
{
	/// <summary>
	/// A jump pad: Angle in degrees (0 launches straight up), Force the launch speed.
	/// </summary>
	public class JumpAnchor : SceneAnchor
	{
		public float Angle;
		public float Force = 10f;
	}
}
