using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a spree begins.
	/// </summary>
	public sealed class SpreeStartedSignal : Signal<BasePlayerController, int>
	{
		// BasePlayerController spreeStarter, int kills 
		public SpreeStartedSignal() : base() { }
	}
}
