namespace NorviRio.Core
{
	/// <summary>
	/// Teams a player or object can belong to
	/// </summary>
	[System.Flags]
	public enum GameTeam : byte
	{
		/// <summary>
		/// These are flags that combine with OR, e.g. Team1 | Team3 = 5. All sets all eight bits,
		/// including four with no team name.
		/// </summary>
		None = 0,
		Team1 = 1,
		Team2 = 2,
		Team3 = 4,
		Team4 = 8,
		All = 255,
	}
}
