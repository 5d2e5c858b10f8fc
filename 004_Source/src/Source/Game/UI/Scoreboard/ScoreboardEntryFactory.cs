using SYBEVAN.DependencyInjection.Factories;

namespace Source.Game.UI.Scoreboard
{
    /// <summary>
    /// Pool of scoreboard rows made from the row prefab.
    /// </summary>
    public sealed class ScoreboardEntryFactory : MonoFactory<ScoreboardEntryView>
    {
        public ScoreboardEntryFactory(ScoreboardEntryView prefab, int initialSize = DefaultPoolSize) : base(prefab, initialSize)
        {
        }
    }
}
