using System;
using System.Text;

namespace IOLinkCore.Commons.BitExtractors
{
    /// <summary>
    /// bit extractor of Integer8 type
    /// </summary>
    public class BitExtractorInteger8 : BitExtractorBase
    {
        /// <summary>defines the valid min bit length</summary>
        private const int ValidMinBitLength = 2;

        /// <summary>defines the valid min bit length</summary>
        private const int ValidMaxBitLength = 8;

        /// <summary>the minimum value to be able to accept</summary>
        private SByte minValue = 0;

        /// <summary>the maximum value to be able to accept</summary>
        private SByte maxValue = 0;

        /// <summary>the mask to check the sign</summary>
        private SByte signedMask = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitExtractorInteger8" /> class.
        /// </summary>
        /// <param name="bitLength">Length of the bit.</param>
        /// <param name="bitOffset">The bit offset.</param>
        /// <param name="defaultData">The default data.</param>
        /// <exception cref="System.ArgumentException">For Integer8 type, specify { ValidMinBitLength }~{ ValidMaxBitLength } for BitLength. BitLength was { bitLength }</exception>
        public BitExtractorInteger8(int bitLength, int bitOffset, byte[] defaultData = null) 
            : base(bitLength, bitOffset, defaultData)
        {
            if (bitLength < ValidMinBitLength || bitLength > ValidMaxBitLength)
            {
                throw new ArgumentException($"For Integer8 type, specify {ValidMinBitLength}~{ValidMaxBitLength} for BitLength. BitLength was {bitLength}");
            }

            // BitConverter has no SByte overload, so the value widens and yields more than one
            // byte. Only InitBytes[0] is ever used.
            this.InitBytes = BitConverter.GetBytes((SByte)~(this.Mask << this.BitShift));
            this.minValue = this.CalcMinValue(bitLength);
            this.maxValue = this.CalcMaxValue(bitLength);
            // For a 4-bit field the minimum and sign mask is -8 (0xF8), and the maximum is 7.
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
            // Fractional Double or Decimal values are rejected, because Convert.ToSByte would
            // round them.
            if ((value is Double && (Double)value % 1 != 0) || (value is Decimal && (Decimal)value % 1 != 0))
            {
                throw new ArgumentException("Decimal values are not allowed");
            }

            // Unsigned types reach Not supported, and values outside -128 to 127 make
            // Convert.ToSByte throw OverflowException.
            if (value is SByte || value is Int16 || value is Int32 || value is Int64 || value is Double || value is Decimal)
            {
                this.SetValue(Convert.ToSByte(value));
                return;
            }

            if (value is String)
            {
                this.SetValue(SByte.Parse(value.ToString()));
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
            // Casting to SByte first makes the shift arithmetic, but the mask then removes any
            // copied sign bits and leaves the raw field.
            SByte result = (SByte)(((SByte)this.Data[this.ByteOffset] >> this.BitShift) & this.Mask);
            // Sign-extends: a 4-bit 0xF has bit 3 set, and 0xF | 0xF8 gives -1.
            return (result & this.signedMask) != 0 ? (SByte)(result | this.signedMask) : (SByte)result;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Invalid value specified, valid values are {this.minValue}~{this.maxValue}</exception>
        private void SetValue(SByte value)
        {
            // The range check precedes masking, so -1 in a 4-bit field is stored as 0xF.
            if (value < this.minValue || this.maxValue < value)
            {
                throw new ArgumentException($"Invalid value specified, valid values are {this.minValue}~{this.maxValue}");
            }

            // Only values[0] is written, because the field never leaves the byte at ByteOffset.
            var values = BitConverter.GetBytes((SByte)((value & this.Mask) << this.BitShift));
            // The clear must come before the OR, or old 1 bits of the field would survive.
            this.Data[this.ByteOffset] &= this.InitBytes[0];    // clear the parts applicable to the own item in the underlying byte array
            this.Data[this.ByteOffset] |= values[0];            // set the n th byte to be set to 1
        }

        /// <summary>
        /// Calculates the value of the minimum.
        /// </summary>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns></returns>
        private SByte CalcMinValue(int bitLength)
        {
            SByte result = -1;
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
        private SByte CalcMaxValue(int bitLength)
        {
            SByte result = 0;
            for (int i = 1; i < bitLength; i++)
            {
                result <<= 1;
                result |= 1;
            }

            return result;
        }
    }
}
