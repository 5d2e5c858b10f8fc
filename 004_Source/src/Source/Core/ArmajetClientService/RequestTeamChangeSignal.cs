using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client queues a request to change teams without respawning.
	/// </summary>
	public class RequestTeamChangeSignal : Signal<GameTeam>
	{
		/// <summary>
		/// Carries the team to move to without respawning.
		/// </summary>
		public RequestTeamChangeSignal() : base() { }
	}
}
