namespace NorviRio.Core
{
	/// <summary>
	/// Tells a character that it picked up the bomb.
	/// </summary>
	public struct GrabBombMessage
	{
	}
}
