/*
 * Tests LUTUtility formatting of ints, floats and minute:second text after Init with a log. Also
 * tests ParseUtility filling an existing int array from a comma list, with bad entries set to zero
 * and logged.
 */
using SYBEVAN.Utility;
using Xunit;

namespace Game.Tests.Foundation
{
    public sealed class UtilityTests
    {
        [Fact]
        public void LutUtilityFormatsFromItsTablesAndFallsBackOutsideThem()
        {
            var log = new RecordingLog();
            LUTUtility.Init(log);

            Assert.Equal("-42", (-42).GetIntStringFromLUT());
            Assert.Equal("20001", 20001.GetIntStringFromLUT());
            // The expected text is built with ToString("N1"), so the check holds under any
            // culture's decimal separator.
            Assert.Equal(2.5f.ToString("N1"), LUTUtility.GetFloatStringFromLUT(2.5f));
            Assert.Equal("1:15", LUTUtility.GetMinuteAndSecondsString(75));
            // 3725 s is 62 min 5 s. Minutes are not wrapped into hours, and the seconds get two
            // digits.
            Assert.Equal("62:05", LUTUtility.GetMinuteAndSecondsString(3725));
        }

        [Fact]
        public void ParseUtilityParsesCommaListsAndZeroesBadEntries()
        {
            var log = new RecordingLog();
            int[] values = new int[3];
            int[] reused = values;

            // The spaces around "7" are accepted. "x" becomes 0 and produces exactly one logged
            // error. The array is filled in place, as Assert.Same confirms.
            ParseUtility.ParseCommaDelimitedIntString(log, "4, 7,x", ref values);

            Assert.Same(reused, values);
            Assert.Equal(new[] { 4, 7, 0 }, values);
            Assert.Single(log.Errors);
        }
    }
}
