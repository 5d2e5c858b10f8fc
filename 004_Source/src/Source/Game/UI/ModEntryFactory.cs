/*
 * Factory for ModEntry objects built from one prefab, passing the prefab and an initial size (10
 * by default) to its base.
 */
using SYBEVAN.DependencyInjection.Factories;
using Source.Game.UI.Menus.Armory;

namespace Source.Game.UI
{
    public sealed class ModEntryFactory : MonoFactory<ModEntry>
    {
        public ModEntryFactory(ModEntry prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }
    }
}
