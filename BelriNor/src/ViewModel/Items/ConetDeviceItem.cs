/*
 * Wraps one ConetDevice as a checkable list entry whose text depends on the concrete device type.
 * IsChecked and IsEnabled are plain flags that raise change notifications for the view.
 * DisplayName is rebuilt from the wrapped device on every read and never raises a notification of
 * its own.
 */
using BelriNor.Model;
using BelriNor.Properties;

namespace BelriNor.ViewModel.Items
{
    /// <summary>
    /// 任意値設定機器項目
    /// </summary>
    public class ConetDeviceItem : SolveRex.ViewModel.ViewModelBase
    {
        /// <summary>
        /// チェック状態
        /// </summary>
        private bool isChecked;

        /// <summary>
        /// チェックボックス有効状態
        /// </summary>
        private bool isEnabled = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConetDeviceItem(ConetDevice controller)
        {
            // The device is fixed for the life of the item, and DisplayName reads it on every
            // call, so it must not be null.
            this.Controller = controller;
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
        /// チェックボックス有効状態
        /// </summary>
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                this.isEnabled = value;
                base.OnPropertyChanged(() => IsEnabled);
            }
        }

        /// <summary>
        /// 表示名
        /// </summary>
        public string DisplayName
        {
            get
            {
                // A null, empty or whitespace-only device label falls back to the shared default
                // unit label, so the formatted text never shows a blank label.
                string label = string.Empty;

                // HG本体のデフォルトラベルを使用
                if (string.IsNullOrWhiteSpace(this.Controller.Label)) { label = Resources.ComUnitLabelDefault; }
                else { label = this.Controller.Label; }

                // The concrete type picks the format and the number. An HGController shows its
                // SequenceNo, while HLGController and PXController show their SerialNo, each
                // followed by the resolved label.
                if (this.Controller is HGController)
                {
                    HGController controller = this.Controller as HGController;
                    return string.Format(Resources.OtherHGFormatPasteTarget, controller.SequenceNo,
                        label);
                }
                else if (this.Controller is HLGController)
                {
                    HLGController controller = this.Controller as HLGController;
                    return string.Format(Resources.OtherHLGFormatPasteTarget, controller.SerialNo,
                        label);
                }
                else if (this.Controller is PXController)
                {
                    PXController controller = this.Controller as PXController;
                    return string.Format(Resources.OtherPXFormatPasteTarget, controller.SerialNo,
                        label);
                }

                // Any other device type yields an empty display name instead of an exception.
                return string.Empty;
            }
        }

        /// <summary>
        /// ConetDevice情報
        /// </summary>
        public ConetDevice Controller { get; }
    }
}
