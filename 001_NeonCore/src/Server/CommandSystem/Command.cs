/*
 * Marks a method as a command handler, holding its command name and context flags, which
 * CommandEngine ANDs against the caller's context; the one-argument constructor sets
 * CommandContext.All.
 */
using Neon.Core.IO;
using System;

namespace Neon.Core.Server.CommandSystem
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class Command : Attribute
    {
        public CommandContext CommandContext;

        public string CommandName;

        // Hide to prevent misuse
        private Command()
        {
        }

        public Command(string commandName)
        {
            CommandName = commandName;
            CommandContext = CommandContext.All;
        }

        public Command(string commandName, CommandContext context)
        {
            CommandName = commandName;
            CommandContext = context;
        }
    }
}
