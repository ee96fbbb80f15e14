/*
 * String utilities: a SHA-256 digest as uppercase hex, a numbered name that avoids existing names,
 * and parsing of comma-separated lists, where the integer parser builds on the string splitter.
 */
namespace AldaTia.Utilities.Helpers
{
    #region List of usings
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    #endregion

    /// <summary>
    /// 文字列操作ヘルパー
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// 文字列の SHA-256 ハッシュ値 (16進文字列)
        /// </summary>
        public static string ComputeHash(string value)
        {
            using (var sha = SHA256.Create())
            {
                // The UTF-8 bytes are hashed and each digest byte becomes two uppercase hex
                // characters, giving 64 characters. A null value throws.
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(value)).Select(x => x.ToString("X2")));
            }
        }

        /// <summary>
        /// 既存の名前と重ならない名前を作る (name, name (2), name (3), ...)
        /// </summary>
        public static string CreateUniqueName(string name, List<string> names)
        {
            var result = name;
            // Starts at 2 and counts up until a free name is found. With A and A (2) already
            // taken, A gives A (3), and a name not in the list comes back unchanged.
            for (var i = 2; names.Contains(result); i++)
            {
                result = string.Format("{0} ({1})", name, i);
            }

            return result;
        }

        /// <summary>
        /// カンマ区切りの整数リスト。解釈できない値を含むときは空のリスト
        /// </summary>
        public static List<int> ToIntegerList(this string value)
        {
            var result = new List<int>();
            foreach (var item in value.ToStringList())
            {
                int number;
                // One item that cannot be parsed discards the whole list. So "1, x, 3" gives an
                // empty list, and so does a value beyond the int range.
                if (!int.TryParse(item, out number))
                {
                    return new List<int>();
                }

                result.Add(number);
            }

            return result;
        }

        /// <summary>
        /// カンマ区切りの文字列リスト (空要素は除く)
        /// </summary>
        public static List<string> ToStringList(this string value)
        {
            // null is treated as empty. Items are trimmed and empty ones dropped, so "1,,3" gives
            // [1, 3] and a blank string gives an empty list.
            return (value ?? string.Empty).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }
    }
}
