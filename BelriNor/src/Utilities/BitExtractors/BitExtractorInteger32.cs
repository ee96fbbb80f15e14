/*
 * Stores a signed two's-complement integer 17 to 32 bits wide at a bit offset. Reads take eight
 * bytes from ByteOffset, with zeros past the end of Data, and writes touch up to five bytes, so a
 * field may sit at the very end of the buffer. The constructor derives InitBytes, the valid range
 * and signedMask, and both directions combine them with Mask and BitShift.
 */
using System;

namespace BelriNor.Utilities.BitExtractors
{
    public class BitExtractorInteger32 : BitExtractorBase
    {
        private const int VALIDMINBITLENGTH  = 17;
        private const int ValidMaxBitLength = 32;
        private int minValue;
        private int maxValue;
        private int signedMask;

        /// <summary>
        /// 17 bits give a range of -65536 to 65535, and 32 bits give int.MinValue to int.MaxValue.
        /// </summary>
        public BitExtractorInteger32(int bitLength, int bitOffset, byte[] defaultData = null) : base(bitLength, bitOffset, defaultData)
        {
            if (bitLength < VALIDMINBITLENGTH || bitLength > ValidMaxBitLength)
            {
                // The field is 17 to 32 bits wide.
                throw new ArgumentException(string.Format("For Integer32 type, specify {0}~{1} for BitLength. BitLength was {2}", VALIDMINBITLENGTH, ValidMaxBitLength, bitLength));
            }

            // ビットシフトされた列のビットを0に、それ以外のビットを1にしたByte[]
            // ビットシフトしない場合は17bit: 1111 1111 1111 1110 0000 0000 0000 0000、
            // 18bit: 1111 1111 1111 1100 0000 0000 0000 0000
            // A 32-bit field with a shift above 0 spans five bytes, so the mask is kept as a long.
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
                // Convert.ToInt32 throws OverflowException for long, double or decimal values
                // beyond int. Unsigned types and float fall through to the ArgumentException
                // below.
                SetValue(Convert.ToInt32(value));
                return;
            }
            else if (value is string)
            {
                SetValue(int.Parse((string)value));
                return;
            }
            throw new ArgumentException("Not supported " + value.GetType().Name);
        }

        protected override object Extract()
        {
            try 
            { 
                byte[] tmpData = (byte[])Data.Clone();

                // Copies from ByteOffset to the end of the buffer into at least 8 bytes, so a
                // field near the end reads as if padded with zeros.
                int idx = tmpData.Length - ByteOffset;
                byte[] wkData;

                // Example: a 10-byte Data with ByteOffset 7 copies 3 bytes into an 8-byte buffer.
                // With ByteOffset 0 the buffer is 10 bytes and only the first 8 are read.
                if (idx > sizeof(long))
                    wkData = new byte[idx];
                else 
                    wkData = new byte[sizeof(long)];

                Buffer.BlockCopy(tmpData, ByteOffset, wkData, 0, idx);
                long temp = BitConverter.ToInt64(wkData, 0);

                // Masking after the shift drops the neighbouring bits, and the cast keeps the low
                // 32 bits.
                int value = (int)((temp >> BitShift) & Mask);

                // Example with 17 bits: a raw field of 0x1FFFF has bit 16 set, so ORing it with
                // -65536 gives -1.
                return ((value & signedMask) != 0 ? (int)(value | signedMask) : value);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Example: -1 in 17 bits at shift 5 becomes 0x1FFFF &lt;&lt; 5 = 0x3FFFE0, which is bytes
        /// E0 FF 3F 00 00. InitBytes 1F 00 C0 FF FF keeps bits 0 to 4 of the first byte, bits 6 and
        /// 7 of the third, and all of the fourth and fifth.
        /// </summary>
        private void SetValue(int value)
        {
            if (value < minValue || maxValue < value)
            {
                throw new ArgumentException(string.Format("Invalid value specified, valid values are {0}~{1}", minValue, maxValue));
            }

            // 入力値のデータをBit数に合わせた上でビットシフトして32bitに合わせ、ByteのArrayに変換
            var bytes = BitConverter.GetBytes(((long)value & Mask) << BitShift);
            // Writes up to 5 bytes but stops at the end of the buffer, so a short buffer keeps
            // only the low bytes.
            for (int i = 0; i < 5; i++)
            {
                if ((ByteOffset + i) >= Data.Length)
                    break;

                // ビット列のみ初期化値で埋め
                Data[ByteOffset + i] &= InitBytes[i];

                // 変換後のデータを指定したビット位置に挿入
                Data[ByteOffset + i] |= bytes[i];
            }
            return;
        }

        private int CalcMinValue(int bitLength)
        {
            // Shifts -1 left bitLength - 1 times to get -2^(bitLength-1), which also serves as
            // signedMask.
            int minValue = -1;
            for (int i = 1; i < bitLength; i++ )
            {
                minValue <<= 1;
            }
            return minValue;
        }

        private int CalcMaxValue(int bitLength)
        {
            // Sets bitLength - 1 ones, giving 2^(bitLength-1) - 1.
            int maxValue = 0;
            for (int i = 1; i < bitLength; i++)
            {
                maxValue <<= 1;
                maxValue |= 1;
            }
            return maxValue;
        }
    }
}
