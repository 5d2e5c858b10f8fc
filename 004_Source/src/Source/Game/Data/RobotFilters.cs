/*
 * Builds the low-res prefab asset name from a visual-data name.
 */
namespace Source.Game.Data
{
    public sealed class RobotFilters
    {
        public static string FindLRPrefab(string visualDataName) => $"LR_{visualDataName}_Prefab";
    }
}
