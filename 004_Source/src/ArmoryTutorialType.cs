/*
 * Lists the three armory choices a tutorial can cover: loadout, mod and weapon.
 */
using NorviRio.Core;
public enum ArmoryTutorialType
{
    LoadoutSelection,
    ModSelection,
    WeaponSelection
}
