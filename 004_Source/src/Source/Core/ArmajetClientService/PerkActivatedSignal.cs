using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal fired when the perk is activated for the local player.
	/// </summary>
	public sealed class PerkActivatedSignal : Signal { }
}
