using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that's fired when the client receives stats from the server after a round.
	/// </summary>
	public sealed class RoundStatsReceivedSignal : Signal<RoundEndStats> { }
}
