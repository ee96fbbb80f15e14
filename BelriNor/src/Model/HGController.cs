/*
 * Models one controller inside a sensor unit: it keeps the controller's settings, latest measured
 * value, I/O states, error list and waveform points, and serves the device tree, monitor,
 * maintenance and setting screens. Every command goes out through the unit's send delegate passed
 * to the constructor. SendCommand stamps this controller's number on the command first, while the
 * measured-value read goes out with target -1. Settings holds what was last read from or written
 * to the device, and DisplaySettings is a deep copy that the screen edits and WriteSettings
 * compares against. Readings land in bound collections through the UI dispatcher, and several
 * reads return success without communicating when the controller is offline.
 */
using CommonUI.UserControls.DeviceTree;
using Solriro.Models;
using Solriro.Models.Managers;
using static Solriro.Types.ConetEnums;
using AldaTia.Logs;
using AldaTia.Utilities.Attributes;
using AldaTia.Utilities.Helpers;
using DordeLin;
using BelriNor.Drivers.HGT.Command;
using BelriNor.Model.Managers;
using BelriNor.UserControls.MeasuredValueGraph;
using BelriNor.UserControls.RecievedWaveGraph;
using BelriNor.ViewModel.Items;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace BelriNor.Model
{
    /// <summary>
    /// HGユニットに接続されたコントローラーのModelクラス
    /// コマンドはすべてユニットの通信(HGUnit.SendCommand)を通り、ユニットが対象コントローラーを切り替える。
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class HGController : ConetDevice, IDeviceTreeItem, IMonitor, IMaintenance, ISetting
    {
        #region field

        /// <summary>
        /// 本体の値(0.0001mm単位)とmmの換算値。しきい値5.0mmは50000で送受信する。
        /// </summary>
        private const double ValueScale = 10000d;

        /// <summary>
        /// 表示できる測定値の上下限(mm)。ダイアログの目標値・しきい値の範囲と同じ。
        /// </summary>
        private const double MeasuredValueLimit = 199.999;

        /// <summary>
        /// 測定値がないときの表示文字列
        /// </summary>
        private const string MeasureOffString = "------";

        /// <summary>
        /// 受光波形の矢印の数(UserControls/RecievedWaveGraphの矢印と同じ数)
        /// </summary>
        private const int ArrowCount = 5;

        /// <summary>
        /// 受光波形エッジの縦線の高さ(波形は1バイト値)
        /// </summary>
        private const double EdgeLineHeight = 255d;

        /// <summary>
        /// コントローラーのプロダクトID(ConetDevice.CatalogToProductInfoと同じ値)
        /// </summary>
        private const int HgTc101ProductId = 0x032000;
        /// <summary>
        /// These product IDs appear only in ControllerTypeMapping. ModelCodeMapping never yields
        /// them, so a controller reaches them only through a ProductInfo.Key set elsewhere, for
        /// example by the offline constructor's Product.
        /// </summary>
        private const int HgTc101PProductId = 0x032001;
        private const int HgTc111ProductId = 0x032002;
        private const int HgTc111PProductId = 0x032003;
        private const int HgTc113ProductId = 0x032004;

        /// <summary>
        /// モデルコードからプロダクトIDへのマッピング。
        /// 親機は512、子機は513(HGUnit.UpdateUnitが接続ゲートウェイ経由のときに割り当てる値)。
        /// 255などそれ以外のコードは未対応機器になる。
        /// </summary>
        private static readonly Dictionary<int, int> ModelCodeMapping = new Dictionary<int, int>
        {
            { 512, HgTc101ProductId },
            { 513, HgTc111ProductId },
        };

        /// <summary>
        /// ユニットの通信処理
        /// </summary>
        private readonly Func<CommandBase, bool> sendCommand;

        /// <summary>
        /// 設定値の一時退避
        /// </summary>
        private HGControllerSetting tmpSettings;

        /// <summary>
        /// 測定値グラフの次のX座標(秒)
        /// </summary>
        private double measuredValueGraphX;

        /// <summary>
        /// 測定値グラフの前回の背景色
        /// </summary>
        private AnnotationEventArgs.ColorType lastBackgroundColorType;

        /// <summary>
        /// Backing fields for tree properties whose setters raise PropertyChanged every time they
        /// are assigned, even when the value is unchanged.
        /// </summary>
        private bool isSelected;
        private bool isClipping;
        /// <summary>
        /// Starts as true here, and OnDeserializing sets it again because DataContract
        /// deserialization creates the object without running field initializers.
        /// </summary>
        private bool isTreeParentExpanded = true;
        private bool isChangeColorRecievedWaveGraph;
        private bool isRecievedWaveFlip;
        /// <summary>
        /// Left at default(Visibility), which is Visible, until the tree assigns it.
        /// </summary>
        private Visibility visibility;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// ユニットから見つかったコントローラーのコンストラクタ
        /// </summary>
        /// <param name="device">機器情報</param>
        /// <param name="product">製品情報</param>
        /// <param name="sendCommand">ユニットの通信処理</param>
        public HGController(Device device, Product product, Func<CommandBase, bool> sendCommand) : base(device)
        {
            // Kept for the life of the object. SendCommand and ReadMeasuredValue are the only
            // places that call it, so every device exchange of this controller passes through the
            // unit.
            this.sendCommand = sendCommand;
            // This is the Id given at discovery. UpdateOfflineSetting and OnDeserialized replace
            // it later with a value from GetUniqueId.
            Id = device.DeviceId.DeviceCodeString;
            IsEnabled = true;
            // The collections must exist before any read method runs, because those methods clear
            // and fill them rather than create them.
            CreateMonitorItems();

            // BitmapImageはビューでバインドされるので、UIスレッドで作る。
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Dispatcher.Invoke is synchronous, so the constructor returns only after the
                // image has been assigned on the UI thread.
                DeviceImage = AppManager.Instance.GetDeviceImage(product.Thumbnail);
            });

            // Marks the stored state as connected. The ConnectionState getter reports it only
            // while IsOnline is true and reports Disconnected otherwise.
            DeviceInfo.ConnectionInfo.ConnectionState = ConnectionStatus.Connected;
        }

        /// <summary>
        /// オフラインでユニットの構成を作るときのコンストラクタ
        /// </summary>
        /// <param name="product">製品情報</param>
        public HGController(Product product) : base(product)
        {
            // Unlike the discovery constructor, this one stores no send delegate and no Id and
            // leaves the connection state as the base class set it.
            IsEnabled = true;
            CreateMonitorItems();
            // Same UI-thread image load as in the discovery constructor, using the thumbnail of
            // the given product.
            Application.Current.Dispatcher.Invoke(() =>
            {
                DeviceImage = AppManager.Instance.GetDeviceImage(product.Thumbnail);
            });
        }

        /// <summary>
        /// 未対応の機器の場所を空けておくためのコンストラクタ
        /// </summary>
        public HGController()
        {
            // AddControllerがIdで重複を調べるので、Idを振っておく。
            Id = GetUniqueId();
            // No image is loaded here because there is no product to take a thumbnail from.
            // ProductInfo stays as the base class leaves it, and IsMaster and OnDeserialized check
            // it for null.
            IsEnabled = true;
            // The placeholder still gets empty collections, so tree bindings and ClearLoggingValue
            // work on it like on a real controller.
            CreateMonitorItems();
        }

        #endregion

        #region events

        /// <summary>
        /// 測定値グラフの背景色を更新するイベント
        /// </summary>
        public event EventHandler<AnnotationEventArgs> EventMeasuredValueGraphBackgroundUpdated;

        #endregion

        #region static

        /// <summary>
        /// プロダクトIDからコントローラーの種類(出力タイプ、親機か)へのマッピング。
        /// 型番の「-P」がPNP、それ以外がNPN。HG-TC101系が親機、HG-TC111系とHG-TC113が子機で、
        /// HG-TC113は出力タイプを持たない(どの親機にも付けられる)。
        /// </summary>
        public static Dictionary<int, Tuple<OutTypes, bool>> ControllerTypeMapping { get; } = new Dictionary<int, Tuple<OutTypes, bool>>
        {
            { HgTc101ProductId, Tuple.Create(OutTypes.NPN, true) },
            { HgTc101PProductId, Tuple.Create(OutTypes.PNP, true) },
            { HgTc111ProductId, Tuple.Create(OutTypes.NPN, false) },
            { HgTc111PProductId, Tuple.Create(OutTypes.PNP, false) },
            { HgTc113ProductId, Tuple.Create(OutTypes.Unknown, false) },
        };

        /// <summary>
        /// モデルコードをプロダクトIDに変換する。
        /// </summary>
        /// <param name="modelCode">モデルコード</param>
        /// <returns>プロダクトID、未対応のモデルコードは0</returns>
        public static int ModelCodeToConetProductId(int modelCode)
        {
            // TryGetValue leaves the out value at 0 on a miss. So 513 gives HgTc111ProductId,
            // while 255 gives 0, which is not a key of ControllerTypeMapping.
            int productId;
            ModelCodeMapping.TryGetValue(modelCode, out productId);
            return productId;
        }

        /// <summary>
        /// モデルコードが親機のものかどうか
        /// </summary>
        /// <param name="modelCode">モデルコード</param>
        /// <returns>親機ならtrue</returns>
        public static bool CheckWhetherParentDeviceByModelCode(int modelCode)
        {
            Tuple<OutTypes, bool> controllerType;
            // Chains both maps. For example, 512 gives the HG-TC101 ID and then (NPN, true), so
            // the result is true; 513 gives (NPN, false), so it is false; an unknown code gives 0,
            // the lookup fails and the result is false.
            return ControllerTypeMapping.TryGetValue(ModelCodeToConetProductId(modelCode), out controllerType) && controllerType.Item2;
        }

        /// <summary>
        /// 測定値(mm)を表示用の文字列に変換する。
        /// </summary>
        /// <param name="value">測定値(mm)</param>
        /// <returns>小数点以下3桁の文字列、表示範囲外は「------」</returns>
        public static string MeasuredValueToString(double value)
        {
            // Math.Abs applies the same limit on both sides. Both -199.999 and 199.999 are
            // formatted, while 200.0 or -200.5 return the dash string.
            if (Math.Abs(value) > MeasuredValueLimit)
            {
                return MeasureOffString;
            }
            // "F3" rounds to three decimals using the current culture's decimal separator. For
            // example, 12.3456 becomes "12.346" and 5 becomes "5.000".
            return value.ToString("F3");
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// ユニット内のコントローラー番号(0が親機)
        /// </summary>
        [DataMember]
        public byte ControllerNo { get; set; }

        /// <summary>
        /// コントローラーの設定値
        /// </summary>
        [DataMember]
        public HGControllerSetting Settings { get; set; } = new HGControllerSetting();

        /// <summary>
        /// コントローラーの画面表示用設定値
        /// </summary>
        public HGControllerSetting DisplaySettings { get; set; } = new HGControllerSetting();

        /// <summary>
        /// Get/Set書き込み確認を必要とするか
        /// </summary>
        public bool IsWriteConfirmation { get; set; }

        /// <summary>
        /// ツリー上で親(ユニット)が展開されているか
        /// </summary>
        public bool IsTreeParentExpanded
        {
            get { return isTreeParentExpanded; }
            set
            {
                // No equality check, so assigning the same value still notifies the tree.
                isTreeParentExpanded = value;
                OnPropertyChanged(() => IsTreeParentExpanded);
            }
        }

        /// <summary>
        /// ユニットの親機(コントローラー番号0)。HGUnit.AddControllerが渡す。
        /// </summary>
        public HGController ParentController { get; set; }

        /// <summary>
        /// 親機と異なる測定モードか
        /// </summary>
        public bool IsIncorrectMeasureMode => ParentController != null && ParentController.Settings.MeasureMode != Settings.MeasureMode;

        /// <summary>
        /// エラー一覧
        /// </summary>
        public ObservableCollection<DeviceErrorItem> ErrorItems { get; private set; }

        /// <summary>
        /// 測定値(mm)
        /// </summary>
        public double MeasuredValue { get; private set; }

        /// <summary>
        /// 測定値グラフの値
        /// </summary>
        public ObservableCollection<DataPoint> MeasuredValues { get; private set; }

        /// <summary>
        /// 正規値(mm)。ティーチング・キャリブレーションで使う。
        /// </summary>
        public double NormalValue { get; private set; }

        /// <summary>
        /// ワーク挿入方向
        /// </summary>
        public WorkInsertDirections WorkInsertDirection { get; private set; }

        /// <summary>
        /// 出力の状態
        /// </summary>
        public bool[] Outputs { get; private set; }

        /// <summary>
        /// 入力の状態
        /// </summary>
        public bool[] Inputs { get; private set; }

        /// <summary>
        /// コントローラーの積算運転時間
        /// </summary>
        public int OperatingTime { get; private set; }

        /// <summary>
        /// 受光波形
        /// </summary>
        public ObservableCollection<DataPoint> RecievedWave { get; private set; }

        /// <summary>
        /// 基準波形
        /// </summary>
        public ObservableCollection<DataPoint> ReferenceWave { get; private set; }

        /// <summary>
        /// 受光波形のエッジ(エッジ位置の縦線)
        /// </summary>
        public ObservableCollection<DataPoint> RecievedWaveEdges { get; private set; }

        /// <summary>
        /// 受光波形の矢印(エッジ間と測定値)
        /// </summary>
        public ObservableCollection<ArrowGraphItem> RecievedWaveArrows { get; private set; }

        /// <summary>
        /// 受光波形グラフの色を変えるか(光軸調整中)
        /// </summary>
        public bool IsChangeColorRecievedWaveGraph
        {
            get { return isChangeColorRecievedWaveGraph; }
            set
            {
                isChangeColorRecievedWaveGraph = value;
                OnPropertyChanged(() => IsChangeColorRecievedWaveGraph);
            }
        }

        /// <summary>
        /// 受光波形を反転表示するか
        /// </summary>
        public bool IsRecievedWaveFlip
        {
            get { return isRecievedWaveFlip; }
            set
            {
                isRecievedWaveFlip = value;
                OnPropertyChanged(() => IsRecievedWaveFlip);
            }
        }

        /// <summary>
        /// ユニットモニタ画面での受光波形の反転表示の退避値
        /// </summary>
        public bool IsUnitMonitorRecievedWaveFlip { get; set; }

        /// <summary>
        /// 光軸調整状態
        /// </summary>
        public OpticalAxisAdjustmentStatus AdjustmentStatus { get; private set; }

        #endregion

        #region カタログDTT用プロパティ(Ver1.0.0.0のプロジェクトファイル)

        [DataMember]
        public HGCatalog Catalog { get; protected set; }

        /// <summary>
        /// ラベル
        /// </summary>
        [DataMember(Name = "Label")]
        public string OldLabel { get; protected set; } = string.Empty;

        /// <summary>
        /// シリアル番号
        /// </summary>
        [DataMember(Name = "SerialNo")]
        public string OldSerialNo { get; protected set; } = "-";

        #endregion

        #region IDeviceTreeItem

        /// <summary>
        /// 接続状態
        /// </summary>
        public ConnectionStatus ConnectionState
        {
            get
            {
                // While offline the getter hides the stored state and always reports Disconnected.
                if (!IsOnline)
                {
                    return ConnectionStatus.Disconnected;
                }
                return DeviceInfo.ConnectionInfo.ConnectionState;
            }
            set
            {
                // Assignments made while offline are dropped without notification, so the stored
                // state keeps its last online value.
                if (IsOnline)
                {
                    DeviceInfo.ConnectionInfo.ConnectionState = value;
                    OnPropertyChanged(() => ConnectionState);
                }
            }
        }

        /// <summary>
        /// 接続方式。コマンドはユニットの通信を通るので、ユニットの接続方式(HGUnitが渡す)。
        /// </summary>
        public ConnectionTypes ConnectionType { get; set; }

        /// <summary>
        /// IDeviceTreeItemのDeviceTreeItemType値を取得
        /// </summary>
        public DeviceTreeItemTypes DeviceTreeItemTypes => DeviceTreeItemTypes.Child;

        /// <summary>
        /// IDeviceTreeItemのDeviceTreeDeviceTypes値を取得
        /// </summary>
        public DeviceTreeDeviceTypes DeviceTreeDeviceTypes => DeviceTreeDeviceTypes.Hg;

        /// <summary>
        /// ユニット内の通し番号(親機が1)
        /// </summary>
        public int SequenceNo => ControllerNo + 1;

        /// <summary>
        /// 型番
        /// </summary>
        public string ModelName => ProductInfo?.Name;

        /// <summary>
        /// 親機かどうか
        /// </summary>
        public bool IsMaster
        {
            get
            {
                Tuple<OutTypes, bool> controllerType;
                // A null ProductInfo, as on the placeholder, gives false. A product key missing
                // from the mapping also gives false. A PNP parent key gives (PNP, true) and
                // therefore true.
                return ProductInfo != null && ControllerTypeMapping.TryGetValue(ProductInfo.Key, out controllerType) && controllerType.Item2;
            }
        }

        /// <summary>
        /// エラー件数
        /// </summary>
        public int ErrorCount => ErrorItems.Count(item => item.Type == DeviceNotifyTypes.Error);

        /// <summary>
        /// 警告件数
        /// </summary>
        public int WarningCount => ErrorItems.Count(item => item.Type == DeviceNotifyTypes.Warning);

        /// <summary>
        /// 表示状態
        /// </summary>
        public DisplayStates DisplayState
        {
            get
            {
                // Errors outrank warnings. For example, one error with two warnings gives Error,
                // and zero errors with one warning gives Alarm.
                if (ErrorCount > 0)
                {
                    return DisplayStates.Error;
                }
                if (WarningCount > 0)
                {
                    return DisplayStates.Alarm;
                }
                return DisplayStates.Normal;
            }
        }

        /// <summary>
        /// 表示状態の文字列
        /// </summary>
        public string DisplayStateText
        {
            get
            {
                // Follows the same precedence as DisplayState. The normal state shows no text at
                // all.
                if (ErrorCount > 0)
                {
                    return Properties.Resources.ControllerStatusError;
                }
                if (WarningCount > 0)
                {
                    return Properties.Resources.ControllerStatusAlarm;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// テーティング時の動作の文字列
        /// </summary>
        public string OperationAppText => Settings.IsOperation ? EnumDisplayNameBaseAttribute.GetLabel(Settings.OperationApp) : string.Empty;

        /// <summary>
        /// 測定値の文字列
        /// </summary>
        public string MeasuredValueText => MeasuredValueToString() + "mm";

        /// <summary>
        /// Controllers have no detail line and no head type in the tree, so these return fixed
        /// empty strings.
        /// </summary>
        public string MeasuredValueDetailText => string.Empty;

        /// <summary>
        /// IoTフラグ(HGUnit.ReadIoTFlgが読み込む)
        /// </summary>
        public IoTFlagTypes IoTFlagType => IsOnline ? DeviceInfo.Status.IotFlagType : IoTFlagTypes.Normal;

        public string HeadTypeText => string.Empty;

        /// <summary>
        /// A controller is a leaf in the device tree. It has no add button and no children, and
        /// Children is null rather than an empty list.
        /// </summary>
        public bool IsAddDeviceButtonEnabled => false;

        public bool HasChildrenItem => false;

        public List<IDeviceTreeItem> Children => null;

        public bool IsClipping
        {
            get { return isClipping; }
            set
            {
                isClipping = value;
                OnPropertyChanged(() => IsClipping);
            }
        }

        /// <summary>
        /// A plain auto-property without notification. Every constructor and OnDeserializing set it
        /// to true.
        /// </summary>
        public bool IsEnabled { get; set; }

        public bool IsExpanded { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// ツリー上で自分の親グループの一番下のアイテムかどうか。
        /// </summary>
        public bool IsLastItem { get; set; }

        public bool IsParentSelected { get; set; }

        public Visibility Visibility
        {
            get { return visibility; }
            set
            {
                visibility = value;
                OnPropertyChanged(() => Visibility);
            }
        }

        public bool IsLabelError { get; set; }

        #endregion

        #region IMonitor

        /// <summary>
        /// ツリー表示値の読み込み
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool ReadTreeValue()
        {
            // 未対応の機器の場所(オフライン)は読まずに次のコントローラーへ進める。
            if (!IsOnline)
            {
                return true;
            }
            // For a controller, the tree value is only the measured value. ReadMeasuredValue
            // notifies only when the value changes.
            return ReadMeasuredValue();
        }

        /// <summary>
        /// IO表示値の読み込み
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool ReadIoIndicator()
        {
            if (!IsOnline)
            {
                return true;
            }

            // One command returns both the output and the input states.
            var ioState = new ComIoState();
            if (!SendCommand(ioState))
            {
                LogPrint(LogLevels.Error, "IO状態の取得に失敗しました");
                return false;
            }

            // ToArray creates new arrays, so later reads of the command object do not change what
            // the screen is bound to.
            Outputs = ioState.Outputs.ToArray();
            Inputs = ioState.Inputs.ToArray();
            // The properties are assigned on the calling thread, but the change notifications are
            // raised on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                OnPropertyChanged(() => Outputs);
                OnPropertyChanged(() => Inputs);
            });
            return true;
        }

        /// <summary>
        /// 測定値を読み込み、測定値グラフに追加する。
        /// </summary>
        /// <returns>記録中ならContinue、オフラインならStop</returns>
        public LoggingStatus ReadLoggingValue()
        {
            if (!IsOnline)
            {
                // Stop tells the logging loop to end for this controller. Online controllers
                // always get Continue, even when the read fails.
                return LoggingStatus.Stop;
            }

            // 取れなかったときは直前の値で埋め、背景色で示す。
            var colorType = AnnotationEventArgs.ColorType.Normal;
            // A failed read colors the interval NotAcquired. A successful read with at least one
            // Error item colors it ErrorOrAlarm. Warnings alone leave it Normal, because
            // ErrorCount counts only Error items.
            if (!ReadMeasuredValue())
            {
                colorType = AnnotationEventArgs.ColorType.NotAcquired;
            }
            else if (ErrorCount > 0)
            {
                colorType = AnnotationEventArgs.ColorType.ErrorOrAlarm;
            }

            // The sampling cycle comes in milliseconds and the graph X axis is in seconds, so 100
            // ms becomes a step of 0.1.
            var plotInterval = AppManager.Instance.SamplingCycle / 1000.0;
            Application.Current.Dispatcher.Invoke(() =>
            {
                // On a failed read the previous point's Y is repeated. On an empty graph,
                // LastOrDefault returns default(DataPoint), whose Y is 0.
                var y = colorType == AnnotationEventArgs.ColorType.NotAcquired ? MeasuredValues.LastOrDefault().Y : MeasuredValue;
                // The event gets the start X of this interval, its width and the previous color,
                // so the listener can tell where the background color changes.
                EventMeasuredValueGraphBackgroundUpdated?.Invoke(this, new AnnotationEventArgs()
                {
                    XPoint = measuredValueGraphX,
                    Width = plotInterval,
                    BackgroundColorType = colorType,
                    LastBackgroundColorType = lastBackgroundColorType
                });
                // The order matters: the previous color is replaced only after the event has read
                // it, and X advances only after the point is added. With a step of 0.1, the first
                // point lands at 0, the next at 0.1, and so on.
                lastBackgroundColorType = colorType;
                MeasuredValues.Add(new DataPoint(measuredValueGraphX, y));
                measuredValueGraphX += plotInterval;
            });
            return LoggingStatus.Continue;
        }

        /// <summary>
        /// 測定値グラフを消去する。
        /// </summary>
        public void ClearLoggingValue()
        {
            // The reset runs on the UI thread, like the dispatched block in ReadLoggingValue that
            // uses the same fields, so a clear and an append cannot interleave.
            Application.Current.Dispatcher.Invoke(() =>
            {
                MeasuredValues.Clear();
                measuredValueGraphX = 0;
                lastBackgroundColorType = AnnotationEventArgs.ColorType.Normal;
            });
        }

        #endregion

        #region IMaintenance

        /// <summary>
        /// ラベルを書き込み
        /// </summary>
        /// <param name="label">新しいラベル</param>
        /// <returns>trueなら成功</returns>
        public bool WriteLabel(string label)
        {
            // オフライン(未対応の機器の場所を含む)は画面上のラベルだけを変える。
            if (IsOnline && !SendCommand(new ComLabel() { Code = CommandBase.CommandCodeTypes.WD, Label = label }))
            {
                // When the write fails, the local Label stays unchanged and nothing is notified.
                LogPrint(LogLevels.Error, "ラベルの書き込みに失敗しました");
                return false;
            }

            // Reached when the device accepted the label or when the controller is offline. In
            // both cases the screen shows the new label.
            Label = label;
            OnPropertyChanged(() => Label);
            return true;
        }

        /// <summary>
        /// アラーム・エラーの読み込み
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool ReadErrorAndAlarm()
        {
            if (!IsOnline)
            {
                return true;
            }

            // Both commands must succeed before ErrorItems is touched, so a failed read leaves the
            // current list as it was.
            var statusError = new ComStatusError();
            if (!SendCommand(statusError))
            {
                LogPrint(LogLevels.Error, "エラー状態の取得に失敗しました");
                return false;
            }

            var edgeInfo = new ComWaveEdgeMeasuredInfo();
            if (!SendCommand(edgeInfo))
            {
                LogPrint(LogLevels.Error, "アラーム状態の取得に失敗しました");
                return false;
            }

            // ErrorItemsは画面にバインドされているので、UIスレッドで変更する。
            Application.Current.Dispatcher.Invoke(() =>
            {
                var nowErrorAndAlarms = new List<DeviceErrorItem>();
                // A zero error code means no error, so the status adds at most one Error item.
                if (statusError.ErrorCode_ != 0)
                {
                    nowErrorAndAlarms.Add(CreateErrorItem(statusError.ErrorCode_, DeviceNotifyTypes.Error, "ERROR", "Undefined Error"));
                }
                // Each Alarms value whose flags are set in the edge info's Alarm field becomes one
                // Warning item.
                foreach (Alarms alarm in Enum.GetValues(typeof(Alarms)))
                {
                    if (edgeInfo.Alarm.HasFlag(alarm))
                    {
                        // Codes that are not in the notification table are shown as "WARNING"
                        // followed by the number, for example WARNING4.
                        nowErrorAndAlarms.Add(CreateErrorItem((int)alarm, DeviceNotifyTypes.Warning, "WARNING", "Undefined Warning"));
                    }
                }

                // 新規追加・不要削除
                foreach (var item in nowErrorAndAlarms.Where(item => !ErrorItems.Any(elem => elem.DisplayCode == item.DisplayCode)).ToList())
                {
                    // The list is updated by DisplayCode instead of being replaced, so bound views
                    // keep the items that stay. For example, a list of {ERROR5} with current
                    // {WARNING2} adds WARNING2 and then removes ERROR5.
                    ErrorItems.Add(item);
                }
                // ToList takes a snapshot because items are removed from ErrorItems while the
                // matches are walked.
                foreach (var item in ErrorItems.Where(item => !nowErrorAndAlarms.Any(elem => elem.DisplayCode == item.DisplayCode)).ToList())
                {
                    ErrorItems.Remove(item);
                }

                // MeasuredValueText is included because MeasuredValueToString returns dashes while
                // ErrorCount is above zero.
                OnPropertyChanged(() => ErrorCount);
                OnPropertyChanged(() => WarningCount);
                OnPropertyChanged(() => DisplayState);
                OnPropertyChanged(() => DisplayStateText);
                OnPropertyChanged(() => MeasuredValueText);
            });
            return true;
        }

        /// <summary>
        /// 機器情報の読み込み
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool ReadInfo()
        {
            if (!IsOnline)
            {
                return true;
            }

            // Version is stored as soon as it is read, but its change is announced only together
            // with the label, after both commands have succeeded.
            var version = new ComVersion();
            if (!SendCommand(version))
            {
                LogPrint(LogLevels.Error, "バージョンの取得に失敗しました");
                return false;
            }
            Version = version.ControllerVersion;

            var label = new ComLabel();
            if (!SendCommand(label))
            {
                LogPrint(LogLevels.Error, "ラベルの読み込みに失敗しました");
                return false;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                Label = label.Label;
                OnPropertyChanged(() => Label);
                OnPropertyChanged(() => Version);
            });
            return true;
        }

        /// <summary>
        /// IoTフラグはユニットがまとめて読む(HGUnit.ReadIoTFlg)。
        /// </summary>
        public bool ReadIoTFlg()
        {
            return true;
        }

        /// <summary>
        /// 保守・点検情報の読み込み
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool ReadMaintenanceInfo()
        {
            // Unlike most reads in this class, this one does not check IsOnline before sending.
            var operationTime = new ComOperationTime(true);
            if (!SendCommand(operationTime))
            {
                LogPrint(LogLevels.Error, "積算運転時間の取得に失敗しました");
                return false;
            }
            // The notification is raised on the calling thread, not through the dispatcher.
            OperatingTime = operationTime.OperationTime;
            OnPropertyChanged(() => OperatingTime);
            return true;
        }

        /// <summary>
        /// 設定の初期化
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool Initialize()
        {
            // Only the device is reset. Settings and DisplaySettings keep the values they had
            // before until ReadSettings runs again.
            if (!SendCommand(new ComSettingInit() { Code = CommandBase.CommandCodeTypes.WD }))
            {
                LogPrint(LogLevels.Error, "設定の初期化に失敗しました");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 再起動(コマンドはない)
        /// </summary>
        public bool Restart()
        {
            // No device command exists for a restart, so the call always reports success.
            return true;
        }

        #endregion

        #region ISetting

        /// <summary>
        /// 設定を読み込む。
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool ReadSettings()
        {
            // The && chain stops at the first failed read. Settings then holds new values up to
            // that item and old values after it. Length values arrive in device units and are
            // divided by ValueScale, so 50000 becomes 5.0 mm.
            var s = Settings;
            var isSuccess =
                Read(new ComSensitibityAdjustment(), c => s.IsSenseAdjustment = c.Enabled, "感度アジャスト") &&
                Read(new ComDecisionLevel(), c => s.DecisionLevel = c.DesicionLevel, "判定レベル") &&
                Read(new ComDecisionFilter(), c => s.DecisionFilter = c.DesicionFilter, "判定フィルタ") &&
                Read(new ComMeasureMode(), c => s.MeasureMode = c.MeasureMode, "判定モード") &&
                Read(new ComMeasureDirection(), c => s.MeasureDirection = c.MeasureDirection, "判定方向") &&
                Read(new ComMeasurementCycle(), c => s.MeasureCycle = c.MeasurementCycle, "計測周期") &&
                Read(new ComResponseSpeed(), c => s.ResponseSpeed = c.ResponseSpeed, "応答速度") &&
                Read(new ComPreset(), c => s.Preset = c.PresetState, "プリセット") &&
                Read(new ComPresetValue(), c => s.PresetValue = c.PresetValue / ValueScale, "プリセット値") &&
                Read(new ComPresetData(), c => s.PresetData = c.PresetDataType, "プリセット種別") &&
                Read(new ComCalculationMode(), c =>
                {
                    // 演算無しは「動作しない」として持ち、動作の種類は前の値のままにする。
                    s.IsOperation = c.CalculationMode != CalculationModes.NoCalc;
                    s.OperationApp = c.CalculationMode;
                }, "テーティング時の動作") &&
                Read(new ComTabDecisionThreshold(), c => s.TabThresholdValue = c.ThresholdValue / ValueScale, "テーティングしきい値") &&
                Read(new ComTabSampling(), c => s.TabSamplingValue = c.SamplingValue, "行程サンプリング数") &&
                Read(new ComHold(), c =>
                {
                    s.HoldType = c.HoldType;
                    s.HoldTrigger = c.HoldTrigger;
                }, "ホールド") &&
                Read(new ComCalibration(), c => s.CalibrationType = c.Calibration, "キャリブレーション") &&
                Read(new ComCalibrationTargetValue(true), c => s.CalibrationValue1 = c.CalibrationTargetValue / ValueScale, "キャリブレーション値1") &&
                Read(new ComCalibrationTargetValue(false), c => s.CalibrationValue2 = c.CalibrationTargetValue / ValueScale, "キャリブレーション値2") &&
                Read(new ComThreshold(true), c => s.HighValue = c.ThresholdValue / ValueScale, "しきい値(上)") &&
                Read(new ComThreshold(false), c => s.LowValue = c.ThresholdValue / ValueScale, "しきい値(下)") &&
                Read(new ComTeaching(), c => s.TeachingMode = c.Teaching, "教示モード") &&
                Read(new ComTeachingTolerance(), c => s.TeachingTolerance = c.Tolerance / ValueScale, "検知点") &&
                Read(new ComHysteresis(), c => s.Hysteresis = c.Hysteresis / ValueScale, "ヒステリシス") &&
                Read(new ComExternalInput(), c => s.ExternalInput = c.ExternalInput, "外部入力機能") &&
                Read(new ComAllInput(), c => s.BatchInput = c.BatchInput, "外部入力バッチ指令") &&
                Read(new ComExternalOutput(), c => s.ExternalOutput = c.ExternalOutput, "外部出力機能") &&
                Read(new ComOutputMode(), c => s.OutputMode = c.OutputMode, "外部出力モード") &&
                Read(new ComDelayTimerSelection(), c => s.DelayTimerType = c.DelayTimerSelection, "外部出力指令") &&
                Read(new ComDelayTimer(), c => s.DelayTimer = c.DelayTimer, "外部出力指令の値") &&
                Read(new ComAnalogOutput(), c => s.AnalogOutputType = c.AnalogOutput, "アナログ出力切換") &&
                Read(new ComAnalogScaling(), c => s.AnalogScaling = c.AnalogScaling, "アナログスケーリング") &&
                Read(new ComAnalogScaleValue(true), c => s.AnalogScalingHighValue = c.AnalogScaleValue / ValueScale, "アナログスケーリング上限") &&
                Read(new ComAnalogScaleValue(false), c => s.AnalogScalingLowValue = c.AnalogScaleValue / ValueScale, "アナログスケーリング下限") &&
                Read(new ComAlarmDeferredTimes(), c => s.AlarmDeferredTimes = c.AlarmDeferredTimes, "警報遅延時間") &&
                Read(new ComAlarmSelectionState(), c => s.AlarmSelectionState = c.AlarmSelectionState, "警報状態選択") &&
                Read(new ComDirtCheck(), c => s.DirtyCheck = c.DirtCheck, "汚れ検出") &&
                Read(new ComDirtCheckValue(), c => s.DirtyCheckValue = c.DirtCheckValue, "汚れ検出設定値") &&
                Read(new ComConnectionCountCheck(), c => s.IsConnectionCountCheck = c.UseConnectionCountCheck, "接続個数チェック") &&
                Read(new ComReverseInsertionCheck(), c => s.IsReverseInsertionCheck = c.UseWorkDirectionCheck, "逆挿逆測定エラー") &&
                Read(new ComBankSetting(), c => s.BankSetting = c.BankMode, "バンク設定") &&
                Read(new ComPresetMemory(), c => s.IsExInPresetMemory = c.PresetMemory, "プライベートプリセットメモリー") &&
                Read(new ComReferenceWaveMemory(), c => s.IsExInReferenceWaveMemory = c.ReferenceWaveMemory, "リファレンスウェーブメモリー") &&
                Read(new ComInterferenceProtection(), c => s.IsInterferenceProtect = c.InterferenceProtect, "光干渉防止") &&
                Read(new ComDisplayDigit(), c => s.DigitType = c.DisplayDigit, "デジット表示") &&
                Read(new ComEcoMode(), c => s.IsEcoMode = c.Enabled, "エコモード") &&
                Read(new ComAutoKeyLock(), c => s.IsAutoKeyLock = c.AutoKeyLock, "オートキーロック") &&
                Read(new ComMeasuredValueReverse(), c => s.IsMeasuredValueReverse = c.IsReverse, "計測値反転") &&
                Read(new ComUserEdge(), c =>
                {
                    s.UserEdge1 = c.Edge1;
                    s.UserEdge2 = c.Edge2;
                }, "ユーザーエッジ");
            // On failure DisplaySettings is not recopied, so the screen keeps its previous edits.
            if (!isSuccess)
            {
                return false;
            }

            // 画面の値と読み込んだ値を比べられるように、ディープコピーする。
            DisplaySettings = DeepCopyHelper.DeepCopy(Settings);
            // OperationAppText is computed from Settings, so it is refreshed after every read.
            OnPropertyChanged(() => OperationAppText);
            return true;
        }

        /// <summary>
        /// 画面の設定のうち、読み込んだ設定と違うものだけを書き込む。
        /// 成功したコマンドの分だけSettingsを更新するので、途中で失敗しても再送は残りだけになる。
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool WriteSettings()
        {
            // w is the screen copy and s is the last known device state. For example, if
            // w.HighValue is 5.0 and s.HighValue is 4.5, ComThreshold(true) is sent with 50000 and
            // s.HighValue becomes 5.0. Fields that compare equal with exact double equality send
            // nothing.
            var w = DisplaySettings;
            var s = Settings;
            var isSuccess =
                Write(w.IsSenseAdjustment != s.IsSenseAdjustment, new ComSensitibityAdjustment() { Enabled = w.IsSenseAdjustment }, () => s.IsSenseAdjustment = w.IsSenseAdjustment, "感度アジャスト") &&
                Write(w.DecisionLevel != s.DecisionLevel, new ComDecisionLevel() { DesicionLevel = (byte)w.DecisionLevel }, () => s.DecisionLevel = w.DecisionLevel, "判定レベル") &&
                Write(w.DecisionFilter != s.DecisionFilter, new ComDecisionFilter() { DesicionFilter = (byte)w.DecisionFilter }, () => s.DecisionFilter = w.DecisionFilter, "判定フィルタ") &&
                Write(w.MeasureMode != s.MeasureMode, new ComMeasureMode() { MeasureMode = w.MeasureMode }, () => s.MeasureMode = w.MeasureMode, "判定モード") &&
                Write(w.MeasureDirection != s.MeasureDirection, new ComMeasureDirection() { MeasureDirection = w.MeasureDirection }, () => s.MeasureDirection = w.MeasureDirection, "判定方向") &&
                Write(w.MeasureCycle != s.MeasureCycle, new ComMeasurementCycle() { MeasurementCycle = w.MeasureCycle }, () => s.MeasureCycle = w.MeasureCycle, "計測周期") &&
                Write(w.ResponseSpeed != s.ResponseSpeed, new ComResponseSpeed() { ResponseSpeed = w.ResponseSpeed }, () => s.ResponseSpeed = w.ResponseSpeed, "応答速度") &&
                Write(w.Preset != s.Preset, new ComPreset() { PresetState = w.Preset }, () => s.Preset = w.Preset, "プリセット") &&
                Write(w.PresetValue != s.PresetValue, new ComPresetValue() { PresetValue = ToDeviceValue(w.PresetValue) }, () => s.PresetValue = w.PresetValue, "プリセット値") &&
                Write(w.PresetData != s.PresetData, new ComPresetData() { PresetDataType = w.PresetData }, () => s.PresetData = w.PresetData, "プリセット種別") &&
                Write(w.IsOperation != s.IsOperation || (w.IsOperation && w.OperationApp != s.OperationApp),
                    new ComCalculationMode() { CalculationMode = w.IsOperation ? w.OperationApp : CalculationModes.NoCalc },
                    () =>
                    {
                        // If both copies have operation turned off, a change in OperationApp alone
                        // sends nothing. Turning operation off sends NoCalc, but OperationApp is
                        // still copied, so the selected action is kept.
                        s.IsOperation = w.IsOperation;
                        s.OperationApp = w.OperationApp;
                    }, "テーティング時の動作") &&
                Write(w.TabThresholdValue != s.TabThresholdValue, new ComTabDecisionThreshold() { ThresholdValue = ToDeviceValue(w.TabThresholdValue) }, () => s.TabThresholdValue = w.TabThresholdValue, "テーティングしきい値") &&
                Write(w.TabSamplingValue != s.TabSamplingValue, new ComTabSampling() { SamplingValue = w.TabSamplingValue }, () => s.TabSamplingValue = w.TabSamplingValue, "行程サンプリング数") &&
                Write(w.HoldType != s.HoldType || w.HoldTrigger != s.HoldTrigger, new ComHold() { HoldType = w.HoldType, HoldTrigger = w.HoldTrigger },
                    () =>
                    {
                        // The hold type and trigger go in one command, so a change in either one
                        // sends both and stores both.
                        s.HoldType = w.HoldType;
                        s.HoldTrigger = w.HoldTrigger;
                    }, "ホールド") &&
                Write(w.CalibrationType != s.CalibrationType, new ComCalibration() { Calibration = w.CalibrationType }, () => s.CalibrationType = w.CalibrationType, "キャリブレーション") &&
                Write(w.CalibrationValue1 != s.CalibrationValue1, new ComCalibrationTargetValue(true) { CalibrationTargetValue = ToDeviceValue(w.CalibrationValue1) }, () => s.CalibrationValue1 = w.CalibrationValue1, "キャリブレーション値1") &&
                Write(w.CalibrationValue2 != s.CalibrationValue2, new ComCalibrationTargetValue(false) { CalibrationTargetValue = ToDeviceValue(w.CalibrationValue2) }, () => s.CalibrationValue2 = w.CalibrationValue2, "キャリブレーション値2") &&
                Write(w.HighValue != s.HighValue, new ComThreshold(true) { ThresholdValue = ToDeviceValue(w.HighValue) }, () => s.HighValue = w.HighValue, "しきい値(上)") &&
                Write(w.LowValue != s.LowValue, new ComThreshold(false) { ThresholdValue = ToDeviceValue(w.LowValue) }, () => s.LowValue = w.LowValue, "しきい値(下)") &&
                Write(w.TeachingMode != s.TeachingMode, new ComTeaching() { Teaching = w.TeachingMode }, () => s.TeachingMode = w.TeachingMode, "教示モード") &&
                Write(w.TeachingTolerance != s.TeachingTolerance, new ComTeachingTolerance() { Tolerance = (uint)ToDeviceValue(w.TeachingTolerance) }, () => s.TeachingTolerance = w.TeachingTolerance, "検知点") &&
                Write(w.Hysteresis != s.Hysteresis, new ComHysteresis() { Hysteresis = ToDeviceValue(w.Hysteresis) }, () => s.Hysteresis = w.Hysteresis, "ヒステリシス") &&
                Write(w.ExternalInput != s.ExternalInput, new ComExternalInput() { ExternalInput = w.ExternalInput }, () => s.ExternalInput = w.ExternalInput, "外部入力機能") &&
                Write(w.BatchInput != s.BatchInput, new ComAllInput() { BatchInput = w.BatchInput }, () => s.BatchInput = w.BatchInput, "外部入力バッチ指令") &&
                Write(w.ExternalOutput != s.ExternalOutput, new ComExternalOutput() { ExternalOutput = w.ExternalOutput }, () => s.ExternalOutput = w.ExternalOutput, "外部出力機能") &&
                Write(w.OutputMode != s.OutputMode, new ComOutputMode() { OutputMode = w.OutputMode }, () => s.OutputMode = w.OutputMode, "外部出力モード") &&
                Write(w.DelayTimerType != s.DelayTimerType, new ComDelayTimerSelection() { DelayTimerSelection = w.DelayTimerType }, () => s.DelayTimerType = w.DelayTimerType, "外部出力指令") &&
                Write(w.DelayTimer != s.DelayTimer, new ComDelayTimer() { DelayTimer = w.DelayTimer }, () => s.DelayTimer = w.DelayTimer, "外部出力指令の値") &&
                Write(w.AnalogOutputType != s.AnalogOutputType, new ComAnalogOutput() { AnalogOutput = w.AnalogOutputType }, () => s.AnalogOutputType = w.AnalogOutputType, "アナログ出力切換") &&
                Write(w.AnalogScaling != s.AnalogScaling, new ComAnalogScaling() { AnalogScaling = w.AnalogScaling }, () => s.AnalogScaling = w.AnalogScaling, "アナログスケーリング") &&
                Write(w.AnalogScalingHighValue != s.AnalogScalingHighValue, new ComAnalogScaleValue(true) { AnalogScaleValue = ToDeviceValue(w.AnalogScalingHighValue) }, () => s.AnalogScalingHighValue = w.AnalogScalingHighValue, "アナログスケーリング上限") &&
                Write(w.AnalogScalingLowValue != s.AnalogScalingLowValue, new ComAnalogScaleValue(false) { AnalogScaleValue = ToDeviceValue(w.AnalogScalingLowValue) }, () => s.AnalogScalingLowValue = w.AnalogScalingLowValue, "アナログスケーリング下限") &&
                Write(w.AlarmDeferredTimes != s.AlarmDeferredTimes, new ComAlarmDeferredTimes() { AlarmDeferredTimes = w.AlarmDeferredTimes }, () => s.AlarmDeferredTimes = w.AlarmDeferredTimes, "警報遅延時間") &&
                Write(w.AlarmSelectionState != s.AlarmSelectionState, new ComAlarmSelectionState() { AlarmSelectionState = w.AlarmSelectionState }, () => s.AlarmSelectionState = w.AlarmSelectionState, "警報状態選択") &&
                Write(w.DirtyCheck != s.DirtyCheck, new ComDirtCheck() { DirtCheck = w.DirtyCheck }, () => s.DirtyCheck = w.DirtyCheck, "汚れ検出") &&
                Write(w.DirtyCheckValue != s.DirtyCheckValue, new ComDirtCheckValue() { DirtCheckValue = w.DirtyCheckValue }, () => s.DirtyCheckValue = w.DirtyCheckValue, "汚れ検出設定値") &&
                Write(w.IsConnectionCountCheck != s.IsConnectionCountCheck, new ComConnectionCountCheck() { UseConnectionCountCheck = w.IsConnectionCountCheck }, () => s.IsConnectionCountCheck = w.IsConnectionCountCheck, "接続個数チェック") &&
                Write(w.IsReverseInsertionCheck != s.IsReverseInsertionCheck, new ComReverseInsertionCheck() { UseWorkDirectionCheck = w.IsReverseInsertionCheck }, () => s.IsReverseInsertionCheck = w.IsReverseInsertionCheck, "逆挿逆測定エラー") &&
                Write(w.BankSetting != s.BankSetting, new ComBankSetting() { BankMode = w.BankSetting }, () => s.BankSetting = w.BankSetting, "バンク設定") &&
                Write(w.IsExInPresetMemory != s.IsExInPresetMemory, new ComPresetMemory() { PresetMemory = w.IsExInPresetMemory }, () => s.IsExInPresetMemory = w.IsExInPresetMemory, "プライベートプリセットメモリー") &&
                Write(w.IsExInReferenceWaveMemory != s.IsExInReferenceWaveMemory, new ComReferenceWaveMemory() { ReferenceWaveMemory = w.IsExInReferenceWaveMemory }, () => s.IsExInReferenceWaveMemory = w.IsExInReferenceWaveMemory, "リファレンスウェーブメモリー") &&
                Write(w.IsInterferenceProtect != s.IsInterferenceProtect, new ComInterferenceProtection() { InterferenceProtect = w.IsInterferenceProtect }, () => s.IsInterferenceProtect = w.IsInterferenceProtect, "光干渉防止") &&
                Write(w.DigitType != s.DigitType, new ComDisplayDigit() { DisplayDigit = w.DigitType }, () => s.DigitType = w.DigitType, "デジット表示") &&
                Write(w.IsEcoMode != s.IsEcoMode, new ComEcoMode() { Enabled = w.IsEcoMode }, () => s.IsEcoMode = w.IsEcoMode, "エコモード") &&
                Write(w.IsAutoKeyLock != s.IsAutoKeyLock, new ComAutoKeyLock() { AutoKeyLock = w.IsAutoKeyLock }, () => s.IsAutoKeyLock = w.IsAutoKeyLock, "オートキーロック") &&
                Write(w.IsMeasuredValueReverse != s.IsMeasuredValueReverse, new ComMeasuredValueReverse(w.IsMeasuredValueReverse), () => s.IsMeasuredValueReverse = w.IsMeasuredValueReverse, "計測値反転") &&
                Write(w.UserEdge1 != s.UserEdge1 || w.UserEdge2 != s.UserEdge2, new ComUserEdge(w.UserEdge1, w.UserEdge2),
                    () =>
                    {
                        // Both user edges travel in one command, so a change to either one sends
                        // the pair.
                        s.UserEdge1 = w.UserEdge1;
                        s.UserEdge2 = w.UserEdge2;
                    }, "ユーザーエッジ");
            // Writes that succeeded before a failure stay in Settings, so the next call compares
            // against them and resends only the rest.
            OnPropertyChanged(() => OperationAppText);
            return isSuccess;
        }

        /// <summary>
        /// バンクを読み込む(本体の現在の設定にロードする)。
        /// </summary>
        /// <param name="number">バンク番号</param>
        /// <returns>trueなら成功</returns>
        public bool ReadBank(BankNumbers number)
        {
            // ComBankOperation(true) loads the bank into the device's current settings.
            // ReadSettings then brings Settings and DisplaySettings up to date.
            if (!SendCommand(new ComBankOperation(true) { Code = CommandBase.CommandCodeTypes.WD, BankNo = number }))
            {
                LogPrint(LogLevels.Error, "バンクの読み込みに失敗しました");
                return false;
            }
            // DisplaySettings is replaced by the loaded values, so any unsaved screen edits are
            // discarded.
            return ReadSettings();
        }

        /// <summary>
        /// 画面の設定を書き込んでから、バンクに保存する。
        /// </summary>
        /// <param name="number">バンク番号</param>
        /// <returns>trueなら成功</returns>
        public bool WriteBank(BankNumbers number)
        {
            // The screen values are written first so the bank stores them. If any write fails, the
            // save command is never sent.
            if (!WriteSettings())
            {
                return false;
            }
            if (!SendCommand(new ComBankOperation(false) { Code = CommandBase.CommandCodeTypes.WD, BankNo = number }))
            {
                LogPrint(LogLevels.Error, "バンクの保存に失敗しました");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copying is always offered for a controller.
        /// </summary>
        public CopyStatus CanCopy()
        {
            return CopyStatus.Possibility;
        }

        /// <summary>
        /// Paste・SelectPasteは貼り付け先のコントローラーそのものを受け取るので、渡すものはない。
        /// </summary>
        public object Copy()
        {
            // No copy object is needed, because CanPaste only checks for an HGController and the
            // paste methods take the controller itself.
            return null;
        }

        public PasteStatus CanPaste(object sourceObject)
        {
            // Despite the parameter name, this is the controller that will receive the paste.
            return sourceObject is HGController ? PasteStatus.Possibility : PasteStatus.Impossible;
        }

        /// <summary>
        /// 自分の画面表示用設定を貼り付け先のコントローラーに写す。
        /// </summary>
        /// <param name="sourceObject">貼り付け先のコントローラー</param>
        /// <returns>trueなら成功</returns>
        public bool Paste(object sourceObject)
        {
            var pasteController = sourceObject as HGController;
            if (pasteController == null)
            {
                return false;
            }
            // The deep copy keeps later edits on the target from changing this controller's screen
            // values. The target's Settings is untouched, so the pasted values reach the device
            // only through WriteSettings.
            pasteController.DisplaySettings = DeepCopyHelper.DeepCopy(DisplaySettings);
            return true;
        }

        /// <summary>
        /// 指定した項目だけ、自分の画面表示用設定を貼り付け先のコントローラーに写す。
        /// </summary>
        /// <param name="pasteDevice">貼り付け先のコントローラー</param>
        /// <param name="parameterList">貼り付ける項目(ParameterTypes)</param>
        /// <returns>trueなら成功</returns>
        public bool SelectPaste(object pasteDevice, List<Enum> parameterList)
        {
            // A target that is not an HGController returns false, and no fields are changed.
            var pasteController = pasteDevice as HGController;
            if (pasteController == null)
            {
                return false;
            }

            var src = DisplaySettings;
            var dst = pasteController.DisplaySettings;
            // OfType keeps only ParameterTypes entries, so other enum values in the list are
            // skipped.
            foreach (ParameterTypes parameter in parameterList.OfType<ParameterTypes>())
            {
                // Values copy directly into the target's DisplaySettings, one group of fields per
                // parameter. Values without a case are ignored.
                switch (parameter)
                {
                    case ParameterTypes.SenseAdjustment:
                        dst.IsSenseAdjustment = src.IsSenseAdjustment;
                        dst.SenseAdjustment = src.SenseAdjustment;
                        dst.DecisionLevel = src.DecisionLevel;
                        dst.DecisionFilter = src.DecisionFilter;
                        break;
                    case ParameterTypes.OpMode:
                        dst.MeasureMode = src.MeasureMode;
                        break;
                    case ParameterTypes.Direct:
                    // Direct and WorkInsertDirection both copy MeasureDirection.
                    case ParameterTypes.WorkInsertDirection:
                        dst.MeasureDirection = src.MeasureDirection;
                        break;
                    case ParameterTypes.MeasuredValueReverse:
                        dst.IsMeasuredValueReverse = src.IsMeasuredValueReverse;
                        break;
                    case ParameterTypes.UserEdge:
                        dst.UserEdge1 = src.UserEdge1;
                        dst.UserEdge2 = src.UserEdge2;
                        break;
                    case ParameterTypes.MeasureCycle:
                        dst.MeasureCycle = src.MeasureCycle;
                        break;
                    case ParameterTypes.Speed:
                        dst.ResponseSpeed = src.ResponseSpeed;
                        break;
                    case ParameterTypes.PrVal:
                        dst.Preset = src.Preset;
                        dst.PresetValue = src.PresetValue;
                        break;
                    case ParameterTypes.PrObj:
                        dst.PresetData = src.PresetData;
                        break;
                    case ParameterTypes.OperationalMethod:
                        dst.IsOperation = src.IsOperation;
                        dst.OperationApp = src.OperationApp;
                        break;
                    case ParameterTypes.TabCancel:
                        dst.TabCancel = src.TabCancel;
                        dst.TabThresholdValue = src.TabThresholdValue;
                        dst.TabSamplingValue = src.TabSamplingValue;
                        break;
                    case ParameterTypes.Hold:
                        dst.HoldType = src.HoldType;
                        dst.HoldTrigger = src.HoldTrigger;
                        break;
                    case ParameterTypes.HiSet:
                        dst.HighValue = src.HighValue;
                        break;
                    case ParameterTypes.LoSet:
                        dst.LowValue = src.LowValue;
                        break;
                    case ParameterTypes.Teach:
                        dst.TeachingMode = src.TeachingMode;
                        break;
                    case ParameterTypes.Tol:
                        dst.TeachingTolerance = src.TeachingTolerance;
                        break;
                    case ParameterTypes.Hyster:
                        dst.Hysteresis = src.Hysteresis;
                        break;
                    case ParameterTypes.ExtIn:
                        dst.ExternalInput = src.ExternalInput;
                        break;
                    case ParameterTypes.BatchInput:
                        dst.BatchInput = src.BatchInput;
                        dst.AllInput = src.AllInput;
                        break;
                    case ParameterTypes.ExtOut:
                        dst.ExternalOutput = src.ExternalOutput;
                        break;
                    case ParameterTypes.Output:
                        dst.OutputMode = src.OutputMode;
                        break;
                    case ParameterTypes.OutDly:
                        dst.DelayTimerType = src.DelayTimerType;
                        dst.DelayTimer = src.DelayTimer;
                        break;
                    case ParameterTypes.AoSel:
                        dst.AnalogOutputType = src.AnalogOutputType;
                        break;
                    case ParameterTypes.AoScale:
                        dst.AnalogScaling = src.AnalogScaling;
                        dst.AnalogScalingType = src.AnalogScalingType;
                        dst.AnalogScalingHighValue = src.AnalogScalingHighValue;
                        dst.AnalogScalingLowValue = src.AnalogScalingLowValue;
                        break;
                    case ParameterTypes.AlarmDeferredTimes:
                        dst.AlarmDeferredTimes = src.AlarmDeferredTimes;
                        break;
                    case ParameterTypes.Alarm:
                        dst.AlarmSelectionState = src.AlarmSelectionState;
                        break;
                    case ParameterTypes.DirtCheck:
                        dst.DirtyCheck = src.DirtyCheck;
                        dst.DirtyCheckValue = src.DirtyCheckValue;
                        break;
                    case ParameterTypes.ConnectionCountCheck:
                        dst.IsConnectionCountCheck = src.IsConnectionCountCheck;
                        break;
                    case ParameterTypes.ReverseInsertionCheck:
                        dst.IsReverseInsertionCheck = src.IsReverseInsertionCheck;
                        break;
                    case ParameterTypes.BankSetting:
                        dst.BankSetting = src.BankSetting;
                        break;
                    case ParameterTypes.PrSave:
                        dst.IsExInPresetMemory = src.IsExInPresetMemory;
                        break;
                    case ParameterTypes.BwSave:
                        dst.IsExInReferenceWaveMemory = src.IsExInReferenceWaveMemory;
                        break;
                    case ParameterTypes.InterferenceProtect:
                        dst.IsInterferenceProtect = src.IsInterferenceProtect;
                        break;
                    case ParameterTypes.Digit:
                        dst.DigitType = src.DigitType;
                        break;
                    case ParameterTypes.Eco:
                        dst.IsEcoMode = src.IsEcoMode;
                        break;
                    case ParameterTypes.AutoKeyLock:
                        dst.IsAutoKeyLock = src.IsAutoKeyLock;
                        dst.AutoKeyLock = src.AutoKeyLock;
                        break;
                }
            }
            // Returns true even when no listed parameter matched a case.
            return true;
        }

        #endregion

        #region 設定値の一時退避

        /// <summary>
        /// 設定値を一時退避する
        /// </summary>
        public void SaveSettingsToTemp()
        {
            // The deep copy keeps later changes to Settings out of the saved state.
            tmpSettings = DeepCopyHelper.DeepCopy(Settings);
        }

        /// <summary>
        /// 一時退避した設定値を戻す
        /// </summary>
        public void LoadSettingsFromTemp()
        {
            // Restores at most once. The saved copy is cleared afterwards, so a second call does
            // nothing.
            if (tmpSettings != null)
            {
                // Only Settings is restored; DisplaySettings keeps whatever it held.
                Settings = DeepCopyHelper.DeepCopy(tmpSettings);
                tmpSettings = null;
            }
        }

        #endregion

        #region 波形

        /// <summary>
        /// 受光波形とエッジの読み込み
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool ReadRecievedWave()
        {
            if (!IsOnline)
            {
                return true;
            }

            // The wave is read first, then the edge info. Either failure returns false before any
            // collection is touched.
            var wave = ReadWave(WaveTypes.NormalWave);
            if (wave == null)
            {
                return false;
            }

            var edgeInfo = new ComWaveEdgeMeasuredInfo();
            if (!SendCommand(edgeInfo))
            {
                LogPrint(LogLevels.Error, "エッジ情報の取得に失敗しました");
                return false;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Replaces every received-wave point, with X as the sample index. An empty wave
                // gives a last index of -1, which just clears the graph.
                SetWave(RecievedWave, wave, 0, wave.Count - 1);

                // エッジの位置に縦線を引く(線の間はUndefinedで切る)。
                RecievedWaveEdges.Clear();
                // Each edge pixel adds three points: (p, 0), (p, 255) and Undefined, which breaks
                // the line. For example, pixels 100 and 180 give six points and two separate
                // vertical lines.
                foreach (var pixel in edgeInfo.MeasuredEdgePixels)
                {
                    RecievedWaveEdges.Add(new DataPoint(pixel, 0));
                    RecievedWaveEdges.Add(new DataPoint(pixel, EdgeLineHeight));
                    RecievedWaveEdges.Add(DataPoint.Undefined);
                }

                // 測定値1つにつき2つのエッジがあり、矢印はそのエッジ間と測定値を示す。
                for (int i = 0; i < ArrowCount; i++)
                {
                    // Arrow i spans pixels 2i and 2i+1 and shows measured value i. For example,
                    // two values with four pixels set arrows 0 and 1 and clear arrows 2 to 4; a
                    // raw value of 123456 shows as "12.346". Values beyond the fifth have no
                    // arrow.
                    if (i < edgeInfo.MeasuredValues.Count && i * 2 + 1 < edgeInfo.MeasuredEdgePixels.Count)
                    {
                        RecievedWaveArrows[i].SetPoint(new DataPoint(edgeInfo.MeasuredEdgePixels[i * 2], 0), new DataPoint(edgeInfo.MeasuredEdgePixels[i * 2 + 1], 0));
                        RecievedWaveArrows[i].TextContent = MeasuredValueToString(edgeInfo.MeasuredValues[i] / ValueScale);
                    }
                    else
                    {
                        // Arrows that are not used are reset, so markers from a previous read do
                        // not stay on the graph.
                        RecievedWaveArrows[i].ClearPoint();
                        RecievedWaveArrows[i].TextContent = string.Empty;
                    }
                }
            });
            return true;
        }

        /// <summary>
        /// 基準波形の読み込み(更新範囲の点だけ)
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool ReadReferenceWave()
        {
            if (!IsOnline)
            {
                return true;
            }

            // The info command gives the range of points to show, and it is read before the wave.
            var info = new ComReferenceWaveInfo();
            if (!SendCommand(info))
            {
                LogPrint(LogLevels.Error, "基準波形の範囲の取得に失敗しました");
                return false;
            }

            var wave = ReadWave(WaveTypes.ReferenceWave);
            if (wave == null)
            {
                return false;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                // The end is clamped to the wave length. For example, FirstPoint 10 and EndPoint
                // 600 on a 512-point wave draw indices 10 to 511.
                SetWave(ReferenceWave, wave, info.FirstPoint, Math.Min((int)info.EndPoint, wave.Count - 1));
            });
            return true;
        }

        #endregion

        #region 光軸調整

        /// <summary>
        /// 光軸調整状態と光軸調整中の受光波形の読み込み
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool ReadAxisAdjustmentData()
        {
            // Unlike the normal wave read, this one does not check IsOnline.
            var state = new ComOpticalAxisAdjustmentState();
            if (!SendCommand(state))
            {
                LogPrint(LogLevels.Error, "光軸調整状態の取得に失敗しました");
                return false;
            }
            // AdjustmentStatus is stored and notified on the calling thread, before the wave is
            // read, so it stays updated even when the wave read fails.
            AdjustmentStatus = state.AxisAdjustmentStatus;
            OnPropertyChanged(() => AdjustmentStatus);

            var wave = ReadWave(WaveTypes.OpticalAxisAdjustmentWave);
            if (wave == null)
            {
                return false;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Fills the same RecievedWave collection as the normal read. Edges and arrows are
                // left as they were.
                SetWave(RecievedWave, wave, 0, wave.Count - 1);
            });
            return true;
        }

        /// <summary>
        /// 光軸調整の開始・終了
        /// </summary>
        /// <param name="isStart">trueなら開始</param>
        /// <param name="result">コマンドの結果</param>
        /// <returns>trueなら成功</returns>
        public bool WriteAxisAdjustmentMode(bool isStart, out CommandBase.CommandResultTypes result)
        {
            // The cast gives both branches of the conditional a common type.
            var command = isStart ? (CommandBase)new ComOpticalAxisAdjustmentStart() : new ComOpticalAxisAdjustmentEnd();
            command.Code = CommandBase.CommandCodeTypes.WD;
            var isSuccess = SendCommand(command);
            // The result is copied even when sending fails, so the caller can show the device's
            // response.
            result = command.Result;
            if (!isSuccess)
            {
                LogPrint(LogLevels.Error, "光軸調整の開始・終了に失敗しました");
            }
            return isSuccess;
        }

        /// <summary>
        /// 基準波形の登録先(工程信号によるリファレンスウェーブメモリ)の切り替え
        /// </summary>
        /// <param name="isOn">trueならON</param>
        /// <returns>trueなら成功</returns>
        public bool WriteReferenceWaveMemory(bool isOn)
        {
            // Only the device is changed here. Settings.IsExInReferenceWaveMemory and its screen
            // copy keep their previous values.
            if (!SendCommand(new ComReferenceWaveMemory() { Code = CommandBase.CommandCodeTypes.WD, ReferenceWaveMemory = isOn }))
            {
                LogPrint(LogLevels.Error, "リファレンスウェーブメモリーの書き込みに失敗しました");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 基準波形の登録
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool WriteReferenceWaveRegist()
        {
            // Starts the registration. ReadReferenceWaveRegistState is then polled until it
            // reports Done.
            if (!SendCommand(new ComReferenceWaveRegist() { Code = CommandBase.CommandCodeTypes.WD }))
            {
                LogPrint(LogLevels.Error, "基準波形の登録に失敗しました");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 基準波形の登録状況の読み込み
        /// </summary>
        /// <param name="status">登録状況</param>
        /// <returns>登録が完了していればtrue</returns>
        public bool ReadReferenceWaveRegistState(out ReferenceWaveRegistStatus status)
        {
            var command = new ComReferenceWaveRegistState();
            if (!SendCommand(command))
            {
                LogPrint(LogLevels.Error, "基準波形の登録状況の取得に失敗しました");
                // On a failed read, the status is set to Registering, so a caller checking the
                // status treats it as not finished.
                status = ReferenceWaveRegistStatus.Registering;
                return false;
            }
            status = command.ReferenceWaveRegistState;
            // false covers both a failed read and a registration that is still running; the status
            // tells them apart.
            return status == ReferenceWaveRegistStatus.Done;
        }

        #endregion

        #region キャリブレーション

        /// <summary>
        /// キャリブレーションの開始・終了。
        /// 終了では設定のキャリブレーション範囲に戻す。
        /// </summary>
        /// <param name="isStart">trueなら開始</param>
        /// <param name="result">コマンドの結果</param>
        /// <returns>trueなら成功</returns>
        public bool WriteCalibrationMode(bool isStart, out CommandBase.CommandResultTypes result)
        {
            // Ending does not send a separate stop. It sends the stored Settings.CalibrationType,
            // which returns the device to the configured calibration.
            var command = new ComCalibration()
            {
                Code = CommandBase.CommandCodeTypes.WD,
                Calibration = isStart ? CalibrationTypes.Start : Settings.CalibrationType
            };
            var isSuccess = SendCommand(command);
            // Copied even when sending fails, so the caller can show the device's answer.
            result = command.Result;
            if (!isSuccess)
            {
                LogPrint(LogLevels.Error, "キャリブレーションの開始・終了に失敗しました");
            }
            return isSuccess;
        }

        /// <summary>
        /// キャリブレーションの測定値の書き込み
        /// </summary>
        /// <param name="isFirst">trueなら1点目</param>
        /// <param name="value">測定値(mm)</param>
        /// <returns>trueなら成功</returns>
        public bool WriteCalibrationMeasuredValue(bool isFirst, double value)
        {
            // The value is sent in device units, so 1.2345 mm becomes 12345.
            if (!SendCommand(new ComCalibrationMeasuredValue(isFirst) { Code = CommandBase.CommandCodeTypes.WD, CalibrationMeasuredValue = ToDeviceValue(value) }))
            {
                LogPrint(LogLevels.Error, "キャリブレーション測定値の書き込みに失敗しました");
                return false;
            }
            return true;
        }

        /// <summary>
        /// キャリブレーションの目標値の書き込み。目標値は設定のキャリブレーション値1・2になる。
        /// </summary>
        /// <param name="isFirst">trueなら1点目</param>
        /// <param name="value">目標値(mm)</param>
        /// <returns>trueなら成功</returns>
        public bool WriteCalibrationTargetValue(bool isFirst, double value)
        {
            if (!SendCommand(new ComCalibrationTargetValue(isFirst) { Code = CommandBase.CommandCodeTypes.WD, CalibrationTargetValue = ToDeviceValue(value) }))
            {
                LogPrint(LogLevels.Error, "キャリブレーション目標値の書き込みに失敗しました");
                return false;
            }

            // Both copies are updated so that WriteSettings sees no difference and does not send
            // the target value again.
            if (isFirst)
            {
                Settings.CalibrationValue1 = value;
                DisplaySettings.CalibrationValue1 = value;
            }
            else
            {
                Settings.CalibrationValue2 = value;
                DisplaySettings.CalibrationValue2 = value;
            }
            return true;
        }

        /// <summary>
        /// 2点キャリブレーションの実行
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool WriteCalibrationPoint2()
        {
            // Runs the calibration using the measured and target values written earlier.
            if (!SendCommand(new ComCalibrationExecution(false) { Code = CommandBase.CommandCodeTypes.WD }))
            {
                LogPrint(LogLevels.Error, "キャリブレーションの実行に失敗しました");
                return false;
            }
            return true;
        }

        #endregion

        #region ティーチング

        /// <summary>
        /// 正規値の読み込み
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool ReadNormalValue()
        {
            var command = new ComNormalValue();
            if (!SendCommand(command))
            {
                LogPrint(LogLevels.Error, "正規値の取得に失敗しました");
                return false;
            }
            // Converted to mm: a raw 52000 gives 5.2. No change notification is raised.
            NormalValue = command.NormalValue / ValueScale;
            return true;
        }

        /// <summary>
        /// ワーク挿入方向の読み込み
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool ReadWorkInsertDirection()
        {
            var command = new ComWorkInsertDirection();
            if (!SendCommand(command))
            {
                LogPrint(LogLevels.Error, "ワーク挿入方向の取得に失敗しました");
                return false;
            }
            // Stored as received, with no change notification.
            WorkInsertDirection = command.ControllerWorkDirections;
            return true;
        }

        #endregion

        #region その他

        /// <summary>
        /// 測定値を表示用の文字列に変換する。
        /// </summary>
        /// <returns>測定値の文字列</returns>
        public string MeasuredValueToString()
        {
            // Offline, or any Error item, shows dashes. A controller with only warnings still
            // shows its value, which then goes through the static range check.
            if (!IsOnline || ErrorCount > 0)
            {
                return MeasureOffString;
            }
            return MeasuredValueToString(MeasuredValue);
        }

        /// <summary>
        /// ファイルのバージョンに応じて情報を更新する。
        /// </summary>
        /// <param name="version">ファイルのバージョン</param>
        public void UpdateFileVersion(Version version)
        {
            // Ver1.0.0.0の時のみ更新を行う.プロトタイプ用の特殊処理対応です(HGUnitと同じ)
            if (version.CompareTo(new Version("1.0.0.0")) == 0)
            {
                // Rebuilds the product info from the old catalog data. The next line relies on
                // ProductInfo being set by it.
                CatalogToProductInfo(Catalog, OldLabel, OldSerialNo);
                DeviceImage = AppManager.Instance.GetDeviceImage(ProductInfo.Thumbnail);
            }
        }

        /// <summary>
        /// オフラインになったときの更新。ユニットと同じく新しいIdにする。
        /// </summary>
        public void UpdateOfflineSetting()
        {
            // A fresh Id keeps this offline entry from matching the Id of a controller found
            // later.
            Id = GetUniqueId();
        }

        /// <summary>
        /// 接続できなかった機器に表示するメッセージ
        /// </summary>
        public override string GetComErrorMessage()
        {
            // Message shown in the tree for a controller that could not be reached.
            return Properties.Resources.MsgComErrorController;
        }

        #endregion

        #region private

        /// <summary>
        /// ユニットの通信処理でコマンドを送る。対象コントローラーは自分。
        /// </summary>
        private bool SendCommand(CommandBase command)
        {
            // Overwrites any target the caller set, so every command sent through here goes to
            // this controller.
            command.TargetControllerNo = ControllerNo;
            return sendCommand(command);
        }

        /// <summary>
        /// 読み込みコマンドを送り、結果を反映する。
        /// </summary>
        private bool Read<T>(T command, Action<T> apply, string name) where T : CommandBase
        {
            // The result is applied only after a successful send, so a failed read leaves that
            // setting unchanged.
            if (!SendCommand(command))
            {
                LogPrint(LogLevels.Error, name + "の読み込みに失敗しました");
                return false;
            }
            apply(command);
            return true;
        }

        /// <summary>
        /// 変わっていれば書き込みコマンドを送り、成功したらSettingsに反映する。
        /// </summary>
        private bool Write(bool isChanged, CommandBase command, Action applyToSettings, string name)
        {
            // An unchanged field counts as success without any communication, so an unchanged
            // screen makes WriteSettings send nothing.
            if (!isChanged)
            {
                return true;
            }
            // The code is forced to WD here, so the command objects built in WriteSettings need
            // not set it themselves.
            command.Code = CommandBase.CommandCodeTypes.WD;
            if (!SendCommand(command))
            {
                LogPrint(LogLevels.Error, name + "の書き込みに失敗しました");
                return false;
            }
            // Settings is updated only after the device accepted the value.
            applyToSettings();
            return true;
        }

        /// <summary>
        /// 測定値を読み込む。測定値はユニット全体の表(100 + 2×コントローラー番号)にあるので、
        /// 対象コントローラーを切り替えない(-1)。
        /// </summary>
        private bool ReadMeasuredValue()
        {
            // The controller number goes into the command itself, and the raw delegate is called,
            // because SendCommand would replace the -1 target with ControllerNo.
            var command = new ComMeasuredValue(ControllerNo) { TargetControllerNo = -1 };
            if (!sendCommand(command))
            {
                LogPrint(LogLevels.Error, "測定値の取得に失敗しました");
                return false;
            }

            // A raw 123456 becomes 12.3456 mm.
            var measuredValue = command.MeasuredValue / ValueScale;
            // Notifies only on change, which spares the UI thread a call on every polling cycle
            // that returns the same value.
            if (MeasuredValue != measuredValue)
            {
                MeasuredValue = measuredValue;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnPropertyChanged(() => MeasuredValue);
                    OnPropertyChanged(() => MeasuredValueText);
                });
            }
            return true;
        }

        /// <summary>
        /// 波形を読み込む。読み出し制御で対象の波形をロックし、2回に分けて読み、ロックを外す。
        /// </summary>
        /// <returns>波形(1点1バイト)、失敗したらnull</returns>
        private List<byte> ReadWave(WaveTypes waveType)
        {
            // The sequence is: lock the wave, read the control state, require DataReady, read the
            // first half, read the second half, then unlock. Any failed step returns null.
            var state = new ComWaveReadControl();
            var wave = new ComWaveRead() { IsFirstData = true };
            if (!SendCommand(new ComWaveReadControl() { Code = CommandBase.CommandCodeTypes.WD, Lock = true, TargetWave = waveType })
                || !SendCommand(state)
                || !state.DataReady
                || !SendCommand(wave))
            {
                LogPrint(LogLevels.Error, waveType + "の読み込みに失敗しました");
                return null;
            }

            // The same command object is reused for the second half. Its WaveDataList is returned
            // after both reads.
            wave.IsFirstData = false;
            if (!SendCommand(wave)
                || !SendCommand(new ComWaveReadControl() { Code = CommandBase.CommandCodeTypes.WD, Lock = false, TargetWave = waveType }))
            {
                LogPrint(LogLevels.Error, waveType + "の読み込みに失敗しました");
                return null;
            }
            return wave.WaveDataList;
        }

        /// <summary>
        /// 波形の点(X=位置、Y=値)を入れ替える。UIスレッドで呼ぶこと。
        /// </summary>
        private static void SetWave(ObservableCollection<DataPoint> points, List<byte> wave, int first, int last)
        {
            // wave[i] is indexed directly, so last must be below wave.Count; both callers clamp
            // it.
            points.Clear();
            for (int i = first; i <= last; i++)
            {
                points.Add(new DataPoint(i, wave[i]));
            }
        }

        /// <summary>
        /// エラー・アラームのコードから表示項目を作る。DBにないコードは未規定として扱う。
        /// </summary>
        private DeviceErrorItem CreateErrorItem(int code, DeviceNotifyTypes undefinedType, string undefinedDisplayCode, string undefinedTitle)
        {
            Dictionary<int, Notification> notifications;
            Notification notification;
            // Looks up the notification table by product key, then by code. If either lookup
            // misses, the fallback item at the end is used.
            if (ConetManager.Instance.NotificationInfo.TryGetValue(ProductInfo.Key, out notifications)
                && notifications.TryGetValue(code, out notification))
            {
                List<string> rectificationContents = null;
                if (!string.IsNullOrEmpty(notification.Content))
                {
                    // The content is split on '\n' into one line per corrective step. An empty
                    // content leaves the list null.
                    rectificationContents = new List<string>(notification.Content.Split('\n'));
                }
                return new DeviceErrorItem(new DeviceError(ProductInfo.Key, code, int.MaxValue, null, notification.Type), notification.DisplayCode, notification.Title, rectificationContents);
            }
            // The fallback display code is the prefix followed by the code, for example "ERROR"
            // and 3 give "ERROR3".
            return new DeviceErrorItem(new DeviceError(ProductInfo.Key, code, int.MaxValue, null, undefinedType), undefinedDisplayCode + code, undefinedTitle, null);
        }

        /// <summary>
        /// mmを本体の値にする。
        /// </summary>
        private static int ToDeviceValue(double value)
        {
            // Convert.ToInt32 rounds to the nearest integer, so -1.23456 mm becomes -12346. Values
            // beyond the int range throw OverflowException.
            return Convert.ToInt32(value * ValueScale);
        }

        private void LogPrint(LogLevels level, string message)
        {
            // Each log line is tagged with the unit serial number and the controller number, so
            // lines from different controllers of one unit can be told apart.
            ConetLog.Print(level, LogTypes.DeviceComLog, $"[{SerialNo}][{ControllerNo}] {message}");
        }

        /// <summary>
        /// シリアライズされない一覧を作る(コンストラクタ・デシリアライズ時)。
        /// </summary>
        private void CreateMonitorItems()
        {
            // None of these collections is a data member, so they are created here and not
            // restored from the file.
            ErrorItems = new ObservableCollection<DeviceErrorItem>();
            MeasuredValues = new ObservableCollection<DataPoint>();
            RecievedWave = new ObservableCollection<DataPoint>();
            ReferenceWave = new ObservableCollection<DataPoint>();
            RecievedWaveEdges = new ObservableCollection<DataPoint>();
            // Exactly ArrowCount arrows are created up front, so ReadRecievedWave can index them
            // from 0 to 4 without checking.
            RecievedWaveArrows = new ObservableCollection<ArrowGraphItem>(
                Enumerable.Range(0, ArrowCount).Select(i => new ArrowGraphItem(new DataPoint(0, 0), new DataPoint(0, 0))));
        }

        /// <summary>
        /// デシリアライズ開始時の初期化
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext sc)
        {
            // DataContract deserialization does not run constructors or initializers, so the
            // collections and defaults are set up here before the members are filled.
            CreateMonitorItems();
            isTreeParentExpanded = true;
            IsEnabled = true;
        }

        /// <summary>
        /// デシリアライズで復帰したときの読み込み完了事象ハンドラ
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext sc)
        {
            // Every load gets a new Id from GetUniqueId, like an offline controller.
            Id = GetUniqueId();
            // DisplaySettings is not a data member, so it is rebuilt from the loaded Settings.
            DisplaySettings = DeepCopyHelper.DeepCopy(Settings);
            if (ProductInfo != null)
            {
                // Skipped when ProductInfo is null, as for a placeholder saved from the
                // parameterless constructor.
                DeviceImage = AppManager.Instance.GetDeviceImage(ProductInfo.Thumbnail);
            }
        }

        #endregion
    }
}
