/*
 * Models a yes/no item whose bool is boxed into the base's setting and display values, with a
 * caption for each value. It also parses IODD-style value strings into bool.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CommonUI.UserControls.PropertyGrid
{
    /// <summary>
    /// 真偽値選択のモデル
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public class PropertyGridItemBool : PropertyGridItemBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="name">表示名</param>
        /// <param name="value">初期値</param>
        /// <param name="items">値ごとの表示名</param>
        /// <param name="message">説明文</param>
        public PropertyGridItemBool(string id, string name, bool value, Dictionary<bool, string> items, string message = "")
            : base(id, name, value, message)
        {
            // The base constructor leaves DataType at its default, Button, so both constructors
            // set it here.
            this.DataType = DataTypes.Bool;

            Items = items;
        }

        /// <summary>
        /// コピー用のコンストラクタ
        /// </summary>
        /// <param name="source">コピー元</param>
        protected PropertyGridItemBool(PropertyGridItemBool source) : base(source)
        {
            this.DataType = DataTypes.Bool;

            // The caption dictionary is shared with the source, not copied.
            Items = source.Items;
        }

        /// <summary>
        /// 値ごとの表示名
        /// </summary>
        [DataMember]
        public Dictionary<bool, string> Items { get; private set; }

        /// <summary>
        /// IODDの値の文字列（"true"/"false"、"1"/"0"）を真偽値にする
        /// </summary>
        /// <param name="value">値の文字列</param>
        /// <returns>"true"か"1"ならtrue</returns>
        public static bool StringValueToBool(string value)
        {
            // Only an exact "1" or "true" in any letter case gives true: "TRUE" gives true, while
            // " 1", "0" and null give false.
            return value == "1" || string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// クローン生成
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Goes through the copy constructor, so the clone keeps the source's edited value and
            // IsValueChanged state.
            return new PropertyGridItemBool(this);
        }
    }
}
