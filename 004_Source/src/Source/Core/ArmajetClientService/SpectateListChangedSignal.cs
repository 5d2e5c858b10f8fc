using System.Collections.Generic;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a player is able to spectate or stop being able to spectate.
	/// </summary>
	public class SpectateListChangedSignal : Signal<List<string>>
	{
		/// <summary>
		/// The list holds the names currently available to spectate.
		/// </summary>
		public SpectateListChangedSignal() : base() { }
	}
}
