/*
 * MonoFactory that builds armory weapon entries from a prefab; initialSize defaults to 10 and is
 * passed to the base factory.
 */
using UnityEngine;

using SYBEVAN.DependencyInjection.Factories;
using Source.Game.UI.Menus.Armory;

namespace Source.Game.UI
{
    public sealed class WeaponEntryFactory : MonoFactory<ArmoryWeaponEntry>
    {
        public WeaponEntryFactory(ArmoryWeaponEntry prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }
    }
}
