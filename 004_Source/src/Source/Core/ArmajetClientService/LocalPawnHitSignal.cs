using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when an enemy projectile hits the client's pawn (you)
	/// </summary>
	public class LocalPawnHitSignal : Signal<Vector2D, Vector2D, Vector2D>
	{
		// Vector2D position, Vector2D difference, Vector2D direction
		public LocalPawnHitSignal() : base() { }
	}
}
