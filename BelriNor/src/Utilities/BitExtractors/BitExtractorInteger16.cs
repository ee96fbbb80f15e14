/*
 * Stores a signed two's-complement integer 9 to 16 bits wide at a bit offset, within the two bytes
 * starting at ByteOffset. The constructor derives InitBytes, the valid range and the sign mask
 * from Mask and BitShift. SetValue clears the field bits and ORs in the shifted value, and Extract
 * shifts the field back down and sign-extends it.
 */
using System;

namespace BelriNor.Utilities.BitExtractors
{
    public class BitExtractorInteger16 : BitExtractorBase
    {
        private const int ValidMinBitLength = 9;
        private const int ValidMaxBitLength = 16;
        private short minValue;
        private short maxValue;
        private short signedMask;

        /// <summary>
        /// Example: 9 bits at shift 3 give Mask &lt;&lt; 3 = 0x0FF8, so InitBytes is 07 F0 on a
        /// little-endian machine. minValue and signedMask are -256 and maxValue is 255.
        /// </summary>
        public BitExtractorInteger16(int bitLength, int bitOffset, byte[] defaultData = null) : base(bitLength, bitOffset, defaultData)
        {
            if (bitLength < ValidMinBitLength || bitLength > ValidMaxBitLength)
            {
                throw new ArgumentException(string.Format("For Integer16 type, specify {0}~{1} for BitLength. BitLength was {2}", ValidMinBitLength, ValidMaxBitLength, bitLength));
            }

            // ビットシフトされた列のビットを0に、それ以外のビットを1にしたByte[]
            InitBytes = BitConverter.GetBytes((short)~(Mask << BitShift));

            // 符号付き最小値を16bit対応させる
            // 例: 9bit -> 1111 1111 0000 0000
            minValue = CalcMinValue(bitLength);

            // 符号付き最大値を求める
            maxValue = CalcMaxValue(bitLength);

            // 負数か判断するためのビットマスク
            // minValueと同じ
            signedMask = minValue;
        }

        public override void SetValue(object value)
        {
            // Whole-number doubles and decimals pass this test, so 2.0 is stored as 2 while 2.5 is
            // rejected.
            if (value is double && (double)value % 1 != 0 ||
                value is decimal && (decimal)value % 1 != 0)
            {
                throw new ArgumentException("Decimal values are not allowed");
            }
            else if (value is sbyte || value is short || value is int || value is long ||
                     value is double || value is decimal)
            {
                // Convert.ToInt16 throws OverflowException beyond the short range. Unsigned types
                // and float are not listed above, so they reach the ArgumentException below.
                SetValue(Convert.ToInt16(value));
                return;
            }
            else if (value is string)
            {
                SetValue(short.Parse((string)value));
                return;
            }
            throw new ArgumentException("Not supported " + value.GetType().Name);
        }

        /// <summary>
        /// Reads two bytes at ByteOffset, so Data must hold ByteOffset + 2 bytes. Example with 9
        /// bits: a raw field of 0x1FE has bit 8 set, which signedMask 0xFF00 detects, and ORing
        /// with it gives -2.
        /// </summary>
        protected override object Extract()
        {
            // ビットを上書きしないよう一時退避
            short data = BitConverter.ToInt16(Data, ByteOffset);

            // ビットシフトして下位bitに合わせ、有効でないビットを0にする
            short value = (short)((data >> BitShift) & Mask);

            // 負数の場合は有効でないビットを1で埋める
            return ((value & signedMask) != 0 ? (short)(value | signedMask) : value);
        }

        /// <summary>
        /// Example: -2 in 9 bits at shift 3 becomes 0x1FE &lt;&lt; 3 = 0x0FF0, which is bytes F0
        /// 0F. InitBytes keeps bits 0 to 2 of the low byte and bits 4 to 7 of the high byte.
        /// </summary>
        private void SetValue(short value)
        {
            if (value < minValue || maxValue < value)
            {
                throw new ArgumentException(string.Format("Invalid value specified, valid values are {0}~{1}", minValue, maxValue));
            }

            // 入力値のデータをBit数に合わせた上でビットシフトし、ByteのArrayに変換
            var bytes = BitConverter.GetBytes((short)((value & Mask) << BitShift));
            for (int i = 1; i >= 0; i--)
            {
                // ビット列のみ0で埋め
                Data[ByteOffset + i] &= InitBytes[i];

                // 変換後のデータを指定したビット位置に挿入
                Data[ByteOffset + i] |= bytes[i];
            }
            return;
        }

        /// <summary>
        /// Shifts -1 left bitLength - 1 times, giving -2^(bitLength-1).
        /// </summary>
        private short CalcMinValue(int bitLength)
        {
            short minValue = -1;
            for (int i = 1; i < bitLength; i++)
            {
                minValue <<= 1;
            }
            return minValue;
        }

        /// <summary>
        /// Builds bitLength - 1 ones, giving 2^(bitLength-1) - 1.
        /// </summary>
        private short CalcMaxValue(int bitLength)
        {
            short maxValue = 0;
            for (int i = 1; i < bitLength; i++)
            {
                maxValue <<= 1;
                maxValue |= 1;
            }
            return maxValue;
        }
    }
}
