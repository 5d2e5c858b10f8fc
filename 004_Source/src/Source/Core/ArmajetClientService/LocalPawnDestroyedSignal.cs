using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client's controllable (LocalClientPlayerCharacter) pawn is destroyed.
	/// </summary>
	public class LocalPawnDestroyedSignal : Signal { }
}
