/*
 * Root object of one static data JSON payload. It gathers one list for each kind of catalog
 * record, such as avatars, badges, challenges, maps, perks, playlists, rarities, room configs,
 * store bundles, weapons, weapon types, goals, recipes and packs. It also carries CDN data, URLs,
 * a hash, a cached flag, stats and the client IP. No list is created up front, so a key missing
 * from the JSON leaves that property null. Cross-references between records are integer IDs, such
 * as a perk's category, a playlist's config or a weapon's type, and nothing in this class joins
 * them. After deserialization, each Weapon.WeaponType is still null and each
 * WeaponType.WeaponGoals dictionary is still empty, because both are marked JsonIgnore.
 */
using Newtonsoft.Json;
using SYBEVAN.WebServices.Data;
using System;
using System.Collections.Generic;

namespace Source.Core.WebServices.Data
{
	[Serializable]
	public sealed class StaticData
	{
		[JsonProperty("avatars")]
		public List<Avatar> Avatars
		{
			get;
			set;
		}

		[JsonProperty("avatarskins")]
		public List<AvatarSkinData> AvatarSkins
		{
			get;
			set;
		}

		[JsonProperty("avatartypes")]
		public List<AvatarTypeData> AvatarTypes
		{
			get;
			set;
		}

		[JsonProperty("jets")]
		public List<JetTrailData> JetTrails
		{
			get;
			set;
		}

		[JsonProperty("bots")]
		public List<BotData> Bots
		{
			get;
			set;
		}

		[JsonProperty("badges")]
		public List<Badge> Badges
		{
			get;
			set;
		}

		[JsonProperty("badgecategories")]
		public List<BadgeCategory> BadgeCategories
		{
			get;
			set;
		}

		[JsonProperty("challenges")]
		public List<Challenge> Challenges
		{
			get;
			set;
		}

		[JsonProperty("challengecategories")]
		public List<ChallengeCategory> ChallengeCategories
		{
			get;
			set;
		}

		/// <summary>
		/// Configs holds RoomConfig entries, which a Playlist can only name through its integer
		/// ConfigID.
		/// </summary>
		[JsonProperty("configs")]
		public List<RoomConfig> Configs
		{
			get;
			set;
		}

		[JsonProperty("directives")]
		public List<DirectiveData> Directives
		{
			get;
			set;
		}

		[JsonProperty("gamemodes")]
		public List<GameMode> GameModes
		{
			get;
			set;
		}

		[JsonProperty("levels")]
		public List<Level> Levels
		{
			get;
			set;
		}

		[JsonProperty("maps")]
		public List<Map> Maps
		{
			get;
			set;
		}

		[JsonProperty("medals")]
		public List<Medal> Medals
		{
			get;
			set;
		}

		[JsonProperty("medalcategories")]
		public List<MedalCategory> MedalCategories
		{
			get;
			set;
		}

		[JsonProperty("perks")]
		public List<Perk> Perks
		{
			get;
			set;
		}

		[JsonProperty("perkcategories")]
		public List<PerkCategory> PerkCategories
		{
			get;
			set;
		}

		[JsonProperty("playlists")]
		public List<Playlist> Playlists
		{
			get;
			set;
		}

		[JsonProperty("rarities")]
		public List<Rarity> Rarities
		{
			get;
			set;
		}

		[JsonProperty("storebundles")]
		public List<StoreBundleData> StoreBundles
		{
			get;
			set;
		}

		[JsonProperty("storebundlecategories")]
		public List<StoreBundleCategoryData> StoreBundleCategories
		{
			get;
			set;
		}

		[JsonProperty("weapons")]
		public List<Weapon> Weapons
		{
			get;
			set;
		}

		[JsonProperty("weapontypes")]
		public List<WeaponType> WeaponTypes
		{
			get;
			set;
		}

		[JsonProperty("weaponcategories")]
		public List<WeaponCategory> WeaponCategories
		{
			get;
			set;
		}

		/// <summary>
		/// WeaponGoal entries have no ID of their own. Each one links a weapon type and a level to
		/// the XP required, and this flat list is separate from the per-type dictionary.
		/// </summary>
		[JsonProperty("weapongoals")]
		public List<WeaponGoal> WeaponGoals
		{
			get;
			set;
		}

		[JsonProperty("weaponrecipes")]
		public List<WeaponRecipe> WeaponRecipes
		{
			get;
			set;
		}

		[JsonProperty("packs")]
		public List<Pack> Packs
		{
			get;
			set;
		}

		[JsonProperty("cdn")]
		public CDNData CDN
		{
			get;
			set;
		}

		[JsonProperty("cdn_url")]
		public string CDNURL
		{
			get;
			set;
		}

		[JsonProperty("store_url")]
		public string StoreURL
		{
			get;
			set;
		}

		/// <summary>
		/// Hash and Cached are stored exactly as sent. Nothing here compares the hash or sets the
		/// flag.
		/// </summary>
		[JsonProperty("hash")]
		public string Hash
		{
			get;
			set;
		}

		[JsonProperty("cached")]
		public bool Cached
		{
			get;
			set;
		}

		[JsonProperty("stats")]
		public StaticDataStats Stats
		{
			get;
			set;
		}

		/// <summary>
		/// ClientIP is kept as a raw string and is not parsed.
		/// </summary>
		[JsonProperty("client_ip")]
		public string ClientIP
		{
			get;
			set;
		}
	}

	/// <summary>
	/// StaticDataStats
	/// </summary>
	[Serializable]
	public class StaticDataStats
	{
		/// <summary>
		/// TotalArmoryItems
		/// </summary>
		[JsonProperty("total_armory_items")]
		public int TotalArmoryItems { get; set; }
	}
}
