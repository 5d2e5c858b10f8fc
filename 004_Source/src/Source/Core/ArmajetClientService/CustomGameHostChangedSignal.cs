using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the custom game room loses it's host.
	/// </summary>
	public class CustomGameHostChangedSignal : Signal<int> 
	{ }
}
