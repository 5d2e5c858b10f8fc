/*
 * Shows one loadout on the end-of-round screen. It sets the loadout label, then handles the
 * primary weapon and after it the secondary. For each, it looks up the new and previous player
 * weapon state, finds a weapon unlocked at the new level, sets Animator booleans for the level and
 * mod upgrades, and hands the results to the matching LoadoutWeaponEntry. The caller's set of
 * weapon type IDs is both read and written here. The order of calls across loadouts, and primary
 * before secondary within one, therefore decides which occurrence of a weapon shows the change.
 * Awake only logs missing serialized references.
 */
using System.Collections.Generic;
using Source.Core.WebServices.Data;
using Source.Game.UI.Menus.Armory;
using SYBEVAN;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class LoadoutEntry : SYBEVANBehaviour
    {
        /// <summary>
        /// Animator bool names. The Upgrade and ModUpgrade pairs are set here; the LevelUp names
        /// are passed down to each weapon entry instead.
        /// </summary>
        private const string PrimaryUpgradeParam
            = "PrimaryUpgrade";

        private const string SecondaryUpgradeParam
            = "SecondaryUpgrade";

        private const string PrimaryModUpgradeParam
            = "PrimaryModUpgrade";

        private const string SecondaryModUpgradeParam
            = "SecondaryModUpgrade";

        private const string PrimaryLevelUpParam
            = "PrimaryLevelUp";

        private const string SecondaryLevelUpParam
            = "SecondaryLevelUp";

        [SerializeField]
        private TMP_Text _loadoutText;

        [SerializeField]
        private LoadoutWeaponEntry _primary;

        [SerializeField]
        private LoadoutWeaponEntry _secondary;

        [SerializeField]
        private Animator _animator;

        protected override void Awake()
        {
            base.Awake();

            if (_loadoutText == null)
            {
                _logger.LogError(
                    "_loadoutText is null!");
            }

            if (_primary == null)
            {
                _logger.LogError(
                    "_primary is null!");
            }

            if (_secondary == null)
            {
                _logger.LogError(
                    "_secondary is null!");
            }

            if (_animator == null)
            {
                _logger.LogError(
                    "_animator is null!");
            }
        }

        public void Populate(
            List<Weapon> allWeapons,
            HashSet<int> leveledWeaponTypes,
            string name,
            WeaponType primaryType,
            WeaponType secondaryType,
            Dictionary<int, PlayerWeaponType> oldWeaponTypes,
            PlayerWeaponType[] newWeaponTypes)
        {
            if (_loadoutText.text != null)
            {
                _loadoutText.text = name;
            }

            if (_primary != null)
            {
                // The new state is always looked up. The previous state depends on whether this
                // weapon type was already seen in this call, by an earlier loadout or, for the
                // secondary, by this loadout's primary.
                var newInventory = GetWeaponType(
                    newWeaponTypes,
                    primaryType.ID);

                // Only the first duplicate should have the animation
                PlayerWeaponType oldInventory;
                if (leveledWeaponTypes.Contains(primaryType.ID) == false)
                {
                    oldInventory = GetWeaponType(
                        oldWeaponTypes,
                        primaryType.ID);
                    leveledWeaponTypes.Add(primaryType.ID);
                }
                else
                {
                    // Using the new state as the old one makes both levels and XP equal, so
                    // levelUpgrade below is false and the weapon entry sees zero XP gained. For
                    // example, the same weapon at level 4 in loadouts 1 and 2 animates from old to
                    // new only in loadout 1.
                    oldInventory = newInventory;
                }

                Weapon modUnlocked = null;
                if (newInventory != null)
                {
                    // Finds the first weapon in the full list with this type and a Level equal to
                    // the new level. This runs whenever a new state exists, even with no level
                    // change, so the mod flag can be true while the level flag is false.
                    modUnlocked = GetUnlockedMod(
                        allWeapons,
                        primaryType.ID,
                        newInventory.LevelID);
                }

                if (_animator != null)
                {
                    // True only when both states exist and the new level is strictly higher: old 2
                    // and new 3 gives true, while 3 and 3 gives false. With no previous state it
                    // stays false.
                    bool levelUpgrade = newInventory != null
                        && oldInventory != null
                        && newInventory.LevelID > oldInventory.LevelID;

                    _animator.SetBool(
                        PrimaryUpgradeParam,
                        levelUpgrade);

                    _animator.SetBool(
                        PrimaryModUpgradeParam,
                        modUnlocked != null);
                }

                // The level-up parameter name is forwarded so the weapon entry can hand it to its
                // XP slider.
                _primary.Populate(
                    PrimaryLevelUpParam,
                    primaryType,
                    modUnlocked,
                    oldInventory,
                    newInventory);
            }

            if (_secondary != null)
            {
                // Same steps as the primary block, for the second weapon; it sees any ID the
                // primary just added to the set.
                var newInventory = GetWeaponType(
                    newWeaponTypes,
                    secondaryType.ID);

                // Only the first duplicate should have the animation
                PlayerWeaponType oldInventory;
                if (leveledWeaponTypes.Contains(secondaryType.ID) == false)
                {
                    oldInventory = GetWeaponType(
                        oldWeaponTypes,
                        secondaryType.ID);
                    leveledWeaponTypes.Add(secondaryType.ID);
                }
                else
                {
                    oldInventory = newInventory;
                }

                Weapon modUnlocked = null;
                if (newInventory != null)
                {
                    modUnlocked = GetUnlockedMod(
                        allWeapons,
                        secondaryType.ID,
                        newInventory.LevelID);
                }

                if (_animator != null)
                {
                    bool levelUpgrade = newInventory != null
                        && oldInventory != null
                        && newInventory.LevelID > oldInventory.LevelID;

                    _animator.SetBool(
                        SecondaryUpgradeParam,
                        levelUpgrade);

                    _animator.SetBool(
                        SecondaryModUpgradeParam,
                        modUnlocked != null);
                }

                _secondary.Populate(
                    SecondaryLevelUpParam,
                    secondaryType,
                    modUnlocked,
                    oldInventory,
                    newInventory);
            }
        }

        /// <summary>
        /// Linear search that returns the first state whose ID matches, or null if none does. The
        /// array itself must be non-null because its Length is read.
        /// </summary>
        private PlayerWeaponType GetWeaponType(
            PlayerWeaponType[] weaponTypes,
            int weaponTypeID)
        {
            PlayerWeaponType result = null;

            for (int i = 0; i < weaponTypes.Length; ++i)
            {
                if (weaponTypes[i].ID == weaponTypeID)
                {
                    result = weaponTypes[i];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the array overload, this one accepts a null dictionary. Both a null dictionary
        /// and a missing key give null.
        /// </summary>
        private PlayerWeaponType GetWeaponType(
            Dictionary<int, PlayerWeaponType> weaponTypes,
            int weaponTypeID)
        {
            PlayerWeaponType result = null;

            if (weaponTypes != null
                && weaponTypes.ContainsKey(weaponTypeID))
            {
                result = weaponTypes[weaponTypeID];
            }
            return result;
        }

        /// <summary>
        /// Returns the first weapon in list order whose type ID and level both match, or null.
        /// </summary>
        private static Weapon GetUnlockedMod(
            List<Weapon> weapons,
            int weaponTypeID,
            int level)
        {
            Weapon result = null;

            for (int i = 0; i < weapons.Count; ++i)
            {
                var weapon = weapons[i];

                if (weapon.WeaponTypeID == weaponTypeID
                    && weapon.Level == level)
                {
                    result = weapon;
                    break;
                }
            }

            return result;
        }
    }
}
