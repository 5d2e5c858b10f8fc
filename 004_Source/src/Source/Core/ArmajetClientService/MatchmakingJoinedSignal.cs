using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the backend has accepted the client into a matchmaking search.
	/// </summary>
	public class MatchmakingJoinedSignal : Signal
	{
		public MatchmakingJoinedSignal() : base() { }
	}
}
