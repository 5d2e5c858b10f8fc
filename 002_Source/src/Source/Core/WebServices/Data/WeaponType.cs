using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Source.Core.WebServices.Data
{
	/// <summary>
	/// Used to describe a type of weapon and organizes weapons by type
	/// </summary>
	[Serializable]
	public sealed class WeaponType : BaseAssetData
	{
		/// <summary>
		/// Mapping of weapon types to weapon speed goal levels
		/// </summary>
		[JsonIgnore]
		public Dictionary<int, WeaponGoal> WeaponGoals;

		/// <summary>
		/// JSON key category_id maps to Category, not CategoryID, unlike Perk.
		/// </summary>
		[JsonProperty("category_id")]
		public int Category { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("is_primary")]
		public bool IsPrimary { get; set; }

		[JsonProperty("level_id")]
		public int LevelID { get; set; }

		[JsonProperty("stance_id")]
		public int StanceID { get; set; }

		/// <summary>
		/// Costs come as one unparsed string.
		/// </summary>
		[JsonProperty("blueprint_costs")]
		public string BlueprintCosts { get; set; }

		[JsonProperty("blueprints_needed")]
		public int BlueprintsNeeded { get; set; }

		[JsonProperty("stat_damage")]
		public float StatDamage { get; set; }

		[JsonProperty("stat_range")]
		public float StatRange { get; set; }

		[JsonProperty("stat_firerate")]
		public float StatFireRate { get; set; }

		[JsonProperty("stat_accuracy")]
		public float StatAccuracy { get; set; }

		[JsonProperty("stat_mobility")]
		public float StatMobility { get; set; }

		[JsonProperty("challenge_id")]
		public int ChallengeID { get; set; }

		/// <summary>
		/// Default construtor for this class
		/// </summary>
		public WeaponType()
		{
			// Created empty here because the field is JsonIgnore and deserialization never fills
			// it; this keeps it non-null until goals are added.
			WeaponGoals = new Dictionary<int, WeaponGoal>();
		}
	}
}
