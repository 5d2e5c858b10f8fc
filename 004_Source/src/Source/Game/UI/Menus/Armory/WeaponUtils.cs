using Source.Core.Util;
using Source.Core.WebServices.Data;
using SYBEVAN.Logging;
using UnityEngine;

namespace Source.Game.UI.Menus.Armory
{
    public static class WeaponUtils
    {
        /// <summary>
        /// Gives XP progress within the current level: numerator is XP earned since the level
        /// started and denominator is the XP the level spans up to the next level's goal (0 at the
        /// top level). A null type, missing goals or an unknown level give 0 and 0, or raw XP over
        /// 0 for an unknown level.
        /// </summary>
        public static void CalculateDisplayXPForLevel(WeaponType weaponType, int weaponTypeLevel, int weaponTypeXP, out int numeratorXP, out int denominatorXP)
        {
            if (weaponType == null)
            {
                numeratorXP = 0;
                denominatorXP = 0;
                return;
            }

            var weaponGoals = weaponType.WeaponGoals;
            if (weaponGoals != null)
            {
                int currentLevelXpRequired = 0; // Start of this level
                int nextLevelXpRequired = 0; // end of this level
                if (weaponGoals.ContainsKey(weaponTypeLevel))
                {
                    var currentWeaponGoal = weaponGoals[weaponTypeLevel];
                    WeaponGoal nextWeaponGoal;
                    if (weaponGoals.ContainsKey(weaponTypeLevel + 1))
                    {
                        nextWeaponGoal = weaponGoals[weaponTypeLevel + 1];
                    }
                    else
                    {
                        // if we don't have a next goal of the level don't show bar/XP increasing
                        nextWeaponGoal = currentWeaponGoal;
                    }

                    currentLevelXpRequired = currentWeaponGoal.XPRequired;
                    nextLevelXpRequired = nextWeaponGoal.XPRequired;
                }

                // E.g. level 3 starting at 500, level 4 at 900 and 650 XP held gives 150 over 400.
                numeratorXP = weaponTypeXP - currentLevelXpRequired;
                denominatorXP = nextLevelXpRequired - currentLevelXpRequired; // for the next XP level
            }
            else
            {
                numeratorXP = 0;
                denominatorXP = 0;
            }
        }

        /// <summary>
        /// Get the color palette that matches the given rarity ID
        /// </summary>
        /// <param name="customColors">custom colors asset</param>
        /// <param name="logger">logger when we need to log an error</param>
        /// <param name="rarityID">weapon rarity</param>
        /// <returns>color palette or null if cannot be determined</returns>
        public static WeaponCardPalette RarityToColorPalette(CustomColors customColors, ISBMLog logger, int rarityID)
        {
            WeaponCardPalette palette = null;
            if (customColors != null)
            {
                switch (rarityID)
                {
                    // Rarity 0 and 1 both use the common palette.
                    case 0:
                    case 1:
                        palette = customColors.Common;
                        break;
                    case 2:
                        palette = customColors.Rare;
                        break;
                    case 3:
                        palette = customColors.Epic;
                        break;
                    case 4:
                        palette = customColors.Legendary;
                        break;
                    // Any other ID logs a warning when a logger is given and returns null, so
                    // callers must handle a missing palette.
                    default:
                        {
                            if (logger != null)
                                logger.LogWarning("Unsupported rarity: " + rarityID);
                            palette = null;
                            break;
                        }
                }
            }
            return palette;
        }

        /// <summary>
        /// Cumulative XP needed to reach level; 0 when that level has no goal. Throws if
        /// WeaponGoals is null.
        /// </summary>
        public static int GetLevelXP(WeaponType weaponType, int level)
        {
            int levelXP = 0;
            if (weaponType.WeaponGoals.ContainsKey(level))
            {
                levelXP = weaponType.WeaponGoals[level].XPRequired;
            }

            return levelXP;
        }

        /// <summary>
        /// Uses the next level's goal, falls back to this level's goal at the top level, and gives
        /// 0 if neither exists; callers detect max level by this matching GetLevelXP.
        /// </summary>
        public static int GetXPToCompleteLevel(WeaponType weaponType, int level)
        {
            int xpGoal = 0;
            int nextlevel = level + 1;
            if (weaponType.WeaponGoals.ContainsKey(nextlevel))
            {
                xpGoal = weaponType.WeaponGoals[nextlevel].XPRequired;
            }
            else if (weaponType.WeaponGoals.ContainsKey(level))
            {
                xpGoal = weaponType.WeaponGoals[level].XPRequired;
            }

            return xpGoal;
        }

        public static void GetRarityDisplayValues(CustomColors customColors, int rarityID, out string rarityText, out Color rarityColor)
        {
            // The rarity ID is read as a BountyRarity value; unknown values give empty text and
            // white.
            switch ((BountyRarity)rarityID)
            {
                // Treat these as the same
                case BountyRarity.Common:
                case BountyRarity.Shared:
                    rarityText = "COMMON";
                    rarityColor = customColors.Common.ModName;
                    break;
                case BountyRarity.Rare:
                    rarityText = "RARE";
                    rarityColor = customColors.Rare.ModName;
                    break;
                case BountyRarity.Epic:
                    rarityText = "EPIC";
                    rarityColor = customColors.Epic.ModName;
                    break;
                case BountyRarity.Legendary:
                    rarityText = "LEGENDARY";
                    rarityColor = customColors.Legendary.ModName;
                    break;
                default:
                    rarityText = string.Empty;
                    rarityColor = Color.white;
                    break;
            }
        }
    }
}
