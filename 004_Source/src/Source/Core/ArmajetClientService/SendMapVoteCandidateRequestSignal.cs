using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client asks the server for the maps to vote on.
	/// </summary>
	public class SendMapVoteCandidateRequestSignal : Signal
	{
		public SendMapVoteCandidateRequestSignal() : base() { }
	}
}
