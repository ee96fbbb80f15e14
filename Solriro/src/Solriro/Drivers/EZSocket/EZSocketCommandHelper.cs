/*
 * Converts word arrays to byte arrays for the command classes. Each kept value is packed as two
 * bytes in the host's byte order, which is low byte first on a little-endian machine.
 */
using System;
using System.Text;

namespace Solriro.Drivers.EZSocket
{
    class EZSocketCommandHelper
    {
        /// <summary>
        /// ushort配列 => byte配列変換
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] UshortArrayConvertOutputByteArray(ushort[] value)
        {
            byte[] result = null;
            // The output is exactly two bytes per input element. An empty array gives an empty
            // result, and a null array throws NullReferenceException at value.Length.
            result = new byte[2 * value.Length];
            var count = 0;
            foreach (var x in value)
            {
                var tempValue = BitConverter.GetBytes(x);
                Buffer.BlockCopy(tempValue, 0, result, count, tempValue.Length);
                count += tempValue.Length;
            }
            return result;
        }

        /// <summary>
        /// ulong配列 => ushort配列変換
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ushort[] UlongArrayConvertOutputushortArray(ulong[] value)
        {
            ushort[] result = null;
            result = new ushort[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                // Bits above the lowest 16 are dropped, so 0x1_0002_0003 becomes 0x0003.
                result[i] = (ushort)(value[i] & 0xFFFF);
            }


            return result;
        }

        /// <summary>
        /// ulong配列 => byte配列変換
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] UlongArrayConvertOutputByteArray(ulong[] value)
        {
            byte[] result = null;
            // Going through the ushort form gives the same bytes as
            // UlongArrayConvertOutputushortArray followed by UshortArrayConvertOutputByteArray,
            // with element i at bytes 2i and 2i+1.
            var shortarray = UlongArrayConvertOutputushortArray(value);

            result = new byte[2 * shortarray.Length];
            for (int i = 0; i < shortarray.Length; i++)
            {
                var tempValue = BitConverter.GetBytes(shortarray[i]);
                Buffer.BlockCopy(tempValue, 0, result, i * tempValue.Length, tempValue.Length);
            }

            return result;
        }
    }
}
