/*
 * Holds one name/value pair of maintenance information as a bindable row. Both parts can be
 * replaced later, and each change raises a notification under the property's name.
 */
namespace BelriNor.ViewModel.Items
{
    /// <summary>
    /// メンテナンス情報項目
    /// </summary>
    public class ConetDeviceMaintenanceInfomationItem : SolveRex.ViewModel.ViewModelBase
    {
        /// <summary>
        /// 項目名情報
        /// </summary>
        private string itemName;

        /// <summary>
        /// 値情報
        /// </summary>
        private string value;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConetDeviceMaintenanceInfomationItem(string itemName, string value)
        {
            // The constructor goes through the property setters, so change notifications are
            // already raised while the item is being built.
            this.ItemName = itemName;
            this.Value = value;
        }

        /// <summary>
        /// 項目名
        /// </summary>
        public string ItemName
        {
            get { return this.itemName; }
            set
            {
                this.itemName = value;
                // The string must match the property name exactly if the property is renamed.
                base.OnPropertyChanged("ItemName");
            }
        }

        /// <summary>
        /// 値
        /// </summary>
        public string Value
        {
            get { return this.value; }
            set
            {
                this.value = value;
                base.OnPropertyChanged("Value");
            }
        }
    }
}
