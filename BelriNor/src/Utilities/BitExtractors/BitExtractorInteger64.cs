/*
 * Stores a signed two's-complement integer 33 to 64 bits wide at a bit offset. It reads eight
 * bytes from ByteOffset, with zeros past the end of Data, and writes at most eight bytes, stopping
 * at the end of the buffer. The constructor derives InitBytes, the valid range and signedMask,
 * which Extract and SetValue use to isolate, sign-extend and replace the field.
 */
using System;

namespace BelriNor.Utilities.BitExtractors
{
    public class BitExtractorInteger64 : BitExtractorBase
    {
        private const int ValidMinBitLength = 33;
        private const int ValidMaxBitLength = 64;
        private long minValue;
        private long maxValue;
        private long signedMask;

        /// <summary>
        /// 33 bits allow -4294967296 to 4294967295. 64 bits make Mask all ones and the range
        /// long.MinValue to long.MaxValue.
        /// </summary>
        public BitExtractorInteger64(int bitLength, int bitOffset, byte[] defaultData = null) : base(bitLength, bitOffset, defaultData)
        {
            if (bitLength < ValidMinBitLength || bitLength > ValidMaxBitLength)
            {
                throw new ArgumentException(string.Format("For Integer64 type, specify {0}~{1} for BitLength. BitLength was {2}", ValidMinBitLength, ValidMaxBitLength, bitLength));
            }

            // ビットシフトされた列のビットを0に、それ以外のビットを1にしたByte[]
            InitBytes = BitConverter.GetBytes(~(Mask << BitShift));

            // 符号付き最小値を求める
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
                // Convert.ToInt64 throws OverflowException for double or decimal values beyond
                // long. Unsigned types and float are rejected below.
                SetValue(Convert.ToInt64(value));
                return;
            }
            else if (value is string)
            {
                SetValue(long.Parse((string)value));
                return;
            }
            throw new ArgumentException("Not supported " + value.GetType().Name);
        }

        protected override object Extract()
        {
            // ビットを上書きしないよう一時退避
            byte[] tmpData = (byte[])Data.Clone();

            int idx = tmpData.Length - ByteOffset;
            byte[] wkData;

            // The buffer is at least 8 bytes, so ToInt64 can read a field that ends within the
            // last bytes of Data. Any missing bytes read as zero.
            if (idx > sizeof(Int64))
                wkData = new byte[idx];
            else
                wkData = new byte[sizeof(Int64)];

            Buffer.BlockCopy(tmpData, ByteOffset, wkData, 0, idx);
            long temp = BitConverter.ToInt64(wkData, 0);

            // Example with 33 bits: when all 33 bits are ones, bit 32 is set, so ORing with
            // signedMask -4294967296 gives -1.
            long value = ((temp >> BitShift) & Mask);

            // 負数の場合は有効でないビットを1で埋める
            return ((value & signedMask) != 0 ? (value | signedMask) : value);
        }

        /// <summary>
        /// Example: -1 in 33 bits at shift 4 becomes 0x1FFFFFFFF0, which is bytes F0 FF FF FF 1F.
        /// InitBytes keeps the low 4 bits of the first byte and the top 3 bits of the fifth.
        /// </summary>
        private void SetValue(long value)
        {
            if (value < minValue || maxValue < value)
            {
                throw new ArgumentException(string.Format("Invalid value specified, valid values are {0}~{1}", minValue, maxValue));
            }

            // 入力値のデータをBit数に合わせた上でビットシフトして64bitに合わせ、ByteのArrayに変換
            var bytes = BitConverter.GetBytes((long)((value & Mask) << BitShift));
            for (int i = 0; i < 8; i++)
            {
                // データ長を超える位置への書き込みはスキップ
                if ((ByteOffset + i) >= Data.Length)
                    break;

                // ビット列のみ0で埋め
                Data[ByteOffset + i] &= InitBytes[i];

                // 変換後のデータを指定したビット位置に挿入
                Data[ByteOffset + i] |= bytes[i];
            }
            return;
        }

        private long CalcMinValue(int bitLength)
        {
            // Shifting -1 left bitLength - 1 times gives -2^(bitLength-1).
            long minValue = -1;
            for (int i = 1; i < bitLength; i++)
            {
                minValue <<= 1;
            }
            return minValue;
        }

        private long CalcMaxValue(int bitLength)
        {
            // bitLength - 1 ones give 2^(bitLength-1) - 1.
            long maxValue = 0;
            for (int i = 1; i < bitLength; i++)
            {
                maxValue <<= 1;
                maxValue |= 1;
            }
            return maxValue;
        }
    }
}
