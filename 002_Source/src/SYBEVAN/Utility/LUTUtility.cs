using System;
using System.Collections.Generic;
using SYBEVAN.Logging;

namespace SYBEVAN.Utility
{
    /// <summary>
    /// Class used to convert ints and floats to strings using a LUT to reduce allocations at runtime
    /// </summary>
    public static class LUTUtility
    {
        #region Settings
        
        private static readonly String NegativeSign    = "-";
        private static readonly String FloatFormat     = "N1";
        
        #endregion

        #region Members
        
        /// <summary>
        /// Covers 0 to 10000. Negative values use the same table with a sign in front, so the
        /// usable range is -10000 to 10000.
        /// </summary>
        private const Int32 IntLookUpLimit        = 10001;
        private const Int32 MinuteAndSecondsLookUpLimit = 600;
        /// <summary>
        /// Floats are cached from 0.0 to 21.0 in steps of 0.1, which is about 210 entries.
        /// </summary>
        private const Single FloatLookUpLimit     = 21.0f;

        private static ISBMLog _logger;
        private static bool    _isInitialized;

        /// <summary>
        /// These tables are prebuilt so that common numbers can be shown without allocating a new
        /// string on each call.
        /// </summary>
        private static String[] _intLookUp;
        private static String[] _intToMinuteAndSecondsLUT;
        
        private static Dictionary<Single, String> _floatLUT;
        
        #endregion

        #region LUT Generation
        
        /// <summary>
        /// Initializes the LUTUtility
        /// </summary>
        /// <param name="logger">Logger to which to log its messages to</param>
        public static void Init(ISBMLog logger)
        {
            _logger = logger;
            GenerateMaps();
        }

        /// <summary>
        /// Generates the LUT maps for the int and float LUTs
        /// </summary>
        private static void GenerateMaps()
        {
            _intLookUp = new String[IntLookUpLimit];
            
            for (Int32 i = 0; i < IntLookUpLimit; i++)
            {
                _intLookUp[i] = i.ToString();
            }
            
            // Each key is rounded to two decimals, which absorbs the error that builds up from
            // adding 0.1f again and again. Lookups still need an exact float match, so a caller
            // value such as 0.30000001f misses the table and falls back to formatting.
            _floatLUT = new Dictionary<Single, String>(210); //To make conversion more precise we get the 1st and 2nd decimal place.

            // Because of float drift the last step may land just above 21.0 and be left out.
            for (Single f = 0f; f <= FloatLookUpLimit; f += 0.1f)
            {
                _floatLUT.Add(((Single)Math.Round(f * 100)) / 100, f.ToString(FloatFormat));
            }

            _intToMinuteAndSecondsLUT = new String[MinuteAndSecondsLookUpLimit];

            // Starting from DateTime.MinValue, which is midnight, gives a clock that reads "m:ss"
            // for each second. For example, entry 75 is "1:15".
            DateTime dateTime = DateTime.MinValue;
            TimeSpan oneSecond = TimeSpan.FromSeconds(1);

            for (int i = 0; i < MinuteAndSecondsLookUpLimit; i++)
            {
                _intToMinuteAndSecondsLUT[i] = dateTime.ToString("m:ss");
                dateTime += oneSecond;
            }

            _isInitialized = true;
        }
        #endregion

        #region Conversion

        /// <summary>
        /// Converts a float number into a value in the LookUpTable
        /// </summary>
        /// <param name="value">Value to convert to string</param>
        /// <returns>Value from the LUT or N1 formatted string if not found</returns>
        public static String GetFloatStringFromLUT(Single value)
        {
            // If Init was skipped, the tables are built on first use, and the warning is logged
            // only when a logger has already been set.
            if (!_isInitialized)
            {
                _logger?.LogWarning("LUTUtility used without initializing with GenerateMaps!");
                GenerateMaps();
            }

            if (_floatLUT != null && _floatLUT.ContainsKey(value))
                return _floatLUT[value];
            
            _logger?.LogWarning("Value {0} is not contained in the floating point LUT", value);

            return value.ToString(FloatFormat);
        }

        /// <summary>
        /// Converts an int number into a value in the LookUpTable
        /// </summary>
        /// <param name="value">Value to convert to string</param>
        /// <returns>Value from the LUT or string if not found</returns>
        public static String GetIntStringFromLUT(this Int32 value)
        {
            if (!_isInitialized)
            {
                _logger?.LogWarning("LUTUtility used without initializing with GenerateMaps!");
                GenerateMaps();
            }
            
            // The bounds are exclusive on both sides, so -10001 and 10001 miss the table. Math.Abs
            // is safe here because the range check has already excluded Int32.MinValue.
            if (_intLookUp != null && _intLookUp.Length > 0 && value < _intLookUp.Length && value > -_intLookUp.Length)
            {
                return value >= 0 ? _intLookUp[value] : NegativeSign + _intLookUp[Math.Abs(value)];
            }
            
            _logger?.LogWarning("Value {0} is not contained in the integer LUT", value);

            return value.ToString();
        }

        /// <summary>
        /// Converts a number of seconds into a value in the LookUpTable for formatted minutes and seconds
        /// </summary>
        /// <param name="totalInSeconds">The value in seconds to convert</param>
        /// <returns>Value in format "M:SS", taken from the LUT when within its limit</returns>
        public static String GetMinuteAndSecondsString(Int32 totalInSeconds)
        {
            if (!_isInitialized)
            {
                _logger?.LogWarning("LUTUtility used without initializing with GenerateMaps!");
                GenerateMaps();
            }
            
            // A negative number of seconds skips the table and falls through to formatting below.
            if (totalInSeconds >= 0 && totalInSeconds < MinuteAndSecondsLookUpLimit)
                return _intToMinuteAndSecondsLUT[totalInSeconds];

            _logger?.LogWarning($"{nameof(GetMinuteAndSecondsString)} called with {totalInSeconds} which exceeds the limit of: {MinuteAndSecondsLookUpLimit}");
            
            TimeSpan timeSpan = TimeSpan.FromSeconds(totalInSeconds);
            // Minutes are not wrapped at an hour, so 3725 seconds becomes "62:05".
            return $"{(Int32)timeSpan.TotalMinutes:D1}:{timeSpan.Seconds:D2}";
        }
        #endregion
    }
}
