/*
 * Reads and writes one bit of Data as a bool. SetValue accepts a bool, or a string parsed by
 * bool.Parse.
 */
using System;

namespace BelriNor.Utilities.BitExtractors
{
    public class BitExtractorBoolean : BitExtractorBase
    {
        public BitExtractorBoolean(int bitOffset, byte[] defaultData = null) : base(1, bitOffset, defaultData)
        {

        }

        public override void SetValue(object value)
        {
            if (value is bool)
            {
                SetValue((bool)value);
                return;
            }
            else if (value is string)
            {
                SetValue(bool.Parse((string)value));
                return;
            }
            // A null value fails both type tests, so value.GetType() here throws
            // NullReferenceException instead of ArgumentException.
            throw new ArgumentException("Not supported " + value.GetType().Name);
        }

        protected override object Extract()
        {
            byte b = Data[ByteOffset];
            long num = (b >> BitShift) & Mask;
            return (num != 0);
        }

        private void SetValue(bool value)
        {
            if (value)
            {
                // Sets or clears only the bit at BitShift, and the other seven bits of the byte
                // keep their values.
                Data[ByteOffset] = (byte)(Data[ByteOffset] | ((byte)(1 << BitShift)));
            }
            else
            {
                Data[ByteOffset] = (byte)(Data[ByteOffset] & ~((byte)(1 << BitShift)));
            }
        }
    }
}
