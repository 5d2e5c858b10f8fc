using SYBEVAN.DependencyInjection.Signals;
using Source.Game.Objects.Pawns.Client;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a bounty becomes available for one of the players (you, an enemy, or an ally).
	/// </summary>
	public class BountyAvailableSignal : Signal<PawnFacade, int, double, int>
	{
		// Pawn playerPawn, int playerGUID, double countdown, int slot
		public BountyAvailableSignal() : base() { }
	}
}
