using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the server changes the round for the client.
	/// </summary>
	public class RoundChangedSignal : Signal<int>
	{
		// int round
		public RoundChangedSignal() : base() { }
	}
}
