/*
 * Stores a TimeSpan at a byte-aligned offset as a signed 64-bit fixed-point count of seconds with
 * 32 fractional bits, in BitConverter's machine byte order. The stored integer is the seconds
 * multiplied by 2^32.
 */
using System;

namespace BelriNor.Utilities.BitExtractors
{
    public class BitExtractorTimeSpan : BitExtractorBase
    {
        private const int TimeSpanBitLength = 64;   // TimeSpan接続時のビット幅（固定）
        private const int TimeSpanByteSize = 8;     // TimeSpan接続時のByte数（マスク）

        // 2^32 = 4,294,967,296、（約４３億）の「小数秒未満」を表現可能
        private const double ConversionFactor = 4294967296.0;

        public BitExtractorTimeSpan(int bitOffset, byte[] defaultData = null) : base(TimeSpanBitLength, bitOffset, defaultData)
        {
            if (bitOffset % 8 != 0)
            {
                throw new ArgumentException(string.Format("For TimeSpan type, BitOffset should be a multiple of 8. BitOffset was {0}", bitOffset));
            }
        }

        public override void SetValue(object value)
        {
            if (value is TimeSpan)
            {
                SetValue((TimeSpan)value);
                return;
            }
            throw new ArgumentException("Not supported " + value.GetType().Name);
        }

        protected override object Extract()
        {
            long value = BitConverter.ToInt64(Data, ByteOffset);
            // Example: a stored 6442450944 is 6442450944 / 4294967296 = 1.5 seconds.
            double seconds = value / ConversionFactor;
            return TimeSpan.FromSeconds(seconds);
        }

        private void SetValue(TimeSpan value)
        {
            // The bound keeps TotalSeconds * 2^32 inside the long range. The cast below truncates
            // toward zero, which drops anything finer than 1/2^32 second.
            if (value.TotalSeconds < -2147483648 || value.TotalSeconds >= 2147483648)
            {
                throw new ArgumentException(string.Format("For TimeSpan type, specify -2147483648.000sec ~ 2147483647.999sec. value is {0}sec", value.TotalSeconds));
            }
            byte[] bytes = BitConverter.GetBytes((long)(value.TotalSeconds * ConversionFactor));
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                Data[ByteOffset + i] = bytes[i];
            }
        }
    }
}
