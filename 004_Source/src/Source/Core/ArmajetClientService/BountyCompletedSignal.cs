using SYBEVAN.DependencyInjection.Signals;
using Source.Game.Objects.Pawns.Client;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a player completes a bounty, allowing the game speakers to make an announcement.
	/// </summary>
	public class BountyCompletedSignal : Signal<PawnFacade>
	{
		/// <summary>
		/// Carries the pawn of the player who completed the bounty.
		/// </summary>
		public BountyCompletedSignal() : base() { }
	}
}
