using SYBEVAN.DependencyInjection.Signals;
using Source.Game.Objects.Players.Client;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a player is created. The player can be the locally controlled player, enemy player, or friendly player.
	/// </summary>
	public class PlayerCreatedSignal : Signal<PlayerFacade> { }
}
