using AldaTia.Logs;
using System;
using System.Text;

namespace IOLinkCore.Commons.BitExtractors
{
    /// <summary>
    /// bit extractor of Integer32 type
    /// </summary>
    public class BitExtractorInteger32 : BitExtractorBase
    {
        /// <summary>defines the valid min bit length</summary>
        private const int VALIDMINBITLENGTH = 17;

        /// <summary>defines the valid min bit length</summary>
        private const int ValidMaxBitLength = 32;

        /// <summary>the minimum value to be able to accept</summary>
        private Int32 minValue = 0;

        /// <summary>the maximum value to be able to accept</summary>
        private Int32 maxValue = 0;

        /// <summary>the mask to check the sign</summary>
        private Int32 signedMask = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitExtractorInteger32" /> class.
        /// </summary>
        /// <param name="bitLength">Length of the bit.</param>
        /// <param name="bitOffset">The bit offset.</param>
        /// <param name="defaultData">The default data.</param>
        /// <exception cref="System.ArgumentException">For Integer32 type, specify {VALIDMINBITLENGTH}~{ValidMaxBitLength} for BitLength. BitLength was {bitLength}</exception>
        public BitExtractorInteger32(int bitLength, int bitOffset, byte[] defaultData = null)
            : base(bitLength, bitOffset, defaultData)
        {
            if (bitLength < VALIDMINBITLENGTH || bitLength > ValidMaxBitLength)
            {
                throw new ArgumentException($"For Integer32 type, specify {VALIDMINBITLENGTH}~{ValidMaxBitLength} for BitLength. BitLength was {bitLength}");
            }

            // Inverse of the shifted field mask; ANDing with it clears only this field's bits.
            this.InitBytes = BitConverter.GetBytes((Int32)~(this.Mask << this.BitShift));
            this.minValue = this.CalcMinValue(bitLength);
            this.maxValue = this.CalcMaxValue(bitLength);
            // For a 20-bit field the minimum and sign mask is -524288 (0xFFF80000), and the
            // maximum is 524287.
            this.signedMask = this.minValue;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Decimal values are not allowed</exception>
        /// <exception cref="System.ArgumentException">Not supported {value.GetType().Name}</exception>
        public override void SetValue(object value)
        {
            // Fractional Double or Decimal values are rejected, because Convert.ToInt32 would
            // round them.
            if ((value is Double && (Double)value % 1 != 0) || (value is Decimal && (Decimal)value % 1 != 0))
            {
                throw new ArgumentException("Decimal values are not allowed");
            }

            // Unsigned types fall through to Not supported, and out-of-range values make
            // Convert.ToInt32 throw OverflowException.
            if (value is SByte || value is Int16 || value is Int32 || value is Int64 || value is Double || value is Decimal)
            {
                this.SetValue(Convert.ToInt32(value));
                return;
            }

            if (value is String)
            {
                this.SetValue(Int32.Parse(value.ToString()));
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
            try
            {
                byte[] con = (byte[])this.Data.Clone();
                // Copies everything from ByteOffset to the end into a zeroed buffer of at least
                // four bytes, so a field in the last bytes of Data still reads as an Int32. For
                // example, 6 bytes with ByteOffset 4 give 2 data bytes and 2 zero bytes.
                int dataLength = con.Length - this.ByteOffset;
                byte[] data = dataLength > 4 ? new byte[dataLength] : new byte[4];
                Buffer.BlockCopy(con, ByteOffset, data, 0, dataLength);
                Int32 result = (Int32)((BitConverter.ToInt32(data, 0) >> this.BitShift) & this.Mask);
                // Sign-extends: a 20-bit 0xFFFFF becomes 0xFFFFF | 0xFFF80000, which is -1.
                return (result & this.signedMask) != 0 ? (result | this.signedMask) : result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Invalid value specified, valid values are {this.minValue}~{this.maxValue}</exception>
        private void SetValue(Int32 value)
        {
            // The check runs before masking, so masking only drops sign-extension bits of negative
            // values.
            if (value < this.minValue || this.maxValue < value)
            {
                throw new ArgumentException($"Invalid value specified, valid values are {this.minValue}~{this.maxValue}");
            }

            var values = BitConverter.GetBytes((Int32)((value & this.Mask) << this.BitShift));

            // Writes up to four bytes but stops at the end of Data, so bytes of the shifted value
            // beyond the buffer are dropped.
            for (int i = 0; i < 4; i++)
            {
                if (this.ByteOffset + i >= Data.Length)
                {
                    break;
                }

                this.Data[this.ByteOffset + i] &= this.InitBytes[i];    // clear the parts applicable to the own item in the underlying byte array
                this.Data[this.ByteOffset + i] |= values[i];            // set the n th byte to be set to 1
            }
        }

        /// <summary>
        /// Calculates the value of the minimum.
        /// </summary>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns></returns>
        private Int32 CalcMinValue(int bitLength)
        {
            // For 32 bits this reaches Int32.MinValue, and for 17 bits -65536.
            Int32 result = -1;
            for (int i = 1; i < bitLength; i++)
            {
                result <<= 1;
            }

            return result;
        }

        /// <summary>
        /// Calculates the value of the maximum.
        /// </summary>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns></returns>
        private Int32 CalcMaxValue(int bitLength)
        {
            // Yields bitLength - 1 one bits, e.g. 65535 for 17 bits.
            Int32 result = 0;
            for (int i = 1; i < bitLength; i++)
            {
                result <<= 1;
                result |= 1;
            }

            return result;
        }
    }
}
