/*
 * Maps each AssetBundleType value to a fixed bundle name string held in static readonly fields, so
 * callers get the same string instance every time instead of allocating through the enum's own
 * ToString. AssetBundleUtility builds bundle names on top of this mapping.
 */
using System;

namespace Source.Core.AssetBundleServices
{
    public static class AssetBundleTypesStrings
    {
        public static readonly string Invalid = "Invalid";
        public static readonly string Arenas = "arenas";
        public static readonly string Weapons = "weapons";
        public static readonly string Audio = "audio";
        public static readonly string VFX = "vfx";
        public static readonly string Data = "data";
        public static readonly string ArenasCommon = "arenas_common";
        public static readonly string ArenatTutorial = "arenas_tutorial";
        public static readonly string Shaders = "shaders";
        public static readonly string Materials = "materials";
        /// <summary>
        /// Unlike the other names, these two contain a slash, so the returned bundle name includes
        /// a leading path segment.
        /// </summary>
        public static readonly string WeaponsShared = "weapons/weapons_shared";
        public static readonly string CharactersShared = "avatars/characters_shared";
    }

    public static class AssetBundleTypeExtensions
    {
        /// <summary>
        /// Non-allocating conversion to its string representation
        /// </summary>
        public static string NonAllocToString(this AssetBundleType type)
        {

            // Every branch of the switch assigns value, so the empty initial value is never
            // returned.
            string value = String.Empty;
            switch (type)
            {
                case AssetBundleType.audio: value = AssetBundleTypesStrings.Audio; break;
                case AssetBundleType.vfx: value = AssetBundleTypesStrings.VFX; break;
                case AssetBundleType.data: value = AssetBundleTypesStrings.Data; break;
                case AssetBundleType.arenas: value = AssetBundleTypesStrings.Arenas; break;
                case AssetBundleType.arenasCommon: value = AssetBundleTypesStrings.ArenasCommon; break;
                case AssetBundleType.arenas_tutorial: value = AssetBundleTypesStrings.ArenatTutorial; break;
                case AssetBundleType.shaders: value = AssetBundleTypesStrings.Shaders; break;
                case AssetBundleType.materials: value = AssetBundleTypesStrings.Materials; break;
                case AssetBundleType.weapons: value = AssetBundleTypesStrings.Weapons; break;
                case AssetBundleType.weapons_shared: value = AssetBundleTypesStrings.WeaponsShared; break;
                case AssetBundleType.characters_shared: value = AssetBundleTypesStrings.CharactersShared; break;
                // Any value without its own case falls through to the shared Invalid string rather
                // than throwing, so callers must compare against AssetBundleTypesStrings.Invalid
                // to detect an unmapped type.
                default: value = AssetBundleTypesStrings.Invalid; break;
            }
            return value;
        }
    }
}
