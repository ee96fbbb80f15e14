/*
 * Converts between 16-bit word arrays and byte arrays by raw memory copy, so byte order follows
 * the host.
 */
using System;

namespace IOLinkCore.Commons.Tools
{
    /// <summary>
    /// ワード（ushort / ulong）とbyte配列の変換。1ワード = 2バイト、ホストのバイト順。
    /// </summary>
    public static class ByteConvertTool
    {
        /// <summary>
        /// ushort配列 => byte配列
        /// </summary>
        public static byte[] GetBytes(ushort[] value)
        {
            byte[] result = new byte[value.Length * 2];
            // BlockCopy counts bytes, so result.Length copies every word. On a little-endian host,
            // 0x1234 becomes 0x34, 0x12.
            Buffer.BlockCopy(value, 0, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// byte配列 => ushort配列（奇数長の末尾は上位0で1ワード）
        /// </summary>
        public static ushort[] GetUShort(byte[] value)
        {
            // Rounds up so an odd byte gets its own word: 3 bytes give 2 words, and the unwritten
            // byte of the last word stays zero.
            ushort[] result = new ushort[(value.Length + 1) / 2];
            Buffer.BlockCopy(value, 0, result, 0, value.Length);
            return result;
        }

        /// <summary>
        /// ulong配列（1要素1ワード）=> byte配列
        /// </summary>
        public static byte[] GetULongForByte(ulong[] value)
        {
            return GetBytes(GetULongForUShort(value));
        }

        /// <summary>
        /// ulong配列（1要素1ワード）=> ushort配列。下位16ビットを取る。
        /// </summary>
        public static ushort[] GetULongForUShort(ulong[] value)
        {
            ushort[] result = new ushort[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                // Bits above the lowest 16 are dropped: 0x12345 becomes 0x2345.
                result[i] = (ushort)(value[i] & 0xFFFF);
            }
            return result;
        }
    }
}
