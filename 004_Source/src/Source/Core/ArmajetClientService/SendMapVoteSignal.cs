using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the local player votes for one of the map vote candidates.
	/// </summary>
	public class SendMapVoteSignal : Signal<int>
	{
		// int voteIndex
		public SendMapVoteSignal() : base() { }
	}
}
