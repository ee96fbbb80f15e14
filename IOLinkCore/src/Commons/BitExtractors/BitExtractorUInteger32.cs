using System;
using System.Text;

namespace IOLinkCore.Commons.BitExtractors
{
    /// <summary>
    /// bit extractor of UInteger32 type
    /// </summary>
    public class BitExtractorUInteger32 : BitExtractorBase
    {
        /// <summary>defines the valid min bit length</summary>
        private const int ValidMinBitLength = 17;

        /// <summary>defines the valid max bit length</summary>
        private const int ValidMaxBitLength = 32;

        /// <summary>the minimum value to be able to accept</summary>
        private UInt32 minValue = 0;

        /// <summary>the maximum value to be able to accept</summary>
        private UInt32 maxValue = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitExtractorUInteger32" /> class.
        /// </summary>
        /// <param name="bitLength">Length of the bit.</param>
        /// <param name="bitOffset">The bit offset.</param>
        /// <param name="defaultData">The default data.</param>
        /// <exception cref="System.ArgumentException">For UInteger32 type, specify {ValidMinBitLength}~{ValidMaxBitLength} for BitLength. BitLength was {bitLength}</exception>
        public BitExtractorUInteger32(int bitLength, int bitOffset, byte[] defaultData = null) 
            : base(bitLength, bitOffset, defaultData)
        {
            if (bitLength < ValidMinBitLength || bitLength > ValidMaxBitLength)
            {
                throw new ArgumentException($"For UInteger32 type, specify {ValidMinBitLength}~{ValidMaxBitLength} for BitLength. BitLength was {bitLength}");
            }

            this.InitBytes = BitConverter.GetBytes((UInt32)~(this.Mask << this.BitShift));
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
                this.SetValue(Convert.ToUInt32(value));
                return;
            }

            if (value is String)
            {
                this.SetValue(UInt32.Parse(value.ToString()));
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
            byte[] data = dataLength > 4 ? new byte[dataLength] : new byte[4];
            Buffer.BlockCopy(con, ByteOffset, data, 0, dataLength);
            return (UInt32)((BitConverter.ToUInt32(data, 0) >> this.BitShift) & this.Mask);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Invalid value specified, valid values are {this.minValue}~{this.maxValue}</exception>
        private void SetValue(UInt32 value)
        {
            if (value < this.minValue || this.maxValue < value)
            {
                throw new ArgumentException($"Invalid value specified, valid values are {this.minValue}~{this.maxValue}");
            }

            var values = BitConverter.GetBytes((UInt32)(value << this.BitShift));
            for (int i = 3; i >= 0; i--)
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
        private UInt32 CalcMinValue(int bitLength)
        {
            return 0;
        }

        /// <summary>
        /// Calculates the value of the maximum.
        /// </summary>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns></returns>
        private UInt32 CalcMaxValue(int bitLength)
        {
            UInt32 result = 1;
            for (int i = 1; i < bitLength; i++)
            {
                result <<= 1;
                result |= 1;
            }

            return result;
        }
    }
}
