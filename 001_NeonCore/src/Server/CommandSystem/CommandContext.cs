using System;

namespace Neon.Core.Server.CommandSystem
{
    /// <summary>
    /// Where a command may run; a flag set, so a command can allow both.
    /// </summary>
    [Flags]
    public enum CommandContext
    {
        Client = 1,
        Server = 2,
        All = Client | Server
    }
}
