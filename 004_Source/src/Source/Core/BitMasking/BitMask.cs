using UnityEngine;

namespace Source.Core.BitMasking
{
    public sealed class BitMask : IBitMask
    {
        private int _intValue;
        private int _size;

        private int _maxValue;

        public BitMask()
        {  
            _intValue = 0;

            SetLength(8);
        }

        public int Size
        {
            get { return _size; }
        }

        public int IntValue
        {
            get { return _intValue; }
        }

        /// <summary>
        /// Size only changes how ToString pads the output; set and get operations are not limited
        /// by it.
        /// </summary>
        public void Reset(int value = 0, int size = 8)
        {
            _intValue = value;
            SetLength(size);
        }

        private void SetLength(int bits)
        {
            _size = bits;
            // Holds 2^size, for example 256 for eight bits, and is used only to shift negative
            // values in ToString.
            _maxValue = (int)Mathf.Pow(2, _size);
        }

        /// <summary>
        /// Sets the given Offset to an zero.
        /// </summary>
        /// <param name="offset">The Offset.</param>
        public void SetFalse(int offset)
        {
            // Offsets outside 0 to 31 wrap around, because C# masks int shift counts to their low
            // five bits.
            _intValue &= ~(1 << offset);
        }

        /// <summary>
        /// Sets the given Offset to 1.
        /// </summary>
        /// <param name="offset">The Offset.</param>
        public void SetTrue(int offset)
        {
            _intValue |= (1 << offset);
        }

        /// <summary>
        /// Gets the boolean value at the given Offset. True = 1, False = 0;
        /// </summary>
        /// <param name="offset">The Offset.</param>
        /// <returns>A boolean.</returns>
        public bool GetBit(int offset)
        {
            return ((_intValue & (1 << offset)) != 0);
        }

        /// <summary>
        /// Sets the bits of the given Offsets to the boolean values.
        /// </summary>
        /// <param name="offset">The Offset.</param>
        /// <param name="flag">The boolean value to set that Offset to.</param>
        public void SetBit(int offset, bool flag)
        {
            if(flag)
            {
                SetTrue(offset);
            }
            else
            {
                SetFalse(offset);
            }
        }

        /// <summary>
        /// Converts the integer to its Bit representation as a string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A negative value is shifted up by 2^size; for example, -1 with size 8 becomes 255,
            // printed as 11111111.
            int value = (_intValue < 0) ? _intValue + _maxValue : _intValue;
            string bitValue = System.Convert.ToString(value, 2);
            
            // Pads with leading zeros to Size digits; longer values are never truncated.
            while(bitValue.Length < _size)
            {
                bitValue = "0" + bitValue;
            }

            return bitValue;
        }
    }
}
