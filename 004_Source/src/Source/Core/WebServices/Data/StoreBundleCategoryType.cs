namespace Source.Core.WebServices.Data
{
    /// <summary>
    /// The store bundle categories the store treats apart, by their category ID.
    /// </summary>
    public enum StoreBundleCategoryType
    {
        Gold = 1,
        Paragon = 2,
        Setups = 3,
        Promotions = 4,
        DynamicStore = 5,
    }
}
