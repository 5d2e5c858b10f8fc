/*
 * Wraps a ushort so a counter can run past 65535 and still order correctly. Increment and
 * Decrement wrap silently, and every ordering operator and CompareTo goes through IsNewer, which
 * takes the shorter distance around the circle as the true direction.
 */
using System;

namespace Neon.Core
{
    /// <summary>
    /// A 16-bit sequence number that wraps around. Comparison treats a number as newer when it is
    /// ahead by less than half the range, so 2 is newer than 65534.
    /// </summary>
    public struct SequenceNumber : IEquatable<SequenceNumber>, IComparable<SequenceNumber>
    {
        /// <summary>
        /// Half of the 65536 values; a gap larger than this is read as having wrapped.
        /// </summary>
        private const int HALF_RANGE = 32768;

        private ushort _value;

        public ushort Value { get { return _value; } }

        public SequenceNumber(ushort value)
        {
            _value = value;
        }

        public void Increment()
        {
            _value = unchecked((ushort)(_value + 1));
        }

        public void Decrement()
        {
            _value = unchecked((ushort)(_value - 1));
        }

        /// <summary>
        /// True when lhs is ahead of rhs, taking the wrap-around into account.
        /// </summary>
        private static bool IsNewer(ushort lhs, ushort rhs)
        {
            // For 2 and 65534, lhs < rhs and 65534 - 2 = 65532 > 32768, so 2 is newer. At a gap of
            // exactly 32768 the larger value counts as newer, so IsNewer(a, b) and IsNewer(b, a)
            // are never both true.
            return ((lhs > rhs) && (lhs - rhs <= HALF_RANGE)) ||
                   ((lhs < rhs) && (rhs - lhs > HALF_RANGE));
        }

        public static explicit operator SequenceNumber(ushort value) { return new SequenceNumber(value); }
        /// <summary>
        /// Only the low 16 bits are kept, so 65537 becomes 1 and -1 becomes 65535.
        /// </summary>
        public static explicit operator SequenceNumber(int value) { return new SequenceNumber(unchecked((ushort)value)); }
        public static explicit operator ushort(SequenceNumber value) { return value._value; }
        public static explicit operator int(SequenceNumber value) { return value._value; }

        public static bool operator ==(SequenceNumber lhs, SequenceNumber rhs) { return lhs._value == rhs._value; }
        public static bool operator !=(SequenceNumber lhs, SequenceNumber rhs) { return lhs._value != rhs._value; }
        public static bool operator >(SequenceNumber lhs, SequenceNumber rhs) { return IsNewer(lhs._value, rhs._value); }
        public static bool operator <(SequenceNumber lhs, SequenceNumber rhs) { return IsNewer(rhs._value, lhs._value); }
        public static bool operator >=(SequenceNumber lhs, SequenceNumber rhs) { return lhs._value == rhs._value || IsNewer(lhs._value, rhs._value); }
        public static bool operator <=(SequenceNumber lhs, SequenceNumber rhs) { return lhs._value == rhs._value || IsNewer(rhs._value, lhs._value); }

        public int CompareTo(SequenceNumber other)
        {
            // Equal values must return 0 here, since IsNewer is false in both directions when they
            // match.
            if (_value == other._value) { return 0; }
            return IsNewer(_value, other._value) ? 1 : -1;
        }

        public bool Equals(SequenceNumber other)
        {
            return _value == other._value;
        }

        public override bool Equals(object obj)
        {
            return (obj is SequenceNumber) && ((SequenceNumber)obj)._value == _value;
        }

        public override int GetHashCode()
        {
            return _value;
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
