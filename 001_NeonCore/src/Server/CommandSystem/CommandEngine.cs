/*
 * Binds methods that carry the Command attribute on a context object to command names, and runs
 * them from text. BindAll reflects over the object's instance methods and wraps each marked one in
 * a CommandHandler keyed by name. The string overload of Execute checks for the slash prefix with
 * CommandLexer, tokenizes the text, splits off the name and forwards to the list overload. That
 * overload filters by context flags, and the handler converts each string argument with a
 * TypeConverter before invoking the method.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Neon.Core.Server.CommandSystem
{
    internal sealed class CommandEngine
    {
        /// <summary>
        /// Caches one TypeConverter per parameter and an argument array of matching length. The
        /// argument array is reused by every call of this handler, so values from one call stay in
        /// it until the next call overwrites them.
        /// </summary>
        private struct CommandHandler
        {
            private object _context;

            private MethodInfo _method;

            private TypeConverter[] _paramConverters;

            private object[] _paramList;

            private Command _commandProperties;
            public Command CommandProperties => _commandProperties;

            public CommandHandler(object context, MethodInfo method, Command commandProps)
            {
                _commandProperties = commandProps;
                _context = context;
                _method = method;

                ParameterInfo[] parameters = method.GetParameters();
                _paramConverters = new TypeConverter[parameters.Length];
                _paramList = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    Type parameterType = parameters[i].ParameterType;
                    // TypeDescriptor picks a converter per parameter type, so an int parameter
                    // turns the token "42" into 42 and a string parameter takes the token as is.
                    _paramConverters[i] = TypeDescriptor.GetConverter(parameterType);
                }
            }

            public void Execute(List<string> args)
            {
                // The token count must match the parameter count exactly. A method taking (int,
                // string) called with only ["5"] throws here before anything is converted.
                if (args.Count != _paramList.Length)
                {
                    throw new InvalidOperationException("Invalid parameters");
                }
                for (int i = 0; i < args.Count; i++)
                {
                    try
                    {
                        _paramList[i] = _paramConverters[i].ConvertFrom(args[i]);
                    }
                    catch
                    {
                        // Any conversion failure, such as "abc" for an int, is replaced by the
                        // same generic message, and the converter's own exception is dropped.
                        throw new InvalidOperationException("Invalid parameters");
                    }
                }
                try
                {
                    // Reflection wraps whatever the method throws in TargetInvocationException.
                    // The catch unwraps one level, or two when the inner exception is itself a
                    // TargetInvocationException, so callers see the method's own exception.
                    _method.Invoke(_context, _paramList);
                }
                catch (TargetInvocationException ex)
                {
                    if (ex.InnerException is TargetInvocationException)
                    {
                        throw ex.InnerException.InnerException;
                    }
                    throw ex.InnerException;
                }
            }
        }

        private Dictionary<string, CommandHandler> _handlers = new Dictionary<string, CommandHandler>();

        private CommandLexer _lexer = new CommandLexer();

        public void BindAll(object context)
        {
            Type type = context.GetType();
            // Binds only instance methods, public and non-public. Static methods are never bound,
            // and as usual with GetMethods, private methods declared on base types are not
            // returned.
            MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            foreach (MethodInfo methodInfo in methods)
            {
                // AllowMultiple is false on Command, so element 0 is the only attribute. inherit:
                // true also picks up attributes declared on overridden base methods.
                object[] customAttributes = methodInfo.GetCustomAttributes(typeof(Command), inherit: true);
                if (customAttributes.Length != 0)
                {
                    Command command = customAttributes[0] as Command;
                    // A duplicate name throws, whether it comes from the same object or an earlier
                    // BindAll call, and the first binding stays in place.
                    if (_handlers.ContainsKey(command.CommandName))
                    {
                        throw new InvalidOperationException(string.Format("Cannot bind command {0} to {2}.{1}, it is already bound to {3}", command.CommandName, methodInfo.Name, type.Name, _handlers[command.CommandName].CommandProperties.CommandContext.GetType().Name));
                    }
                    _handlers.Add(command.CommandName, new CommandHandler(context, methodInfo, command));
                }
            }
        }

        public void Execute(string command, List<string> args, CommandContext context)
        {
            if (!_handlers.ContainsKey(command))
            {
                // Unknown command names are ignored silently.
                return;
            }
            // Runs only when the handler's flags and the caller's flags share at least one bit. A
            // handler limited to one flag is skipped, with no error, for a caller that lacks that
            // flag.
            if ((_handlers[command].CommandProperties.CommandContext & context) != 0)
            {
                _handlers[command].Execute(args);
            }
        }

        public void Execute(string command, CommandContext context)
        {
            if (!_lexer.IsCommandString(command))
            {
                // Empty or all-whitespace text counts as a command string, so it passes this
                // check, yields no tokens and does nothing.
                throw new InvalidOperationException("Attempted to invoke command with non-command string");
            }
            List<string> tokens = new List<string>();
            _lexer.Tokenize(command, tokens);
            if (tokens.Count != 0)
            {
                // The first token is the command name and the rest become arguments, so "/kick
                // bob" runs "kick" with ["bob"].
                string commandName = tokens[0];
                tokens.RemoveAt(0);
                Execute(commandName, tokens, context);
            }
        }

        public bool IsCommandString(string command)
        {
            return _lexer.IsCommandString(command);
        }
    }
}
