/*
 * Represents one selectable unit address. An address that is not searchable is disabled and starts
 * out selected.
 */
using System;

namespace BelriNor.ViewModel.Items
{
    /// <summary>
    /// ユニットアドレス項目
    /// </summary>
    public class UnitAddressItem : SolveRex.ViewModel.ViewModelBase
    {
        /// <summary>
        /// 選択情報
        /// </summary>
        private bool isSelected = false;

        private bool isEnabled = true;
        /// <summary>
        /// IsEnabled can only be set inside the class and raises no notification; it is assigned
        /// only in the constructor.
        /// </summary>
        public bool IsEnabled { get => isEnabled; private set => isEnabled = value; }

        private int deviceAddress = 0;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UnitAddressItem(int address, bool isSearchable)
        {
            this.deviceAddress = address;
            this.IsEnabled = isSearchable;
            // The preselection writes the field directly, so no change notification is raised
            // while constructing.
            if (!IsEnabled) { this.isSelected = true; }
        }

        /// <summary>
        /// 選択情報
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                this.isSelected = value;
                base.OnPropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// 機器アドレス
        /// </summary>
        public string DeviceAddress
        {
            // Formatted as at least three digits with leading zeros: 5 gives 005, 42 gives 042,
            // and 1234 stays 1234.
            get { return String.Format("{0:D3}", deviceAddress); }
        }
    }
}
