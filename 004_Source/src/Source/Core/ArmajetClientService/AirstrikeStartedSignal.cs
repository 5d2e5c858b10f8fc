/*
 * Signal raised with the BasePlayerController tied to an airstrike start.
 */
using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	public class AirstrikeStartedSignal : Signal<BasePlayerController> { }
}
