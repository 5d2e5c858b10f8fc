/*
 * Builds asset names for avatar content by wrapping a visual-data name in fixed prefixes and
 * suffixes. It also uses regular expressions to pull pilot, avatar and skin numbers out of names
 * and paths. The icon builders reuse those extractors, so they follow the same parsing rules.
 */
namespace Source.Game.Data
{
    using System.Text.RegularExpressions;
    using UnityEngine;

    public sealed class AvatarFilters {
        public const string AvatarFolder = "Contents\\Data\\Avatars\\";
        
        public static string HighResPrefab(string visualDataName) => $"HR_{visualDataName}_Prefab";
        public static string LowResPrefab(string visualDataName) => $"LR_{visualDataName}_Prefab";

        public static string PhotoSettings(string visualDataName) => $"{visualDataName}PhotoSettings";

        /// <summary>
        /// Keeps the text before the first underscore and returns its last two word characters,
        /// e.g. "Hero07_Skin3" → "Hero07" → "07"; returns empty if that part does not end in two
        /// word characters.
        /// </summary>
        public static string AvatarNumber(string visualDataName) {
            string avatarNumberActual = visualDataName.Split('_')[0];
            return Regex.Match(avatarNumberActual, "\\w\\w$").Value;
        }

        /// <summary>
        /// Returns the first run of digits anywhere in the name, unpadded, so "Skin3" gives "3"; a
        /// name without digits gives empty.
        /// </summary>
        public static string SkinNumber(string visualDataName) => Regex.Match(visualDataName, "\\d+").Value;

        internal static string SkinHighResMaterial(string visualDataName) => $"HR_{visualDataName}_Mat";
        internal static string SkinHighResMaterialWipe(string visualDataName) => $"HR_{visualDataName}_Wipe_Mat";
        
        internal static string SkinLowResTexture(string visualDataName) => $"LR_{visualDataName}_D";
        
        /// <summary>
        /// \w also matches digits and underscores, so the match runs to the next separator or dot,
        /// e.g. "Data\PilotAce\a.asset" gives "PilotAce".
        /// </summary>
        public static string PilotName(string visualDataFilePath) => Regex.Match(visualDataFilePath, "Pilot\\w+").Value; 
        
        
        internal static string PilotAvatarsSpriteAtlas(string visualDataName) => $"{visualDataName}AvatarsAtlas";
        internal static string PilotAvatarSkinSpriteAtlas(string visualDataName) => $"{visualDataName}SkinSwatchAtlas";

        /// <summary>
        /// visualDataName needs an underscore or splits[1] throws; e.g. a PilotAce path with
        /// "Hero07_Skin3" gives "PilotAce_Char07_Skin3".
        /// </summary>
        internal static string AvatarSkinIcon(string currentPath, string visualDataName) {
            string[] splits = visualDataName.Split('_');
            string pilot = PilotName(currentPath);
            string charNumber = AvatarNumber(splits[0]);
            string skinNumber = SkinNumber(splits[1]);

            return $"{pilot}_Char{charNumber}_Skin{skinNumber}";
        }

        internal static string AvatarTypeIcon(string currentPath, string visualDataName) {
            string[] splits = visualDataName.Split('_');
            string pilot = PilotName(currentPath);
            string charNumber = AvatarNumber(splits[0]);
            
            return $"{pilot}_Char{charNumber}";
        }
    }
}
