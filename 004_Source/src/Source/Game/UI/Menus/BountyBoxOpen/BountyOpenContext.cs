/*
 * Holds the reward of a bounty box that was just opened, for the opening view to read.
 * SetBountyFromInventoryUpdate scans the server's inventory updates for the first path that names
 * a badge, a weapon type blueprint, a perk blueprint or a non-common weapon. It records that
 * reward's type, its id and, for badges and weapons, its rarity. BlueprintsCollected is not
 * stored; it is read live from the player cache, so it reflects whatever the cache holds when the
 * view asks.
 */
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Logging;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BountyOpenContext : IBountyOpenContext
    {
        [SYBEVAN.DependencyInjection.Inject] private Source.Core.Caches.IPlayerCache PlayerCache { set => _playerCache = value; }
        [SYBEVAN.DependencyInjection.Inject] private Pathing Pathing { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private IDataService DataService { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private ISBMLog Logger { get; set; }

        public BountyRarity BoxRarity { get; set; }
        public BountyRarity ItemRarity { get; set; }
        public BountyRewardType RewardType { get; set; }
        public int RewardID { get; set; }
        /// <summary>
        /// Returns 0 for badge and mod rewards, and also when the cache has no entry for RewardID.
        /// </summary>
        public int BlueprintsCollected
        {
            get
            {
                if (RewardType == BountyRewardType.WeaponBlueprint)
                {
                    var weaponType = _playerCache.GetWeaponType(RewardID);
                    if (weaponType != null)
                    {
                        return weaponType.BluePrintsCollected;
                    }
                }
                else if (RewardType == BountyRewardType.PerkBlueprint)
                {
                    var playerPerk = _playerCache.GetPlayerPerk(RewardID);
                    if (playerPerk != null)
                    {
                        return playerPerk.BlueprintsCollected;
                    }
                }

                return 0;
            }
        }

        private Source.Core.Caches.IPlayerCache _playerCache;

        /// <summary>
        /// BoxRarity is set even when no reward is found. In that case RewardType, RewardID and
        /// ItemRarity keep their previous values, so the returned flag is the only sign that they
        /// describe this box.
        /// </summary>
        public bool SetBountyFromInventoryUpdate(InventoryUpdate[] updates, BountyRarity boxRarity)
        {
            BoxRarity = boxRarity;

            var isSet = false;

            for (int i = 0; i < updates.Length; i++)
            {
                // Pathify splits the update path into tokens. The first token must be an indexed
                // array entry whose Id is the reward id, and the second names the field that
                // changed.
                var tokens = Pathing.Pathify(updates[i].Path);

                // make sure we are dealing with an array and the number of items is greater than 0
                if (tokens.Length > 1 && tokens[0].IsArray)
                {
                    // The first matching update ends the search, so when several updates match,
                    // only the earliest in the array is used.
                    var id = tokens[0].Id;
                    if (tokens[0].Identifier == "badges" && tokens[1].Identifier == "is_owned")
                    {
                        isSet = true;
                        RewardType = BountyRewardType.Badge;
                        RewardID = id;

                        var badge = DataService.GetBadge(id);
                        if (badge != null)
                        {
                            ItemRarity = (BountyRarity)badge.RarityID;
                        }
                        else
                        {
                            Logger.LogError($"Invalid WeaponID: {id}");
                        }

                        break;
                    }
                    else if (tokens[0].Identifier == "weapon_types" && tokens[1].Identifier == "blueprints_collected")
                    {
                        // Blueprint rewards leave ItemRarity untouched, and the view uses only the
                        // box rarity for them.
                        isSet = true;
                        RewardType = BountyRewardType.WeaponBlueprint;
                        RewardID = id;

                        break;
                    }
                    else if (tokens[0].Identifier == "perks" && tokens[1].Identifier == "blueprints_collected")
                    {
                        isSet = true;
                        RewardType = BountyRewardType.PerkBlueprint;
                        RewardID = id;

                        break;
                    }
                    else if (tokens[0].Identifier == "weapons" && tokens[1].Identifier == "amount")
                    {
                        var weapon = DataService.GetWeapon(id);
                        if (weapon != null)
                        {
                            // A weapon with RarityID 0 is not treated as a mod reward, so the loop
                            // goes on to later updates instead of breaking.
                            var isCommon = weapon.RarityID == 0;
                            if (!isCommon)
                            {
                                isSet = true;
                                RewardType = BountyRewardType.Mod;
                                RewardID = id;
                                ItemRarity = (BountyRarity)weapon.RarityID;

                                break;
                            }
                        }
                        else
                        {
                            Logger.LogError($"Invalid WeaponID: {id}");
                        }
                    }
                }
            }

            // BountyBoxResponse should always add multiple res updates and we only care about one award from a given box
            // we should return a failed request if we cannot find or safely apply the award we are waiting on, as this is
            // a core reward application path.
            if (!isSet)
            {
                // log updates so we can debug app failure if game is released
                var message = "Could not parse a bounty award, Updates:";
                for (int i = 0; i < updates.Length; i++)
                {
                    // Lists every update with its index, path and amount so the unmatched set can
                    // be inspected.
                    message += $"\n{i}: {updates[i].Path} = {updates[i].Amount}";
                }
                Logger.LogError(message);
            }

            return isSet;
        }
    }
}
