/*
 * Room tuning record deserialized by Newtonsoft.Json. Apart from Name, every property is a float,
 * so JSON integers and decimals both load. The values fall into groups: run, fly, jump, dodge and
 * jet movement; fuel and health regeneration; spawn and max amounts for fuel, health and shield;
 * perk charge; invincibility after spawning; player and pickup sizes; force scales; gravity; zoom;
 * and gold and XP rewards. No value is validated, clamped or derived here. A key that is absent
 * from the JSON leaves its property at 0.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data
{
	[Serializable]
	public sealed class RoomConfig : BaseData
	{
		[JsonProperty("name")]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Run and fly each come as a force, a max speed and a max multiplier, while jet has only a
		/// force and a max speed. This class does not relate these values to each other.
		/// </summary>
		[JsonProperty("run_force")]
		public float RunForce
		{
			get;
			set;
		}

		[JsonProperty("run_max_speed")]
		public float RunMaxSpeed
		{
			get;
			set;
		}

		[JsonProperty("run_max_multiplier")]
		public float RunMaxMultiplier
		{
			get;
			set;
		}

		[JsonProperty("fly_force")]
		public float FlyForce
		{
			get;
			set;
		}

		[JsonProperty("fly_max_speed")]
		public float FlyMaxSpeed
		{
			get;
			set;
		}

		[JsonProperty("fly_max_multiplier")]
		public float FlyMaxMultiplier
		{
			get;
			set;
		}

		[JsonProperty("jump_force")]
		public float JumpForce
		{
			get;
			set;
		}

		[JsonProperty("dodge_force")]
		public float DodgeForce
		{
			get;
			set;
		}

		[JsonProperty("dodge_interval")]
		public float DodgeInterval
		{
			get;
			set;
		}

		[JsonProperty("jet_force")]
		public float JetForce
		{
			get;
			set;
		}

		[JsonProperty("jet_max_speed")]
		public float JetMaxSpeed
		{
			get;
			set;
		}

		/// <summary>
		/// Fuel and health follow the same pattern of regen delay, regen amount, spawn and max.
		/// Nothing here keeps a spawn value at or below its max.
		/// </summary>
		[JsonProperty("fuel_regen_delay")]
		public float FuelRegenDelay
		{
			get;
			set;
		}

		[JsonProperty("fuel_regen_amount")]
		public float FuelRegenAmount
		{
			get;
			set;
		}

		[JsonProperty("fuel_use_amount")]
		public float FuelUseAmount
		{
			get;
			set;
		}

		[JsonProperty("fuel_spawn")]
		public float FuelSpawn
		{
			get;
			set;
		}

		[JsonProperty("fuel_max")]
		public float FuelMax
		{
			get;
			set;
		}

		[JsonProperty("health_regen_delay")]
		public float HealthRegenDelay
		{
			get;
			set;
		}

		[JsonProperty("health_regen_amount")]
		public float HealthRegenAmount
		{
			get;
			set;
		}

		[JsonProperty("health_spawn")]
		public float HealthSpawn
		{
			get;
			set;
		}

		[JsonProperty("health_max")]
		public float HealthMax
		{
			get;
			set;
		}

		[JsonProperty("shield_spawn")]
		public float ShieldSpawn
		{
			get;
			set;
		}

		[JsonProperty("shield_max")]
		public float ShieldMax
		{
			get;
			set;
		}

		/// <summary>
		/// The perk charge amount, multiplier and cap are stored independently. No charging
		/// arithmetic happens in this class.
		/// </summary>
		[JsonProperty("perk_charge_amount")]
		public float PerkChargeAmount
		{
			get;
			set;
		}

		[JsonProperty("perk_charge_multiplier")]
		public float PerkChargeMultiplier
		{
			get;
			set;
		}

		[JsonProperty("perk_charge_max")]
		public float PerkChargeMax
		{
			get;
			set;
		}

		[JsonProperty("spawn_invincibility")]
		public float SpawnInvincibility
		{
			get;
			set;
		}

		[JsonProperty("player_size")]
		public float PlayerSize
		{
			get;
			set;
		}

		[JsonProperty("pickup_size")]
		public float PickUpSize
		{
			get;
			set;
		}

		[JsonProperty("player_force_scale")]
		public float PlayerForceScale
		{
			get;
			set;
		}

		[JsonProperty("weapon_force_scale")]
		public float WeaponForceScale
		{
			get;
			set;
		}

		[JsonProperty("gravity")]
		public float Gravity
		{
			get;
			set;
		}

		[JsonProperty("zoom")]
		public float Zoom
		{
			get;
			set;
		}

		/// <summary>
		/// The gold and XP rewards are floats, so any rounding to whole amounts is left to whatever
		/// reads them.
		/// </summary>
		[JsonProperty("gold_kill")]
		public float GoldKill
		{
			get;
			set;
		}

		[JsonProperty("gold_win")]
		public float GoldWin
		{
			get;
			set;
		}

		[JsonProperty("gold_tie")]
		public float GoldTie
		{
			get;
			set;
		}

		[JsonProperty("gold_loss")]
		public float GoldLoss
		{
			get;
			set;
		}

		[JsonProperty("xp_base")]
		public float XPBase
		{
			get;
			set;
		}
	}
}
