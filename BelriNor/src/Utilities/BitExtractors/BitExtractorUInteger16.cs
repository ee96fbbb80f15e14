/*
 * Stores an unsigned integer 9 to 16 bits wide at a bit offset within the two bytes starting at
 * ByteOffset. The constructor builds InitBytes, whose zero bits mark the field, and the range 0 to
 * 2^bitLength - 1. SetValue clears the field and ORs in the shifted value, and Extract shifts it
 * back down and masks it.
 */
using System;

namespace BelriNor.Utilities.BitExtractors
{
    public class BitExtractorUInteger16 : BitExtractorBase
    {
        private const int ValidMinBitLength = 9;
        private const int ValidMaxBitLength = 16;
        private ushort minValue;
        private ushort maxValue;

        /// <summary>
        /// Example: 9 bits at shift 3 give Mask &lt;&lt; 3 = 0x0FF8, InitBytes 07 F0 on a
        /// little-endian machine, and a range of 0 to 511.
        /// </summary>
        public BitExtractorUInteger16(int bitLength, int bitOffset, byte[] defaultData = null) : base(bitLength, bitOffset, defaultData)
        {
            if (bitLength < ValidMinBitLength || bitLength > ValidMaxBitLength)
            {
                throw new ArgumentException(string.Format("For UInteger16 type, specify {0}~{1} for BitLength. BitLength was {2}", ValidMinBitLength, ValidMaxBitLength, bitLength));
            }

            // ビットシフトされた列のビットを0に、それ以外のビットを1にしたByte[]
            InitBytes = BitConverter.GetBytes((ushort)~(Mask << BitShift));

            // 最小値を求める（Unsignedは常に0）
            minValue = CalcMinValue(bitLength);

            // 最大値を求める
            maxValue = CalcMaxValue(bitLength);
        }

        public override void SetValue(object value)
        {
            if (value is double && (double)value % 1 != 0 ||
                value is decimal && (decimal)value % 1 != 0)
            {
                throw new ArgumentException("Decimal values are not allowed");
            }
            else if (value is byte || value is ushort || value is uint || value is ulong ||
                     value is sbyte || value is short || value is int || value is long ||
                     value is double || value is decimal)
            {
                // Signed inputs are accepted, but Convert.ToUInt16 throws OverflowException for
                // negative values or values above 65535. float is not listed and is rejected
                // below.
                SetValue(Convert.ToUInt16(value));
                return;
            }
            else if (value is string)
            {
                SetValue(ushort.Parse((string)value));
                return;
            }
            throw new ArgumentException("Not supported " + value.GetType().Name);
        }

        /// <summary>
        /// Reads two bytes with ToUInt16, so Data must hold ByteOffset + 2 bytes. The mask removes
        /// any neighbouring bits above the field.
        /// </summary>
        protected override object Extract()
        {
            // ビットを上書きしないよう一時退避
            ushort data = BitConverter.ToUInt16(Data, ByteOffset);

            // ビットシフトして下位bitに合わせ、有効でないビットを0にする
            long value = ((data >> BitShift) & Mask);

            return (ushort)value;
        }

        /// <summary>
        /// No Mask is applied before the shift, because the range check already limits the value to
        /// bitLength bits. Example: 511 at shift 3 becomes 0x0FF8, which is bytes F8 0F.
        /// </summary>
        private void SetValue(ushort value)
        {
            if (value < minValue || maxValue < value)
            {
                throw new ArgumentException(string.Format("Invalid value specified, valid values are {0}~{1}", minValue, maxValue));
            }

            // 入力値のデータをビットシフトし、ByteのArrayに変換
            var bytes = BitConverter.GetBytes((ushort)(value << BitShift));
            for (int i = 1; i >= 0; i--)
            {
                // ビット列のみ0で埋め
                Data[ByteOffset + i] &= InitBytes[i];

                // 変換後のデータを指定したビット位置に挿入
                Data[ByteOffset + i] |= bytes[i];
            }
        }

        private ushort CalcMinValue(int bitLength)
        {
            return 0;
        }

        private ushort CalcMaxValue(int bitLength)
        {
            // Starts at 1 and adds bitLength - 1 more ones, giving bitLength ones in all, so 16
            // bits give 65535.
            ushort maxValue = 1;
            for (int i = 1; i < bitLength; i++)
            {
                maxValue <<= 1;
                maxValue |= 1;
            }
            return maxValue;
        }
    }
}
