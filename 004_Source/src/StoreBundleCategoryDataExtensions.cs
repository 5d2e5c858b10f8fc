/*
 * Treats store categories with an ID of 1000 or less as valid, so ID 1003, which GetColoredName
 * handles separately, returns false.
 */
using SYBEVAN.WebServices.Data;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;

public static class StoreBundleCategoryDataExtensions
{
    public static bool IsValidForStore(this StoreBundleCategoryData category)
    {
        return category.ID <= 1000;
    }
}
