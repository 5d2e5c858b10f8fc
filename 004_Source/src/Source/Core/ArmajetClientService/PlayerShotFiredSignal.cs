/*
 * Signal raised with the PawnFacade tied to a fired shot.
 */
using SYBEVAN.DependencyInjection.Signals;
using Source.Game.Objects.Pawns.Client;

namespace Source.Core.ArmajetClientService
{
	public sealed class PlayerShotFiredSignal : Signal<PawnFacade> { }
}
