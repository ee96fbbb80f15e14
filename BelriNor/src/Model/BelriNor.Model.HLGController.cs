/*
 * Models one HLG2 controller. The constructors derive a product type and a measuring range from
 * the product id. They then fill range-specific thresholds, hysteresis, panel decimal digits and
 * teaching tolerance into Settings, and deep-copy Settings into DisplaySettings. The Device
 * constructor also picks a Modbus TCP or Modbus RTU communicator from the connection type and
 * reads a serial number. The remaining members give range-dependent input limits, status flags
 * reduced to an IoT flag and error or warning counts, and the axis and slider state of a scrolling
 * measured-value graph. In that graph, setting SliderValue recomputes AxisXMax and AxisXMin from
 * plotInterval.
 */
using CommonUI.UserControls.DeviceTree;
using Solriro.Models;
using Solriro.Types;
using static Solriro.Types.ConetEnums;
using AldaTia.Logs;
using AldaTia.Utilities.Attributes;
using AldaTia.Utilities.Helpers;
using DordeLin;
using SolveRex;
using static SolveRex.MessageDialog;
using BelriNor.Drivers.HLG;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model.Managers;
using BelriNor.UserControls.MeasuredValueGraph;
using BelriNor.ViewModel;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;

namespace BelriNor.Model
{
  /// <summary>
  /// コントローラー
  /// </summary>
  [Serializable]
  [DataContract(IsReference = true)]
  public partial class HLGController : ConetDevice, IDeviceTreeItem, IMonitor, IMaintenance, ISetting, IDisposable
  {
    #region field
    /// <summary>
    /// Width of the visible graph window in plot points. The slider value, slider maximum and
    /// X-axis maximum all start at 120, the major step starts at a quarter of it (30), and
    /// SliderMinimum returns it, so the slider cannot scroll below one full window.
    /// </summary>
    private const int AxisXBasePlotCount = 120;
    /// <summary>
    /// These are display-unit limits. The raw readonly fields below multiply them by 10000 and cast
    /// to int, so raw 9600000 marks positive over-range and -9600000 negative over-range. The int
    /// cast truncates toward zero.
    /// </summary>
    private const double OverPlus = 960.0;
    private const double OverMinus = -960.0;
    private const double Alarm = 999.9999;
    private const double MeasureOff = -999.9999;
    /// <summary>
    /// ゼロ設定押下後、ゼロ点設定物理アドレスを設定するまでの待ち時間
    /// </summary>
    private readonly int zeroSetSettingDelayMSec = 50;
    /// <summary>
    /// 受光量本体値(現在値)の正側オーバー値と判定する生値
    /// </summary>
    private readonly int plusOverMeasuredValue = (int)(OverPlus * 10000);
    /// <summary>
    /// 受光量本体値(現在値)の負側オーバー値と判定する生値
    /// </summary>
    private readonly int minusOverMeasuredValue = (int)(OverMinus * 10000);
    /// <summary>
    /// 受光量本体値(現在値)のアラーム値と判定する生値
    /// </summary>
    private readonly int alarmMeasuredValue = (int)(Alarm * 10000);
    /// <summary>
    /// 受光量本体値(現在値)のMeasure-Off値と判定する生値
    /// </summary>
    private readonly int measureOffValue = (int)(MeasureOff * 10000);

    /// <summary>
    /// Default high threshold, low threshold and hysteresis for Range30. The Product constructor
    /// copies one of these five sets into Settings by RangeType. The Device constructor does not
    /// apply any of them.
    /// </summary>
    private readonly double initG203ThresholdHigh = 5;
    private readonly double initG203ThresholdLow = -5;
    private readonly double initG203Hysteresis = 0.01;

    private readonly double initG205ThresholdHigh = 10;
    private readonly double initG205ThresholdLow = -10;
    private readonly double initG205Hysteresis = 0.02;

    private readonly double initG208ThresholdHigh = 20;
    private readonly double initG208ThresholdLow = -20;
    private readonly double initG208Hysteresis = 0.04;

    private readonly double initG212ThresholdHigh = 30;
    private readonly double initG212ThresholdLow = -30;
    private readonly double initG212Hysteresis = 0.06;

    /// <summary>
    /// Range250 and any RangeType outside the five named cases both take this set, through the
    /// shared default branch of the constructor's switch.
    /// </summary>
    private readonly double initG225ThresholdHigh = 150;
    private readonly double initG225ThresholdLow = -150;
    private readonly double initG225Hysteresis = 0.3;

    private readonly int loggingDataMax = 60000;
    /// <summary>
    /// nowLoggingNo is a byte, so 0xFF is also the largest number that field can hold.
    /// </summary>
    private readonly ushort loggingDataNoMax = 0xFF;
    private readonly string sheetIdReceivedLightIntensityData = "2";

    private readonly int bufferingSampleSpan = 1000;

    private readonly int measuredReadMaxCount = 61;

    private readonly int additionalReadMaxCount = 122;

    private readonly string fileNameEvidence = "ExcelFormat.xlsm";
    private readonly string fileNameReceivedLightIntensity = "ReceivedLightIntensityFormat.xlsx";
    private readonly string fileNameMeasuredLogging = "MeasuredLoggingExcelFormat.xlsx";

    private uint maxXRowIndexForEvidenceGraphSheet = 35;
    private uint minXRowIndexForEvidenceGraphSheet = 36;
    private uint minAcquiredTimeRowIndexForLoggingGraphSheet = 34;
    private uint maxAcquiredTimeRowIndexForLoggingGraphSheet = 35;

    #region 機器エラー処理
    /// <summary>
    /// Each error code string pairs by name with one of the measuredValue...Flag bytes declared
    /// below it.
    /// </summary>
    private readonly string internalMemoryAccessErrorCode = "E140";
    private readonly string internalAccessErrorCode = "E131";
    private readonly string lDCircuitErrorCode = "E200";
    private readonly string overcurrentDetectionErrorCode0 = "E210";
    private readonly string overcurrentDetectionErrorCode1 = "E211";
    private readonly string overcurrentDetectionErrorCode2 = "E212";
    private readonly string overcurrentDetectionErrorCode3 = "E213";

    /// <summary>
    /// 0xE7 sets bits 0x01, 0x02, 0x04, 0x20, 0x40 and 0x80, which covers each single-bit flag
    /// listed below it.
    /// </summary>
    private readonly byte measuredValueErrorInfoRange = 0xE7;
    private readonly byte measuredValueInternalMemoryAccessErrorFlag = 0x01;
    private readonly byte measuredValueInternalAccessErrorFlag = 0x02;
    private readonly byte measuredValueLDCircuitErrorFlag = 0x04;
    private readonly byte measuredValueOvercurrentDetectionErrorFlag0 = 0x20;
    private readonly byte measuredValueOvercurrentDetectionErrorFlag1 = 0x40;
    private readonly byte measuredValueOvercurrentDetectionErrorFlag2 = 0x60;
    private readonly byte measuredValueOvercurrentDetectionErrorFlag3 = 0x80;
    private string errorCodes = string.Empty;
    private readonly int initializeCommandStandBySpan = 3000;
    private readonly int recievedWaveGraphOutOfRangeValue = -100;

    private readonly int recievedWaveGraphPeekInit = 65535;

    #endregion

    /// <summary>
    /// ConnectionType compares ProductInfo.Key with these five J ids while offline and reports IPv4
    /// on a match. The Jrs ids are not among the values it compares.
    /// </summary>
    private readonly int productIdHLG203J = 25360;
    private readonly int productIdHLG205J = 25361;
    private readonly int productIdHLG208J = 25362;
    private readonly int productIdHLG212J = 25363;
    private readonly int productIdHLG225J = 25364;
    private readonly int productIdHLG203Jrs = 213008;
    private readonly int productIdHLG205Jrs = 213009;
    private readonly int productIdHLG208Jrs = 213010;
    private readonly int productIdHLG212Jrs = 213011;
    private readonly int productIdHLG225Jrs = 213012;

    private readonly int seriesCodeHLG2 = 99;

    /// <summary>
    /// Assigned only in constructors and never replaced afterwards. The Product constructor leaves
    /// it null. The Device constructor also leaves it null for IoLink, EtherNetIp and unlisted
    /// connection types.
    /// </summary>
    private readonly IHLGComm comm;
    private int peakRaw = 0;
    private int peakCellRaw = 0;
    private bool isClipping = false;
    private bool isSelected = false;
    private Visibility visibility;
    /// <summary>
    /// 4 * 1000 gives a 4000 ms timeout.
    /// </summary>
    private readonly int changeTuningStatusTimeoutMSec = 4 * 1000;

    /// <summary>
    /// Initial teaching tolerance per range, chosen in TeachingToleranceInitValue. With Range30 as
    /// its starting value, Range30 and any unknown range both return 2.
    /// </summary>
    private readonly double teachingToleranceInitValueRange30 = 2;
    private readonly double teachingToleranceInitValueRange50 = 5;
    private readonly double teachingToleranceInitValueRange85 = 10;
    private readonly double teachingToleranceInitValueRange120 = 15;
    private readonly double teachingToleranceInitValueRange250 = 100;

    HLGControllerSetting tmpSettings = null;
    private bool isLaserStart = false;

    /// <summary>
    /// Backing fields for the Y-axis bounds. Their properties raise PropertyChanged on every set,
    /// even when the value is unchanged.
    /// </summary>
    double measuredValueGraphAxisYMax = 0.0;
    double measuredValueGraphAxisYMin = 0.0;

    // ログ取得管理
    private byte nowLoggingNo;
    private AnnotationEventArgs.ColorType lastBackgroundColorType;

    /// <summary>
    /// ログデータリスト
    /// </summary>
    List<MeasuredValueLoggingData> loggingDataList = new List<MeasuredValueLoggingData> { };

    private int loggingIndex;

    private int plottedCount;

    private bool isSliderDrag;

    /// <summary>
    /// Graph X units per plot point, used by the SliderValue setter. If it is 0, both AxisXMax and
    /// AxisXMin become 0 whatever the slider position.
    /// </summary>
    private double plotInterval;

    /// <summary>
    /// HLG2レンジ別のパネル側での受光量表示の小数点位置定義
    /// </summary>
    private Dictionary<HLG2RangeTypes, List<HLGDigitTypes>> panelDisplayRangeItems = new Dictionary<HLG2RangeTypes, List<HLGDigitTypes>>
    {
        { HLG2RangeTypes.Range30, new List<HLGDigitTypes> { HLGDigitTypes.Digit4, HLGDigitTypes.Digit3, HLGDigitTypes.Digit2, HLGDigitTypes.Digit1 } }
      , { HLG2RangeTypes.Range50, new List<HLGDigitTypes> { HLGDigitTypes.Digit3, HLGDigitTypes.Digit2, HLGDigitTypes.Digit1, HLGDigitTypes.Digit0 } }
      , { HLG2RangeTypes.Range85, new List<HLGDigitTypes> { HLGDigitTypes.Digit3, HLGDigitTypes.Digit2, HLGDigitTypes.Digit1, HLGDigitTypes.Digit0 } }
      , { HLG2RangeTypes.Range120, new List<HLGDigitTypes> { HLGDigitTypes.Digit3, HLGDigitTypes.Digit2, HLGDigitTypes.Digit1, HLGDigitTypes.Digit0 } }
      , { HLG2RangeTypes.Range250, new List<HLGDigitTypes> { HLGDigitTypes.Digit2, HLGDigitTypes.Digit1, HLGDigitTypes.Digit0 } }
    };

    /// <summary>
    /// Slider and X axis start on the first full window, with maximum 120 and minimum 0. These are
    /// plot counts, not yet scaled by plotInterval, until SliderValue is set to a different value.
    /// </summary>
    private double sliderValue = AxisXBasePlotCount;
    private double sliderMaximum = AxisXBasePlotCount;
    private double axisXMax = AxisXBasePlotCount;
    private double axisXMin;
    /// <summary>
    /// Dividing by 4d keeps the division in double, giving a 30.0 step for a 120-point window.
    /// </summary>
    private double axisXMajorStep = AxisXBasePlotCount / 4d;


    double axisXLastValue = 0;
    private bool measureGraphUpdatingFlg = true;

    /// <summary>
    /// 測定値一覧
    /// </summary>
    public ObservableCollection<DataPoint> MeasuredValues { get; private set; } = new ObservableCollection<DataPoint>();

    /// <summary>
    /// メッセージダイアログ表示処理
    /// </summary>
    public ShowMessageDialogDelegate ShowMessageDialog { get; set; } =
      (message, type) => ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(message, type);

    /// <summary>
    /// エラー一覧
    /// </summary>
    public ObservableCollection<DeviceErrorItem> ErrorItems { get; private set; } = new ObservableCollection<DeviceErrorItem>();

    /// <summary>
    /// 選択中のバンク
    /// </summary>
    [DataMember]
    public BankNumbers SelectedBank { get; private set; } = BankNumbers.Bank1;

    /// <summary>
    /// サンプリング周期ごとの測定周期(msec)
    /// </summary>
    public Dictionary<SamplingCycleTypes, double> MeasureCyclesMSec { get; private set; } = new Dictionary<SamplingCycleTypes, double>
    {
      { SamplingCycleTypes.Speed1, 0.1 },
      { SamplingCycleTypes.Speed2, 0.2 },
      { SamplingCycleTypes.Speed3, 0.5 },
      { SamplingCycleTypes.Speed4, 1 },
      { SamplingCycleTypes.Speed5, 2 }
    };

    /// <summary>
    /// バッファリングした測定値
    /// </summary>
    public List<DataPoint> BuffMeasuredValue { get; private set; } = new List<DataPoint>();

    /// <summary>
    /// バッファリングした付加データ
    /// </summary>
    public List<byte> BuffAdditionalData { get; private set; } = new List<byte>();

    /// <summary>
    /// バッファリング時の小数点以下桁数
    /// </summary>
    public int BufferingDecimalPlaces { get; private set; } = 4;

    /// <summary>
    /// ログ取得日時
    /// </summary>
    public DateTime LoggingDatetime { get; set; } = DateTime.Now;

    /// <summary>
    /// 間引き設定ごとの間引き回数
    /// </summary>
    public Dictionary<HLGThinOutSettings, double> BuffThinOutNumberOfTimes { get; private set; } = new Dictionary<HLGThinOutSettings, double>
    {
      { HLGThinOutSettings.Non, 1 },
      { HLGThinOutSettings.One2nd, 2 },
      { HLGThinOutSettings.One4th, 4 },
      { HLGThinOutSettings.One8th, 8 },
      { HLGThinOutSettings.One16th, 16 },
      { HLGThinOutSettings.One32nd, 32 },
      { HLGThinOutSettings.One64th, 64 },
      { HLGThinOutSettings.One128th, 128 },
      { HLGThinOutSettings.One256th, 256 },
      { HLGThinOutSettings.One512th, 512 },
      { HLGThinOutSettings.One1024th, 1024 },
      { HLGThinOutSettings.One2048th, 2048 },
      { HLGThinOutSettings.One4096th, 4096 },
      { HLGThinOutSettings.One8192nd, 8192 },
      { HLGThinOutSettings.One16384th, 16384 },
      { HLGThinOutSettings.One32768th, 32768 },
      { HLGThinOutSettings.One65536th, 65536 }
    };

    /// <summary>
    /// パスタ機能設定範囲の設定項目リスト
    /// </summary>
    public List<string> PasteOutRangeParams { get; private set; } = new List<string>();

    #endregion

    #region HLGController

    /// <summary>
    /// 製品情報からのコンストラクタ
    /// </summary>
    /// <param name="product"></param>
    public HLGController(Product product) : base(product)
    {
      IsEnabled = true;
      // Dispatcher.Invoke runs the lambda on the UI thread and blocks until it finishes.
      // DeviceImage is therefore assigned there and is set before the constructor continues, even
      // when construction runs on another thread.
      Application.Current.Dispatcher.Invoke(() =>
      {
        DeviceImage = AppManager.Instance.GetDeviceImage(ProductInfo.Thumbnail);
      });
      // プロダクトIDから製品タイプ(JかJrs)を取得
      var productType = ConvertProductIdToProductType(product.Key);
      // The enum cast below converts by underlying integer value only, so RangeType is correct
      // only when both enums number their members alike. An unmatched value reaches the default
      // branches of the switches that follow.
      ProductType = productType;
      // プロダクトタイプをHLG2レンジタイプに変換する
      RangeType = (HLG2RangeTypes)productType;

      // 設定値リード用インスタンス
      Settings = new HLGControllerSetting(RangeType);

      //測定レンジ毎の初期設定値を設定
      switch (RangeType)
      {
        // Picks the default thresholds and hysteresis for the range. For example, Range85 gives
        // high 20, low -20 and hysteresis 0.04.
        case HLG2RangeTypes.Range30:
          Settings.HighValue = initG203ThresholdHigh;
          Settings.LowValue = initG203ThresholdLow;
          Settings.Hysteresis = initG203Hysteresis;
          break;
        case HLG2RangeTypes.Range50:
          Settings.HighValue = initG205ThresholdHigh;
          Settings.LowValue = initG205ThresholdLow;
          Settings.Hysteresis = initG205Hysteresis;
          break;
        case HLG2RangeTypes.Range85:
          Settings.HighValue = initG208ThresholdHigh;
          Settings.LowValue = initG208ThresholdLow;
          Settings.Hysteresis = initG208Hysteresis;
          break;
        case HLG2RangeTypes.Range120:
          Settings.HighValue = initG212ThresholdHigh;
          Settings.LowValue = initG212ThresholdLow;
          Settings.Hysteresis = initG212Hysteresis;
          break;
        case HLG2RangeTypes.Range250:
        // The default branch shares the Range250 values, so every RangeType receives some
        // thresholds.
        default:
          Settings.HighValue = initG225ThresholdHigh;
          Settings.LowValue = initG225ThresholdLow;
          Settings.Hysteresis = initG225Hysteresis;
          break;
      }

      // レンジ毎にコントローラーの受光量表示値の小数点以下桁数が異なる為、
      // E.G: HLG2-Jのレンジ:30cmの場合だと小数点以下4桁表示、
      //      レンジ:50cm～120cmの場合は小数点以下3桁表示、
      //      レンジ:250cmの場合は小数点以下2桁表示になる。
      switch (RangeType)
      {
        // This switch has no default branch. A RangeType outside the five cases keeps whatever
        // PanelDisplay HLGControllerSetting assigned.
        case HLG2RangeTypes.Range30:
          Settings.PanelDisplay = HLGDigitTypes.Digit4;
          break;
        case HLG2RangeTypes.Range50:
        case HLG2RangeTypes.Range85:
        case HLG2RangeTypes.Range120:
          Settings.PanelDisplay = HLGDigitTypes.Digit3;
          break;
        case HLG2RangeTypes.Range250:
          Settings.PanelDisplay = HLGDigitTypes.Digit2;
          break;
      }

      // ティーチング許容値初期値を設定
      Settings.TeachingTolerance = TeachingToleranceInitValue;

      // 画面バインドディンドがなると変化前と変化後の値を比較できないので、ディープコピー
      DisplaySettings = DeepCopyHelper.DeepCopy(Settings);
      // The SLMP settings start as fresh instances and, unlike DisplaySettings, are not copied
      // from anything.
      SLMPSettings = new HLGSLMPSetting();
      SLMPDisplaySettings = new HLGSLMPSetting();
    }

    /// <summary>
    /// Builds the controller from a discovered device. It sets Id from the device code string,
    /// chooses the communicator by connection type and marks the connection as Connected. Unlike
    /// the Product constructor, it leaves the range-specific defaults that HLGControllerSetting
    /// produces untouched.
    /// </summary>
    public HLGController(Device device)
        : base(device)
    {
      IsEnabled = true;
      // Id comes from the device code string; the Product constructor does not set it.
      Id = device.DeviceId.DeviceCodeString;
      Application.Current.Dispatcher.Invoke(() =>
      {
        DeviceImage = AppManager.Instance.GetDeviceImage(ProductInfo.Thumbnail);
      });

      // プロダクトIDから製品タイプ(JかJrs)を取得
      var productType = ConvertProductIdToProductType(DeviceInfo.DeviceId.ProductId);
      ProductType = productType;
      // プロダクトタイプをHLG2レンジタイプに変換する
      RangeType = (HLG2RangeTypes)productType;

      // 設定値リード用インスタンス
      Settings = new HLGControllerSetting(RangeType);

      // The switch matches the connection type value exactly, whereas the ConnectionType property
      // below tests IPv4 with HasFlag.
      switch (DeviceInfo.ConnectionInfo.Type)
      {
        // Modbus/TCP時
        case ConetEnums.ConnectionTypes.IPv4:
          comm = new HLGModbusTcpComm(device.ConnectionInfo);
          if (IsOnline)
          {
            // Over Modbus/TCP, the serial number is read from HardwareInfo rather than cut out of
            // the device code.
            SerialNo = DeviceInfo.HardwareInfo.SerialNo;
            Label = DeviceInfo.Name;
          }
          break;

        // Modbus/RTU時
        case ConetEnums.ConnectionTypes.Rs485:
          comm = new HLGModbusRtuComm(DeviceInfo.ConnectionInfo.SerialOptions);
          if (IsOnline)
          {
            // Decodes the 8 bytes at indexes 4 through 11 of DeviceCode as ASCII. GetString throws
            // if DeviceCode is shorter than 12 bytes, and bytes above 0x7F become '?'.
            SerialNo = Encoding.ASCII.GetString(DeviceInfo.DeviceId.DeviceCode, 4, 8);
            Label = DeviceInfo.Name;
          }
          break;

        //IO-Link時
        case ConetEnums.ConnectionTypes.IoLink:
        // No communicator is created for these types, and Label is left unset; only the serial
        // number is taken from the device code.
        case ConetEnums.ConnectionTypes.EtherNetIp:
        default:
          if (IsOnline)
          {
            SerialNo = Encoding.ASCII.GetString(DeviceInfo.DeviceId.DeviceCode, 4, 8);
          }
          break;
      }

      // 画面バインドディンドがなると変化前と変化後の値を比較できないので、ディープコピー
      DisplaySettings = DeepCopyHelper.DeepCopy(Settings);
      SLMPSettings = new HLGSLMPSetting();
      SLMPDisplaySettings = new HLGSLMPSetting();

      // Marks the connection as Connected whether or not IsOnline is true, and then resets the
      // logging state.
      DeviceInfo.ConnectionInfo.ConnectionState = ConetEnums.ConnectionStatus.Connected;
      // 受光量表示ログ取得関連
      ClearLoggingValue();
    }
    /// <summary>
    /// Assigns only the supplied serial communicator. Settings, DisplaySettings, RangeType,
    /// ProductType and IsEnabled are not assigned here.
    /// </summary>
    public HLGController(Device device, HLGModbusRtuComm serialComm) : base(device)
    {
      comm = serialComm;
    }
    #endregion

    #region events

    /// <summary>
    /// 受光量グラフ(見える化)背景色設定時のイベントのイベント引数
    /// </summary>
    public event EventHandler<AnnotationEventArgs> EventMeasuredValueGraphBackgroundUpdated;

    public event EventHandler EventCopyCompleted;

    /// <summary>
    /// 設定値が更新されたイベント
    /// </summary>
    public event EventHandler EventSettingUpdated;
    #endregion

    #region HLG2固有の変数
    /// <summary>
    /// 製品タイプ
    /// </summary>
    [DataMember]
    public HLG2ProductTypes ProductType { get; private set; }

    /// <summary>
    /// 測定レンジタイプ
    /// </summary>
    [DataMember]
    public HLG2RangeTypes RangeType { get; private set; }

    /// <summary>
    /// ティーチング許容値の初期値
    /// </summary>
    public double TeachingToleranceInitValue
    {
      // Starts from the Range30 value so that Range30 passes through unchanged. For example,
      // Range120 yields 15, and an unknown range logs an assertion and returns 2.
      get
      {
        var teachingToleranceInitValue = teachingToleranceInitValueRange30;
        switch (RangeType)
        {
          case HLG2RangeTypes.Range30:
            // そのまま
            break;
          case HLG2RangeTypes.Range50:
            teachingToleranceInitValue = teachingToleranceInitValueRange50;
            break;
          case HLG2RangeTypes.Range85:
            teachingToleranceInitValue = teachingToleranceInitValueRange85;
            break;
          case HLG2RangeTypes.Range120:
            teachingToleranceInitValue = teachingToleranceInitValueRange120;
            break;
          case HLG2RangeTypes.Range250:
            teachingToleranceInitValue = teachingToleranceInitValueRange250;
            break;
          default:
            ConetLog.Assert(false, LogTypes.Error, "設計上距離タイプが5種以外になることはない想定。");
            break;
        }

        return teachingToleranceInitValue;
      }
    }

    /// <summary>
    /// 受光量取得通信のエラー数
    /// </summary>
    public int PollingCommunicationErrorCount { get; set; }

    /// <summary>
    /// コントローラーの設定値
    /// </summary>
    [DataMember]
    public HLGControllerSetting Settings { get; set; }

    /// <summary>
    /// コントローラーの画面表示用設定値
    /// </summary>
    public HLGControllerSetting DisplaySettings { get; private set; }

    /// <summary>
    /// コントローラーのSLMP拡張設定値
    /// </summary>
    public HLGSLMPSetting SLMPSettings { get; private set; }

    /// <summary>
    /// コントローラーのSLMP拡張画面表示用設定値
    /// </summary>
    public HLGSLMPSetting SLMPDisplaySettings { get; private set; }

    /// <summary>
    /// 測定値
    /// </summary>
    public double MeasuredValue => ConvertToRangeDouble(RealMeasuredValue);

    /// <summary>
    /// 測定オフ時の表示文字列
    /// </summary>
    public string MeasureOffString => "-------";

    /// <summary>
    /// 受光量グラフのX軸最大値(タイミング間隔を考慮して算出した値)
    /// </summary>
    public double AxisXMax
    {
      get { return axisXMax; }
      // Raises PropertyChanged on every assignment, including one that repeats the current value,
      // so bound axes redraw each time.
      set
      {
        axisXMax = value;
        OnPropertyChanged(() => AxisXMax);
      }
    }

    /// <summary>
    /// 受光量グラフのX軸最小値(タイミング間隔を考慮して算出した値)
    /// </summary>
    public double AxisXMin
    {
      get { return axisXMin; }
      set
      {
        axisXMin = value;
        OnPropertyChanged(() => AxisXMin);
      }
    }

    /// <summary>
    /// 受光量(見える化)グラフのY軸最大値
    /// </summary>
    public double MeasuredValueGraphAxisYMax
    {
      get
      {
        return measuredValueGraphAxisYMax;
      }

      set
      {
        measuredValueGraphAxisYMax = value;
        OnPropertyChanged(() => MeasuredValueGraphAxisYMax);
      }
    }

    /// <summary>
    /// 受光量(見える化)グラフのY軸最小値
    /// </summary>
    public double MeasuredValueGraphAxisYMin
    {
      get
      {
        return measuredValueGraphAxisYMin;
      }

      set
      {
        measuredValueGraphAxisYMin = value;
        OnPropertyChanged(() => MeasuredValueGraphAxisYMin);
      }
    }

    /// <summary>
    /// 受光量グラフのX軸メジャーステップ(描画最大ポイント数/4)
    /// </summary>
    public double AxisXMajorStep
    {
      get
      {
        return axisXMajorStep;
      }
      set
      {
        axisXMajorStep = value;
        OnPropertyChanged(() => AxisXMajorStep);
      }
    }

    /// <summary>
    /// データグリッドスライダーの現在値
    /// </summary>
    public double SliderValue
    {
      get
      {
        return sliderValue;
      }

      set
      {
        // The equality guard skips recomputation and notification when the slider has not moved.
        // For example, with plotInterval 0.5 and slider 200, AxisXMax becomes 100 and AxisXMin
        // becomes (200 - 120) * 0.5 = 40, a window of 120 points.
        if (!this.sliderValue.Equals(value))
        {
          // Assigned before the axis bounds because both calculations read SliderValue, which
          // returns this field.
          this.sliderValue = value;
          this.AxisXMax = plotInterval * this.SliderValue;
          this.AxisXMin = (this.SliderValue - AxisXBasePlotCount) * plotInterval;

          this.OnPropertyChanged(() => this.SliderValue);
        }
      }
    }

    /// <summary>
    /// データグリッドスライダーの最大値
    /// </summary>
    public double SliderMaximum
    {
      get
      {
        return sliderMaximum;
      }

      set
      {
        sliderMaximum = value;
        OnPropertyChanged(() => SliderMaximum);
      }
    }

    /// <summary>
    /// データグリッドスライダーの最小値
    /// </summary>
    public double SliderMinimum => AxisXBasePlotCount;

    /// <summary>
    /// 受光量波形測定値
    /// </summary>
    public List<DataPoint> ReceivedWave { get; private set; }

    /// <summary>
    /// 偏向レーザー運転時のピーク位置座標
    /// </summary>
    public DataPoint PeekPoint { get; private set; }

    /// <summary>
    /// 偏向レーザー運転時のピークセル位置座標
    /// </summary>
    public DataPoint PeekCellPoint { get; private set; }

    /// <summary>
    /// 受光量ピーク状態("Alarm"状態検査用)の矢印の始点
    /// </summary>
    public DataPoint ArrowStartPoint { get; private set; }

    /// <summary>
    /// 受光量ピーク状態("Alarm"状態検査用)の矢印の終点
    /// </summary>
    public DataPoint ArrowEndPoint { get; private set; }

    /// <summary>
    /// 受光量ピーク状態("Alarm"状態検査用)の文言
    /// </summary>
    public string ArrowTextContent
    {
      get
      {
        // Reads the Alarm bit of HLGStatus on each get. The text raises no PropertyChanged of its
        // own, so bindings see a new value only when they re-read it.
        return !HLGStatus.HasFlag(HLGStatus.Alarm) ?
            "受光量ピーク状態: 正常" : "受光量ピーク状態: 異常";
      }
    }

    /// <summary>
    /// 受光量ピーク状態("Alarm"状態検査用)の文言の起点
    /// </summary>
    public DataPoint ArrowTextPoint { get; private set; } = new DataPoint(10,950.0);

    #endregion

    #region バインド値
    /// <summary>
    /// 機種タイプ
    /// </summary>
    [DataMember]
    public HLG2ProductTypes ModelType { get; private set; }

    /// <summary>
    /// HLG装置の状態
    /// </summary>
    public HLGStatus HLGStatus { get; private set; }

    /// <summary>
    /// アラーム状態
    /// </summary>
    public AlarmStatus AlarmStatus { get; private set; }

    /// <summary>
    /// ワーニング状態
    /// </summary>
    public WarnStatus WarnStatus { get; private set; }

    /// <summary>
    /// エラー状態
    /// </summary>
    public ErrorStatus ErrorStatus { get; private set; }

    /// <summary>
    /// 装置の状態 : Error => true
    /// </summary>
    public bool Output => ErrorCount > 0;

    /// <summary>
    /// 装置の状態 : TimingInput
    /// </summary>
    public bool Input => HLGStatus.HasFlag(HLGStatus.TimingInput);

    /// <summary>
    /// IoT状態
    /// </summary>
    public IoTFlagTypes IoTFlagType
    {
      get
      {
        // Checks flags in precedence order, so a status with both Error and Attention set reports
        // Error, and Normal is returned only when none of the three flags is set.
        if (HLGStatus.HasFlag(HLGStatus.Error))
          return IoTFlagTypes.Error;
        else if (HLGStatus.HasFlag(HLGStatus.Attention))
          return IoTFlagTypes.Attention;
        else if (HLGStatus.HasFlag(HLGStatus.Notification))
          return IoTFlagTypes.Notification;
        else
          return IoTFlagTypes.Normal;
      }
    }

    /// <summary>
    /// 稼働時間
    /// </summary>
    public int OperatingTime { get; private set; }

    /// <summary>
    /// しきい値設定上限値
    /// </summary>
    public double ThresholdMaximum
    {
      get
      {
        // HysteresisMaximum, TeachingToleranceMaximum and OffSetMaximum all reuse this limit. An
        // unknown range silently gets 950 here, while TeachingToleranceMinimum logs an assertion
        // for the same case.
        switch (RangeType)
        {
          case (HLG2RangeTypes.Range30):
            return 9.5;
          case (HLG2RangeTypes.Range50):
          case (HLG2RangeTypes.Range85):
          case (HLG2RangeTypes.Range120):
            return 95;
          case (HLG2RangeTypes.Range250):
          default:
            return 950;
        }
      }
    }

    /// <summary>
    /// しきい値設定下限値
    /// </summary>
    public double ThresholdMinimum
    {
      get
      {
        // Mirrors ThresholdMaximum with the opposite sign, so OffSetMinimum for Range30 is -9.5.
        switch (RangeType)
        {
          case (HLG2RangeTypes.Range30):
            return -9.5;
          case (HLG2RangeTypes.Range50):
          case (HLG2RangeTypes.Range85):
          case (HLG2RangeTypes.Range120):
            return -95;
          case (HLG2RangeTypes.Range250):
          default:
            return -950;
        }
      }
    }

    /// <summary>
    /// しきい値設定少数点以下桁数
    /// </summary>
    public int ThresholdDecimalPlaces => MeasuredValueDecimalPlaces;

    /// <summary>
    /// しきい値幅設定上限値
    /// </summary>
    public double HysteresisMaximum => ThresholdMaximum;

    /// <summary>
    /// しきい値幅設定下限値
    /// </summary>
    public double HysteresisMinimum => 0;

    /// <summary>
    /// しきい値幅設定少数点以下桁数
    /// </summary>
    public int HysteresisDecimalPlaces => ThresholdDecimalPlaces;

    /// <summary>
    /// ティーチング許容値設定下限値
    /// </summary>
    public double TeachingToleranceMinimum
    {
      get
      {
        // Each minimum is one step at the decimal places the Product constructor gives
        // PanelDisplay for that range: 4 digits gives 0.0001, 3 gives 0.001 and 2 gives 0.01.
        switch (RangeType)
        {
          case (HLG2RangeTypes.Range30):
            return 0.0001;
          case (HLG2RangeTypes.Range50):
          case (HLG2RangeTypes.Range85):
          case (HLG2RangeTypes.Range120):
            return 0.001;
          case (HLG2RangeTypes.Range250):
            return 0.01;
          default:
            ConetLog.Assert(false, LogTypes.Error, "設計上距離タイプが5種以外になることはない想定。");
            return 0.01;
        }
      }
    }

    /// <summary>
    /// ティーチング許容値設定上限値
    /// </summary>
    public double TeachingToleranceMaximum => ThresholdMaximum;

    /// <summary>
    /// ティーチング許容値設定少数点以下桁数
    /// </summary>
    public int TeachingToleranceDecimalPlaces => ThresholdDecimalPlaces;

    /// <summary>
    /// オフセット設定上限値
    /// </summary>
    public double OffSetMaximum => ThresholdMaximum;

    /// <summary>
    /// オフセット設定下限値
    /// </summary>
    public double OffSetMinimum => ThresholdMinimum;

    /// <summary>
    /// オフセット設定少数点以下桁数
    /// </summary>
    public int OffSetDecimalPlaces => ThresholdDecimalPlaces;

    /// <summary>
    /// デバイスタイプ
    /// </summary>
    public DeviceTreeItemTypes DeviceTreeItemTypes => DeviceTreeItemTypes.Device;

    /// <summary>
    /// システム上の通し番号
    /// </summary>
    public int SequenceNo => 0;

    /// <summary>
    /// 製品名(合わせて使用するコントローラーの製品表記用)
    /// </summary>
    public string ModelName => EnumDisplayNameBaseAttribute.GetLabel(ProductType);

    /// <summary>
    /// エラー件数
    /// </summary>
    public int ErrorCount
    {
      get
      {
        // Recounted by walking ErrorItems on every read, with only Error-type items counted.
        // Output becomes true once at least one such item exists.
        var count = 0;
        foreach (var error in ErrorItems)
        {
          if (error.Type == DeviceNotifyTypes.Error)
            count++;
        }

        return count;
      }
    }

    /// <summary>
    /// 警告件数
    /// </summary>
    public int WarningCount
    {
      get
      {
        // Counts only Warning-type items, so an item of any other type affects neither this count
        // nor ErrorCount.
        var count = 0;
        foreach (var error in ErrorItems)
        {
          if (error.Type == DeviceNotifyTypes.Warning)
            count++;
        }

        return count;
      }
    }

    /// <summary>
    /// 接続先コントローラーとの通信形態(LAN or シリアル)
    /// </summary>
    public ConnectionTypes ConnectionType
    {
      get
      {
        // While online, any type without the IPv4 flag is reported as Rs485, including IoLink and
        // EtherNetIp connections.
        if (IsOnline)
        {
          if (DeviceInfo.ConnectionInfo.Type.HasFlag(ConnectionTypes.IPv4))
            return ConnectionTypes.IPv4;
          else
            return ConnectionTypes.Rs485;
        }
        else
        {
          // Offline時はプロダクトIDでModbusRTUかLANかを判断する。
          if (ProductInfo.Key == productIdHLG203J ||
              ProductInfo.Key == productIdHLG205J ||
              ProductInfo.Key == productIdHLG208J ||
              ProductInfo.Key == productIdHLG212J ||
              ProductInfo.Key == productIdHLG225J)
          {
            // Offline, only the five J product ids map to IPv4. Every other id, the Jrs ids
            // included, falls to Rs485.
            return ConnectionTypes.IPv4;
          }
          else
          {
            return ConnectionTypes.Rs485;
          }
        }
      }
    }

    private object lockObject = new object();
    #endregion
  }
}
