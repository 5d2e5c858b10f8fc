/*
 * Factory for WeaponCard instances made from one prefab, which passes the prefab and an initial
 * size, 10 by default, to MonoFactory.
 */
using SYBEVAN.DependencyInjection.Factories;

namespace Source.Game.UI
{
    public sealed class WeaponCardFactory : MonoFactory<WeaponCard>
    {
        public WeaponCardFactory(WeaponCard prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }
    }
}
