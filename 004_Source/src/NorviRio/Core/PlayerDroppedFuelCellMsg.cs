namespace NorviRio.Core
{
	/// <summary>
	/// Tells the game mode that a player of a team dropped the fuel cells it carried.
	/// </summary>
	public struct PlayerDroppedFuelCellMsg
	{
		public GameTeam Team;
		public int Count;
	}
}
