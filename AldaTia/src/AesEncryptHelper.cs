/*
 * Encrypts and decrypts byte arrays with AES in CBC mode with zero padding, and turns MD5 digests
 * into lowercase hex text as ASCII bytes. AESParameters carries the key and IV. Both AES methods
 * build their Aes object through Create with the same mode and padding, so a decryption matches an
 * encryption only when it gets the same parameters. Zero padding cannot be told apart from
 * trailing zero bytes in the data, so the decrypting caller passes the original length to cut the
 * padding off.
 */
namespace AldaTia.Utilities.Helpers
{
    #region List of usings
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    #endregion

    /// <summary>
    /// AES 暗号化パラメータ
    /// </summary>
    public class AESParameters
    {
        /// <summary>
        /// 暗号鍵
        /// </summary>
        public byte[] Key { get; set; }

        /// <summary>
        /// 初期化ベクタ
        /// </summary>
        public byte[] IV { get; set; }
    }

    /// <summary>
    /// AES (CBC、ゼロ埋め) 暗号化ヘルパー
    /// </summary>
    public static class AesEncryptHelper
    {
        /// <summary>
        /// 暗号化 (ブロック長の倍数に切り上げ)
        /// </summary>
        public static byte[] EncryptToBytes(AESParameters param, byte[] data)
        {
            using (var aes = Create(param))
            using (var encryptor = aes.CreateEncryptor())
            {
                // The output is the input length rounded up to a whole 16-byte block. For example,
                // 20 bytes in give 32 bytes out, and input that is already a multiple of 16 gets
                // no extra block.
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>
        /// 復号し、先頭 size バイトを返す。失敗時は null
        /// </summary>
        public static byte[] DecryptToBytes(AESParameters param, byte[] data, int size)
        {
            try
            {
                using (var aes = Create(param))
                using (var decryptor = aes.CreateDecryptor())
                {
                    var result = decryptor.TransformFinalBlock(data, 0, data.Length);
                    // Decryption does not strip zero padding, so the padding is cut here: 32
                    // decrypted bytes with size 20 give 20 bytes. A size larger than the result
                    // keeps it whole. A negative size makes Array.Resize throw
                    // ArgumentOutOfRangeException, which the ArgumentException handler turns into
                    // null.
                    Array.Resize(ref result, Math.Min(size, result.Length));
                    return result;
                }
            }
            catch (CryptographicException)
            {
                // A key or IV of invalid length, or input that is not a whole number of blocks,
                // ends here and gives null instead of an exception.
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static Aes Create(AESParameters param)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.Zeros;
            aes.Key = param.Key;
            aes.IV = param.IV;
            return aes;
        }
    }

    /// <summary>
    /// ハッシュ計算ヘルパー
    /// </summary>
    public static class HashAlgorithmHelper
    {
        /// <summary>
        /// ハッシュアルゴリズム種別
        /// </summary>
        public enum HashAlgorithmTypes
        {
            /// <summary>
            /// The member's name is passed to HashAlgorithm.Create, so any new member has to be a
            /// name that method recognizes.
            /// </summary>
            MD5,
        }

        /// <summary>
        /// ハッシュ値を16進文字列 (小文字) の ASCII バイト列で返す (MD5 は 32 バイト)
        /// </summary>
        public static byte[] ComputeHashToBytes(byte[] data, HashAlgorithmTypes type)
        {
            using (var algorithm = HashAlgorithm.Create(type.ToString()))
            {
                // Each digest byte becomes two lowercase hex characters, so a 16-byte MD5 digest
                // yields 32 ASCII bytes.
                return Encoding.ASCII.GetBytes(string.Concat(algorithm.ComputeHash(data).Select(x => x.ToString("x2"))));
            }
        }
    }
}
