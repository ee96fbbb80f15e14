using System;
using System.Text;

namespace IOLinkCore.Commons.BitExtractors
{
    /// <summary>
    /// bit extractor of UInteger64 type
    /// </summary>
    public class BitExtractorUInteger64 : BitExtractorBase
    {
        /// <summary>defines the valid min bit length</summary>
        private const int ValidMinBitLength = 33;

        /// <summary>defines the valid min bit length</summary>
        private const int ValidMaxBitLength = 64;

        /// <summary>the minimum value to be able to accept</summary>
        private UInt64 minValue = 0;

        /// <summary>the maximum value to be able to accept</summary>
        private UInt64 maxValue = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitExtractorUInteger64" /> class.
        /// </summary>
        /// <param name="bitLength">Length of the bit.</param>
        /// <param name="bitOffset">The bit offset.</param>
        /// <param name="defaultData">The default data.</param>
        /// <exception cref="System.ArgumentException">For UInteger64 type, specify {ValidMinBitLength}~{ValidMaxBitLength} for BitLength. BitLength was {bitLength}</exception>
        public BitExtractorUInteger64(int bitLength, int bitOffset, byte[] defaultData = null) 
            : base(bitLength, bitOffset, defaultData)
        {
            if (bitLength < ValidMinBitLength || bitLength > ValidMaxBitLength)
            {
                throw new ArgumentException($"For UInteger64 type, specify {ValidMinBitLength}~{ValidMaxBitLength} for BitLength. BitLength was {bitLength}");
            }

            this.InitBytes = BitConverter.GetBytes((UInt64)~(this.Mask << this.BitShift));
            this.minValue = this.CalcMinValue(bitLength);
            this.maxValue = this.CalcMaxValue(bitLength);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Decimal values are not allowed</exception>
        /// <exception cref="System.ArgumentException">Not supported {value.GetType().Name}</exception>
        public override void SetValue(object value)
        {
            if ((value is Double && (Double)value % 1 != 0) || (value is Decimal && (Decimal)value % 1 != 0))
            {
                throw new ArgumentException("Decimal values are not allowed");
            }

            if (value is Byte || value is UInt16 || value is UInt32 || value is UInt64 || value is SByte || value is Int16 || value is Int32 || value is Int64 || value is Double || value is Decimal)
            {
                this.SetValue(Convert.ToUInt64(value));
                return;
            }

            if (value is String)
            {
                this.SetValue(UInt64.Parse(value.ToString()));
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
            byte[] con = (byte[])this.Data.Clone();
            int dataLength = con.Length - this.ByteOffset;
            byte[] data = dataLength > 8 ? new byte[dataLength] : new byte[8];
            Buffer.BlockCopy(con, ByteOffset, data, 0, dataLength);
            return (UInt64)((BitConverter.ToUInt64(data, 0) >> this.BitShift) & (UInt64)this.Mask);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Invalid value specified, valid values are {this.minValue}~{this.maxValue}</exception>
        private void SetValue(UInt64 value)
        {
            if (value < this.minValue || this.maxValue < value)
            {
                throw new ArgumentException($"Invalid value specified, valid values are {this.minValue}~{this.maxValue}");
            }

            var values = BitConverter.GetBytes((UInt64)((value & (UInt64)this.Mask) << this.BitShift));
            for (int i = 7; i >= 0; i--)
            {
                var index = this.ByteOffset + i;
                if (index < Data.Length)
                {
                    this.Data[index] &= this.InitBytes[i];    // clear the parts applicable to the own item in the underlying byte array
                    this.Data[index] |= values[i];            // set the n th byte to be set to 1
                }
            }
        }

        /// <summary>
        /// Calculates the value of the minimum.
        /// </summary>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns></returns>
        private UInt64 CalcMinValue(int bitLength)
        {
            return 0;
        }

        /// <summary>
        /// Calculates the value of the maximum.
        /// </summary>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns></returns>
        private UInt64 CalcMaxValue(int bitLength)
        {
            UInt64 result = 1;
            for (int i = 1; i < bitLength; i++)
            {
                result <<= 1;
                result |= 1;
            }

            return result;
        }
    }
}
