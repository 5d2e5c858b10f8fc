namespace NorviRio.Core
{
	/// <summary>
	/// Tells the game mode that a player of a team picked up a fuel cell.
	/// </summary>
	public struct PlayerGrabbedFuelCellMsg
	{
		public GameTeam Team;
	}
}
