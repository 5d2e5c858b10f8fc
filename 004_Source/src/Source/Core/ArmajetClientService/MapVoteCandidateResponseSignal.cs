using NorviRio.Core;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the server sends the maps and modes to vote on.
	/// </summary>
	public class MapVoteCandidateResponseSignal : Signal<MapVoteCandidate[]>
	{
		// MapVoteCandidate[] candidates
		public MapVoteCandidateResponseSignal() : base() { }
	}
}
