using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a player uses a loadout. This can be the local player (you), enemy players, or allies.
	/// </summary>
	public class LoadoutUsedSignal : Signal<BasePlayerController, int>
	{
		// BasePlayerController basePlayer, int index
		public LoadoutUsedSignal() : base() { }
	}
}
