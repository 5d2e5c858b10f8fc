using Neon.Core.GameEngine;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
	/// <summary>
	/// A player's kill of a victim and the weapon it was made with.
	/// </summary>
	public struct PlayerKillInfo
	{
		public GameEntityReference<BasePlayerController> Victim;
		public Weapon Weapon;
	}
}
