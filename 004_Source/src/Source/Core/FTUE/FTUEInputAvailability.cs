/*
 * Flags for which inputs are available, packed into a signed byte.
 */
using System;

namespace Source.Core.FTUE
{
    [Flags]
    public enum FTUEInputAvailability : sbyte
    {
        /// <summary>
        /// In an sbyte, -1 has every bit set, so HasFlag on Invalid is true for every flag; test
        /// for it by equality instead.
        /// </summary>
        Invalid = -1,
        Nothing = 0,
        HorizontalInput = 1 << 0,
        VerticalInput = 1 << 1,
        DodgeInput = 1 << 2,
        WeaponSwitching = 1 << 3,
        PrimaryFiring = 1 << 4,
        SecondaryFiring = 1 << 5,
        Ultimate = 1 << 6,
        /// <summary>
        /// sbyte.MaxValue is 127, which is bits 0 to 6 and so exactly the seven single-input flags
        /// combined.
        /// </summary>
        Everything = sbyte.MaxValue,
        HorizontalAndVerticalInput = HorizontalInput | VerticalInput
    }
}
