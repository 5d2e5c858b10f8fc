namespace NorviRio.Core.Pathfinding
{
	/// <summary>
	/// A nav waypoint either stands on the ground or hangs in the air (reached by flying).
	/// </summary>
	public enum NavWaypointType
	{
		Grounded,
		Flying
	}
}
