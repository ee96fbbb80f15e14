/*
 * Presents one HG controller as a tile in the unit monitor, or as an empty placeholder tile when
 * built as a dummy item. Label, IsDummyItem and IsVisible are stored locally and notify on change.
 * ModelName, Source, Sequence and IsParent are read from the controller on each access.
 * IsVisibleMonitorMask decides whether a mask covers the tile and, as a side effect, writes
 * MonitorMaskText, so the two are refreshed together through ChangeMonitorMask.
 */
using Solriro.Types;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using System.Linq.Expressions;
using System.Windows.Media;

namespace BelriNor.ViewModel.Items
{
    /// <summary>
    /// HGユニットのモニタリング項目
    /// </summary>
    public class HGUnitMonitorItem : SolveRex.ViewModel.ViewModelBase
    {
        /// <summary>
        /// ラベル
        /// </summary>
        private string label;

        /// <summary>
        /// ダミーINDEXか
        /// 追加の空箇所の対応
        /// </summary>
        private bool isDummyItem;

        /// <summary>
        /// モニタマスク表示設定情報
        /// </summary>
        private bool isVisibleMonitorMask = false;

        /// <summary>
        /// モニタマスクテキスト情報
        /// </summary>
        public string MonitorMaskText { get; private set; } = string.Empty;

        /// <summary>
        /// 手動を可視状態切替
        /// </summary>
        private bool isVisible = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HGUnitMonitorItem(HGController controller, bool isDummyItem = false)
        {
            // A dummy item may be built with a null controller. Only IsVisibleMonitorMask checks
            // for that; ModelName, Source, Sequence and IsParent read the controller directly and
            // need a real one.
            this.IsDummyItem = isDummyItem;

            // デバイス情報設定
            this.HgController = controller;

            // 通常のアイテムなら、ラベル設定
            if (controller != null)
            {
                // Label is seeded from the controller once here. Its setter only changes this
                // item's own field, not the controller.
                this.Label = this.HgController.Label;
            }
        }


        /// <summary>
        /// Delete 実行
        /// </summary>
        public SolveRex.ViewModel.DelegateCommand DeleteCommand { get; set; }

        /// <summary>
        /// HG情報
        /// </summary>
        public HGController HgController { get; }

        public bool IsParent => this.HgController.IsMaster;

        /// <summary>
        /// モデル名
        /// </summary>
        public string ModelName => this.HgController.ProductInfo.Name;

        /// <summary>
        /// ラベル
        /// </summary>
        public string Label
        {
            get => this.label;
            set
            {
                this.label = value;
                base.OnPropertyChanged(() => this.Label);
            }
        }

        /// <summary>
        /// イメージソース
        /// </summary>
        public ImageSource Source
        {
            get {
                return this.HgController.DeviceImage;
            }
        }

        /// <summary>
        /// シーケンス番号
        /// </summary>
        public int Sequence =>
            this.HgController.SequenceNo;

        /// <summary>
        /// ダミーINDEXか
        /// 追加の空箇所の対応
        /// </summary>
        public bool IsDummyItem
        {
            get
            {
                return this.isDummyItem;
            }

            set
            {
                this.isDummyItem = value;
                base.OnPropertyChanged(() => IsDummyItem);
            }
        }

        /// <summary>
        /// 手動を可視状態切替
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }

            set
            {
                this.isVisible = value;
                base.OnPropertyChanged(() => IsVisible);
            }
        }

        /// <summary>
        /// モニタマスク表示設定
        /// </summary>
        public bool IsVisibleMonitorMask
        {
            get
            {
                if (this.HgController != null)
                {
                    // While polling is off, the last computed result is returned unchanged and
                    // MonitorMaskText keeps its previous text.
                    if (!PollingManager.Instance.IsEnabled)
                    {
                        return this.isVisibleMonitorMask;
                    }

                    // Checks run in order and the first match wins. Not being connected, then any
                    // error count above zero, both give the communication error text; after those,
                    // a mixed measure mode gives the mode error text. For example, a disconnected
                    // unit that also has a wrong measure mode shows the communication error.
                    string comError = Resources.MonitorGraphComError;
                    string modeError = Resources.MonitorGraphMesureModeError;

                    // 接続ステータスがエラー／通信エラーが発生---表示
                    if (this.HgController.ConnectionState != Solriro.Types.ConetEnums.ConnectionStatus.Connected)
                    {
                        this.MonitorMaskText = comError;
                        this.isVisibleMonitorMask = true;
                        return this.isVisibleMonitorMask;
                    }
                    if (this.HgController.ErrorCount > 0)
                    {
                        this.MonitorMaskText = comError;
                        this.isVisibleMonitorMask = true;
                        return this.isVisibleMonitorMask;
                    }

                    // 親機／違いうサンプリングレートが混在していたら表示
                    if (this.HgController.IsIncorrectMeasureMode)
                    {
                        this.MonitorMaskText = modeError;
                        this.isVisibleMonitorMask = true;
                        return this.isVisibleMonitorMask;
                    }

                    // With no problem found the mask is hidden, but MonitorMaskText keeps whatever
                    // text it last held.
                    this.isVisibleMonitorMask = false;
                    return this.isVisibleMonitorMask;
                }

                // A null controller, as in a dummy item, never shows a mask and leaves the cached
                // mask state untouched.
                return false;
            }
        }

        /// <summary>
        /// モニタマスク表示の変更を通知する
        /// </summary>
        public void ChangeMonitorMask()
        {
            // The mask is raised first because reading IsVisibleMonitorMask is what updates
            // MonitorMaskText; the text notification then reports that new value.
            base.OnPropertyChanged(() => this.IsVisibleMonitorMask);
            base.OnPropertyChanged(() => this.MonitorMaskText);
        }
    }
}
