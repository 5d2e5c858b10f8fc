namespace NorviRio.Core
{
	/// <summary>
	/// Tells a character that it picked up a fuel cell.
	/// </summary>
	public struct GrabFuelCellMessage
	{
	}
}
