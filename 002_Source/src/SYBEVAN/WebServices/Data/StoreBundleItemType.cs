/*
 * Store item kinds numbered 1 to 12, plus alias names that share those numbers. Because an alias
 * equals its base value, converting such a value to text may give either name.
 */
namespace SYBEVAN.WebServices.Data
{
    public enum StoreBundleItemType
    {
        Paragon = 1,
        Gold = 2,
        Weapon = 3,
        WeaponType = 4,
        Perk = 5,
        Avatar = 6,
        Badge = 7,
        WeaponXP = 8,
        Pack = 9,
        PerkBlueprint = 10,
        AvatarSkin = 11,
        Jet = 12,
        // Names the store code uses for the same item types.
        ParagonCurrency = Paragon,
        /// <summary>
        /// ParagonCurrency and ParagonBundle both equal Paragon (1), so a switch on this enum can't
        /// have separate cases for them.
        /// </summary>
        ParagonBundle = Paragon,
        GearStore = Gold,
        GoldBundle = Gold,
        WeaponMod = Weapon,
        WeaponBlueprint = WeaponType,
        AvatarJetTrail = Jet,
    }

}
