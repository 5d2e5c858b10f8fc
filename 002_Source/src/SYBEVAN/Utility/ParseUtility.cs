using System;
using SYBEVAN.Logging;

namespace SYBEVAN.Utility
{
    /// <summary>
    /// Utility class for parsing values
    /// </summary>
    public static class ParseUtility
    {
        /// <summary>
        /// Parses the integer strings from the string to the int array in the order they appear
        /// </summary>
        /// <param name="logger">The logger to use to log all warnings and errors</param>
        /// <param name="stringToParse">The string to parse</param>
        /// <param name="outList">
        ///     The int array to reference, if any supplied is the correct size it will parse the values into it,
        ///     otherwise a new array of the correct size is made
        /// </param>
        public static void ParseCommaDelimitedIntString(ISBMLog logger, String stringToParse, ref Int32[] outList)
        {
            // Each piece is parsed in turn, so an empty string gives one entry and "1,,2" gives
            // three. Spaces around a number are accepted by TryParse.
            String[] subStrings = stringToParse.Split(',');
            Int32 length        = subStrings.Length;
            
            // The caller's array is reused only when its length matches exactly, which avoids an
            // allocation on repeated parses.
            if (outList == null || outList.Length != length)
                outList = new Int32[length];
            
            for (Int32 i = 0; i < length; i++)
            {
                // A piece that fails to parse is logged and its slot is set to 0, and the
                // remaining pieces are still parsed.
                if (!Int32.TryParse(subStrings[i], out outList[i]))
                {
                    logger.LogError($"subString[{i}] : {subStrings[i]} could not be parsed!");
                }
            }
        }
    }
}
