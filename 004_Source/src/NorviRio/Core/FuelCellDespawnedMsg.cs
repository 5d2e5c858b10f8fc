namespace NorviRio.Core
{
	/// <summary>
	/// Tells the game mode that a fuel cell left the arena uncollected.
	/// </summary>
	public struct FuelCellDespawnedMsg
	{
	}
}
