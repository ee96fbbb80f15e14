/*
 * Base for extractors that read and write one field at a bit offset inside a byte array. The
 * constructor checks the sizes, splits the offset into ByteOffset and BitShift, and builds Mask.
 * Subclasses implement Extract and SetValue on Data using those values.
 */
using System;

namespace BelriNor.Utilities.BitExtractors
{
    public abstract class BitExtractorBase : IBitExtractor
    {
        public BitExtractorBase(int bitLength, int bitOffset, byte[] defaultData = null)
        {
            if (bitLength <= 0)
            {
                throw new ArgumentException("Specify a value not less than 1 for BitLength");
            }
            if (bitOffset < 0)
            {
                throw new ArgumentException("Specify a value not less than 0 for BitOffset");
            }
            // Example: bitLength 9 and bitOffset 12 give ceil(21 / 8) = 3 bytes, ByteOffset 1 and
            // BitShift 4.
            Data = defaultData ?? new byte[(int)Math.Ceiling((double)(bitLength + bitOffset) / 8)];
            ByteOffset = bitOffset / 8;
            BitShift = bitOffset % 8;
            // Sets the low bitLength bits of Mask, so 9 gives 0x1FF and 64 gives all ones.
            for (int i = 0; i < bitLength; i++)
            {
                Mask <<= 1;
                Mask |= 1U;
            }
        }

        public byte[] Data { get; set; }

        protected int ByteOffset { get; set; }

        protected int BitShift { get; set; }

        protected long Mask { get; set; }

        protected byte[] InitBytes { get; set; }

        /// <summary>
        /// This unboxes the value, so T must be the exact boxed type. GetValue&lt;int&gt;() on a
        /// field that returns short throws InvalidCastException.
        /// </summary>
        public virtual T GetValue<T>()
        {
            object ret;
            ret = Extract();
            return (T)ret;
        }

        public abstract void SetValue(object value);

        protected abstract object Extract();
    }
}
