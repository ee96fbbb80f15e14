/*
 * Stores a signed two's-complement integer 2 to 8 bits wide at a bit offset within the single byte
 * at ByteOffset. The constructor builds InitBytes[0], which clears the field, along with the range
 * and the sign mask. SetValue clears and refills the field bits, and Extract shifts them down and
 * sign-extends them.
 */
using System;

namespace BelriNor.Utilities.BitExtractors
{
    public class BitExtractorInteger8 : BitExtractorBase
    {
        private const int ValidMinBitLength = 2;
        private const int ValidMaxBitLength = 8;
        private sbyte minValue;
        private sbyte maxValue;
        private sbyte signedMask;

        /// <summary>
        /// Example: 3 bits at shift 2 give Mask &lt;&lt; 2 = 0x1C and InitBytes[0] = 0xE3, with a
        /// range of -4 to 3.
        /// </summary>
        public BitExtractorInteger8(int bitLength, int bitOffset, byte[] defaultData = null) : base(bitLength, bitOffset, defaultData)
        {
            if (bitLength < ValidMinBitLength || bitLength > ValidMaxBitLength)
            {
                throw new ArgumentException(string.Format("For Integer8 type, specify {0}~{1} for BitLength. BitLength was {2}", ValidMinBitLength, ValidMaxBitLength, bitLength));
            }

            // ビットシフトされた列のビットを0に、それ以外のビットを1にしたByte[]
            InitBytes = BitConverter.GetBytes((short)(sbyte)~(Mask << BitShift));

            // 符号付き最小値を求める
            // 例: 2bit -> 1111 1110
            minValue = CalcMinValue(bitLength);

            // 符号付き最大値を求める
            maxValue = CalcMaxValue(bitLength);

            // 負数か判断するためのビットマスク
            // minValueと同じ
            signedMask = minValue;
        }

        public override void SetValue(object value)
        {
            if (value is double && (double)value % 1 != 0 ||
                value is decimal && (decimal)value % 1 != 0)
            {
                throw new ArgumentException("Decimal values are not allowed");
            }
            else if (value is sbyte || value is short || value is int || value is long ||
                     value is double || value is decimal)
            {
                // Convert.ToSByte throws OverflowException outside -128 to 127. byte and the other
                // unsigned types are rejected below.
                SetValue(Convert.ToSByte(value));
                return;
            }
            else if (value is string)
            {
                SetValue(sbyte.Parse((string)value));
                return;
            }
            throw new ArgumentException("Not supported " + value.GetType().Name);
        }

        /// <summary>
        /// The arithmetic shift of a negative sbyte brings in ones, and Mask removes them. Example
        /// with 3 bits at shift 2: a byte of 0x1C gives 7, whose bit 2 matches signedMask -4, and 7
        /// | -4 gives -1. The result is boxed as sbyte.
        /// </summary>
        protected override object Extract()
        {
            // ビットを上書きしないよう一時退避
            sbyte datum = (sbyte)Data[ByteOffset];

            // ビットシフトして下位bitに合わせ、有効でないビットを0にする
            sbyte value = (sbyte)((datum >> BitShift) & Mask);

            // 負数の場合は有効でないビットを1で埋める
            return ((value & signedMask) != 0 ? (sbyte)(value | signedMask) : value);
        }

        /// <summary>
        /// Example: -1 in 3 bits at shift 2 gives (-1 &amp; 7) &lt;&lt; 2 = 0x1C. The byte is ANDed
        /// with 0xE3 and ORed with 0x1C, which leaves bits 0, 1 and 5 to 7 unchanged. Only
        /// bytes[0], the low byte, is used.
        /// </summary>
        private void SetValue(sbyte value)
        {
            if (value < minValue || maxValue < value)
            {
                throw new ArgumentException(string.Format("Invalid value specified, valid values are {0}~{1}", minValue, maxValue));
            }

            // 入力値のデータをBit数に合わせた上でビットシフトして8bitに合わせ、ByteのArrayに変換
            var bytes = BitConverter.GetBytes((short)(sbyte)((value & Mask) << BitShift));

            // ビット列のみ0で埋め
            Data[ByteOffset] &= InitBytes[0];

            // 変換後のデータを指定したビット位置に挿入
            Data[ByteOffset] |= bytes[0];

            return;
        }

        private sbyte CalcMinValue(int bitLength)
        {
            // Shifts -1 left bitLength - 1 times, so 2 bits give -2.
            sbyte minValue = -1;
            for (int i = 1; i < bitLength; i++)
            {
                minValue <<= 1;
            }
            return minValue;
        }

        private sbyte CalcMaxValue(int bitLength)
        {
            // Builds bitLength - 1 ones, so 2 bits give a maximum of 1.
            sbyte maxValue = 0;
            for (int i = 1; i < bitLength; i++)
            {
                maxValue <<= 1;
                maxValue |= 1;
            }
            return maxValue;
        }
    }
}
