using System;
using System.Runtime.Serialization;

namespace CommonUI.UserControls.PropertyGrid
{
    /// <summary>
    /// 項目の表示条件（IDの項目が値を取るとき）
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public class PropertyGridCondition
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">条件となる項目のID</param>
        /// <param name="value">条件の値</param>
        public PropertyGridCondition(string id, object value)
        {
            Id = id;
            Value = value;
        }

        /// <summary>
        /// 条件となる項目のID
        /// </summary>
        [DataMember]
        public string Id { get; private set; }

        /// <summary>
        /// 条件の値
        /// </summary>
        [DataMember]
        public object Value { get; private set; }
    }
}
