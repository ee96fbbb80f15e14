using System;
using System.Text;

namespace IOLinkCore.Commons.BitExtractors
{
    /// <summary>
    /// bit extractor of UInteger8 type
    /// </summary>
    public class BitExtractorUInteger8 : BitExtractorBase
    {
        /// <summary>defines the valid min bit length</summary>
        private const int ValidMinBitLength = 1;

        /// <summary>defines the valid max bit length</summary>
        private const int ValidMaxBitLength = 8;

        /// <summary>the minimum value to be able to accept</summary>
        private Byte minValue = 0;

        /// <summary>the maximum value to be able to accept</summary>
        private Byte maxValue = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitExtractorUInteger8" /> class.
        /// </summary>
        /// <param name="bitLength">Length of the bit.</param>
        /// <param name="bitOffset">The bit offset.</param>
        /// <param name="defaultData">The default data.</param>
        /// <exception cref="System.ArgumentException">For UInteger8 type, specify {ValidMinBitLength}~{ValidMaxBitLength} for BitLength. BitLength was {bitLength}</exception>
        public BitExtractorUInteger8(int bitLength, int bitOffset, byte[] defaultData = null)
            : base(bitLength, bitOffset, defaultData)
        {
            if (bitLength < ValidMinBitLength || bitLength > ValidMaxBitLength)
            {
                throw new ArgumentException($"For UInteger8 type, specify {ValidMinBitLength}~{ValidMaxBitLength} for BitLength. BitLength was {bitLength}");
            }

            this.InitBytes = BitConverter.GetBytes((Byte)~(this.Mask << this.BitShift));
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
                this.SetValue(Convert.ToByte(value));
                return;
            }

            if (value is String)
            {
                this.SetValue(Byte.Parse(value.ToString()));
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
            return (Byte)((Data[this.ByteOffset] >> this.BitShift) & this.Mask);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Invalid value specified, valid values are {this.minValue}~{this.maxValue}</exception>
        private void SetValue(Byte value)
        {
            if (value < this.minValue || this.maxValue < value)
            {
                throw new ArgumentException($"Invalid value specified, valid values are {this.minValue}~{this.maxValue}");
            }

            var values = BitConverter.GetBytes((Byte)(value << this.BitShift));
            this.Data[this.ByteOffset] &= this.InitBytes[0];    // clear the parts applicable to the own item in the underlying byte array
            this.Data[this.ByteOffset] |= values[0];            // set the n th byte to be set to 1
        }

        /// <summary>
        /// Calculates the value of the minimum.
        /// </summary>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns></returns>
        private Byte CalcMinValue(int bitLength)
        {
            return 0;
        }

        /// <summary>
        /// Calculates the value of the maximum.
        /// </summary>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns></returns>
        private Byte CalcMaxValue(int bitLength)
        {
            Byte result = 1;
            for (int i = 1; i < bitLength; i++)
            {
                result <<= 1;
                result |= 1;
            }

            return result;
        }
    }
}
