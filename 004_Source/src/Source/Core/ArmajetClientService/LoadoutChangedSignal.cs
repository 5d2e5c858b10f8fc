using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a losdout of one of the players changes. Includes the local player (you).
	/// </summary>
	public sealed class LoadoutChangedSignal : Signal<int, LoadoutInfo[]>
	{
		// int playerGUID, LoadoutInfo[] loadoutInfos
		public LoadoutChangedSignal() : base() { }
	}
}
