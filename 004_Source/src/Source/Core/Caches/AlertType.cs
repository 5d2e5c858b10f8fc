/*
 * Kinds of item an alert can refer to, from weapon types to badges.
 */
namespace Source.Core.Caches
{
    public enum AlertType
    {
        WeaponType,
        Weapon,
        Avatar,
        Skin,
        JetTrail,
        Perk,
        Badge
    }
}
