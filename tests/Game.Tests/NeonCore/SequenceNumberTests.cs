/*
 * Checks that SequenceNumber wraps at 65535 in both directions and that its comparisons treat a
 * just-wrapped value as newer, but not a value more than half the range ahead.
 */
using Neon.Core;
using Xunit;

namespace Game.Tests.NeonCore
{
    public sealed class SequenceNumberTests
    {
        [Fact]
        public void NewerAcrossTheWrapAround()
        {
            var old = (SequenceNumber)65534;
            var next = old;
            next.Increment();
            next.Increment();
            next.Increment();

            // Starting from 65534, the three increments give 65535, then 0, then 1.
            Assert.Equal(1, (ushort)next);
            Assert.True(next > old);
            Assert.True(old < next);
            Assert.False((SequenceNumber)40000 > (SequenceNumber)5000);

            next.Decrement();
            next.Decrement();
            Assert.Equal((SequenceNumber)65535, next);
        }
    }
}
