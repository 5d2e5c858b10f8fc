namespace NorviRio.Core
{
	/// <summary>
	/// Schedule a game command, but it is not executed immediately.  The
	/// Game class executes all scheduled commands at offset from the start of the round.
	/// </summary>
	public delegate void ExecuteCommandHandler(string command);
}
