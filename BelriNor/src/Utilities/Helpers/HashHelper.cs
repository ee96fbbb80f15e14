/*
 * Computes a SHA-256 hash of the text with the salt appended, using the caller's encoding, and
 * returns it as uppercase hexadecimal text.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BelriNor.Utilities.Helpers
{
    /// <summary>
    /// ハッシュヘルパー
    /// </summary>
    public static class HashHelper
    {
        /// <summary>
        /// 指定した文字列と솔트を元にハッシュ文字列を作成する
        /// </summary>
        /// <param name="text">対象文字列</param>
        /// <param name="salt">솔트</param>
        /// <param name="encoding">エンコーディング</param>
        /// <returns>ハッシュ文字列</returns>
        public static string CreateHash(string text, string salt, Encoding encoding)
        {
            string hashstring = string.Empty;

            using (SHA256CryptoServiceProvider csp = new SHA256CryptoServiceProvider())
            {
                // The salt goes after the text before encoding, so the same pair under a different
                // encoding gives a different hash.
                byte[] hashvalue = csp.ComputeHash(encoding.GetBytes(text + salt));

                // "X2" writes each byte as two uppercase hex digits, so the 32-byte digest always
                // becomes 64 characters.
                hashstring = string.Join(string.Empty, hashvalue.Select(x => string.Format("{0:X2}", x)));
            }

            return hashstring;
        }
    }
}
