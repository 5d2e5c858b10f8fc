/*
 * Contract for a bit mask exposed as an int. Callers can read or set single bits by offset, reset
 * the value and size, and render the mask as a string.
 */
namespace Source.Core.BitMasking
{
    public interface IBitMask
    {
        int IntValue { get; }
        int Size { get; }
        bool GetBit(int offset);
        /// <summary>
        /// With no arguments, Reset gives value 0 and size 8.
        /// </summary>
        void Reset(int value = 0, int size = 8);
        void SetBit(int offset, bool flag);
        void SetFalse(int offset);
        void SetTrue(int offset);
        string ToString();
    }
}
