using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the server sends the current vote count of each candidate.
	/// </summary>
	public class MapVotesUpdatedSignal : Signal<int[]>
	{
		// int[] votes
		public MapVotesUpdatedSignal() : base() { }
	}
}
