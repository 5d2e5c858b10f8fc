/*
 * Maps a visual-data name to its menu (HR_) and in-game (LR_) prefab names.
 */
namespace Source.Game.Data
{
    public sealed class JetTrailFilters {
        public static string MenuPrefab(string visualDataName) => $"HR_{visualDataName}";
        public static string InGamePrefab(string visualDataName) => $"LR_{visualDataName}";
    }
}
