using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client queues a join request to a team.
	/// </summary>
	public class RequestJoinSignal : Signal<GameTeam> 
	{
		/// <summary>
		/// The team argument is the team the client asks to join.
		/// </summary>
		public RequestJoinSignal() : base() { }
	}
}
