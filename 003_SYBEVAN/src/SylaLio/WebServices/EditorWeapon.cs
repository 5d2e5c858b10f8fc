/*
 * Serializable weapon record that Newtonsoft maps to snake_case JSON keys through JsonProperty,
 * with public fields that Unity also shows in the Inspector. Range and TextArea only shape
 * Inspector controls, so deserialized values are not clamped.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace SylaLio.WebServices
{
	[Serializable]
	public sealed class EditorWeapon
	{
		[JsonProperty("is_enabled")]
		public bool _isEnabled;

		[JsonProperty("game_version")]
		public int _gameVersion;

		[JsonProperty("id")]
		public int _id;

		[JsonProperty("name")]
		public string _name;

		/// <summary>
		/// TextArea gives the description a multi-line box in the Inspector.
		/// </summary>
		[TextArea]
		[JsonProperty("description")]
		public string _description;

		[JsonProperty("child_weapon_id")]
		public int _childWeaponID;

		[JsonProperty("parent_weapon_id")]
		public int _parentWeaponID;

		[JsonProperty("level")]
		public int _level;

		[JsonProperty("rarity_id")]
		public int _rarityID;

		[JsonProperty("weight")]
		public int _weight;

		[JsonProperty("ammo")]
		public int _ammo;

		[JsonProperty("damage")]
		public int _damage;

		[JsonProperty("damage_radius")]
		public int _damageRadius;

		[JsonProperty("projectile_size")]
		[Range(0, 9.99f)]
		public float _projectileSize;

		[JsonProperty("force")]
		public int _force;

		[JsonProperty("force_base")]
		public int _forceBase;

		[JsonProperty("force_gravity")]
		public int _forceGravity;

		[JsonProperty("force_acceleration")]
		[Range(0, 9.99f)]
		public float _forceAcceleration;

		[JsonProperty("force_rotation")]
		[Range(0, 9.99f)]
		public float _forceRotation;

		[JsonProperty("force_bounce")]
		[Range(0, 9.99f)]
		public float _forceBounce;

		[JsonProperty("force_curve")]
		[Range(0, 9.99f)]
		public float _forceCurve;

		[JsonProperty("shoot_amount")]
		public int _shootAmount;

		[JsonProperty("shoot_delay")]
		public int _shootDelay;

		[JsonProperty("shoot_release")]
		public int _shootRelease;

		[JsonProperty("shoot_cooldown_delay")]
		public int _shootCooldownDelay;

		[JsonProperty("shoot_interval")]
		public int _shootInterval;

		[JsonProperty("shoot_cooldown")]
		public int _shootCoolDown;

		[JsonProperty("shoot_inaccuracy")]
		public int _shootInaccuracy;

		[JsonProperty("shoot_sway")]
		public int _shootSway;

		[JsonProperty("shoot_knockback")]
		public int _shootKnockback;

		[JsonProperty("hit_knockback")]
		public int _hitKnockback;

		[JsonProperty("explode_time")]
		public int _explodeTime;

		[JsonProperty("can_headshot")]
		public bool _canHeadshot;

		[JsonProperty("can_teleport")]
		public bool _canTeleport;

		[JsonProperty("can_gib")]
		public bool _canGib;

		[JsonProperty("can_aim")]
		public bool _canAim;

		[JsonProperty("is_exploding")]
		public bool _isExploding;

		[JsonProperty("is_sticky")]
		public bool _isSticky;

		[JsonProperty("is_incendiary")]
		public bool _isIncendiary;

		[JsonProperty("is_stun")]
		public bool _isStun;

		[JsonProperty("is_penetrating")]
		public bool _isPenetrating;

		[JsonProperty("is_fragmenting")]
		public bool _isFragmenting;

		[JsonProperty("is_mystery")]
		public bool _isMystery;

		[JsonProperty("is_visible")]
		public bool _isVisible;

		[JsonProperty("recoil")]
		[Range(0, 9.99f)]
		public float _recoil;

		[JsonProperty("is_equippable")]
		public bool _isEquippable;

		[JsonProperty("is_clipping")]
		public bool _isClipping;

		[JsonProperty("sticky_explode_time")]
		public int _stickExplodeTime;

		[JsonProperty("burst_amount")]
		public int _burstAmount;

		[JsonProperty("burst_interval")]
		public int _burstInterval;

		[JsonProperty("in_packs")]
		public bool _inPacks;

		/// <summary>
		/// Newtonsoft leaves a field alone when its key is missing, so this keeps -1 unless the
		/// JSON supplies weapon_type_id.
		/// </summary>
		[JsonProperty("weapon_type_id")]
		public int _weaponTypeID = -1;

		/// <summary>
		/// The five mod-delta fields get Inspector sliders from -1 to 1.
		/// </summary>
		[Range(-1, 1)]
		[JsonProperty("damage_mod_delta")]
		public float _damageModDelta;

		[Range(-1, 1)]
		[JsonProperty("range_mod_delta")]
		public float _rangeModDelta;

		[Range(-1, 1)]
		[JsonProperty("firerate_mod_delta")]
		public float _fireRateModDelta;

		[Range(-1, 1)]
		[JsonProperty("accuracy_mod_delta")]
		public float _accuracyModDelta;

		[Range(-1, 1)]
		[JsonProperty("mobility_mod_delta")]
		public float _mobilityModDelta;
	}
}
