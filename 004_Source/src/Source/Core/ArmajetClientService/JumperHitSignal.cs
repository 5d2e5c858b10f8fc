/*
 * Signal raised with a PawnFacade, a Unity Vector2 and a float, in that order.
 */
using UnityEngine;
using SYBEVAN.DependencyInjection.Signals;
using Source.Game.Objects.Pawns.Client;

namespace Source.Core.ArmajetClientService
{
	public sealed class JumperHitSignal : Signal<PawnFacade, Vector2, float>
	{
		public JumperHitSignal() : base() { }
	}
}
