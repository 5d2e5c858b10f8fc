/*
 * Bit flags 1, 2 and 4, so iOS | Desktop equals 5; no member is 0.
 */
using System;

namespace Source.Game.UI.Menus.Settings
{
    [Flags]
    public enum SupportedPlatform
    {
        iOS = 1,
        Android = 2,
        Desktop = 4
    }
}
