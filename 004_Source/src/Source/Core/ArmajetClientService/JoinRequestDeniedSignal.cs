using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Server;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client player sends a join request to the server and is rejected.
	/// </summary>
	public class JoinRequestDeniedSignal : Signal<JoinGameStatus>
	{
		/// <summary>
		/// Carries the status explaining why the join was refused.
		/// </summary>
		public JoinRequestDeniedSignal() : base() { }
	}
}
