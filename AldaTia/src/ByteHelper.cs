/*
 * Byte-array helpers: one copies a slice, the other produces a copy flipped to or from a given
 * byte order around BitConverter, which works in the host's order.
 */
namespace AldaTia.Utilities.Helpers
{
    #region List of usings
    using System;
    #endregion

    /// <summary>
    /// バイト配列操作ヘルパー
    /// </summary>
    public static class ByteHelper
    {
        /// <summary>
        /// 指定位置から指定長の部分配列を取り出す
        /// </summary>
        public static byte[] GetSubArray(this byte[] bytes, int startIndex, int length)
        {
            var result = new byte[length];
            // BlockCopy throws when startIndex plus length runs past the end of the source.
            Buffer.BlockCopy(bytes, startIndex, result, 0, length);
            return result;
        }

        /// <summary>
        /// 指定のバイトオーダーと実行環境のバイトオーダーが異なるとき、反転した配列を返す
        /// (BitConverter で読み書きする前後に使う)
        /// </summary>
        public static byte[] Reverse(this byte[] bytes, bool isBigEndian)
        {
            var result = (byte[])bytes.Clone();
            // The copy is reversed only when the requested order differs from the host's. On a
            // little-endian host, isBigEndian true turns 12 34 into 34 12.
            if (isBigEndian == BitConverter.IsLittleEndian)
            {
                Array.Reverse(result);
            }

            return result;
        }
    }
}
