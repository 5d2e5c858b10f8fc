using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a kill damgage event is received from the server through DamageNotfiyMessage.
	/// </summary>
	public class PawnKilledSignal : Signal<BasePlayerController, BasePlayerController, KillInfo>
	{
		// BasePlayerController shooter, BasePlayerController victim, KillInfo info
		public PawnKilledSignal() : base() { }
	}
}
