using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal fired whenever players pregame readiness statuses change.
	/// </summary>
	public class PlayerReadinessesChangedSignal : Signal { }
}
