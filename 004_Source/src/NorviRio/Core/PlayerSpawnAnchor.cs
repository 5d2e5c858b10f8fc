namespace NorviRio.Core
{
	/// <summary>
	/// Where a player may spawn; All lets every team use it.
	/// </summary>
	public class PlayerSpawnAnchor : SceneAnchor
	{
		public GameTeam Team = GameTeam.All;
	}
}
