/*
 * Builds weapon asset names, such as prefabs, materials, projectiles, outlines and photo settings,
 * from visual-data names. It strips the "Visual" plus digits suffix to get the weapon name and
 * pads the first number found to two digits. Search strings add Unity's " t:" type filter, and
 * GetWeaponFolder finds the weapon's folder on disk.
 */
namespace Source.Game.Data
{
    using System.Text.RegularExpressions;
    using UnityEngine;
    using System.IO;

    public sealed class WeaponFilters {
        public const string WeaponsFolder              = "Contents\\Weapons";
        public const string WeaponTypeFolder           = "Contents\\Data\\WeaponTypes\\";
        /// <summary>
        /// In the card format {0} is the weapon name, used repeatedly, {1} is the card file and {2}
        /// the first folder under Weapons; the outline format shifts that folder to {1}.
        /// </summary>
        public const string WeaponCardFileFormat       = "\\Contents\\Weapons\\{2}\\{0}\\{0}Base\\{0}UI\\Cards\\{1}.png";
        public const string WeaponBlueprintOutlineFileFormat       
                                                       = "\\Contents\\Weapons\\{1}\\{0}\\{0}Base\\{0}UI\\Outlines\\Weapon{0}BlueprintOutline.png";

        public static string GetweaponPrefab(string name, bool isHighRes) {
            string weapon = GetWeaponName(name);

            return isHighRes ? string.Format("HR_{0}_00_Prefab", weapon) : string.Format("LR_{0}_00_Prefab", weapon);
        }
        public static string GetBlueprint(string name) => string.Format("HR_{0}_Blueprint_Prefab", name);
        /// <summary>
        /// Only the text before the first underscore gives the weapon name, but the number comes
        /// from the whole name, e.g. "LaserVisual2_Red" → "Laser_ProjectilePrefab02".
        /// </summary>
        public static string GetProjectileVisualData(string name) {
            string weapon = GetWeaponName(name.Split('_')[0]);
            string assetNumber = GetAssetNumber(name);
            string projectile = $"{weapon}_ProjectilePrefab{assetNumber}";

            return projectile;
        }

        public static string IsPrimary(string path) => path.Contains("Primary") ? "Primary" : "Secondary";
        
        
        public static string GetProjectilePrefab(string name) {
            string projectile = GetProjectileVisualData(name);
            projectile += " t:Prefab";
            return projectile;
        }

        internal static string GetPhotoSettingsData(string name, bool isBlueprint) {
            return !isBlueprint ? $"{name}PhotoSettings" : $"{name}BlueprintPhotoSettings";
        }
        
        /// <summary>
        /// e.g. "LaserVisual4" with isHighRes gives "HR_IBL_Mat_Laser04", otherwise
        /// "LR_Mat_Laser04".
        /// </summary>
        internal static string GetMaterial(string name, bool isHighRes) {
            string weapon = GetWeaponName(name);
            string assetNumber = GetAssetNumber(name);
            return string.Format("{0}_Mat_{1}{2}", isHighRes ? "HR_IBL" : "LR", weapon, assetNumber);
        }

        public static string GetWeaponName(string name) => Regex.Replace(name, "Visual\\d+", string.Empty);

        /// <summary>
        /// Parses the first digit run and pads it to two digits, e.g. "Visual3" → "03" and
        /// "Visual123" stays "123". Returns empty if there are no digits. int.Parse throws on a run
        /// too large for an int.
        /// </summary>
        public static string GetAssetNumber(string name) {
            string result = Regex.Match(name, "\\d+").Value;
            
            return !string.IsNullOrEmpty(result) ? int.Parse(result).ToString("D2") : string.Empty;
        }

        internal static string GetWeaponOutline(string name, bool isBlueprint) {
            return $"Weapon{name}{(isBlueprint ? "Blueprint" : string.Empty)}Outline";
        }

        public static string GetWeaponCard(int id) => $"{id.ToString()} t:Sprite";

        
        /// <summary>
        /// Recursive directory search under Contents\Weapons by exact weapon name; the first match
        /// wins and empty means none. GetDirectories throws if the Weapons folder is missing. The
        /// dataPath prefix before Assets is removed, e.g. "C:/Proj/Assets/Contents\Weapons\Laser" →
        /// "Assets/Contents\Weapons\Laser".
        /// </summary>
        public static string GetWeaponFolder(string visualDataName) {
            string weapon = GetWeaponName(visualDataName);
            
            string path = Path.Combine(Application.dataPath, WeaponsFolder);
            string[] directories = Directory.GetDirectories(path, weapon, SearchOption.AllDirectories);

            string finalPath = directories != null && directories.Length > 0 ? directories[0] : string.Empty;

            finalPath = finalPath.Replace(Application.dataPath.Replace("Assets", string.Empty), string.Empty);

            return finalPath;
        }
    }
}
