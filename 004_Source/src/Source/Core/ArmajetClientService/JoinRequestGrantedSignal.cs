using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when server grants the client player a join request.
	/// </summary>
	public sealed class JoinRequestGrantedSignal : Signal<int>
	{
		/// <summary>
		/// The argument is an integer supplied by the server on a granted join.
		/// </summary>
		public JoinRequestGrantedSignal() : base() { }
	}
}
