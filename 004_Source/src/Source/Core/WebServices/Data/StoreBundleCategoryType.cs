using SYBEVAN.WebServices.Data;

namespace Source.Core.WebServices.Data
{
    /// <summary>
    /// The store bundle categories the store treats apart, by their category ID; the first three
    /// are the IDs StoreBundleData names.
    /// </summary>
    public enum StoreBundleCategoryType
    {
        Paragon = StoreBundleData.ParagonCategoryID,
        Gold = StoreBundleData.GoldCategoryID,
        DynamicStore = StoreBundleData.DynamicCategoryID,
        Promotions = 4,
        Setups = 5,
    }
}
