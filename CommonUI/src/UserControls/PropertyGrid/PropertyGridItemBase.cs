/*
 * Models a property-grid item as a device setting value plus an editable display value, and
 * reports a change when the two values' invariant-culture strings differ. Derived items set
 * DataType and clone through the copy constructor, which keeps the edited value but not Children.
 * After a write, ResetValueChanged takes the edited value as the new setting value. The serializer
 * learns the derived types, generic ones included, from GetKnownTypes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.Serialization;
using SolveRex.ViewModel;

namespace CommonUI.UserControls.PropertyGrid
{
    /// <summary>
    /// PropertyGridの項目の種別
    /// </summary>
    public enum DataTypes
    {
        Button,
        Enum,
        Menu,
        Numeric,
        String,
        Bool,
    }

    /// <summary>
    /// PropertyGridの項目の基底クラス
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    [KnownType(nameof(GetKnownTypes))]
    public abstract class PropertyGridItemBase : ViewModelBase, ICloneable
    {
        #region フィールド

        /// <summary>
        /// DisplayValue has no DataMember, so this backing field is what carries the edited value
        /// through serialization.
        /// </summary>
        [DataMember]
        private object displayValue;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="name">表示名</param>
        /// <param name="value">初期値（機器の設定値）</param>
        /// <param name="message">説明文</param>
        protected PropertyGridItemBase(string id, string name, object value, string message)
        {
            Id = id;
            Name = name;
            SettingValue = value;
            // Both values start equal, so a new item reports no change, and assigning the field
            // directly raises no notification while the item is being built.
            displayValue = value;
            Message = message;
        }

        /// <summary>
        /// コピーコンストラクタ（子要素は写さない）
        /// </summary>
        /// <param name="source">コピー元</param>
        protected PropertyGridItemBase(PropertyGridItemBase source)
        {
            Id = source.Id;
            Name = source.Name;
            SettingValue = source.SettingValue;
            // Copies the source's edited value, not its setting value, so a clone keeps unsaved
            // edits and the same IsValueChanged result. Condition and Identity are shared
            // references, and Children is left unset.
            displayValue = source.DisplayValue;
            Message = source.Message;
            IsEnabled = source.IsEnabled;
            Condition = source.Condition;
            Identity = source.Identity;
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// ID
        /// </summary>
        [DataMember]
        public string Id { get; private set; }

        /// <summary>
        /// 表示名
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// 説明文
        /// </summary>
        [DataMember]
        public string Message { get; private set; }

        /// <summary>
        /// 項目の種別
        /// </summary>
        [DataMember]
        public DataTypes DataType { get; protected set; }

        /// <summary>
        /// 機器の設定値（変更前の値）
        /// </summary>
        [DataMember]
        public object SettingValue { get; private set; }

        /// <summary>
        /// 表示値（編集後の値）
        /// </summary>
        public object DisplayValue
        {
            get { return displayValue; }
            set
            {
                displayValue = value;
                this.OnPropertyChanged(() => DisplayValue);
                // IsValueChanged is computed, so it has to be announced here by hand whenever the
                // display value changes.
                this.OnPropertyChanged(() => IsValueChanged);
            }
        }

        /// <summary>
        /// 表示値が設定値から変更されたか（文字列で比べるので、数値の型が変わっても同じ値なら変更なし）
        /// </summary>
        public bool IsValueChanged
        {
            get
            {
                // Convert.ToString turns null into an empty string, so null and "" count as equal.
                // An int 5 against a long 5 gives "5" on both sides and reports no change.
                return Convert.ToString(SettingValue, CultureInfo.InvariantCulture)
                    != Convert.ToString(DisplayValue, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// 編集可能か
        /// </summary>
        [DataMember]
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// 子要素
        /// </summary>
        [DataMember]
        public ObservableCollection<PropertyGridItemBase> Children { get; set; }

        /// <summary>
        /// 表示条件
        /// </summary>
        [DataMember]
        public PropertyGridCondition Condition { get; set; }

        /// <summary>
        /// IO-Linkのパラメータの識別情報
        /// </summary>
        [DataMember]
        public IOLinkIdentity Identity { get; set; }

        #endregion

        #region メソッド

        /// <summary>
        /// クローン生成
        /// </summary>
        /// <returns></returns>
        public abstract object Clone();

        /// <summary>
        /// 表示値を機器の設定値にして、変更なしにする（書込み後）
        /// </summary>
        public void ResetValueChanged()
        {
            // After construction, SettingValue changes only here. IsValueChanged then stays false
            // until DisplayValue is set again.
            SettingValue = DisplayValue;
            this.OnPropertyChanged(() => IsValueChanged);
        }

        /// <summary>
        /// シリアライズで使う派生型
        /// </summary>
        private static IEnumerable<Type> GetKnownTypes()
        {
            // The KnownType attribute names this method so the serializer asks for derived types
            // at run time. The four non-generic item types are listed directly.
            var types = new List<Type>
            {
                typeof(PropertyGridItemButton), typeof(PropertyGridItemMenu), typeof(PropertyGridItemString), typeof(PropertyGridItemBool),
            };
            foreach (var type in new[] { typeof(sbyte), typeof(short), typeof(int), typeof(long), typeof(byte), typeof(ushort), typeof(uint), typeof(ulong), typeof(float) })
            {
                // Open generic types can't be serialized, so each one is closed over nine numeric
                // types, giving 18 entries. An item closed over any other type argument, such as
                // double, is unknown to the serializer.
                types.Add(typeof(PropertyGridItemEnum<>).MakeGenericType(type));
                types.Add(typeof(PropertyGridItemNumeric<>).MakeGenericType(type));
            }
            return types;
        }

        #endregion
    }
}
