/*
 * Derives perk asset names from a visual-data name by stripping its "Visual" plus digits suffix,
 * or by cutting further back to a type prefix, and then adding fixed prefixes and suffixes. Sprite
 * lookups add the " t:Sprite" type filter used by Unity asset searches. PerkCardFolder searches
 * the disk for the perk's folder.
 */
namespace Source.Game.Data
{
    using System.IO;
    using System.Text.RegularExpressions;
    using UnityEngine;

    public sealed class PerkFilters {
        public const string PerksFolder                = "Contents\\Perks";
        /// <summary>
        /// {0} is the perk folder and {1} the card file name; the blueprint format uses {0} for
        /// both the folder and the file.
        /// </summary>
        public const string PerkCardFormatPath         = "\\Contents\\Perks\\{0}\\Photos\\Card\\{1}.png";
        public const string PerkBlueprintCardFormatPath = "\\Contents\\Perks\\{0}\\BlueprintOutline{0}.png";
        
        /// <summary>
        /// Removes every "Visual" plus digits run, e.g. "FireShieldVisual2" → "FireShield".
        /// </summary>
        public static string GetPerkName(string visualDataName) => Regex.Replace(visualDataName, "Visual\\d+", string.Empty);
        /// <summary>
        /// Removes the last capitalised word before "Visual" together with the suffix, e.g.
        /// "FireShieldVisual2" → "Fire"; a one-word name like "ShieldVisual2" gives empty, leaving
        /// only the fixed suffix in the photo-settings names.
        /// </summary>
        private static string GetPerkType(string visualDataName) => Regex.Replace(visualDataName, "([A-Z][a-z]+)Visual\\d+", string.Empty);

        internal static string BlueprintPrefab(string visualDataName) {
            string perkName = GetPerkName(visualDataName);
            return $"HR_{perkName}_Blueprint_Prefab";
        }

        internal static string CardSpriteAtlas(string visualDataName) {
            string perkName = GetPerkName(visualDataName);
            return $"{perkName}CardAtlas";
        }

        internal static string IconSprite(int perkID) => $"{perkID.ToString()} t:Sprite";
        internal static string IconBlueprintSprite(int perkID) => $"Blueprint_{perkID.ToString()} t:Sprite";

        internal static string MenuPrefab(string visualDataName) {
            string perkName = GetPerkName(visualDataName);
            return $"HR_{perkName}_00_Prefab";
        }

        internal static string NormalPhotoSettingsData(string visualDataName) {
            string perkType = GetPerkType(visualDataName);
            return $"{perkType}CardPhotoSettingsData";
        }
        
        internal static string BlueprintPhotoSettingsData(string visualDataName) {
            string perkType = GetPerkType(visualDataName);
            return $"{perkType}BlueprintPhotoSettingsData";
        }

        internal static string CardBackground(string visualDataName) {
            string perkName = GetPerkName(visualDataName);
            return $"CardBg{perkName}";
        }

        internal static string Outline(string visualDataName) {
            string perkName = GetPerkName(visualDataName);
            return $"NormalOutline{perkName}";
        }
        
        internal static string BlueprintOutline(string visualDataName) {
            string perkName = GetPerkName(visualDataName);
            return $"BlueprintOutline{perkName}";
        }

        /// <summary>
        /// Searches recursively under the project's Contents\Perks folder for directories named
        /// exactly like the perk and takes the first. It returns empty if none is found. It then
        /// strips the part of dataPath before Assets, so the result starts with "Assets".
        /// </summary>
        public static string PerkCardFolder(string visualDataName) {
            string weapon = GetPerkName(visualDataName);
            
            string path = Path.Combine(Application.dataPath, PerksFolder);
            string[] directories = Directory.GetDirectories(path, weapon, SearchOption.AllDirectories);

            string finalPath = directories != null && directories.Length > 0 ? directories[0] : string.Empty;

            finalPath = finalPath.Replace(Application.dataPath.Replace("Assets", string.Empty), string.Empty);

            return finalPath;
        }
    }
}
