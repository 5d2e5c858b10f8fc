/*
 * Provides a MonoFactory for PlayerSeeker objects, built from a prefab and an initial size.
 */
using SYBEVAN.DependencyInjection.Factories;

namespace Source.Game.UI.Gameplay.XPCoin
{
    public sealed class XPCoinFactory : MonoFactory<PlayerSeeker>
    {
        public XPCoinFactory(PlayerSeeker prefab, int initialSize) : base(prefab, initialSize) { }
    }
}
