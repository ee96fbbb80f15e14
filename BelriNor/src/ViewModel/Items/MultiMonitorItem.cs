/*
 * Drives one graph in the multi-device monitor for either an HG or an HLG controller. The wrapped
 * ConetDevice is cast both ways, and members branch on whichever cast succeeds. It owns per-graph
 * view state (selected graph type, sampling cycle, colour index, visibility, zoom limit) and
 * derives the mask over the graph from the controller's connection and error state. Callers
 * refresh the view through NotifyUpdateForHg or NotifyUpdateForHlg. The HLG path also hides the
 * graph while the received waveform is abnormal and restores the earlier visibility on recovery,
 * using previous-value fields kept beside the current ones.
 */
using Solriro.Types;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.ViewModel.Pages;
using OxyPlot;
using OxyPlot.Wpf;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace BelriNor.ViewModel.Items
{
    /// <summary>
    /// マルチモニタ項目
    /// </summary>
    public class MultiMonitorItem : SolveRex.ViewModel.ViewModelBase
    {
        /// <summary>
        /// モニタマスク表示設定情報
        /// </summary>
        private bool isVisibleMonitorMask;

        /// <summary>
        /// グラフ表示情報
        /// </summary>
        private bool isVisibleZoomLimit = false;

        /// <summary>
        /// 選択中のグラフ種別
        /// </summary>
        private GraphTypes selectedGraphType;

        /// <summary>
        /// サンプリングサイクル（任意設定値）
        /// </summary>
        private int samplingCycle = AppManager.Instance.SamplingCycle;

        /// <summary>
        /// 受光波形異常表示情報（1つ前）
        /// </summary>
        private bool lastIsErrorRecievedWave;

        /// <summary>
        /// 受光波形異常表示情報
        /// </summary>
        private bool isErrorRecievedWave;

        /// <summary>
        /// グラフ線の色リスト
        /// </summary>
        private List<Color> graphColors = new List<Color>
        {
            (Color)Application.Current.Resources["ColorGraphSeries1"],
            (Color)Application.Current.Resources["ColorGraphSeries2"],
            (Color)Application.Current.Resources["ColorGraphSeries3"],
            (Color)Application.Current.Resources["ColorGraphSeries4"],
            (Color)Application.Current.Resources["ColorGraphSeries5"],
            (Color)Application.Current.Resources["ColorGraphSeries6"],
            (Color)Application.Current.Resources["ColorGraphSeries7"],
            (Color)Application.Current.Resources["ColorGraphSeries8"]
        };

        /// <summary>
        /// 表示状態格納用（1つ前）
        /// </summary>
        private bool lastIsGraphVisible = true;

        /// <summary>
        /// 表示状態格納用
        /// </summary>
        private bool isGraphVisible = true;

        /// <summary>
        /// モニタマスクテキスト情報
        /// </summary>
        public string MonitorMaskText { get; private set; } = string.Empty;

        /// <summary>
        /// 可視情報有効情報
        /// </summary>
        public bool IsVisibilityCheckBoxEnabled { get; set; } = true;

        /// <summary>
        /// グラフプロットポイント
        /// </summary>
        public List<DataPoint> MeasuredValuesForGraph { get; private set; } = new List<DataPoint>();

        /// <summary>
        /// 目標値範囲可視化
        /// </summary>
        public List<RectangleAnnotation> BackgroundAnnotations { get; private set; } = new List<RectangleAnnotation>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MultiMonitorItem(ConetDevice device)
        {
            // Label and Source read the device directly, so it must be non-null for them, even
            // though IsVisibleMonitorMask tolerates null.
            this.ConetDevice = device;

            // Both slider commands are created once here and point at the handlers at the end of
            // the class.
            this.StartSliderDragCommand = new SolveRex.ViewModel.DelegateCommand(this.ExecuteStartSliderDragCommand);
            this.CompletedSliderDragCommand = new SolveRex.ViewModel.DelegateCommand(this.ExecuteCompletedSliderDragCommand);
        }

        /// <summary>
        /// IsGraphVisble 特別処理
        /// </summary>
        public System.Action GraphVisbleChanged { get; set; }

        /// <summary>
        /// StartSliderDragCommand（グラフスライダ ドラッグ開始）有効状態を設定
        /// </summary>
        public SolveRex.ViewModel.DelegateCommand StartSliderDragCommand { get; private set; }

        /// <summary>
        /// CompletedSliderDragCommand（グラフスライダ ドラッグ終了）有効状態を設定
        /// </summary>
        public SolveRex.ViewModel.DelegateCommand CompletedSliderDragCommand { get; private set; }

        public SolveRex.ViewModel.DelegateCommand DeleteCommand { get; set; }

        public ConetDevice ConetDevice { get; }

        /// <summary>
        /// Each cast yields null when the device is not of that type, and the members below test
        /// these results for null to pick the HG or HLG path.
        /// </summary>
        public HGController HgController => this.ConetDevice as HGController;

        public HLGController HlgController => this.ConetDevice as HLGController;

        /// <summary>
        /// 親機判断
        /// </summary>
        public bool IsParent
        {
            get
            {
                // Only an HG controller can be a parent unit; any other device reports false.
                if (this.HgController == null) { return false; }
                return this.HgController.IsMaster;
            }
        }

        /// <summary>
        /// モデル名
        /// </summary>
        public string ModelName
        {
            get
            {
                // HG is tried before HLG, and a device of neither type has an empty model name.
                if (this.HgController != null) { return this.HgController.ModelName; }
                if (this.HlgController != null) { return HlgController.ModelName; }
                return string.Empty;
            }
        }

        /// <summary>
        /// ラベル
        /// </summary>
        public string Label
        {
            get
            {
                string result = string.Empty;
                // A null, empty or whitespace label shows the shared default unit label instead.
                if (string.IsNullOrWhiteSpace(ConetDevice.Label)) { result = Resources.ComUnitLabelDefault; }
                else { result = ConetDevice.Label; }

                return result;
            }
        }

        /// <summary>
        /// イメージソース
        /// </summary>
        public ImageSource Source
        {
            get { return ConetDevice.DeviceImage; }
        }

        /// <summary>
        /// シーケンス番号
        /// </summary>
        public int Sequence
        {
            get
            {
                // Devices that are not HG have no sequence number here and report 0.
                if (this.HgController == null) { return 0; }
                return this.HgController.SequenceNo;
            }
        }

        /// <summary>
        /// グラフ上の制限値を表示管理するか
        /// </summary>
        public bool IsVisibleZoomLimit
        {
            get { return isVisibleZoomLimit; }
            set
            {
                isVisibleZoomLimit = value;
                base.OnPropertyChanged("IsVisibleZoomLimit");
            }
        }

        /// <summary>
        /// 選択中のグラフ種別設定
        /// </summary>
        public GraphTypes SelectedGraphType
        {
            get
            {
                return this.selectedGraphType;
            }

            set
            {
                this.selectedGraphType = value;
                base.OnPropertyChanged(() => SelectedGraphType);
            }
        }

        /// <summary>
        /// サンプリングサイクル
        /// </summary>
        public int SamplingCycle
        {
            // Starts from the application-wide sampling cycle read when the item was created.
            // Later changes here stay in this item's field.
            get { return this.samplingCycle; }
            set
            {
                this.samplingCycle = value;
                base.OnPropertyChanged(() => SamplingCycle);
            }
        }

        /// <summary>
        /// 受光波形反転情報
        /// </summary>
        public bool IsRecievedWaveFlip { get; set; }

        /// <summary>
        /// 受光波形異常表示（色判定色）
        /// </summary>
        public bool IsErrorColorRecievedWaveForHlg
        {
            get
            {
                // True while the HLG status carries the Alarm flag. This reads HlgController
                // directly, so it only applies to HLG devices.
                return this.HlgController.HLGStatus.HasFlag(HLGStatus.Alarm);
            }
        }

        /// <summary>
        /// 受光波形異常表示情報
        /// </summary>
        public bool IsErrorRecievedWave
        {
            get { return this.isErrorRecievedWave; }
            set
            {
                // Each assignment first moves the current value into the previous-value field,
                // even when the value is unchanged, so lastIsErrorRecievedWave holds the value
                // before the latest assignment. NotifyUpdateForHlg assigns exactly once per call,
                // which makes it the previous call's result. The setter raises no notification;
                // NotifyUpdateForHlg does that.
                this.lastIsErrorRecievedWave = this.isErrorRecievedWave;
                this.isErrorRecievedWave = value;
            }
        }

        /// <summary>
        /// モニタマスク表示設定
        /// </summary>
        public bool IsVisibleMonitorMask
        {
            get
            {
                // Without a device there is no mask. Otherwise the HG rules are tried first, then
                // the HLG rules, and any other device type shows no mask.
                if (this.ConetDevice == null) { return false; }

                if (this.HgController != null)
                {
                    return this.IsVisibleMonitorMaskForHg(this.HgController);
                }
                else if (this.HlgController != null)
                {
                    return this.IsVisibleMonitorMaskForHlg(this.HlgController);
                }

                return false;
            }
        }

        /// <summary>
        /// グラフ表示情報
        /// </summary>
        public bool IsGraphVisible
        {
            get { return this.isGraphVisible; }
            set
            {
                // Stores and notifies on every assignment, even an unchanged value. After
                // notifying, it calls the GraphVisbleChanged callback if one is attached.
                this.isGraphVisible = value;
                base.OnPropertyChanged(() => IsGraphVisible);

                // プロパティを変更したら、変わったことを通知
                if (this.GraphVisbleChanged != null) { this.GraphVisbleChanged(); }
            }
        }

        /// <summary>
        /// グラフ線の色インデックス
        /// </summary>
        public int GraphColorIndex { get; set; }

        /// <summary>
        /// グラフ線の色
        /// </summary>
        public Color GraphColor
        {
            get
            {
                // GraphColorIndex selects one of the eight series colours read from the
                // application resources when the item was built. The index must stay between 0 and
                // 7, or the List indexer throws ArgumentOutOfRangeException.
                return this.graphColors[GraphColorIndex];
            }
        }

        /// <summary>
        /// グラフ線の色（Brush）
        /// </summary>
        public Brush GraphBrushColor
        {
            get
            {
                // A new brush is created from the current colour on each read.
                return new SolidColorBrush(this.GraphColor);
            }
        }

        /// <summary>
        /// SerialNoとLabel
        /// </summary>
        public string SerialNoAndLabel
        {
            get
            {
                // Formats the HLG serial number with the resolved Label, so it only applies to HLG
                // devices.
                return string.Format(Resources.HLGFormatMultiMonitorSerialNoAndLabel,
                    this.HlgController.SerialNo, this.Label);
            }
        }

        /// <summary>
        /// ピーク値
        /// </summary>
        public double WavePeek
        {
            // The peak uses the Y coordinate of PeekPoint, while WavePeekCell below uses the X
            // coordinate of PeekCellPoint.
            get { return this.HlgController.PeekPoint.Y; }
        }

        public double WavePeekCell
        {
            get { return this.HlgController.PeekCellPoint.X; }
        }

        /// <summary>
        /// 対応グラフ情報
        /// </summary>
        public bool IsSupported
        {
            get
            {
                // DLTモード値であれば、固定でn/aを返却するため、無効データを検知
                if (this.SelectedGraphType == GraphTypes.Measured &&
                    this.HlgController.DeviceInfo.ConnectionInfo.Type.HasFlag(Solriro.Types.ConetEnums.ConnectionTypes.PC_HLG_DLT))
                {
                    // Only this combination is unsupported: the Measured graph type on a
                    // connection whose type includes the PC_HLG_DLT flag. Every other graph type
                    // or connection reports true.
                    return false;
                }

                return true;
            }
        }

        public void NotifyUpdateForHg()
        {
            // Refreshes only the mask, its text and the label. The mask is raised first because
            // its getter writes MonitorMaskText.
            base.OnPropertyChanged(() => IsVisibleMonitorMask);
            base.OnPropertyChanged(() => MonitorMaskText);

            base.OnPropertyChanged(() => Label);
        }

        public void NotifyUpdateForHlg()
        {
            // The first matching condition decides. No HLG controller, not connected, laser flag
            // off or any error count above zero all mark the received waveform as abnormal. Only a
            // connected controller with the laser on and no errors clears it.
            if (this.HlgController == null) { this.IsErrorRecievedWave = true; }
            else if (this.HlgController.ConnectionState != Solriro.Types.ConetEnums.ConnectionStatus.Connected) { this.IsErrorRecievedWave = true; }
            else if (!this.HlgController.HLGStatus.HasFlag(HLGStatus.Lazer)) { this.IsErrorRecievedWave = true; }
            else if (this.HlgController.ErrorCount > 0) { this.IsErrorRecievedWave = true; }
            else { this.IsErrorRecievedWave = false; }

            // HLGは受光異常の波形が見えると表示上つらいので、異常を検知したらグラフ表示させない
            if (!this.lastIsErrorRecievedWave && this.IsErrorRecievedWave)
            {
                // On the change from normal to abnormal, the current visibility is saved before
                // the graph is hidden. Example: the graph is visible, the previous call was normal
                // and this call is abnormal, so lastIsGraphVisible becomes true and IsGraphVisible
                // false. A following abnormal call changes nothing.
                this.lastIsGraphVisible = this.IsGraphVisible; this.IsGraphVisible = false;
            }
            else if (this.lastIsErrorRecievedWave && !this.IsErrorRecievedWave)
            {
                // On the change back to normal, the saved visibility is restored, so a graph the
                // user had hidden stays hidden.
                this.IsGraphVisible = this.lastIsGraphVisible;
            }

            if (!this.IsSupported)
            {
                // An unsupported graph is hidden whatever the waveform state. This runs after the
                // restore step and so overrides it, while the saved visibility is left untouched.
                this.IsGraphVisible = false;
            }

            // The mask is notified before its text because reading the mask is what sets
            // MonitorMaskText.
            base.OnPropertyChanged(() => IsVisibleMonitorMask);
            base.OnPropertyChanged(() => MonitorMaskText);

            base.OnPropertyChanged(() => IsErrorColorRecievedWaveForHlg);
            base.OnPropertyChanged(() => IsErrorRecievedWave);

            base.OnPropertyChanged(() => Label);
            base.OnPropertyChanged(() => WavePeek);
            base.OnPropertyChanged(() => WavePeekCell);
            base.OnPropertyChanged(() => IsGraphVisible);
            base.OnPropertyChanged(() => IsSupported);
        }

        /// <summary>
        /// モニタマスク表示を設定（親機）
        /// </summary>
        private bool IsVisibleMonitorMaskForHg(Model.HGController controller)
        {
            // While polling is off, the cached result is returned and MonitorMaskText is left as
            // it was.
            if (!PollingManager.Instance.IsEnabled)
            {
                return this.isVisibleMonitorMask;
            }

            // Checks run in order and the first hit wins. Not being connected, or any error count,
            // gives the communication error text; a mixed measure mode gives the mode error text.
            // With no hit the mask is hidden and the old text stays.
            string comError = Resources.MonitorGraphComError;
            string modeError = Resources.MonitorGraphMesureModeError;

            // 接続ステータスがエラー／通信エラーが発生---表示
            if (controller.ConnectionState != Solriro.Types.ConetEnums.ConnectionStatus.Connected)
            {
                this.MonitorMaskText = comError;
                this.isVisibleMonitorMask = true;
                return this.isVisibleMonitorMask;
            }
            if (controller.ErrorCount > 0)
            {
                this.MonitorMaskText = comError;
                this.isVisibleMonitorMask = true;
                return this.isVisibleMonitorMask;
            }

            // 親機／違いうサンプリングレートが混在していたら表示
            if (controller.IsIncorrectMeasureMode)
            {
                this.MonitorMaskText = modeError;
                this.isVisibleMonitorMask = true;
                return this.isVisibleMonitorMask;
            }

            this.isVisibleMonitorMask = false;
            return this.isVisibleMonitorMask;
        }

        /// <summary>
        /// モニタマスク表示を設定（HLGController）
        /// </summary>
        private bool IsVisibleMonitorMaskForHlg(Model.HLGController controller)
        {
            // Uses the same caching as the HG path while polling is off.
            if (!PollingManager.Instance.IsEnabled)
            {
                return this.isVisibleMonitorMask;
            }

            string comError = Resources.MonitorGraphComError;
            string modeError = Resources.MonitorGraphMesureModeError;

            // 接続ステータスがエラー／通信エラーが発生---表示
            if (controller.ConnectionState != Solriro.Types.ConetEnums.ConnectionStatus.Connected)
            {
                this.MonitorMaskText = comError;
                this.isVisibleMonitorMask = true;
                return this.isVisibleMonitorMask;
            }

            if (controller.ErrorCount > 0)
            {
                this.MonitorMaskText = comError;
                this.isVisibleMonitorMask = true;
                return this.isVisibleMonitorMask;
            }

            // レーザオン以外はグレーで表示
            if (!controller.HLGStatus.HasFlag(HLGStatus.Lazer))
            {
                // Unlike the HG path, the last check here is the laser flag, and a laser that is
                // off is also shown with the communication error text.
                this.MonitorMaskText = comError;
                this.isVisibleMonitorMask = true;
                return this.isVisibleMonitorMask;
            }

            this.isVisibleMonitorMask = false;
            return this.isVisibleMonitorMask;
        }

        /// <summary>
        /// CompletedSliderDragCommand(変化点を更新し続けるイベント終了時の処理) 処理
        /// </summary>
        private void ExecuteCompletedSliderDragCommand()
        {
        }

        /// <summary>
        /// StartSliderDragCommand(変化点を更新し続けるイベント発生時の処理) 処理
        /// </summary>
        private void ExecuteStartSliderDragCommand()
        {
        }
    }
}
