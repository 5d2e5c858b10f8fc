namespace NorviRio.Core
{
	/// <summary>
	/// This event is invoked when the fuel cell is spawned
	/// </summary>
	public delegate void FuelCellSpawnedEvent();
}
