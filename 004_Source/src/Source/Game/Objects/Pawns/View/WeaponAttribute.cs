/*
 * Bit-flag enum whose values combine with OR; None is 0.
 */
using System;

namespace Source.Game.Objects.Pawns.View
{
    [Flags]
    public enum WeaponAttribute
    {
        None = 0,
        OneShot = 1,
    }
}
