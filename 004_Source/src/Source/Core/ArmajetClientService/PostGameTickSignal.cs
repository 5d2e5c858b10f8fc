using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal fired after each FixedUpdate occurs.
	/// </summary>
	public sealed class PostGameTickSignal : Signal<float>
	{}
}
