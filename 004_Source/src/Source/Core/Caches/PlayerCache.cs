/*
 * Keeps the signed-in player's data and two lookups built from it: a weapon ID to amount map and,
 * per weapon type, counts of weapons by rarity. Assigning UserData rebuilds both lookups and saves
 * the data to the user settings, so it must happen before the other methods, which read the user
 * data directly. Server inventory updates arrive as dotted paths. ProcessInventoryUpdates writes
 * each path into the user data through Pathing, raises alerts and signals for new items, keeps the
 * amount map in step, and rebuilds the rarity counts at the end.
 */
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using System;
using System.Collections.Generic;
using System.Text;
using Source.Game.UI.Menus.Settings;

namespace Source.Core.Caches
{
	[Serializable]
	public sealed class PlayerCache : IPlayerCache, IDisposable
	{
		/// <summary>
		/// The path constants are compared with single segments of an update path that has been
		/// split on '.', so each holds one segment and no dots.
		/// </summary>
		private const string PlayerWeaponPath    = "weapons";
		private const string PlayerWeaponTypesPath = "weapon_types";
		private const string BlueprintsCollectedPath = "blueprints_collected";

		private const string AmountPath = "amount";

		private const string ProfilePath = "profile";
		private const string GoldPath    = "gold";
		private const string ParagonPath = "paragon";

		private const string PerkPath       = "perks";
		private const string AvatarPath = "avatars";
		private const string AvatarSkinPath = "avatar_skins";
		private const string JetPath = "jets";
		private const string IsOwnedPath = "is_owned";
		private const string BadgePath = "badges";

		private UserData _userData;
		private string   _userToken;
		private string _userJWT;
		/// <summary>
		/// Mirrors the Amount of each entry in the user data's weapon list, keyed by weapon ID, so
		/// ingredient checks need no scan of the array.
		/// </summary>
		private Dictionary<int, int> _weaponIngredients;
		/// <summary>
		/// Keyed by weapon type ID, with one entry per rarity found among the catalogue weapons of
		/// that type; built only by GatherWeaponTypeAmounts.
		/// </summary>
		private Dictionary<int, List<PlayerWeaponRarityData>> _playerWeaponTotals;

		[Inject] private WeaponUnlockedSignal WeaponUnlockedSignal { get; set; }
		[Inject] private PerkUnlockedSignal   PerkUnlockedSignal { get; set; }
		[Inject] private CurrencyUpdatedSignal CurrencyUpdatedSignal { get; set; }
		[Inject] private UserSettingsData     UserSettings { get; set; }
		[Inject] private AlertService AlertService { get; set; }

		private ISBMLog               Logger      { get; set; }
		private IDataService          DataService { get; set; }
		private Pathing               Pathing     { get; set; }

		public UserData UserData
		{
			get => _userData;
			// Goes through UpdateUserData rather than a plain store, so the derived lookups never
			// describe an older UserData.
			set => UpdateUserData(value);
		}
		public string UserToken
		{
			get => _userToken;
			set => _userToken = value;
		}
		public string UserJWT
		{
			get => _userJWT;
			set => _userJWT = value;
		}
		public string NotificationChannel { get; set; }

		public PlayerCache(ISBMLog logger, Pathing pathing, IDataService dataService)
		{
			Logger  = logger;
			Pathing = pathing;
			DataService = dataService;
			_weaponIngredients = new Dictionary<int, int>();
			_playerWeaponTotals = new Dictionary<int, List<PlayerWeaponRarityData>>();
			// Readies Pathing for the UserData type before any inventory update can hand it paths
			// to apply against the user data.
			Pathing.InitializePathCache(typeof(UserData));
		}

		/// <summary>
		/// Empties and releases the lookups and services, so any later call that reads the
		/// dictionaries or the logger fails.
		/// </summary>
		public void Dispose()
		{
			_weaponIngredients.Clear();
			_playerWeaponTotals.Clear();

			Logger      = null;
			Pathing     = null;
			_weaponIngredients = null;
			DataService = null;
			_playerWeaponTotals = null;
			UserSettings = null;
			CurrencyUpdatedSignal = null;
		}

		/// <summary>
		/// Clear comes before the adds because Dictionary.Add throws on a repeated key; two weapons
		/// with the same ID in the user data would still throw here.
		/// </summary>
		private void PopulateWeaponIngredients()
		{
			PlayerWeaponData[] playerWeaponDatas = _userData.Weapons;
			_weaponIngredients.Clear();

			for (int i = 0; i < playerWeaponDatas.Length; i++)
			{
				PlayerWeaponData playerWeaponData = playerWeaponDatas[i];
				_weaponIngredients.Add(playerWeaponData.ID, playerWeaponData.Amount);
			}
		}

		/// <summary>
		/// Every ingredient must pass HasWeaponIngredient, and each recipe cost is then subtracted
		/// from a local copy of gold and paragon. For example, gold 100 and paragon 5 against costs
		/// of 80 gold and 5 paragon leave 20 and 0, both not below zero, so the result is true.
		/// Repeated currency entries add up, and the profile itself is never changed.
		/// </summary>
		public bool CanCraftWeapons(WeaponRecipe weaponRecipe)
		{
			bool retVal = false;

			WeaponIngredient[] ingredients = weaponRecipe.Recipe.Weapons;
			int numMatches = 0;
			for (int i = 0; i < ingredients.Length; i++)
			{
				WeaponIngredient ingredient = ingredients[i];
				if (HasWeaponIngredient(ingredient.ID, ingredient.Amount))
				{
					numMatches++;
				}
			}

			// There is a match on each ingredient
			if (numMatches == ingredients.Length)
			{
				CurrencyData[] currencies = weaponRecipe.Recipe.Currencies;

				int gold = _userData.Profile.Gold;
				int paragon = _userData.Profile.Paragon;

				for (int i = 0; i < currencies.Length; i++)
				{
					CurrencyData currencyData = currencies[i];
					if (currencyData.Type == CurrencyType.Gold)
					{
						gold -= currencyData.Amount;
					}

					if (currencyData.Type == CurrencyType.Paragon)
					{
						paragon -= currencyData.Amount;
					}
				}

				// Check to see if we have enough to craft
				if (gold >= 0 && paragon >= 0)
				{
					retVal = true;
				}
			}

			return retVal;
		}

		/// <summary>
		/// A weapon ID that is not in the map gives false even when the requested amount is 0.
		/// </summary>
		public bool HasWeaponIngredient(int weaponID, int amount)
		{
			bool retVal = false;
			int existingAmount = 0;
			if (_weaponIngredients.TryGetValue(weaponID, out existingAmount))
			{
				retVal = existingAmount >= amount;
			}
			return retVal;
		}

		/// <summary>
		/// Gives 0 for a weapon ID that is not in the map, because TryGetValue writes the default
		/// into retVal.
		/// </summary>
		public int GetWeaponIngredient(int weaponID)
		{
			int retVal = 0;
			_weaponIngredients.TryGetValue(weaponID, out retVal);
			return retVal;
		}

		public void UpdateWeaponTypeXP(int weaponTypeID, int xp)
		{
			for (int i = 0; i < _userData.WeaponTypes.Length; i++)
			{
				if (weaponTypeID == _userData.WeaponTypes[i].ID)
				{
					_userData.WeaponTypes[i].XP = xp;
					break;
				}
			}
		}

		/// <summary>
		/// Changes the map only when the ID is already in it, and never adds a new key. The array
		/// update touches only the first weapon whose ID matches.
		/// </summary>
		public void UpdateWeaponTotal(int weaponID, int amount)
		{
			if (_weaponIngredients.ContainsKey(weaponID))
			{
				_weaponIngredients[weaponID] = amount;
			}

			PlayerWeaponData[] inventoryWeapons = _userData.Weapons;
			foreach (PlayerWeaponData inventoryWeapon in inventoryWeapons)
			{
				if (inventoryWeapon.ID == weaponID)
				{
					inventoryWeapon.Amount = amount;
					break;
				}
			}
		}

		public void ProcessInventoryUpdates(InventoryUpdate[] updates)
		{
			// A null array returns before the logging, the path writes and the signals.
			if (updates == null) return;

			StringBuilder sb = new StringBuilder();
			if (updates.Length > 0)
			{
				// Builds the header for the log entry, for example "3 Inventory Updates:" or "1
				// Inventory Update:", followed by one "path = amount" line per update.
				if (updates.Length > 1)
				{
					sb.Append(updates.Length).Append(" Inventory Updates:\n");
				}
				else
				{
					sb.Append("1 Inventory Update:\n");
				}

				for (int i = 0; i < updates.Length; i++)
				{
					sb.AppendFormat("{0} = {1}\n", updates[i].Path, updates[i].Amount);
				}

				Logger.Log(sb.ToString());
			}

			// Collects every currency change in the batch so CurrencyUpdatedSignal fires at most
			// once, after the loop.
			bool currenciesUpdated = false;

			for (int i = 0; i < updates.Length; i++)
			{
				InventoryUpdate update = updates[i];
				string[] paths = update.Path.Split('.');

				// The value is applied before the path length is checked, so a one-segment path
				// still reaches Pathing before it is logged as an error.
				Pathing.SetValue<object>(_userData, paths, update.Amount);

				if (paths.Length > 1)
				{
					PathToken containerPath = Pathing.PathifyToken(paths[0]);
					string itemToken = paths[1];

					if (!currenciesUpdated)
					{
						// Only profile.gold or profile.paragon marks the currencies as changed;
						// another path that ends in gold or paragon does not.
						if (paths[1] == GoldPath || paths[1] == ParagonPath)
						{
							if (paths[0] == ProfilePath)
							{
								currenciesUpdated = true;
							}
						}
					}

					// Checking if collected a new weapon
					if (containerPath.IsArray && containerPath.Identifier == PlayerWeaponPath && itemToken == AmountPath)
					{
						int weaponID = containerPath.Id;
						int newAmount = Convert.ToInt32(update.Amount);

						// A weapon missing from the map counts as an existing amount of 0. A first
						// pickup therefore raises an alert when its rarity is not 0, and so does a
						// rise from 2 to 3.
						int existing = 0;
						if (_weaponIngredients.ContainsKey(weaponID))
						{
							existing = _weaponIngredients[weaponID];
							_weaponIngredients[weaponID] = newAmount; // Update local cache
						}
						else
						{
							_weaponIngredients.Add(weaponID, newAmount);
						}

						Weapon weapon = DataService.GetWeapon(weaponID);
						if (weapon.RarityID != 0 && newAmount > existing)
						{
							AlertService.AddAlert(AlertType.Weapon,weaponID);
						}
					}

					// Checking if the weapon blueprint count needed is met
					if (containerPath.IsArray && containerPath.Identifier == PlayerWeaponTypesPath && itemToken == BlueprintsCollectedPath)
					{
						int weaponTypeID = containerPath.Id;
						int blueprintsCollected = Convert.ToInt32(update.Amount);
						WeaponType weaponType = DataService.GetWeaponType(weaponTypeID);

						// Uses equality, so the unlock fires only on the update that reaches the
						// required count. If 10 are needed, an update to 10 fires, while a later
						// update to 11 does not.
						if (weaponType != null && blueprintsCollected == weaponType.BlueprintsNeeded)
						{
							WeaponUnlockedSignal.Fire(weaponTypeID);
							AlertService.AddAlert(AlertType.WeaponType,weaponTypeID);
						}
					}
					// If an avatar is now owned
					if (containerPath.IsArray && containerPath.Identifier == AvatarPath && itemToken == IsOwnedPath)
					{
						bool isOwned = Convert.ToBoolean(update.Amount);
						if (isOwned)
						{
							AlertService.AddAlert(AlertType.Avatar, containerPath.Id);
						}
					}
					// If an avatar skin is now owned
					if (containerPath.IsArray && containerPath.Identifier == AvatarSkinPath && itemToken == IsOwnedPath)
					{
						bool isOwned = Convert.ToBoolean(update.Amount);
						if (isOwned)
						{
							AlertService.AddAlert(AlertType.Skin, containerPath.Id);
						}
					}
					// If a jet is now owned
					if (containerPath.IsArray && containerPath.Identifier == JetPath && itemToken == IsOwnedPath)
					{
						bool isOwned = Convert.ToBoolean(update.Amount);
						if (isOwned)
						{
							AlertService.AddAlert(AlertType.JetTrail, containerPath.Id);
						}
					}

					//If a perk has all the blueprints its needs
					if (containerPath.IsArray && containerPath.Identifier == PerkPath && itemToken == BlueprintsCollectedPath)
					{
						int id         = containerPath.Id;
						int blueprints = Convert.ToInt32(update.Amount);
						Perk perk = DataService.GetPerk(id);
						// Same exact-match rule as weapon types: reaching BlueprintsNeeded unlocks
						// the perk and raises an alert, and a catalogue miss returns null and
						// raises nothing.
						if (perk != null && blueprints == perk.BlueprintsNeeded)
						{
							PerkUnlockedSignal.Fire(id);
							AlertService.AddAlert(AlertType.Perk, id);
						}
					}
					// If a badge is now being owned
					if (containerPath.IsArray && containerPath.Identifier == BadgePath && itemToken == IsOwnedPath)
					{
						bool isOwned = Convert.ToBoolean(update.Amount);
						if (isOwned)
						{
							AlertService.AddAlert(AlertType.Badge, containerPath.Id);
						}
					}
				}
				else
				{
					Logger.LogError("Could not parse empty path for "+ update);
				}
			}

			if (currenciesUpdated)
			{
				CurrencyUpdatedSignal?.Fire();
			}
			// Rebuilt after every batch, even an empty one, because any update may have changed
			// weapon amounts that the rarity counts depend on.
			GatherWeaponTypeAmounts();
		}

		/// <summary>
		/// Gives null when the user data has no loadouts or no loadout has the ID.
		/// </summary>
		public LoadoutData GetLoadout(int loadoutID)
		{
			LoadoutData retVal = null;
			if (_userData.Loadouts != null && _userData.Loadouts.Length > 0)
			{
				foreach (LoadoutData loadout in _userData.Loadouts)
				{
					if (loadout.ID == loadoutID)
					{
						retVal = loadout;
						break;
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Replaces the array slot for the first loadout with the same ID. When no ID matches, the
		/// loadout is not added and nothing changes.
		/// </summary>
		public void SetLoadout(LoadoutData loadoutData)
		{
			LoadoutData[] playerLoadouts = _userData.Loadouts;

			for (int i = 0; i < playerLoadouts.Length; i++)
			{
				// I don't know why but setting the loadout by reference on the loadout programs isn't working
				// we'll just use setloadout as the only way to set values
				if (loadoutData.ID == playerLoadouts[i].ID)
				{
					playerLoadouts[i] = loadoutData;
					break;
				}
			}
		}


		public PlayerPerkData GetPlayerPerk(int id)
		{
			PlayerPerkData retVal = null;

			// i holds the perk count and the second variable is the index, so the scan runs from 0
			// up to Length - 1 and stops at the first ID match.
			for (int i = _userData.Perks.Length, playerPerkData = 0; playerPerkData < i; playerPerkData++)
			{
				PlayerPerkData perk = _userData.Perks[playerPerkData];
				if(perk.ID == id)
				{
					retVal = perk;
					break;
				}
			}

			return retVal;
		}

		public AvatarData GetAvatarData(int avatarID)
		{
			AvatarData[] playerAvatars = _userData.Avatars;
			AvatarData retVal = null;
			foreach (AvatarData playerAvatar in playerAvatars)
			{
				if (avatarID == playerAvatar.ID)
				{
					retVal = playerAvatar;
					break;
				}
			}

			return retVal;
		}

		public PlayerSkinData GetSkinData(int skinID)
		{
			PlayerSkinData retVal = null;

			for (int skinToMatch = 0; skinToMatch < _userData.AvatarSkins.Length; skinToMatch++)
			{
				PlayerSkinData playerSkinData = _userData.AvatarSkins[skinToMatch];
				if(skinID == playerSkinData.ID)
				{
					retVal = playerSkinData;
					break;
				}
			}

			return retVal;
		}

		public PlayerJetData GetJetData(int jetID)
		{
			PlayerJetData retVal = null;

			for (int jetToMatch = 0; jetToMatch < _userData.Jets.Length; jetToMatch++)
			{
				PlayerJetData playerJetData = _userData.Jets[jetToMatch];
				if(jetID == playerJetData.ID)
				{
					retVal = playerJetData;
					break;
				}
			}

			return retVal;
		}


		// Check if player has the specific avatar
		public bool IsAvatarOwned(int avatarID)
		{
			AvatarData dataFromID = GetAvatarData(avatarID);
			AvatarData[] playerAvatars = _userData.Avatars;
			return dataFromID != null && dataFromID.IsOwned;
		}

		/// <summary>
		/// Order matters here: the field must be assigned before the two rebuilds because both read
		/// _userData. Saving is skipped when no UserSettings has been injected.
		/// </summary>
		private void UpdateUserData(UserData value)
		{
			_userData =  value;
			PopulateWeaponIngredients();
			GatherWeaponTypeAmounts();
			if (UserSettings != null)
			{
				UserSettings.LastLoggedUserData = value;
				UserSettings.Save();
			}
		}

		/// <summary>
		/// Gives the amount of the first entry of the given type, or 0 when none matches. Later
		/// entries of the same type are ignored.
		/// </summary>
		public int FindCurrency(CurrencyData[] currencies, CurrencyType type)
		{
			int retVal = 0;
			for (int i = 0; i < currencies.Length; i++)
			{
				CurrencyData currency = currencies[i];
				if (currency.Type == type)
				{
					retVal = currency.Amount;
					break;
				}
			}
			return retVal;
		}

		public PlayerWeaponData GetPlayerWeaponData(int id)
		{
			PlayerWeaponData retVal = null;
			PlayerWeaponData[]  weapons = _userData.Weapons;
			for (int i = 0; i < weapons.Length; i++)
			{
				PlayerWeaponData playerWeaponData = weapons[i];
				if (id == playerWeaponData.ID)
				{
					retVal = weapons[i];
					break;
				}
			}
			return retVal;
		}

		public PlayerWeaponType GetWeaponType(int weaponTypeID)
		{
			PlayerWeaponType retVal = null;

			foreach (PlayerWeaponType weaponType in _userData.WeaponTypes)
			{
				if(weaponType.ID == weaponTypeID)
				{
					retVal = weaponType;
					break;
				}
			}
			return retVal;
		}

		public BountySlot GetBountySlot(int slotID)
		{
			BountySlot retVal = null;

			for (int i = 0; i < _userData.BountySlots.Length; i++)
			{
				BountySlot playerBountySlot = _userData.BountySlots[i];
				if (playerBountySlot != null && playerBountySlot.SlotID == slotID)
				{
					retVal = playerBountySlot;
					break;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Returns before clearing when the catalogue weapon list is null or empty, which leaves
		/// the previous totals in place.
		/// </summary>
		public void GatherWeaponTypeAmounts()
		{
			List<Weapon> weaponsList = DataService.Weapons;
			if (weaponsList == null || weaponsList.Count <= 0) return;

			int     numWeapons      = weaponsList.Count;
			_playerWeaponTotals.Clear();

			for (int i = 0; i < numWeapons; i++)
			{
				Weapon weapon = weaponsList[i];

				int rarityID = weapon.RarityID;
				int weaponTypeID = weapon.WeaponTypeID;

				// Skips weapons with a negative rarity or with a weapon type ID of 0 or less; a
				// rarity of 0 is still counted.
				if (rarityID <= -1 || weaponTypeID <= 0) continue;

				PlayerWeaponData playerWeaponData = GetPlayerWeaponData(weapon.ID);
				// Ownership is counted as 0 or 1, so holding 4 copies of a weapon adds the same as
				// holding 1.
				int playerAmount = playerWeaponData != null && playerWeaponData.Amount > 0 ? 1 : 0;

				// The first weapon seen for a type creates that type's list with one rarity entry,
				// which starts from this weapon's own 0-or-1 ownership and a total of one.
				if (!_playerWeaponTotals.ContainsKey(weaponTypeID))
				{
					_playerWeaponTotals.Add(weaponTypeID, new List<PlayerWeaponRarityData>{new PlayerWeaponRarityData(rarityID, playerAmount, 1)});
					continue;
				}

				List<PlayerWeaponRarityData> rarities = _playerWeaponTotals[weaponTypeID];
				int totalRarities = rarities.Count;
				bool hasRarity = false;

				for (int k = 0; k < totalRarities; k++)
				{
					PlayerWeaponRarityData playerWeaponRarityData = rarities[k];

					if (playerWeaponRarityData.RarityID == rarityID)
					{
						hasRarity = true;
						// MaxNumberOfMods counts every catalogue weapon of this type and rarity,
						// and Count counts only the owned ones. For two rarity-1 weapons of which
						// one is owned, the entry ends with a total of 2 and a Count of 1.
						playerWeaponRarityData.MaxNumberOfMods++;

						// This branch counts a weapon only with Amount above zero, like the first
						// entry for a type or rarity.
						if (playerAmount > 0)
						{
							playerWeaponRarityData.Count++;
						}
					}
				}

				// A rarity not yet in this type's list gets its own entry, again starting from a
				// total of one.
				if (!hasRarity)
				{
					rarities.Add(new PlayerWeaponRarityData(rarityID, playerAmount, 1));
				}
			}
		}

		public List<PlayerWeaponRarityData> GetPlayerWeaponTotals(int weaponTypeID)
		{
			List<PlayerWeaponRarityData> retVal = null;
			// Gives null and logs an error when the weapon type has no entry, for example when the
			// catalogue was empty at the last rebuild.
			if (!_playerWeaponTotals.TryGetValue(weaponTypeID, out retVal))
			{
				Logger.LogError("No Player weapon totals for WeaponTypeID: {0}", weaponTypeID);
			}
			return retVal;
		}
	}
}
