/*
 * Editor asset pairing a weapon's editor definition with its visual data, created from the Data
 * menu with Shift+Alt+W.
 */
using SylaLio.WebServices;
using UnityEngine;

namespace Source.Game.Data
{
    [CreateAssetMenu(menuName = "Data/Create Weapon #&w", order = 20)]
    public class WeaponContainer : ScriptableObject
    {
        public EditorWeapon editorWeapon;

        public WeaponVisualData weaponVisualData;
    }
}
