/*
 * Stores a 32-bit float at a byte-aligned offset, in BitConverter's machine byte order for both
 * reading and writing. Numeric inputs go through Convert.ToSingle and strings go through
 * float.Parse.
 */
using System;

namespace BelriNor.Utilities.BitExtractors
{
    public class BitExtractorFloat32 : BitExtractorBase
    {
        private const int FloatBitLength = 32;
        public BitExtractorFloat32(int bitOffset, byte[] defaultData = null) : base(FloatBitLength, bitOffset, defaultData)
        {
            // The base constructor has already sized Data when this runs. Extract and SetValue
            // ignore BitShift, so the offset must leave it at 0.
            if (bitOffset % 8 != 0)
            {
                throw new ArgumentException(string.Format("For Float32 type, BitOffset should be a multiple of 8. BitOffset was {0}", bitOffset));
            }
        }

        public override void SetValue(object value)
        {
            if (value is float || value is double || value is decimal || value is sbyte ||
                value is short || value is int || value is long || value is byte ||
                value is ushort || value is uint || value is ulong)
            {
                // double and decimal inputs are narrowed, so any precision beyond float is lost.
                SetValue(Convert.ToSingle(value));
                return;
            }
            else if (value is string)
            {
                SetValue(float.Parse((string)value));
                return;
            }
            throw new ArgumentException("Not supported " + value.GetType().Name);
        }

        protected override object Extract()
        {
            return BitConverter.ToSingle(Data, ByteOffset);
        }

        private void SetValue(float value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            // Copies the four bytes to ByteOffset through ByteOffset + 3, and Data must be long
            // enough to hold them or indexing throws.
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                Data[ByteOffset + i] = bytes[i];
            }
        }
    }
}
