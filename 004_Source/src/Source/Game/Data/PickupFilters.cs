/*
 * Builds the low-res preview asset name for a pickup's visual data.
 */
namespace Source.Game.Data
{
    public sealed class PickupFilters {
        public static string PickupPreview(string visualDataName) => $"LR_{visualDataName}_Preview";
    }
}
