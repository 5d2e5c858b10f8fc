/*
 * Maps each StoreBundleColorSet to the hex form of its configured text color in CustomColors, for
 * use after # inside rich-text color tags.
 */
using SYBEVAN.WebServices.Data;
using Source.Core.Util;

public static class StoreBundleColorSetExtensions
{
    public static string GetColorHex(this StoreBundleColorSet colorSet, CustomColors customColors)
    {
        // Rarity IDs elsewhere are cast straight to StoreBundleColorSet. Any value that matches
        // none of these members takes the default branch and gets the Common color.
        switch (colorSet)
        {
            case StoreBundleColorSet.Common:
                return (customColors.StoreEntryCommon.TextColor).ToHex();
            case StoreBundleColorSet.Rare:
                return (customColors.StoreEntryRare.TextColor).ToHex();
            case StoreBundleColorSet.Epic:
                return (customColors.StoreEntryEpic.TextColor).ToHex();
            case StoreBundleColorSet.Legendary:
                return (customColors.StoreEntryLegendary.TextColor).ToHex();
            case StoreBundleColorSet.Blueprint:
                return (customColors.StoreEntryBlueprint.TextColor).ToHex();
            case StoreBundleColorSet.Gold:
                return (customColors.StoreEntryGold.TextColor).ToHex();
            case StoreBundleColorSet.Paragon:
                return (customColors.StoreEntryParagon.TextColor).ToHex();
            default:
                return (customColors.StoreEntryCommon.TextColor).ToHex();
        }
    }
}
