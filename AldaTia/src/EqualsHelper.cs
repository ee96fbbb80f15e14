/*
 * Compares two values by content. References and nulls are checked first, then value types and
 * strings use Equals, and everything else is compared by the bytes BinaryFormatter writes for
 * each. A reference type that is not serializable throws SerializationException on that last path.
 */
namespace AldaTia.Utilities.Helpers
{
    #region List of usings
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Formatters.Binary;
    #endregion

    /// <summary>
    /// 値の比較ヘルパー
    /// </summary>
    public static class EqualsHelper
    {
        /// <summary>
        /// 値が等しいか。値型と文字列は Equals、それ以外はシリアライズした内容で比べる
        /// </summary>
        public static bool ValueEquals<T>(this T value, T other)
        {
            if (ReferenceEquals(value, other))
            {
                return true;
            }

            if (value == null || other == null)
            {
                return false;
            }

            if (value is ValueType || value is string)
            {
                return value.Equals(other);
            }

            // The two count as equal only when serialization writes identical bytes, so any
            // serialized internal field takes part in the comparison, not only the visible data.
            return ToBytes(value).SequenceEqual(ToBytes(other));
        }

        private static byte[] ToBytes(object value)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }
    }
}
