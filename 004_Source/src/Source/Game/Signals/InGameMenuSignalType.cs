/*
 * Combinable flags for in-game menu parts; the first flag is 2.
 */
using System;

namespace Source.Game.Signals
{
    [Flags]
    public enum InGameMenuSignalType
    {
        None = 0,
        MessageBox = 1 << 1,
        DebugService = 1 << 2,
        NavigationBar = 1 << 3,
        Chat = 1 << 4,
    }
}
