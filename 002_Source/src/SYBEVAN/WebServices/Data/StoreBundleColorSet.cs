/*
 * Color sets for store bundles, numbered from 1, so no member has the value 0.
 */
namespace SYBEVAN.WebServices.Data
{
    public enum StoreBundleColorSet
    {
        Common = 1,
        Rare = 2,
        Epic = 3,
        Legendary = 4,
        Blueprint = 5,
        Gold = 6,
        Paragon = 7,
        Uncommon = 8,
    }
}
