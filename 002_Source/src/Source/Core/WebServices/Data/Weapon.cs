using Newtonsoft.Json;
using SYBEVAN.WebServices.Data;
using System;

namespace Source.Core.WebServices.Data
{
	/// <summary>
	/// Weapon read from JSON. WeaponType is JsonIgnore and stays null until it is assigned by code
	/// outside deserialization.
	/// </summary>
	[Serializable]
	public class Weapon : BaseAssetData
	{
		/// <summary>
		/// Weapon Name
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// WeaponTypeID
		/// </summary>
		[JsonProperty("weapon_type_id")]
		public int WeaponTypeID { get; set; }

		/// <summary>
		/// Retrieves WeaponType this weapon belongs to
		/// </summary>
		[JsonIgnore]
		public WeaponType WeaponType { get; set; }

		/// <summary>
		/// ChildWeaponID
		/// </summary>
		[JsonProperty("child_weapon_id")]
		public int ChildWeaponID { get; set; }

		/// <summary>
		/// Level
		/// </summary>
		[JsonProperty("level")]
		public int Level { get; set; }

		/// <summary>
		/// RarityID
		/// </summary>
		[JsonProperty("rarity_id")]
		public int RarityID { get; set; }

		/// <summary>
		/// Weight
		/// </summary>
		[JsonProperty("weight")]
		public float Weight { get; set; }

		/// <summary>
		/// Ammo
		/// </summary>
		[JsonProperty("ammo")]
		public int Ammo { get; set; }

		/// <summary>
		/// Damage
		/// </summary>
		[JsonProperty("damage")]
		public int Damage { get; set; }

		/// <summary>
		/// DamageRadius
		/// </summary>
		[JsonProperty("damage_radius")]
		public float DamageRadius { get; set; }

		/// <summary>
		/// ProjectileSize
		/// </summary>
		[JsonProperty("projectile_size")]
		public float ProjectileSize { get; set; }

		/// <summary>
		/// Force
		/// </summary>
		[JsonProperty("force")]
		public float Force { get; set; }

		/// <summary>
		/// ForceBase
		/// </summary>
		[JsonProperty("force_base")]
		public float ForceBase { get; set; }

		/// <summary>
		/// ForceGravity
		/// </summary>
		[JsonProperty("force_gravity")]
		public float ForceGravity { get; set; }

		/// <summary>
		/// ForceAcceleration
		/// </summary>
		[JsonProperty("force_acceleration")]
		public float ForceAcceleration { get; set; }

		/// <summary>
		/// ForceRotation
		/// </summary>
		[JsonProperty("force_rotation")]
		public float ForceRotation { get; set; }

		/// <summary>
		/// ForceBounce
		/// </summary>
		[JsonProperty("force_bounce")]
		public float ForceBounce { get; set; }

		/// <summary>
		/// ForceCurve
		/// </summary>
		[JsonProperty("force_curve")]
		public float ForceCurve { get; set; }

		/// <summary>
		/// ShootAmount
		/// </summary>
		[JsonProperty("shoot_amount")]
		public int ShootAmount { get; set; }

		/// <summary>
		/// ShootDelay
		/// </summary>
		[JsonProperty("shoot_delay")]
		public float ShootDelay { get; set; }

		/// <summary>
		/// ShootCharge
		/// </summary>
		[JsonProperty("shoot_charge")]
		public float ShootCharge { get; set; }

		/// <summary>
		/// ShootRelease
		/// </summary>
		[JsonProperty("shoot_release")]
		public float ShootRelease { get; set; }

		/// <summary>
		/// ShootCooldownDelay
		/// </summary>
		[JsonProperty("shoot_cooldown_delay")]
		public float ShootCooldownDelay { get; set; }

		/// <summary>
		/// ShootInterval
		/// </summary>
		[JsonProperty("shoot_interval")]
		public float ShootInterval { get; set; }

		/// <summary>
		/// ShootCooldown
		/// </summary>
		[JsonProperty("shoot_cooldown")]
		public float ShootCooldown { get; set; }

		/// <summary>
		/// ShootInaccuracy
		/// </summary>
		[JsonProperty("shoot_inaccuracy")]
		public float ShootInaccuracy { get; set; }

		/// <summary>
		/// ShootSway
		/// </summary>
		[JsonProperty("shoot_sway")]
		public float ShootSway { get; set; }

		/// <summary>
		/// ShootKnockback
		/// </summary>
		[JsonProperty("shoot_knockback")]
		public float ShootKnockback { get; set; }

		/// <summary>
		/// HitKnockback
		/// </summary>
		[JsonProperty("hit_knockback")]
		public float HitKnockback { get; set; }

		/// <summary>
		/// ExplodeTime
		/// </summary>
		[JsonProperty("explode_time")]
		public float ExplodeTime { get; set; }

		/// <summary>
		/// StickExplodeTime
		/// </summary>
		[JsonProperty("sticky_explode_time")]
		public float StickExplodeTime { get; set; }

		/// <summary>
		/// CanHeadshot
		/// </summary>
		[JsonProperty("can_headshot")]
		public bool CanHeadshot { get; set; }

		/// <summary>
		/// CanTeleport
		/// </summary>
		[JsonProperty("can_teleport")]
		public bool CanTeleport { get; set; }

		/// <summary>
		/// CanGib
		/// </summary>
		[JsonProperty("can_gib")]
		public bool CanGib { get; set; }

		/// <summary>
		/// IsExploding
		/// </summary>
		[JsonProperty("is_exploding")]
		public bool IsExploding { get; set; }

		/// <summary>
		/// IsSticky
		/// </summary>
		[JsonProperty("is_sticky")]
		public bool IsSticky { get; set; }

		/// <summary>
		/// IsIncendiary
		/// </summary>
		[JsonProperty("is_incendiary")]
		public bool IsIncendiary { get; set; }

		/// <summary>
		/// IsStun
		/// </summary>
		[JsonProperty("is_stun")]
		public bool IsStun { get; set; }

		/// <summary>
		/// IsPenetrating
		/// </summary>
		[JsonProperty("is_penetrating")]
		public bool IsPenetrating { get; set; }

		/// <summary>
		/// IsFragmenting
		/// </summary>
		[JsonProperty("is_fragmenting")]
		public bool IsFragmenting { get; set; }

		/// <summary>
		/// IsMystery
		/// </summary>
		[JsonProperty("is_mystery")]
		public bool IsMystery { get; set; }

		/// <summary>
		/// IsVisible
		/// </summary>
		[JsonProperty("is_visible")]
		public bool IsVisible { get; set; }

		/// <summary>
		/// Recoil
		/// </summary>
		[JsonProperty("recoil")]
		public float Recoil { get; set; }

		/// <summary>
		/// IsEquippable
		/// </summary>
		[JsonProperty("is_equippable")]
		public bool IsEquippable { get; set; }

		/// <summary>
		/// IsClipping
		/// </summary>
		[JsonProperty("is_clipping")]
		public bool IsClipping { get; set; }

		/// <summary>
		/// BurstAmount
		/// </summary>
		[JsonProperty("burst_amount")]
		public int BurstAmount { get; set; }

		/// <summary>
		/// BurstInterval
		/// </summary>
		[JsonProperty("burst_interval")]
		public float BurstInterval { get; set; }

		/// <summary>
		/// InPacks
		/// </summary>
		[JsonProperty("in_packs")]
		public bool InPacks { get; set; }

		/// <summary>
		/// Damage percentage as a delta
		/// </summary>
		[JsonProperty("damage_mod_delta")]
		public float DamageModDelta { get; set; }

		/// <summary>
		/// Range percentage as a delta
		/// </summary>
		[JsonProperty("range_mod_delta")]
		public float RangeModDelta { get; set; }

		/// <summary>
		/// FireRate percentage as a delta
		/// </summary>
		[JsonProperty("firerate_mod_delta")]
		public float FireRateModDelta { get; set; }

		/// <summary>
		/// Accuracy percentage as a delta
		/// </summary>
		[JsonProperty("accuracy_mod_delta")]
		public float AccuracyModDelta { get; set; }

		/// <summary>
		/// Mobility percentage as a delta
		/// </summary>
		[JsonProperty("mobility_mod_delta")]
		public float MobilityModDelta { get; set; }

		/// <summary>
		/// Creates an empty Weapon
		/// </summary>
		public Weapon()
		{
			// ID starts at -1 so a Weapon built without data differs from a real entry; JSON
			// deserialization overwrites it when the payload has an id.
			ID = -1;
		}
	}
}
