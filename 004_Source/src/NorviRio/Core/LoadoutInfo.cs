/*
 * Pairs a primary and a secondary Weapon in a value whose readonly fields are set only by the
 * constructor.
 */
using Source.Core.WebServices.Data;

namespace NorviRio.Core {
    public struct LoadoutInfo {
        public readonly Weapon PrimaryWeapon;
        public readonly Weapon SecondaryWeapon;

        public LoadoutInfo(Weapon primaryWeapon, Weapon secondaryWeapon) {
            PrimaryWeapon = primaryWeapon;
            SecondaryWeapon = secondaryWeapon;
        }
    }
}
