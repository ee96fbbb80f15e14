using System;
using System.Text;

namespace IOLinkCore.Commons.BitExtractors
{
    /// <summary>
    /// bit extractor of TimeSpan type
    /// </summary>
    public class BitExtractorTimeSpan : BitExtractorBase
    {
        /// <summary>constant (TimeSpan type bit length)</summary>
        private const int TimeSpanBitLength = 64;

        /// <summary>constant (TimeSpan type byte size)</summary>
        private const int TimeSpanByteSize = 8;

        /// <summary>constant (divide the 32bit by 4,294,967,296)</summary>
        private const double ConversionFactor = 4.294967296E9;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitExtractorTimeSpan" /> class.
        /// </summary>
        /// <param name="bitOffset">The bit offset.</param>
        /// <param name="defaultData">The default data.</param>
        public BitExtractorTimeSpan(int bitOffset, byte[] defaultData = null)
            : base(TimeSpanBitLength, bitOffset, defaultData)
        {
            // Byte alignment is required because the value is read and written as eight whole
            // bytes.
            if (bitOffset % 8 != 0)
            {
                throw new ArgumentException($"For TimeSpan type, BitOffset should be a multiple of 8. BitOffset was {bitOffset}");
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Not supported {value.GetType().Name}</exception>
        public override void SetValue(object value)
        {
            if (value is TimeSpan)
            {
                this.SetValue((TimeSpan)value);
                return;
            }

            throw new ArgumentException("Not supported " + value.GetType().Name);
        }

        /// <summary>
        /// Extracts this instance.
        /// </summary>
        /// <returns></returns>
        protected override object Extract()
        {
            Int64 value = BitConverter.ToInt64(this.Data, this.ByteOffset);
            // The stored Int64 is fixed-point with 32 fractional bits; dividing by 2^32 turns it
            // back into seconds.
            return TimeSpan.FromSeconds(value / ConversionFactor);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">For TimeSpan type, specify -2147483648.000sec ~ 2147483647.999sec. value is {value.TotalSeconds}sec</exception>
        private void SetValue(TimeSpan value)
        {
            // Keeps whole seconds within a signed 32-bit range so the scaled value fits an Int64;
            // -2147483648 is accepted and 2147483648 is not.
            if (value.TotalSeconds < -2147483648 || value.TotalSeconds >= 2147483648)
            {
                throw new ArgumentException($"For TimeSpan type, specify -2147483648.000sec ~ 2147483647.999sec. value is {value.TotalSeconds}sec");
            }

            // Scaling by 2^32 puts whole seconds in the upper 32 bits and the fraction in the
            // lower 32, so 1.5 s becomes 0x0000000180000000. The cast truncates toward zero.
            var data = BitConverter.GetBytes((Int64)(value.TotalSeconds * ConversionFactor));
            // All eight bytes are written without a bounds check, so Data needs ByteOffset + 8
            // bytes or an IndexOutOfRangeException is thrown.
            for (int i = data.Length - 1; i >= 0; i--)
            {
                Data[this.ByteOffset + i] = data[i];
            }
        }
    }
}
