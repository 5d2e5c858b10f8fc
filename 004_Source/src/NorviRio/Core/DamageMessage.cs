/*
 * Value type bundling one damage event: amount, heat, stun factor, gib permission, the instigating
 * player, projectile, weapon data and push force.
 */
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
	public struct DamageMessage
	{
		public int Damage;
		public float Heat;
		public float StunFactor;
		public BasePlayerController Instigator;
		public ProjectileEntity Projectile;
		public Source.Core.WebServices.Data.Weapon WeaponInfo;
		public bool CanGib;
		public Vector2D ForcePush;

		public DamageMessage(int damage, float stunFactor, bool canGib, BasePlayerController instigator, ProjectileEntity projectile, Source.Core.WebServices.Data.Weapon weapon, Vector2D forcePush)
		{
			Damage = damage;
			StunFactor = stunFactor;
			// A struct constructor must assign every field, so Heat gets zero when no heat is
			// passed.
			Heat = 0f;
			CanGib = canGib;
			Instigator = instigator;
			Projectile = projectile;
			WeaponInfo = weapon;
			ForcePush = forcePush;
		}

		/// <summary>
		/// Chains to the shorter constructor, which sets Heat to zero, then overwrites Heat with
		/// the given value.
		/// </summary>
		public DamageMessage(int damage, float stunFactor, float heat, bool canGib, BasePlayerController instigator, ProjectileEntity projectile, Source.Core.WebServices.Data.Weapon weapon, Vector2D forcePush) : this(damage, stunFactor, canGib, instigator, projectile, weapon, forcePush)
		{
			Heat = heat;
		}
	}
}
