using System;

namespace Neon.Core
{
    /// <summary>
    /// Identifies a spawned entity on every host. The value 0 means "not spawned"; rooms hand out
    /// IDs starting at Default.
    /// </summary>
    public struct NetworkEntityID : IEquatable<NetworkEntityID>
    {
        /// <summary>
        /// The first ID a room hands out.
        /// </summary>
        public static readonly NetworkEntityID Default = new NetworkEntityID(1u);

        private uint _value;

        public uint Value { get { return _value; } }

        public NetworkEntityID(uint value)
        {
            _value = value;
        }

        /// <summary>
        /// Moves to the next ID; 0 is skipped when the value wraps, since it means "not spawned".
        /// </summary>
        public void Increment()
        {
            _value++;
            if (_value == 0) { _value = 1; }
        }

        public static bool operator ==(NetworkEntityID lhs, NetworkEntityID rhs)
        {
            return lhs._value == rhs._value;
        }

        public static bool operator !=(NetworkEntityID lhs, NetworkEntityID rhs)
        {
            return lhs._value != rhs._value;
        }

        public bool Equals(NetworkEntityID other)
        {
            return _value == other._value;
        }

        public override bool Equals(object obj)
        {
            return (obj is NetworkEntityID) && ((NetworkEntityID)obj)._value == _value;
        }

        public override int GetHashCode()
        {
            return (int)_value;
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
