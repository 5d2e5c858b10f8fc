/*
 * Pairs the victim and instigator controllers with the weapon used in a kill.
 */
using NorviRio.Core;
using Source.Core.WebServices.Data;

namespace Source.Core.ArmajetClientService
{
    public struct LocalPlayerKilledInfo
    {
        public BasePlayerController Victim;
        public BasePlayerController Instigator;
        public Weapon Weapon;
    }
}
