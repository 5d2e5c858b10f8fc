namespace NorviRio.Core
{
	/// <summary>
	/// A map and mode that players can vote to play next.
	/// </summary>
	public struct MapVoteCandidate
	{
		public int MapID;
		public int ModeID;
	}
}
