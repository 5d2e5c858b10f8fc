using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a spree ends.
	/// </summary>
	public sealed class SpreeEndedSignal : Signal<BasePlayerController, BasePlayerController>
	{
		// BasePlayerController endedBy, BasePlayerController spreeBreaker 
		public SpreeEndedSignal() : base() { }
	}
}
