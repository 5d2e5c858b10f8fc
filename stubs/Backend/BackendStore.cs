// Stand-in for the game's web backend (not rebuilt here): the in-memory store of players, clans, rooms and login codes it answers from.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
	public sealed class BackendStore
	{
		private readonly object _lock = new object();
		private int _nextUserID = 1000;
		private int _nextClanID = 1;
		private int _nextServerID = 1;
		/// <summary>The store bundle category whose bundles the dynamic store offers, and the slots it shows.</summary>
		private const int DynamicStoreCategoryID = 3;
		private const int DynamicStoreSlotCount = 5;

		public object Lock => _lock;
		public Dictionary<int, BackendUser> Users { get; } = new Dictionary<int, BackendUser>();
		public Dictionary<int, JObject> Clans { get; } = new Dictionary<int, JObject>();
		public Dictionary<int, JObject> Rooms { get; } = new Dictionary<int, JObject>();
		public Dictionary<int, string> Servers { get; } = new Dictionary<int, string>();

		/// <summary>Login codes sent to each ID (in place of the e-mail the real backend sends).</summary>
		public Dictionary<string, string> PendingCodes { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public BackendUser FindByDevice(string deviceID) => Users.Values.FirstOrDefault(u => u.DeviceID == deviceID && u.MidatorID == null);

		public BackendUser FindByMidator(string midatorID) => Users.Values.FirstOrDefault(u => string.Equals(u.MidatorID, midatorID, StringComparison.OrdinalIgnoreCase));

		public BackendUser Authenticate(JToken auth)
		{
			if (auth == null || auth.Type != JTokenType.Object) return null;
			int userID = auth.Value<int?>("user_id") ?? -1;
			string token = auth.Value<string>("user_token");
			return Users.TryGetValue(userID, out BackendUser user) && user.Token == token ? user : null;
		}

		public BackendUser FindByJWT(string jwt) => Users.Values.FirstOrDefault(u => u.JWT == jwt);

		/// <summary>
		/// A new player with the starting loadouts: the first weapons, avatar and perk of the static data, its first badge and
		/// jet and its avatar's base skin (its first of rarity 0) owned and equipped, a row per weapon type and per challenge, its directives, and store slots of its dynamic-category bundles.
		/// </summary>
		public BackendUser CreateUser(string deviceID, string midatorID, JObject staticData)
		{
			int userID = _nextUserID++;
			JArray weapons = staticData?["weapons"] as JArray ?? new JArray();
			JArray avatars = staticData?["avatars"] as JArray ?? new JArray();
			JArray perks = staticData?["perks"] as JArray ?? new JArray();
			int firstWeapon = weapons.Count > 0 ? (int)weapons[0]["id"] : 0;
			int secondWeapon = weapons.Count > 1 ? (int)weapons[1]["id"] : firstWeapon;
			int avatarID = avatars.Count > 0 ? (int)avatars[0]["id"] : 0;
			int perkID = perks.Count > 0 ? (int)perks[0]["id"] : 0;
			JArray directives = staticData?["directives"] as JArray ?? new JArray();
			JArray badges = staticData?["badges"] as JArray ?? new JArray();
			JArray jets = staticData?["jets"] as JArray ?? new JArray();
			var baseSkins = (staticData?["avatarskins"] as JArray ?? new JArray()).Where(s => s.Value<int>("avatar_id") == avatarID && s.Value<int>("rarity_id") == 0).Take(1).ToList();
			JArray weaponTypes = staticData?["weapontypes"] as JArray ?? new JArray();
			var dynamicBundles = (staticData?["storebundles"] as JArray ?? new JArray()).Where(b => b.Value<int>("category_id") == DynamicStoreCategoryID).ToList();

			var profile = new JObject
			{
				["user_id"] = userID, ["clan_id"] = 0, ["alias"] = "Player" + userID, ["level_id"] = 1, ["xp"] = 0,
				["valor"] = 0, ["gold"] = 500, ["paragon"] = 0, ["badge_id"] = badges.Count > 0 ? badges[0]["id"] : 0, ["avatar_id"] = avatarID,
				["avatar_skin_id"] = baseSkins.Count > 0 ? baseSkins[0]["id"] : 0, ["jet_id"] = jets.Count > 0 ? jets[0]["id"] : 0, ["perk_id"] = perkID, ["total_games"] = 0, ["total_wins"] = 0,
				["total_losses"] = 0, ["total_kills"] = 0, ["total_deaths"] = 0, ["total_score"] = 0, ["need_new_alias"] = false,
				["is_admin"] = false, ["region"] = "NA"
			};
			var loadouts = new JArray();
			for (int i = 1; i <= 3; i++)
			{
				loadouts.Add(new JObject { ["id"] = i, ["name"] = "Loadout " + i, ["primary_id"] = firstWeapon, ["secondary_id"] = secondWeapon });
			}
			var data = new JObject
			{
				["profile"] = profile,
				["avatars"] = new JArray(avatars.Select(a => new JObject { ["id"] = a["id"], ["is_owned"] = true })),
				["weapons"] = new JArray(weapons.Where(w => w.Value<bool?>("is_equippable") != false).Select(w => new JObject { ["id"] = w["id"], ["amount"] = 1, ["weapon_kills"] = 0 })),
				["perks"] = new JArray(perks.Select(p => new JObject { ["id"] = p["id"], ["is_owned"] = true, ["blueprints_collected"] = 0 })),
				["loadouts"] = loadouts,
				// The three bounty slots a player always has, empty until a round wins a box.
				["bounty_slots"] = new JArray(Enumerable.Range(1, 3).Select(i => new JObject { ["slot_id"] = i, ["is_full"] = false, ["is_unlocking"] = false, ["pack_id"] = 0, ["ready_by"] = 0 })),
				["badges"] = new JArray(badges.Take(1).Select(b => new JObject { ["id"] = b["id"], ["is_owned"] = true })),
				// A row per challenge of the static data, at level 0.
				["challenges"] = new JArray((staticData?["challenges"] as JArray ?? new JArray()).Select(c => new JObject { ["id"] = c["id"], ["progress_amount"] = 0, ["current_level"] = 0, ["last_level_collected"] = 0 })),
				// The directives of the static data, each new and active at its first tier.
				["directives"] = new JArray(directives.Select(d => new JObject { ["id"] = d["id"], ["difficulty"] = 1, ["completed"] = false, ["is_collected"] = false, ["progress_amount"] = 0, ["is_active"] = true })),
				// The dynamic store's slots, each offering the item of a dynamic-category bundle, the bundles in turn.
				["store_slots"] = new JArray(Enumerable.Range(0, dynamicBundles.Count > 0 ? DynamicStoreSlotCount : 0).Select(i =>
				{
					JToken bundle = dynamicBundles[i % dynamicBundles.Count], item = bundle["items"][0];
					return new JObject { ["id"] = i + 1, ["is_purchased"] = false, ["bundle_id"] = bundle["id"], ["item_id"] = item["item_id"], ["item_type"] = item["item_type_id"], ["item_amount"] = item["amount"] };
				})),
				["medals"] = new JArray(), ["friends"] = new JArray(),
				["weapon_types"] = new JArray(weaponTypes.Select(t => new JObject { ["id"] = t["id"], ["level_id"] = 1, ["xp"] = 0, ["blueprints_collected"] = 0 })),
				["friend_presence"] = new JArray(), ["friends_clans"] = new JArray(), ["clan_member_presence"] = new JArray(),
				["inbox"] = new JArray(), ["pending_redemptions"] = new JArray(),
				["jets"] = new JArray(jets.Take(1).Select(j => new JObject { ["id"] = j["id"], ["is_owned"] = true })),
				["avatar_skins"] = new JArray(baseSkins.Select(s => new JObject { ["id"] = s["id"], ["is_owned"] = true })),
				// The alerts the client marks as seen, none yet.
				["preferences"] = new JObject { ["alerts"] = new JObject() }
			};
			var user = new BackendUser
			{
				UserID = userID, Token = Guid.NewGuid().ToString("N"), JWT = Guid.NewGuid().ToString("N"),
				DeviceID = deviceID, MidatorID = midatorID, Data = data
			};
			Users[userID] = user;
			return user;
		}

		public JObject CreateClan(JObject clanData, BackendUser leader)
		{
			int clanID = _nextClanID++;
			var clan = (JObject)clanData.DeepClone();
			clan["clan_id"] = clanID;
			clan["members"] = new JArray(leader.UserID);
			Clans[clanID] = clan;
			return clan;
		}

		public int RegisterServer(string address)
		{
			int serverID = _nextServerID++;
			Servers[serverID] = address;
			return serverID;
		}
	}
}
