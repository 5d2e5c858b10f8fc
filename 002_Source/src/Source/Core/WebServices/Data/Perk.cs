/*
 * Perk record filled from JSON by Newtonsoft.Json. Each property's JsonProperty attribute maps a
 * snake_case key onto it. The class derives from BaseAssetData and has no logic of its own.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data
{
	[Serializable]
	public sealed class Perk : BaseAssetData
	{
		/// <summary>
		/// CategoryID, RarityID and LevelID are bare integers. Nothing here resolves them to
		/// objects, and a missing key leaves 0.
		/// </summary>
		[JsonProperty("category_id")]
		public int CategoryID
		{
			get;
			set;
		}

		[JsonProperty("name")]
		public string Name
		{
			get;
			set;
		}

		[JsonProperty("asset")]
		public string Asset
		{
			get;
			set;
		}

		[JsonProperty("duration_time")]
		public int DurationTime
		{
			get;
			set;
		}

		[JsonProperty("xp_charge")]
		public int XPCharge
		{
			get;
			set;
		}

		[JsonProperty("rarity_id")]
		public int RarityID
		{
			get;
			set;
		}

		[JsonProperty("level_id")]
		public int LevelID
		{
			get;
			set;
		}

		[JsonProperty("is_mystery")]
		public bool IsMystery
		{
			get;
			set;
		}

		[JsonProperty("is_visible")]
		public bool IsVisible
		{
			get;
			set;
		}

		[JsonProperty("in_packs")]
		public bool InPacks
		{
			get;
			set;
		}

		[JsonProperty("blueprints_needed")]
		public int BlueprintsNeeded
		{
			get;
			set;
		}
	}
}
