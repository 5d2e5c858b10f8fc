/*
 * Tests the command system: the lexer's splitting and its slash detection, and a client-side
 * GameEngine bound to methods marked with [Command]. Bound commands run with their string
 * arguments converted to parameter types. Unknown names, bad argument counts or types, and
 * commands for another context are refused without running anything. Binding the same command
 * names a second time throws.
 */
using System.Collections.Generic;
using Neon.Core.Client;
using Neon.Core.Server.CommandSystem;
using Xunit;
using Engine = Neon.Core.GameEngine.GameEngine;

namespace Game.Tests.NeonCore
{
    public sealed class CommandSystemTests
    {
        public sealed class Commands
        {
            public readonly List<string> Calls = new List<string>();

            [Command("give")]
            public void Give(string item, int count) { Calls.Add(item + " x" + count); }

            /// <summary>
            /// Private and marked Server context; the client engine must refuse to run it.
            /// </summary>
            [Command("sv_only", CommandContext.Server)]
            private void ServerOnly() { Calls.Add("server"); }

            [Command("cl_speed", CommandContext.Client)]
            public void Speed(float factor) { Calls.Add("speed " + factor.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        [Fact]
        public void TokenizeSplitsWordsQuotesAndTheLeadingSlash()
        {
            var lexer = new CommandLexer();
            var tokens = new List<string>();

            lexer.Tokenize("  /give \"big sword\" 3", tokens);

            // Leading spaces and the slash are dropped. The quoted pair becomes one token without
            // its quotes.
            Assert.Equal(new[] { "give", "big sword", "3" }, tokens);
            Assert.True(lexer.IsCommandString("  /give"));
            // The slash counts only at the start after spaces, not in the middle of text.
            Assert.False(lexer.IsCommandString("hello /give"));
        }

        private static (Engine, Commands, Foundation.RecordingLog) ClientEngine()
        {
            var log = new Foundation.RecordingLog();
            var engine = new Engine(log, null, new GameClient());
            var commands = new Commands();
            engine.BindCommands(commands);
            return (engine, commands, log);
        }

        [Fact]
        public void BoundCommandsRunWithConvertedArguments()
        {
            var (engine, commands, log) = ClientEngine();

            engine.ExecuteCommand("/give \"big sword\" 3");
            // This overload takes the command name without a slash and the arguments already
            // split.
            engine.ExecuteCommand("cl_speed", new List<string> { "1.5" });

            // "3" was converted to int and "1.5" to float before the methods ran.
            Assert.Equal(new[] { "big sword x3", "speed 1.5" }, commands.Calls);
            Assert.Empty(log.Warnings);
        }

        [Fact]
        public void UnknownCommandsWrongArgumentsAndOtherContextsAreRefused()
        {
            var (engine, commands, log) = ClientEngine();

            engine.ExecuteCommand("/nothing 1");
            engine.ExecuteCommand("/give sword many");
            engine.ExecuteCommand("/give sword");
            engine.ExecuteCommand("/sv_only");

            Assert.Empty(commands.Calls);
            // Only the two give attempts warn, one for "many" and one for the missing count. The
            // unknown command and the server-only command add no warning.
            Assert.Equal(2, log.Warnings.Count);
            Assert.All(log.Warnings, w => Assert.Contains("give", w));
        }

        [Fact]
        public void BindingTheSameCommandTwiceFails()
        {
            var (engine, _, _) = ClientEngine();

            // A new Commands instance carries the same names as those already bound, so binding it
            // throws.
            Assert.Throws<System.InvalidOperationException>(() => engine.BindCommands(new Commands()));
        }
    }
}
