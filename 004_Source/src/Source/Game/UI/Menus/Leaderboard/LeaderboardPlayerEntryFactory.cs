/*
 * Pool factory for LeaderboardPlayerEntry rows that passes a prefab and an initial size, which
 * defaults to 10, to MonoFactory.
 */
using SYBEVAN.DependencyInjection.Factories;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class LeaderboardPlayerEntryFactory : MonoFactory<LeaderboardPlayerEntry>
    {
        public LeaderboardPlayerEntryFactory(LeaderboardPlayerEntry prefab, int initialSize = 10) : base(prefab,
            initialSize)
        {
        }
    }
}
