/*
 * A factory for EdgeIndicator prefab instances; it passes the prefab and an initial size, 10 by
 * default, to MonoFactory.
 */
using SYBEVAN.DependencyInjection.Factories;

namespace Source.Game.UI.Overlay
{
    public sealed class EdgeIndicatorFactory : MonoFactory<EdgeIndicator>
    {
        public EdgeIndicatorFactory(EdgeIndicator prefab, int initialSize = 10)
            : base(prefab, initialSize) { }
    }
}
