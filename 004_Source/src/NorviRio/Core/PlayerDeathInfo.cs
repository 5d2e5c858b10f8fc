using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
	/// <summary>
	/// Who died, who killed them (null for a death without a killer) and with what.
	/// </summary>
	public struct PlayerDeathInfo
	{
		public BasePlayerController Victim;
		public BasePlayerController Instigator;
		public ProjectileEntity Projectile;
		public Weapon WeaponInfo;
	}
}
