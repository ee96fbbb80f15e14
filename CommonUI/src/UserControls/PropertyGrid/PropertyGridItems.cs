/*
 * Concrete property grid item models built on PropertyGridItemBase: a button, an enum combo box, a
 * submenu, a scaled numeric field and a text field. Each public constructor passes id, name,
 * initial value and message to the base and then tags the item with its DataTypes kind. Clone
 * always goes through a protected copy constructor, which lets the base copy its own state and
 * then copies or re-tags the subclass state. The enum and numeric items expose view-facing
 * properties (SelectedItem, NumericValue, MinValue, MaxValue) that read and write the shared
 * DisplayValue from the base, converting on the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolveRex.ViewModel;
namespace CommonUI.UserControls.PropertyGrid
{

    /// <summary>
    /// ボタンのモデル
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public class PropertyGridItemButton : PropertyGridItemBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="name">表示名</param>
        /// <param name="command">コマンド</param>
        public PropertyGridItemButton(string id, string name, DelegateCommand command, string message = "") : base(id, name, null, message)
        {
            // A button holds no value, so null goes to the base as its initial value; DataType
            // marks the item as the button kind.
            this.DataType = DataTypes.Button;

            // The command is stored as given, with no null check.
            ClickCommand = command;
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="source">コピー元</param>
        protected PropertyGridItemButton(PropertyGridItemButton source) : base(source)
        {
            this.DataType = DataTypes.Button;

            // The clone shares the same command instance, so clicking either copy runs the same
            // delegate.
            ClickCommand = source.ClickCommand;
        }

        /// <summary>
        /// クリックコマンド
        /// </summary>
        public DelegateCommand ClickCommand { get; set; }

        /// <summary>
        /// クローン生成
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Cloning goes through the copy constructor so that base state and ClickCommand are
            // both carried over.
            return new PropertyGridItemButton(this);
        }
    }

    /// <summary>
    /// 列挙型選択リストボックスのモデル
    /// </summary>
    /// <typeparam name="T">設定可能な列挙型</typeparam>
    [DataContract(IsReference = true)]
    [Serializable]
    public class PropertyGridItemEnum<T> : PropertyGridItemBase
    {
        /// <summary>
        /// LabelValueペア
        /// </summary>
        [Serializable]
        public struct TComboBoxItem
        {
            /// <summary>
            /// Pairs the text shown in the combo box with the enum value it stands for.
            /// </summary>
            public TComboBoxItem(string name, T value)
            {
                this.Name = name;
                this.Value = value;
            }

            [DataMember]
            public string Name { get; private set; }
            [DataMember]
            public T Value { get; private set; }

            /// <summary>
            /// Returning Name lets a combo box that shows the struct without a template display the
            /// label rather than the type name.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="name">表示名</param>
        /// <param name="value">初期値</param>
        /// <param name="comboBoxItems">コンボボックスの設定</param>
        public PropertyGridItemEnum(string id, string name, T value, List<TComboBoxItem> comboBoxItems, string message = "")
            : base(id, name, value, message)
        {
            this.DataType = DataTypes.Enum;

            // The list is stored by reference, so later changes the caller makes to it show up in
            // this item.
            Items = comboBoxItems;
        }

        /// <summary>
        /// コピー用のコンストラクタ
        /// </summary>
        /// <param name="source">コピー元</param>
        protected PropertyGridItemEnum(PropertyGridItemEnum<T> source) : base(source)
        {
            this.DataType = DataTypes.Enum;

            // The clone shares the source's Items list rather than a copy of it.
            Items = source.Items;
        }

        /// <summary>
        /// ComboBoxItemの設定したリストを返す
        /// </summary>
        [DataMember]
        public List<TComboBoxItem> Items { get; private set; }

        /// <summary>
        /// ComboBoxの選択項目をセットアップする
        /// </summary>
        public TComboBoxItem SelectedItem
        {
            // Matches by string form, so for example a DisplayValue whose ToString is "Big"
            // selects the item whose Value prints "Big"; with no match FirstOrDefault returns a
            // default struct with a null Name. DisplayValue must be non-null here because its
            // ToString is called.
            get
            {
                // 名前でIndexを決める
                return Items.FirstOrDefault(item => (item.Value.ToString() == DisplayValue.ToString()));
            }

            set
            {
                // Selecting an item writes only its Value into DisplayValue; the label is found
                // again through the getter.
                DisplayValue = value.Value;
                this.OnPropertyChanged(() => SelectedItem);
            }
        }

        /// <summary>
        /// クローン生成
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Clone keeps the same Items list, through the copy constructor.
            return new PropertyGridItemEnum<T>(this);
        }
    }

    /// <summary>
    /// 子メニューメニューの設定クラス
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public class PropertyGridItemMenu : PropertyGridItemBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="name">表示名</param>
        /// <param name="message">説明文</param>
        public PropertyGridItemMenu(string id, string name, string message = "")
            : base(id, name, null, message)
        {
            // A submenu item carries no value; only its DataType kind tells it apart.
            this.DataType = DataTypes.Menu;
        }

        /// <summary>
        /// コピー用のコンストラクタ
        /// </summary>
        /// <param name="source">コピー元</param>
        protected PropertyGridItemMenu(PropertyGridItemMenu source)
            : base(source)
        {
            this.DataType = DataTypes.Menu;
        }

        /// <summary>
        /// クローン生成
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            return new PropertyGridItemMenu(this);
        }
    }

    /// <summary>
    /// 数値入力メニューの設定クラス
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public class PropertyGridItemNumeric<T> : PropertyGridItemBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="name">表示名</param>
        /// <param name="value">初期値</param>
        /// <param name="unit">単位</param>
        /// <param name="decimalPlaces">小数点以下の桁数</param>
        /// <param name="gradient">勾配</param>
        /// <param name="limits">最小値、最大値</param>
        /// <param name="message">説明文</param>
        public PropertyGridItemNumeric(string id, string name, T value, string unit, int decimalPlaces, double gradient, T[] limits, string message = "")
            : base(id, name, value, message)
        {
            this.DataType = DataTypes.Numeric;

            this.DecimalPlaces = decimalPlaces;

            // A zero or negative gradient is ignored and the default 1.0 stays, which also keeps
            // the division in the NumericValue setter from dividing by zero.
            if (gradient > 0.0)
            {
                Gradient = gradient;
            }
            // Index 0 is read as the minimum and index 1 as the maximum, so the array needs at
            // least two elements before MinValue or MaxValue are read; it is stored by reference.
            Limits = limits;

            // Name is set again so the unit can be appended: name "Speed" with unit "mm/s" gives
            // Unit "[mm/s]" and Name "Speed[mm/s]"; a null or empty unit leaves Unit null and Name
            // unchanged.
            Name = name;
            // 単位は"[]"で囲って渡す
            if (!string.IsNullOrEmpty(unit))
            {
                this.Unit = "[" + unit + "]";
                this.Name += Unit;
            }

        }

        /// <summary>
        /// コピー用のコンストラクタ
        /// </summary>
        /// <param name="source">コピー元</param>
        protected PropertyGridItemNumeric(PropertyGridItemNumeric<T> source)
            : base(source)
        {
            this.DataType = DataTypes.Numeric;

            this.DecimalPlaces = source.DecimalPlaces;
            this.Gradient = source.Gradient;
            this.Limits = source.Limits;
            this.Unit = source.Unit;

            // The source Name already ends with the bracketed unit, so copying it as is avoids
            // appending the unit twice.
            Name = source.Name;

        }

        /// <summary>
        /// 数値制限の設定咋リストを返す
        /// </summary>
        [DataMember]
        public T[] Limits { get; private set; } = new T[2];


        /// <summary>
        /// 内部数値の勾配参照値
        /// </summary>
        [DataMember]
        public double Gradient { get; private set; } = 1.0;


        /// <summary>
        /// NumericValue値
        /// </summary>
        public double NumericValue
        {
            get
            {
                // Shown value is the stored one times Gradient: DisplayValue 25 with Gradient 0.5
                // reads as 12.5.
                var value = Convert.ToDouble(DisplayValue) * Gradient;
                return value;
            }

            set
            {
                // The reverse scaling stores a double: setting 12.5 with Gradient 0.5 writes 25
                // back into DisplayValue.
                DisplayValue = value / Gradient;
                this.OnPropertyChanged(() => NumericValue);
            }
        }


        /// <summary>
        /// 単位
        /// </summary>
        [DataMember]
        public string Unit { get; private set; }

        /// <summary>
        /// 最小値
        /// </summary>
        public double MinValue
        {
            // The limits get the same Gradient as NumericValue so the range is in display units:
            // Limits {0, 200} with Gradient 0.5 gives a minimum of 0.
            get { return Convert.ToDouble(Limits[0]) * Gradient; }
        }

        /// <summary>
        /// 最大値
        /// </summary>
        public double MaxValue
        {
            // With the same example the maximum is 200 × 0.5 = 100.
            get { return Convert.ToDouble(Limits[1]) * Gradient; }
        }

        /// <summary>
        /// 数値の小数点以下の桁数
        /// </summary>
        [DataMember]
        public int DecimalPlaces { get; private set; }

        /// <summary>
        /// クローン生成
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Cloning copies the unit-suffixed Name and shares the Limits array.
            return new PropertyGridItemNumeric<T>(this);
        }
    }

    /// <summary>
    /// 文字入力メニューの設定クラス
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public class PropertyGridItemString : PropertyGridItemBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="name">表示名</param>
        /// <param name="value">初期値</param>
        /// <param name="message">説明文</param>
        public PropertyGridItemString(string id, string name, string value, string message = "")
            : base(id, name, value, message)
        {
            // A text item only differs from the base by its DataType kind.
            this.DataType = DataTypes.String;
        }

        /// <summary>
        /// コピー用のコンストラクタ
        /// </summary>
        /// <param name="source">コピー元</param>
        protected PropertyGridItemString(PropertyGridItemString source)
            : base(source)
        {
            this.DataType = DataTypes.String;
        }

        /// <summary>
        /// クローン生成
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Cloning goes through the copy constructor, which copies the base state and tags the
            // copy as text.
            return new PropertyGridItemString(this);
        }
    }
}
