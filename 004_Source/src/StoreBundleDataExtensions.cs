/*
 * Store bundle helpers. IsValid decides whether a bundle has a usable price, and GetColoredName
 * builds a display name wrapped in rich-text color tags. For category 3, the name comes from the
 * player's dynamic store slot with the bundle's ID and is built by one helper per item type. For
 * category 1003 with one pilot item, the bundle's own name is colored by that item's rarity. The
 * helpers look items up through IDataService and return null when a lookup fails, so
 * GetColoredName falls back to the plain bundle name.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.WebServices.Data;
using Source.Core.Caches;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;

public static class StoreBundleDataExtensions
{
    /// <summary>
    /// A bundle is valid when it has a non-zero Paragon or Gold price, or else a non-empty
    /// GoogleID. A null bundle, or one with none of these, is rejected. Example: both prices 0 with
    /// GoogleID "pack" gives true.
    /// </summary>
    public static bool IsValid(this StoreBundleData bundle)
    {
        if (bundle is null)
        {
            return false;
        }

        var containsCurrencyPricing = bundle.PriceParagon != 0 || bundle.PriceGold != 0;
        if (containsCurrencyPricing)
        {
            return true;
        }

        if (!string.IsNullOrEmpty(bundle.GoogleID))
        {
            return true;
        }

        return false;
    }

    public static string GetColoredName(this StoreBundleData bundle,
        IDataService dataService,
        IPlayerCache playerCache,
        CustomColors customColors)
    {
        // Stays null unless a branch below produces a name, in which case the fallback to
        // bundle.Name at the end is skipped.
        string coloredName = null;

        if (bundle.CategoryID == 3)
        {
            var slotBundles = playerCache.UserData.DynamicStoreSlots;
            DynamicStoreSlotData weaponModSlotBundle = null;
            // The loop does not stop at the first match, so if several slots carry this bundle ID,
            // the last one is used.
            for (int i = 0; i < slotBundles.Length; i++)
            {
                if (slotBundles[i].BundleID == bundle.ID)
                {
                    weaponModSlotBundle = slotBundles[i];
                }
            }

            if (weaponModSlotBundle != null)
            {
                int itemTypeID = weaponModSlotBundle.ItemTypeID;
                int itemID = weaponModSlotBundle.ItemID;
                int itemAmount = weaponModSlotBundle.Amount;

                // The numeric type ID is cast to the enum, and IDs that match no listed case reach
                // the default branch.
                var itemType = (StoreBundleItemType)itemTypeID;
                switch (itemType)
                {
                    case StoreBundleItemType.Paragon:
                        // Currency rewards get plain text without color tags. For example, amount
                        // 500 gives "500 PARAGON".
                        coloredName = $"{itemAmount} PARAGON";
                        break;
                    case StoreBundleItemType.Gold:
                        coloredName = $"{itemAmount} GOLD";
                        break;
                    case StoreBundleItemType.WeaponMod:
                        coloredName = GetWeaponModName(dataService, customColors, itemID, itemAmount);
                        break;
                    case StoreBundleItemType.WeaponBlueprint:
                        coloredName = GetWeaponBlueprintName(dataService, customColors, itemID, itemAmount);
                        break;
                    case StoreBundleItemType.Perk:
                        coloredName = GetPerkName(dataService, customColors, itemID, itemAmount);
                        break;
                    case StoreBundleItemType.Avatar:
                        coloredName = GetAvatarName(dataService, customColors, itemID);
                        break;
                    case StoreBundleItemType.Badge:
                        coloredName = GetBadgeName(dataService, customColors, itemID);
                        break;
                    case StoreBundleItemType.AvatarSkin:
                        coloredName = GetSkinName(dataService, customColors, itemID);
                        break;
                    case StoreBundleItemType.AvatarJetTrail:
                        coloredName = GetJetTrailName(dataService, customColors, itemID);
                        break;
                    default:
                        // Only logs, leaving coloredName null so the bundle name is returned.
                        // Nothing is logged when Container.Logger is null.
                        Container.Logger?.LogError(string.Format("{0} could not resolve type {1}: {2}",
                            nameof(GetColoredName),
                            nameof(itemType),
                            itemType));
                        break;
                }
            }
        }
        else if (bundle.CategoryID == 1003 && bundle.Items.Count == 1)
        {
            var pilotItem = bundle.Items[0];
            var itemType = (StoreBundleItemType)pilotItem.ItemTypeID;

            // Only avatars, skins and jet trails are colored here, and other item types leave
            // coloredName null.
            if (itemType == StoreBundleItemType.Avatar || itemType == StoreBundleItemType.AvatarSkin ||
                itemType == StoreBundleItemType.AvatarJetTrail)
            {
                // Unlike the category-3 path, the text shown is the bundle's name, and the item
                // only supplies the rarity color.
                coloredName = GetPilotColoredName(bundle.Name, pilotItem.ItemTypeID, pilotItem.ItemID,
                    pilotItem.Amount, dataService, playerCache, customColors);
            }
        }

        // Couldn't find item, so return default name
        return coloredName ?? bundle.Name;
    }

    /// <summary>
    /// Finds the rarity of an avatar, skin or jet trail and colors the given bundle name with it.
    /// If the lookup returns null, rarityID stays 0 and is cast like any other rarity. The result
    /// is therefore still a colored name rather than null.
    /// </summary>
    private static string GetPilotColoredName(string bundleName, int itemTypeID, int itemID, int itemAmount,
        IDataService dataService,
        IPlayerCache playerCache,
        CustomColors customColors)
    {
        var itemType = (StoreBundleItemType)itemTypeID;
        var rarityID = 0;
        switch (itemType)
        {
            case StoreBundleItemType.Avatar:
                var avatar = dataService.GetAvatar(itemID);
                if (avatar is not null)
                {
                    rarityID = avatar.RarityID;
                }

                break;
            case StoreBundleItemType.AvatarSkin:
                var skin = dataService.GetAvatarSkin(itemID);
                if (skin is not null)
                {
                    rarityID = skin.RarityID;
                }

                break;
            case StoreBundleItemType.AvatarJetTrail:
                var trail = dataService.GetJetTrail(itemID);
                if (trail is not null)
                {
                    rarityID = trail.RarityID;
                }

                break;
            default:
                Container.Logger?.LogError(string.Format("{0} could not resolve type {1}: {2}",
                    nameof(GetPilotColoredName),
                    nameof(itemType),
                    itemType));
                break;
        }

        return ToColoredName(bundleName, rarityID, customColors);
    }

    /// <summary>
    /// Needs both the weapon and its weapon type, and returns null if either lookup fails. The
    /// weapon name takes its rarity color, and the type name is always white. Example: weapon
    /// "Storm", type "Rifle", amount 3 gives &lt;COLOR=#hex&gt;STORM&lt;/COLOR&gt;
    /// &lt;COLOR=#FFFFFF&gt;RIFLE&lt;/COLOR&gt; x3. An amount of 1 or less drops the x suffix.
    /// </summary>
    private static string GetWeaponModName(IDataService dataService, CustomColors customColors, int weaponID,
        int itemAmount)
    {
        string coloredName = null;

        var weaponData = dataService.GetWeapon(weaponID);
        if (weaponData != null)
        {
            var weaponTypeData = dataService.GetWeaponType(weaponData.WeaponTypeID);
            if (weaponTypeData != null)
            {
                var color = ((StoreBundleColorSet)weaponData.RarityID).GetColorHex(customColors); // Use rarity color for weapon mod item
                if (itemAmount > 1)
                {
                    coloredName =
                        $"<COLOR=#{color}>{weaponData.Name.ToUpper()}</COLOR> <COLOR=#FFFFFF>{weaponTypeData.Name.ToUpper()}</COLOR> x{itemAmount}";
                }
                else
                {
                    coloredName =
                        $"<COLOR=#{color}>{weaponData.Name.ToUpper()}</COLOR> <COLOR=#FFFFFF>{weaponTypeData.Name.ToUpper()}</COLOR>";
                }
            }
        }

        return coloredName;
    }

    /// <summary>
    /// Here itemID is a weapon type ID, not a weapon ID. The name always uses the Blueprint color
    /// whatever the rarity. For example, type "Rifle" with amount 2 gives RIFLE BLUEPRINT x2 inside
    /// one color tag.
    /// </summary>
    private static string GetWeaponBlueprintName(IDataService dataService, CustomColors customColors, int itemID,
        int itemAmount)
    {
        string coloredName = null;

        var weaponTypeData = dataService.GetWeaponType(itemID);
        if (weaponTypeData != null)
        {
            var color = (StoreBundleColorSet.Blueprint).GetColorHex(customColors);

            if (itemAmount > 1)
            {
                coloredName = $"<COLOR=#{color}>{weaponTypeData.Name.ToUpper()} BLUEPRINT</COLOR> x{itemAmount}";
            }
            else
            {
                coloredName = $"<COLOR=#{color}>{weaponTypeData.Name.ToUpper()} BLUEPRINT</COLOR>";
            }
        }

        return coloredName;
    }

    /// <summary>
    /// Perks share the Blueprint color and the BLUEPRINT suffix with weapon blueprints, and only
    /// the lookup differs.
    /// </summary>
    private static string GetPerkName(IDataService dataService, CustomColors customColors, int itemID, int itemAmount)
    {
        string coloredName = null;

        var perkData = dataService.GetPerk(itemID);
        if (perkData != null)
        {
            var color = (StoreBundleColorSet.Blueprint).GetColorHex(customColors); // Blueprint color is used for perks
            if (itemAmount > 1)
            {
                coloredName = $"<COLOR=#{color}>{perkData.Name.ToUpper()} BLUEPRINT</COLOR> x{itemAmount}";
            }
            else
            {
                coloredName = $"<COLOR=#{color}>{perkData.Name.ToUpper()} BLUEPRINT</COLOR>";
            }
        }

        return coloredName;
    }

    /// <summary>
    /// This helper and the badge, skin and jet trail helpers below ignore the amount and use the
    /// item's own rarity color. Each returns null when its lookup fails.
    /// </summary>
    private static string GetAvatarName(IDataService dataService, CustomColors customColors, int avatarID)
    {
        string coloredName = null;

        var avatarData = dataService.GetAvatar(avatarID);
        if (avatarData != null)
        {
            var color = ((StoreBundleColorSet)avatarData.RarityID).GetColorHex(customColors);
            coloredName = $"<COLOR=#{color}>{avatarData.Name.ToUpper()}</COLOR>";
        }

        return coloredName;
    }

    private static string GetBadgeName(IDataService dataService, CustomColors customColors, int badgeID)
    {
        string coloredName = null;

        var badgeData = dataService.GetBadge(badgeID);
        if (badgeData != null)
        {
            var color = ((StoreBundleColorSet)badgeData.RarityID).GetColorHex(customColors);
            coloredName = $"<COLOR=#{color}>{badgeData.Name.ToUpper()}</COLOR>";
        }

        return coloredName;
    }

    private static string GetSkinName(IDataService dataService, CustomColors customColors, int skinID)
    {
        string coloredName = null;

        var skinData = dataService.GetAvatarSkin(skinID);
        if (skinData != null)
        {
            var color = ((StoreBundleColorSet)skinData.RarityID).GetColorHex(customColors);
            coloredName = $"<COLOR=#{color}>{skinData.Name.ToUpper()}</COLOR>";
        }

        return coloredName;
    }

    private static string GetJetTrailName(IDataService dataService, CustomColors customColors, int jetTrailID)
    {
        string coloredName = null;

        var jetTrailData = dataService.GetJetTrail(jetTrailID);
        if (jetTrailData != null)
        {
            var color = ((StoreBundleColorSet)jetTrailData.RarityID).GetColorHex(customColors);
            coloredName = $"<COLOR=#{color}>{jetTrailData.Name.ToUpper()}</COLOR>";
        }

        return coloredName;
    }

    /// <summary>
    /// Upper-cases the name and wraps it in the color tag for the given rarity. For example, "Ace
    /// Pack" with a rarity that maps to Epic becomes &lt;COLOR=#epichex&gt;ACE PACK&lt;/COLOR&gt;.
    /// </summary>
    private static string ToColoredName(string name, int rarityID, CustomColors customColors)
    {
        var color = ((StoreBundleColorSet)rarityID).GetColorHex(customColors);
        name = $"<COLOR=#{color}>{name.ToUpper()}</COLOR>";
        return name;
    }
}
