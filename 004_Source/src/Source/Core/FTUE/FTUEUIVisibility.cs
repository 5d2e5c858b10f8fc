/*
 * Flags for which UI elements are visible, stored in a ushort so up to 16 flags fit.
 */
using System;

namespace Source.Core.FTUE
{
    [Flags]
    public enum FTUEUIVisibility : ushort
    {
        Nothing               = 0,
        Ultimate              = 1 << 0,
        Ammo                  = 1 << 1,
        Fuel                  = 1 << 2,
        LeftStick             = 1 << 3,
        PrimaryStick          = 1 << 4,
        SecondaryStick        = 1 << 5,
        RoundStateBar         = 1 << 6,
        DodgeButton           = 1 << 7,
        PlayerHealthBar       = 1 << 8,
        /// <summary>
        /// ushort.MaxValue sets all 16 bits, so Everything also covers bits with no named flag.
        /// </summary>
        Everything            = ushort.MaxValue,
        /// <summary>
        /// Ammo, Fuel and PlayerHealthBar are 2, 4 and 256, giving 262; adding both sticks (16 and
        /// 32) gives 310 for PlayerResourcesAndWeapons.
        /// </summary>
        PlayerResources       = Ammo | Fuel | PlayerHealthBar,
        PlayerResourcesAndWeapons = PlayerResources | PrimaryStick | SecondaryStick,
    }
}
