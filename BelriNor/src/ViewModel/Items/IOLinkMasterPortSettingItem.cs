/*
 * Exposes one IO-Link master port's display settings as bindable properties without keeping any
 * state of its own. Every getter reads the port's DisplaySettings and every setter writes straight
 * into it, so edits reach the port object immediately. The editable values PortMode,
 * ValidationAndBackupType, PdSizeIn and PdSizeOut notify on change; the read-only ones do not. A
 * caller that changes the port elsewhere calls OnPropertyChanged to refresh the bindings.
 */
using Solriro.Drivers.EZSocket;
using BelriNor.Model;
using System.Collections.Generic;

namespace BelriNor.ViewModel.Items
{
    /// <summary>
    /// IOLink ポート設定項目
    /// </summary>
    public class IOLinkMasterPortSettingItem : SolveRex.ViewModel.ViewModelBase
    {
        /// <summary>
        /// IOLinkポート情報
        /// </summary>
        private IOLinkPort port;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IOLinkMasterPortSettingItem(IOLinkPort port)
        {
            // Every property dereferences this port, so it must be non-null.
            this.port = port;
        }

        /// <summary>
        /// ポート番号
        /// </summary>
        public int SequenceNo
        {
            get
            {
                // The port number comes from the port and cannot be changed through this item.
                return this.port.SequenceNo;
            }
        }

        /// <summary>
        /// ポートモードリスト
        /// </summary>
        public List<PortModes> PortModes
        {
            get
            {
                return port.DisplaySettings.PortModes;
            }
        }

        /// <summary>
        /// ポートモード
        /// </summary>
        public PortModes PortMode
        {
            get
            {
                return this.port.DisplaySettings.PortMode;
            }

            set
            {
                // The value is written into the port's settings before the notification, so a
                // handler reacting to the change already sees it there.
                this.port.DisplaySettings.PortMode = value;
                base.OnPropertyChanged(() => PortMode);
            }
        }

        /// <summary>
        /// デバイス名
        /// </summary>
        public string Device
        {
            get { return this.port.DisplaySettings.ProductName; }
        }

        /// <summary>
        /// ベンダー名
        /// </summary>
        public string Vendor
        {
            get { return this.port.DisplaySettings.VendorName; }
        }

        /// <summary>
        /// 有効なバックアップ・リストアのモードリスト
        /// </summary>
        public List<ValidationAndBackupTypes> ValidBackupModes
        {
            get { return this.port.DisplaySettings.ValidBackupModes; }
        }

        /// <summary>
        /// バリデーション・リストア種別
        /// </summary>
        public ValidationAndBackupTypes ValidationAndBackupType
        {
            get
            {
                return this.port.DisplaySettings.ValidationAndBackupType;
            }
            set
            {
                this.port.DisplaySettings.ValidationAndBackupType = value;
                base.OnPropertyChanged(() => ValidationAndBackupType);
            }
        }

        /// <summary>
        /// 入力データのバイト数
        /// </summary>
        public int PdSizeIn
        {
            get
            {
                return this.port.DisplaySettings.PdSizeIn;
            }

            set
            {
                this.port.DisplaySettings.PdSizeIn = value;
                base.OnPropertyChanged(() => PdSizeIn);
            }
        }

        /// <summary>
        /// 出力データのバイト数
        /// </summary>
        public int PdSizeOut
        {
            get
            {
                return this.port.DisplaySettings.PdSizeOut;
            }

            set
            {
                this.port.DisplaySettings.PdSizeOut = value;
                base.OnPropertyChanged(() => PdSizeOut);
            }
        }

        /// <summary>
        /// プロパティ変更通知
        /// </summary>
        public void OnPropertyChanged()
        {
            // Delegates to the base class's RaiseAllPropertyChanged. It is the only member here
            // through which SequenceNo, Device, Vendor and the two mode lists can signal a change.
            this.RaiseAllPropertyChanged();
        }
    }
}
