using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the server confirms the client's request for a loadout change.
	/// </summary>
	public class LoadoutConfirmedSignal : Signal<int, bool>
	{
		// int index, bool used
		public LoadoutConfirmedSignal() : base() { }
	}
}
