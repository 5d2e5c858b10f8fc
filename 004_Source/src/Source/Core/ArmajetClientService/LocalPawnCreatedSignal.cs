using SYBEVAN.DependencyInjection.Signals;
using Source.Game.Objects.Pawns.Client;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client's ontrolable (LocalClientPlayerCharacter) pawn is created.
	/// </summary>
	public class LocalPawnCreatedSignal : Signal<PawnFacade> { }
}
