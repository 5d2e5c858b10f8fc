using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a damgage event is received from the server through DamageNotfiyMessage.
	/// </summary>
	public class PawnDamagedSignal : Signal<BasePlayerController, BasePlayerController, DamageInfo>
	{
		// BasePlayerController shooter, BasePlayerController victim, DamageInfo info
		public PawnDamagedSignal() : base() { }
	}
}
