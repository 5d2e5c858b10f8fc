/*
 * A MonoFactory for BadgeEntry built from the given prefab, with an initial size of 10 by default.
 */
using SYBEVAN.DependencyInjection.Factories;

namespace Source.Game.UI.Menus.Badges
{
    public sealed class BadgeEntryFactory : MonoFactory<BadgeEntry>
    {
        public BadgeEntryFactory(BadgeEntry prefab, int initialSize = 10) : base(prefab, initialSize)
        {

        }
    }
}
