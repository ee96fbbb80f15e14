/*
 * Represents one ParameterTypes value as a checkable row. The value is fixed at construction and
 * the row starts out checked; only IsChecked changes and notifies the view.
 */
using AldaTia.Utilities.Attributes;
using BelriNor.Model;

namespace BelriNor.ViewModel.Items
{
    /// <summary>
    /// 機器パラメータ項目
    /// </summary>
    public class ConetDeviceParameterItem : SolveRex.ViewModel.ViewModelBase
    {
        /// <summary>
        /// チェック状態
        /// </summary>
        private bool isChecked = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConetDeviceParameterItem(ParameterTypes type)
        {
            this.ControllerParameterType = type;
        }

        /// <summary>
        /// チェック状態
        /// </summary>
        public bool IsChecked
        {
            get { return this.isChecked; }
            set
            {
                this.isChecked = value;
                base.OnPropertyChanged(() => IsChecked);
            }
        }

        /// <summary>
        /// 表示名
        /// </summary>
        public string DisplayName
        {
            // The label comes from the display-name attribute on the enum value and is looked up
            // on each read. Since the parameter type never changes, no notification is needed.
            get { return EnumDisplayNameBaseAttribute.GetLabel(this.ControllerParameterType); }
        }

        /// <summary>
        /// HG設定種別
        /// </summary>
        public ParameterTypes ControllerParameterType { get; }
    }
}
