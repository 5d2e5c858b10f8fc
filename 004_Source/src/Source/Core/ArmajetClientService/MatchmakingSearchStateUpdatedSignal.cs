using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a matchmaking search starts (true) or ends (false).
	/// </summary>
	public class MatchmakingSearchStateUpdatedSignal : Signal<bool>
	{
		// bool searching
		public MatchmakingSearchStateUpdatedSignal() : base() { }
	}
}
