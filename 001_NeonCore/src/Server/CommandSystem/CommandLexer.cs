/*
 * Splits command text into tokens separated by whitespace, treating a double-quoted run as a
 * single token, and drops the leading '/' of a command string. Every token is built in one
 * 4096-character buffer kept in a field, so calls on one instance must not overlap. A token longer
 * than 4096 characters makes the buffer write throw IndexOutOfRangeException.
 */
using System;
using System.Collections.Generic;

namespace Neon.Core.Server.CommandSystem
{
    public sealed class CommandLexer
    {
        private char[] _tokenBuffer;

        private int _tokenSize;

        public CommandLexer()
        {
            _tokenBuffer = new char[4096];
            _tokenSize = 0;
        }

        public void Tokenize(string input, List<string> outputTokens)
        {
            // Resetting here discards any partial token left by an earlier call.
            _tokenSize = 0;
            bool inQuotes = false;

            bool expectPrefix = IsCommandString(input);
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                // Only the first '/' is skipped, and only for command strings. Later slashes stay
                // in tokens, so "/give a/b" yields ["give", "a/b"].
                if (c == '/' && expectPrefix)
                {
                    expectPrefix = false;
                    continue;
                }
                if (!inQuotes)
                {
                    if (char.IsWhiteSpace(c))
                    {
                        if (_tokenSize > 0)
                            outputTokens.Add(new string(_tokenBuffer, 0, _tokenSize));
                        _tokenSize = 0;
                        continue;
                    }
                    // An opening quote ends any token in progress, so ab"cd" yields ["ab", "cd"].
                    if (c == '"')
                    {
                        if (_tokenSize > 0)
                        {
                            outputTokens.Add(new string(_tokenBuffer, 0, _tokenSize));
                        }
                        inQuotes = true;
                        _tokenSize = 0;
                        continue;
                    }
                    _tokenBuffer[_tokenSize++] = c;
                }
                else
                {
                    if (c == '"')
                    {
                        // A closing quote always emits its token, so "" produces an empty-string
                        // token, which whitespace alone never does.
                        outputTokens.Add(new string(_tokenBuffer, 0, _tokenSize));
                        _tokenSize = 0;
                        inQuotes = false;
                        continue;
                    }
                    _tokenBuffer[_tokenSize++] = c;
                }
            }
            // Flushes the last token. An unterminated quote keeps the rest of the text, so /say
            // "hi there yields ["say", "hi there"].
            if (_tokenSize > 0)
            {
                outputTokens.Add(new string(_tokenBuffer, 0, _tokenSize));
                _tokenSize = 0;
            }
        }

        /// <summary>
        /// Returns true when the first non-whitespace character is '/', false for any other
        /// character, and true for empty or all-whitespace input.
        /// </summary>
        public bool IsCommandString(string input)
        {
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '/')
                {
                    return true;
                }
                if (!char.IsWhiteSpace(input[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
