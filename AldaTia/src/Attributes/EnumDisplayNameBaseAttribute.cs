/*
 * Resolves the display label of an enum value from a resource table. A derived attribute placed on
 * an enum field gives the key through the base constructor and the ResourceManager through
 * GetResourceManager. GetLabel finds that attribute by reflecting on the field named by the value,
 * and the extension method forwards to it.
 */
namespace AldaTia.Utilities.Attributes
{
    #region List of usings
    using System;
    using System.Linq;
    using System.Resources;
    #endregion

    /// <summary>
    /// 列挙値の表示名をリソースのキーで指定する属性の基底。派生クラスが参照するリソースを決める
    /// </summary>
    public abstract class EnumDisplayNameBaseAttribute : Attribute
    {
        protected EnumDisplayNameBaseAttribute(string key)
        {
            this.Key = key;
        }

        /// <summary>
        /// リソースのキー
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// 表示名を引くリソース
        /// </summary>
        public abstract ResourceManager GetResourceManager();

        /// <summary>
        /// 列挙値の表示名。属性が無いかキーがリソースに無いときは列挙値の名前
        /// </summary>
        public static string GetLabel(Enum value)
        {
            // Values with no single field name, such as flag combinations or undefined numbers,
            // give a name that GetField cannot find, so field is null and the value's text is
            // returned.
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(EnumDisplayNameBaseAttribute), false).Cast<EnumDisplayNameBaseAttribute>().FirstOrDefault();
            // GetString returns null for a key the resource lacks, which also falls back to the
            // enum name.
            return attribute?.GetResourceManager().GetString(attribute.Key) ?? value.ToString();
        }
    }

    /// <summary>
    /// 列挙値の表示名の拡張メソッド
    /// </summary>
    public static class EnumDisplayNameExtensions
    {
        public static string GetLabel(this Enum value)
        {
            return EnumDisplayNameBaseAttribute.GetLabel(value);
        }
    }
}
