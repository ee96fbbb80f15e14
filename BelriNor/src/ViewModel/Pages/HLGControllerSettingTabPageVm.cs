/*
 * Binds a settings tab to the selected HLGController. Each setting is read from and written
 * straight to HLGController.DisplaySettings, and the page sends those values to the device, reads
 * them back, or opens the bank, zero-set, span, two-point tuning and teaching dialogs. EnterPage
 * selects the device from AppManager, takes a snapshot of DisplaySettings and hooks the controller
 * and polling events. Most setters raise IsModified, and the getter of IsModified does the page's
 * bookkeeping: it cancels the clipboard copy, may send automatically, toggles the change popup and
 * clears the saved flag. ExitPage repeats the send prompt or the offline hand-over, and the fast
 * polling event keeps the monitor mask and alarm colour current.
 */
using static Solriro.Types.ConetEnums;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.ViewModel.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace BelriNor.ViewModel.Pages
{
    /// <summary>
    /// HL-G2設定画面タブの機能を持つクラス。
    /// </summary>
    public class HLGControllerSettingTabPageVm : ViewModelBase, IPageVm
    {
        #region フィールド
        /// <summary>
        /// Backing value for IsOpenPopup. The IsModified getter writes it whenever the modified
        /// state changes while auto-send is off.
        /// </summary>
        bool isOpenPopup;
        /// <summary>
        /// Holds the last modified state pushed to IsOpenPopup, so the popup only opens or closes
        /// on a transition. While this holds true, later true reads leave IsOpenPopup alone, even
        /// after the user closed the popup.
        /// </summary>
        bool isOpenPopupLastState;
        /// <summary>
        /// View-only toggle for the detailed setting mode; nothing else in this class reads it.
        /// </summary>
        bool isDetailedSettingMode;
        /// <summary>
        /// Snapshot of DisplaySettings taken in EnterPage and retaken by the IsModified getter.
        /// Comparing against it shows whether the displayed values were edited since the last
        /// check, which is when the clipboard copy gets cancelled.
        /// </summary>
        HLGControllerSetting tmpSettings;
        /// <summary>
        /// Only the IsVisibleMonitorMask getter writes this. ReceivedWaveFunc raises it right after
        /// that getter, so the view reads the text the mask check has just chosen.
        /// </summary>
        public string MonitorMaskText { get; private set; } = string.Empty;
        #endregion

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public HLGControllerSettingTabPageVm()
        {
            // コマンドの初期化
            this.SendDeviceCommand = new DelegateCommand(ExecuteSendDeviceCommand, false);
            // Only TeachingCommand below gets a can-execute check. Its state is re-queried in
            // EnterPage.
            this.ReceiveDeviceCommand = new DelegateCommand(ExecuteReceiveDeviceCommandAsync);
            this.BankOperationDialogCommand = new DelegateCommand(ExecuteBankOperationDialogCommand);
            this.ZeroSetOperationDialogCommand = new DelegateCommand(ExecuteZeroSetOperationDialogCommand);
            this.SpanAdjustmentDialogCommand = new DelegateCommand(ExecuteSpanAdjustmentDialogCommand);
            this.TwoTuningCommand = new DelegateCommand(ExecutTwoTuningCommand);
            // CanExecuteTeachingCommand reads ConetDevice.IsOnline, so EnterPage must set
            // ConetDevice before the view queries this command.
            this.TeachingCommand = new DelegateCommand(ExecuteTeachingCommand, CanExecuteTeachingCommand);
        }

        /// <summary>
        /// 設定フィールドの送信ボタンのコマンド。
        /// </summary>
        public DelegateCommand SendDeviceCommand { get; private set; }

        /// <summary>
        /// 設定フィールドの受信ボタンのコマンド。
        /// </summary>
        public DelegateCommand ReceiveDeviceCommand { get; private set; }

        /// <summary>
        /// ティーチングボタンのコマンド。
        /// </summary>
        public DelegateCommand TeachingCommand { get; private set; }

        /// <summary>
        /// 入力付きバンク操作ダイアログコマンド。
        /// </summary>
        public DelegateCommand BankOperationDialogCommand { get; private set; }

        /// <summary>
        /// 入力付きゼロ設定操作ダイアログコマンド。
        /// </summary>
        public DelegateCommand ZeroSetOperationDialogCommand { get; private set; }

        /// <summary>
        /// スパン調整ダイアログコマンド。
        /// </summary>
        public DelegateCommand SpanAdjustmentDialogCommand { get; private set; }

        /// <summary>
        /// 2点チューニングダイアログコマンド。
        /// </summary>
        public DelegateCommand TwoTuningCommand { get; private set; }

        /// <summary>
        /// オンライン状態か。
        /// </summary>
        public bool IsOnline => ConetDevice.IsOnline;

        /// <summary>
        /// Read from AppSettings on every access. This property raises no change notification of
        /// its own.
        /// </summary>
        public bool IsFileReadOnlyOpen => AppSettings.Instance.IsFileReadOnlyOpen;

        /// <summary>
        /// 設定が変更されているか。
        /// </summary>
        public bool IsModified
        {
            // Reading this is not a plain query. Each read compares settings and may cancel the
            // clipboard copy, start an automatic send, open or close the popup and clear the saved
            // flag. The setters raise a change for IsModified after each edit, so a bound view
            // re-reading this value is what drives these steps.
            get
            {
                // The controller alone decides whether there are unsent edits. The rest of the
                // getter only reacts to this result and to tmpSettings.
                var isChanged = HLGController.IsModified();

                // tmpSettings stays null until EnterPage has run with an HLGController, so no
                // clipboard check happens before then.
                if (tmpSettings != null)
                {
                    // After the copy is cancelled, the snapshot is retaken from DisplaySettings. A
                    // later read cancels again only after a further edit, not on every read.
                    if (!EqualsHelper.ValueEquals(tmpSettings, HLGController.DisplaySettings))
                    {
                        // もし設定値が変更されていたら、クリップボードを破棄（ペーストできないようにしておく）
                        ((MainWindowVm)Application.Current.MainWindow.DataContext).CancelCopyCommand.Execute(null);
                        // 現在の設定を保存
                        tmpSettings = HLGController.DisplaySettings.DeepCopy();
                    }
                }

                // 非接続状態なら自動送信は無視
                if (IsAutoCheck && HLGController.IsOnline && isChanged)
                {
                    // 書込確認が不要
                    if (!HLGController.IsWriteConfirmation)
                    {
                        // 送信 注）ローカルファイル名は空（引数なし）
                        SendDeviceCommand.Execute(null);
                    }
                }
                // With auto-send off and the controller online, the popup follows the modified
                // state only when it changes. For example, last state false and isChanged true
                // opens the popup and records true, and a later true read does nothing. Offline
                // reads leave both values untouched.
                if (!IsAutoCheck
                    && HLGController.IsOnline
                    && isOpenPopupLastState != isChanged)
                {
                    IsOpenPopup = isChanged;
                    isOpenPopupLastState = isChanged;
                }

                // 変更されていたら == シーケンスが保存されていない
                if (isChanged)
                {
                    // The saved flag is only cleared here, never set back to true, so any unsent
                    // change marks the shared sequence as unsaved.
                    AppManager.Instance.IsSaved = false;
                }

                // The snapshot and popup handling above never alter this result; it is exactly
                // what HLGController.IsModified() returned.
                return isChanged;
            }
        }

        /// <summary>
        /// 自動送信が有効か。
        /// </summary>
        public bool IsAutoCheck
        {
            // The auto-send state lives in AppManager, so it is shared and not held by this page.
            get => AppManager.Instance.IsAutoCheck;
            set
            {
                // The value is stored before the write-lock check, so the shared flag is briefly
                // true even when the lock turns it back off below.
                AppManager.Instance.IsAutoCheck = value;
                OnPropertyChanged(() => IsAutoCheck);
                // When auto-send is switched on and no lock applies, the else branch reads
                // IsModified. Its getter then sends any pending changes right away, if the
                // controller is online and no write confirmation is needed.
                if (value)
                {
                    // シーケンスの書き込み制御
                    if (AppSettings.Instance.IsWriteLock)
                    {
                        ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgWriteLock, MessageTypes.Error);
                        // This re-enters the setter with false, which stores false and notifies
                        // without reaching the lock check again, so the recursion stops after one
                        // level.
                        IsAutoCheck = false; // EventCheckedを通ったらCheckはfalseにする
                    }
                    else
                    {
                        // 現在の設定へ変更
                        var _ = IsModified;
                    }
                }
            }
        }

        /// <summary>
        /// Bound to the change popup. The IsModified getter sets it while auto-send is off, and the
        /// public setter lets the view close it.
        /// </summary>
        public bool IsOpenPopup
        {
            get => isOpenPopup;
            set
            {
                isOpenPopup = value;
                OnPropertyChanged(() => IsOpenPopup);
            }
        }

        /// <summary>
        /// 接続確認用ConetDevice用のプロパティ。
        /// </summary>
        public ConetDevice ConetDevice { get; private set; }

        /// <summary>
        /// セレクト処理でここにキャストして保持するショートハンドプロパティ。
        /// </summary>
        public HLGController HLGController => ConetDevice as HLGController;

        /// <summary>
        /// 2点チューニングが有効か。
        /// </summary>
        public bool IsTwoTuningMode
        {
            get => HLGController.DisplaySettings.TwoTuningMode;
            // Unlike the other setters, this one does not raise IsModified. The two-tuning
            // handlers raise it themselves after changing the flag.
            set
            {
                HLGController.DisplaySettings.TwoTuningMode = value;
                OnPropertyChanged(() => IsTwoTuningMode);
            }
        }

        /// <summary>
        /// 測定値反転が有効か。
        /// </summary>
        public bool IsMeasuredValueReversal
        {
            get => HLGController.DisplaySettings.MeasuredValueReversal;
            set
            {
                HLGController.DisplaySettings.MeasuredValueReversal = value;
                OnPropertyChanged(() => IsMeasuredValueReversal);
                OnPropertyChanged(() => IsModified);
            }

        }

        /// <summary>
        /// サンプリング周期のプロパティ
        /// </summary>
        public SamplingCycleTypes MeasureCycle
        {
            // Like the other settings properties, each read goes straight to
            // HLGController.DisplaySettings; this view model keeps no copy of its own.
            get => HLGController.DisplaySettings.SamplingCycle;
            set
            {
                HLGController.DisplaySettings.SamplingCycle = value;

                OnPropertyChanged(nameof(MeasureCycle));
                OnPropertyChanged(() => IsModified);
            }
        }
        /// <summary>
        /// サンプリング周期の配列
        /// </summary>
        public List<SamplingCycleTypes> MeasureCycleItems =>
            new List<SamplingCycleTypes>()
            {
                    SamplingCycleTypes.Speed1,
                    SamplingCycleTypes.Speed2,
                    SamplingCycleTypes.Speed3,
                    SamplingCycleTypes.Speed4,
                    SamplingCycleTypes.Speed5
            };

        /// <summary>
        /// 応答速度のプロパティ
        /// </summary>
        public AverageTimeTypes ResponseSpeed
        {
            get => HLGController.DisplaySettings.ResponseSpeed;
            set
            {
                HLGController.DisplaySettings.ResponseSpeed = value;
                OnPropertyChanged(nameof(ResponseSpeed));
                OnPropertyChanged(() => IsModified);
            }
        }
        /// <summary>
        /// 応答速度の配列
        /// </summary>
        public List<AverageTimeTypes> ResponseSpeedItems =>
            new List<AverageTimeTypes>()
            {
                    AverageTimeTypes.Average1,
                    AverageTimeTypes.Average2,
                    AverageTimeTypes.Average3,
                    AverageTimeTypes.Average4,
                    AverageTimeTypes.Average5,
                    AverageTimeTypes.Average6,
                    AverageTimeTypes.Average7
            };

        /// <summary>
        /// Backing value for IsVisibleZoomLimit; only its own setter in this class writes it.
        /// </summary>
        bool isVisibleZoomLimit;
        public bool IsVisibleZoomLimit
        {
            get => isVisibleZoomLimit;
            set
            {
                isVisibleZoomLimit = value;
                OnPropertyChanged("IsVisibleZoomLimit");
            }
        }

        /// <summary>
        /// スパン(-Span～+Span)に反映されるゼロ設定の基準値
        /// </summary>
        public double Span
        {
            get
            {
                return HLGController.DisplaySettings.Span;
            }
            set
            {
                // EqualsHelper.ValueEquals skips an unchanged value, so entering the same span
                // again raises no notification and no IsModified re-read.
                if (!EqualsHelper.ValueEquals(Span, value))
                {
                    HLGController.DisplaySettings.Span = value;
                    OnPropertyChanged(nameof(Span));
                    OnPropertyChanged(() => IsModified);
                }
            }
        }
        /// <summary>
        /// オフセット値の小数点以下の桁数
        /// </summary>
        public double OffSetValueDecimalPlaces => HLGController.OffSetDecimalPlaces;
        /// <summary>
        /// オフセット値の最大
        /// </summary>
        public double OffSetValueMaximum => HLGController.OffSetMaximum;
        /// <summary>
        /// オフセット値の最小
        /// </summary>
        public double OffSetValueMinimum => HLGController.OffSetMinimum;
        /// <summary>
        /// オフセットのプロパティ
        /// </summary>
        public double OffSetValue
        {
            get
            {
                return HLGController.DisplaySettings.OffSet;
            }
            set
            {
                // Same guard as Span: an equal offset is ignored, so the IsModified getter is not
                // prompted and no automatic send can follow from it.
                if (!EqualsHelper.ValueEquals(OffSetValue, value))
                {
                    HLGController.DisplaySettings.OffSet = value;
                    OnPropertyChanged(() => OffSetValue);
                    OnPropertyChanged(() => IsModified);
                }
            }
        }

        /// <summary>
        /// ゼロ設定ボタンの有効、無効
        /// </summary>
        public bool IsZeroSetEnabled
        {
            get
            {
                // Computed on each read from ConetDevice, which EnterPage must set first. It
                // raises no change notification of its own.
                return ConetDevice.IsOnline;
            }
        }
        /// <summary>
        /// ゼロ設定値のプロパティ
        /// </summary>
        public double ZeroSet
        {
            get
            {
                return HLGController.DisplaySettings.ZeroSet;
            }
            set
            {
                // Changes are guarded as for Span, but unlike Span and OffSetValue this setter
                // does not raise IsModified.
                if (!EqualsHelper.ValueEquals(ZeroSet, value)) {
                    HLGController.DisplaySettings.ZeroSet = value;
                    OnPropertyChanged(() => ZeroSet);
                }
            }
        }

        /// <summary>
        /// 測定モードのプロパティ
        /// </summary>
        public MeasuredModes MeasureMode
        {
            get => HLGController.DisplaySettings.MeasureMode;
            set
            {
                HLGController.DisplaySettings.MeasureMode = value;
                OnPropertyChanged(nameof(MeasureMode));
                // Peak, Bottom and PeakToPeak force TimingMode to Hold and raise TimingMode so the
                // view shows it. Normal leaves the timing as chosen. Any other value is still
                // stored at this point but is reported by an assertion.
                switch (value)
                {
                    case MeasuredModes.Normal:
                        break;

                    case MeasuredModes.Peak:
                    case MeasuredModes.Bottom:
                    case MeasuredModes.PeakToPeak:
                        HLGController.DisplaySettings.TimingMode = TimingModes.Hold;
                        OnPropertyChanged(() => TimingMode);
                        break;

                    default:
                        ConetLog.Assert(false, LogTypes.Designe, "想定にないホールドが選択されている。");
                        break;
                }

                // Raised once after the switch, so the mode change and any forced Hold are covered
                // by a single IsModified read.
                OnPropertyChanged(() => IsModified);
            }
        }
        /// <summary>
        /// 測定モードの配列
        /// </summary>
        public List<MeasuredModes> MeasureModeItems =>
            new List<MeasuredModes>()
            {
                MeasuredModes.Normal,
                MeasuredModes.Peak,
                MeasuredModes.Bottom,
                MeasuredModes.PeakToPeak
            };

        /// <summary>
        /// タイミングのプロパティ
        /// </summary>
        public TimingModes TimingMode
        {
            get => HLGController.DisplaySettings.TimingMode;
            set
            {
                HLGController.DisplaySettings.TimingMode = value;
                OnPropertyChanged(nameof(TimingMode));
                OnPropertyChanged(() => IsModified);
            }
        }
        /// <summary>
        /// 閾値の最大
        /// </summary>
        public double ThresholdMaximum => HLGController.ThresholdMaximum;
        /// <summary>
        /// 閾値の最小
        /// </summary>
        public double ThresholdMinimum => HLGController.ThresholdMinimum;

        /// <summary>
        /// Rechecked on every read from the current HighValue, LowValue and Hysteresis. Those three
        /// setters raise it, and ExecuteSendDevice refuses to send while it is true.
        /// </summary>
        public bool IsThresholdError => HLGController.IsThresholdError(HighValue, LowValue, Hysteresis);

        public string ThresholdErrorPopupText => Resources.HLG2ErrorPopupThreshold;

        /// <summary>
        /// 設定値の小数点以下の桁数
        /// </summary>
        public int ThresholdDecimalPlaces => HLGController.ThresholdDecimalPlaces;

        /// <summary>
        /// 判定高のプロパティ
        /// </summary>
        public double HighValue
        {
            get => HLGController.DisplaySettings.HighValue;
            set
            {
                // Guarded like Span. A real change also raises IsThresholdError, because the high
                // value is one of its three inputs.
                if (!EqualsHelper.ValueEquals(HighValue, value))
                {
                    HLGController.DisplaySettings.HighValue = value;
                    OnPropertyChanged(nameof(HighValue));
                    OnPropertyChanged(() => IsThresholdError);
                    OnPropertyChanged(() => IsModified);
                }
            }
        }

        /// <summary>
        /// 判定低のプロパティ
        /// </summary>
        public double LowValue
        {
            get => HLGController.DisplaySettings.LowValue;
            set
            {
                // Same guard and notifications as HighValue, because the low value is another
                // input of the threshold check.
                if (!EqualsHelper.ValueEquals(LowValue, value))
                {
                    HLGController.DisplaySettings.LowValue = value;
                    OnPropertyChanged(nameof(LowValue));
                    OnPropertyChanged(() => IsThresholdError);
                    OnPropertyChanged(() => IsModified);
                }
            }
        }
        /// <summary>
        /// ヒステリシスの最大値
        /// </summary>
        public double HysteresisMaximum => HLGController.HysteresisMaximum;
        /// <summary>
        /// ヒステリシスの最小
        /// </summary>
        public double HysteresisMinimum => HLGController.HysteresisMinimum;
        /// <summary>
        /// 設定値の小数点以下の桁数
        /// </summary>
        public int HysteresisDecimalPlaces => HLGController.HysteresisDecimalPlaces;
        /// <summary>
        /// ヒステリシスのプロパティ
        /// </summary>
        public double Hysteresis
        {
            get => HLGController.DisplaySettings.Hysteresis;
            set
            {
                // Hysteresis is the third input of IsThresholdError, so that check is raised
                // together with the value and IsModified.
                if (!EqualsHelper.ValueEquals(Hysteresis, value))
                {
                    HLGController.DisplaySettings.Hysteresis = value;
                    OnPropertyChanged(() => IsThresholdError);
                    OnPropertyChanged(nameof(Hysteresis));
                    OnPropertyChanged(() => IsModified);
                }
            }
        }

        /// <summary>
        /// A new list of every enum value, in the order Enum.GetValues returns them, is built on
        /// each read.
        /// </summary>
        public List<HLG2DelayTimerTypes> DelayTimerTypesItems =>
           Enum.GetValues(typeof(HLG2DelayTimerTypes)).Cast<HLG2DelayTimerTypes>().ToList();

        public HLG2DelayTimerTypes DelayTimerType
        {
            get => HLGController.DisplaySettings.DelayTimerType;
            set
            {
                // This setter and the enum and integer setters below compare with != instead of
                // EqualsHelper; an equal value raises nothing.
                if (value != DelayTimerType)
                {
                    HLGController.DisplaySettings.DelayTimerType = value;
                    OnPropertyChanged(nameof(DelayTimerType));
                    OnPropertyChanged(() => IsModified);
                }
            }
        }
        public int DelayTime
        {
            get => HLGController.DisplaySettings.DelayTime;
            set
            {
                if (value != DelayTime)
                {
                    HLGController.DisplaySettings.DelayTime = value;
                    OnPropertyChanged(nameof(DelayTime));
                    OnPropertyChanged(() => IsModified);
                }
            }
        }
        public AlarmOutputTypes AlarmDigitalOutputType
        {
            get => HLGController.DisplaySettings.AlarmDigitalOutputType;
            set
            {
                if (value != AlarmDigitalOutputType)
                {
                    HLGController.DisplaySettings.AlarmDigitalOutputType = value;
                    OnPropertyChanged(nameof(AlarmDigitalOutputType));
                    OnPropertyChanged(() => IsModified);
                }
            }
        }
        public ushort AlarmDelayCount
        {
            get => HLGController.DisplaySettings.AlarmDelayCount;
            set
            {
                if (value != AlarmDelayCount)
                {
                    HLGController.DisplaySettings.AlarmDelayCount = value;
                    OnPropertyChanged(nameof(AlarmDelayCount));
                    OnPropertyChanged(() => IsModified);
                }
            }
        }
        /// <summary>
        /// センサヘッド表示のプロパティ
        /// </summary>
        public HLGDigitTypes PanelDisplay
        {
            // The choices offered for this setting come from HLGController.PanelDisplayItems
            // through DigitTypeItems, not from the whole enum.
            get => HLGController.DisplaySettings.PanelDisplay;
            set
            {
                HLGController.DisplaySettings.PanelDisplay = value;
                OnPropertyChanged(nameof(PanelDisplay));
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// ECOモード変更のプロパティ
        /// </summary>
        public bool IsEcoMode
        {
            get => HLGController.DisplaySettings.IsEcoMode;
            set
            {
                HLGController.DisplaySettings.IsEcoMode = value;
                OnPropertyChanged(nameof(IsEcoMode));
                OnPropertyChanged(() => IsModified);
            }
        }

        public bool IsReverse
        {
            get => HLGController.DisplaySettings.IsReverse;
            set
            {
                HLGController.DisplaySettings.IsReverse = value;
                OnPropertyChanged(nameof(IsReverse));
                OnPropertyChanged(() => IsModified);
            }
        }

        public bool IsKeyLock
        {
            get => HLGController.DisplaySettings.IsKeyLock;
            set
            {
                HLGController.DisplaySettings.IsKeyLock = value;
                OnPropertyChanged(nameof(IsKeyLock));
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// Lists every LanguageModes value, built the same way as DelayTimerTypesItems.
        /// </summary>
        public List<LanguageModes> LanguageSettingItems =>
        Enum.GetValues(typeof(LanguageModes)).Cast<LanguageModes>().ToList();


        public LanguageModes LanguageSetting
        {
            get => HLGController.DisplaySettings.LanguageSetting;
            set
            {
                HLGController.DisplaySettings.LanguageSetting = value;
                OnPropertyChanged(nameof(LanguageSetting));
                OnPropertyChanged(() => IsModified);

            }
        }

        /// <summary>
        /// バンク設定の配列
        /// </summary>
        public List<HLG2BankSetting> BankSettingList =>
            Enum.GetValues(typeof(HLG2BankSetting)).Cast<HLG2BankSetting>().Distinct().ToList();

        /// <summary>
        /// バンク設定プロパティ
        /// </summary>
        public HLG2BankSetting BankSetting
        {
            get => HLGController.DisplaySettings.BankSetting;
            set
            {
                // BankSettingList applies Distinct because Enum.GetValues yields one entry per
                // member name; members sharing a value would otherwise be listed twice.
                if (value != BankSetting)
                {
                    HLGController.DisplaySettings.BankSetting = value;
                    OnPropertyChanged(() => IsModified);
                    OnPropertyChanged(() => BankSetting);
                }
            }
        }

        /// <summary>
        /// 詳細設定モードか。
        /// </summary>
        public bool IsDetailedSettingMode
        {
            get => isDetailedSettingMode;
            set
            {
                isDetailedSettingMode = value;
                OnPropertyChanged(nameof(IsDetailedSettingMode));
            }
        }

        public bool IsVisibleMonitorMask
        {
            // Returns true to cover the monitor with MonitorMaskText. It returns false with no
            // controller or offline. With polling off it always masks. With polling on it masks
            // when the connection is not Connected, ErrorCount is above zero or the status lacks
            // the Lazer flag. Every masking branch writes the same communication-error text.
            get
            {
                if (HLGController == null)// 設計上ここにnullが来ることはない。
                {
                    return false;
                }

                if (!IsOnline)
                {
                    return false;
                }

                // Guard条件は上記のみ
                if (PollingManager.Instance.IsEnabled)
                {
                    if (HLGController.ConnectionState != ConnectionStatus.Connected)
                    {
                        MonitorMaskText = Resources.MonitorGraphComError;
                        return true;
                    }
                    if (HLGController.ErrorCount > 0 )
                    {
                        MonitorMaskText = Resources.MonitorGraphComError;
                        return true;
                    }
                    if (!HLGController.HLGStatus.HasFlag(HLGStatus.Lazer))
                    {
                        MonitorMaskText = Resources.MonitorGraphComError;
                        return true;
                    }

                    return false;
                }
                else
                {
                    MonitorMaskText = Resources.MonitorGraphComError;
                    return true;
                }
            }
        }

        /// <summary>
        /// True while the polled status carries the Alarm flag. ReceivedWaveFunc raises it on each
        /// running poll.
        /// </summary>
        public bool IsErrorColorRecievedWave => HLGController.HLGStatus.HasFlag(HLGStatus.Alarm);

        /// <summary>
        /// The choices are taken from the controller, not built from the enum like the other item
        /// lists.
        /// </summary>
        public List<HLGDigitTypes> DigitTypeItems => HLGController.PanelDisplayItems;

        #region IPageVmメソッド
        /// <summary>
        /// この画面ページに遷移する時に実行されるメソッド。
        /// </summary>
        public void EnterPage()
        {
            // ここに来るということはシリアルが選択されている
            ConetLog.Assert(AppManager.Instance.SelectedDevice != null, LogTypes.Designe, "設計上ここには来ない。");

            // ConetDevice is replaced on every entry, and HLGController is a cast of it. A
            // selected device of another type makes HLGController null, and the setup below is
            // skipped.
            ConetDevice = AppManager.Instance.SelectedDevice;

            if (this.HLGController != null)
            {
                // A fresh snapshot here means the IsModified reads in this method do not cancel
                // the clipboard copy for edits made before entering.
                this.tmpSettings = this.HLGController.DisplaySettings.DeepCopy();

                if (HLGController.IsOnline)
                {
                    // Only the Connected state can lead to the send prompt, and any other state
                    // only logs a warning. The condition checks IsAutoCheck first, so IsModified
                    // and its side effects run only when auto-send is off.
                    switch (HLGController.DeviceInfo.ConnectionInfo.ConnectionState)
                    {
                        case ConnectionStatus.Connected:

                            // データが変わっている & 自動送信ボタンがOFF & 書込確認なし
                            if (!IsAutoCheck && IsModified && !HLGController.IsWriteConfirmation)
                            {
                                // 変更があったので送信するか聞く
                                ExecuteSendDeviceWhenDeviceChanged();
                            }
                            break;

                        default:
                            // この場合もOfflineのときと同じ動きさせる
                            ConetLog.Print(LogLevels.Warn, LogTypes.Designe, "設計上ここには来ない。", 2);
                            break;
                    }
                }
                else
                {
                    // 変更されているならDisplaySettingsからSettingsへコピーする
                    if (IsModified)
                    {
                        // Offline nothing can be written, so the edited display values are taken
                        // over as the controller's Settings without any device write.
                        HLGController.Settings = HLGController.DisplaySettings.DeepCopy();
                    }
                }

                // データのコピーイベントをフック
                HLGController.EventCopyCompleted -= OnCopyCompleted;
                // Removing the handler before adding it keeps exactly one subscription, even when
                // EnterPage runs repeatedly for the same controller; the same applies to
                // EventSettingUpdated below.
                HLGController.EventCopyCompleted += OnCopyCompleted;

                // データの変更イベントをフックして、その場合画面を更新する
                HLGController.EventSettingUpdated -= OnSettingUpdated;
                HLGController.EventSettingUpdated += OnSettingUpdated;
            }

            if (HLGController != null)
            {
                // Teaching availability depends on the online state, so CanExecute is re-queried
                // on entry, then every binding re-reads the newly selected device.
                TeachingCommand.RaiseCanExecuteChanged();
                RaiseAllPropertyChanged();
            }

            PollingManager.Instance.EventFast -= ReceivedWaveFunc;
            // Subscribed even when HLGController is null; ReceivedWaveFunc returns early in that
            // case.
            PollingManager.Instance.EventFast += ReceivedWaveFunc;
        }

        /// <summary>
        /// この画面ページから離脱する時に実行されるメソッド。
        /// この画面ページの契約を行う場合は、この画面ページに居なくても動くべき処理として
        /// EnterPage時に処理や登録を行い、ExitPage時に解除を行うこと。
        /// </summary>
        public bool ExitPage()
        {
            // Polling is unsubscribed only when an HLGController is selected.
            if (HLGController != null)
            {
                PollingManager.Instance.EventFast -= ReceivedWaveFunc;

                if (HLGController.IsOnline)
                {
                    switch (HLGController.DeviceInfo.ConnectionInfo.ConnectionState)
                    {
                        case ConnectionStatus.Connected:

                            // IsModified is read first here, so its getter, including a possible
                            // automatic send, runs before the auto-send flag is checked. The
                            // prompt itself needs auto-send off and no write confirmation.
                            if (IsModified && !IsAutoCheck && !HLGController.IsWriteConfirmation)
                            {
                                // 変更があったので送信するか聞く
                                ExecuteSendDeviceWhenDeviceChanged();
                            }
                            break;
                        default:
                            // この場合もOfflineのときと同じ動きさせる
                            ConetLog.Print(LogLevels.Warn, LogTypes.Designe, "設計上ここには来ない。", 2);
                            break;
                    }
                }
                else
                {
                    // 変更されているならDisplaySettingsからSettingsへコピーする
                    if (this.IsModified)
                    {
                        // Same offline hand-over as in EnterPage, so leaving the page also keeps
                        // edits made while disconnected.
                        HLGController.Settings = HLGController.DisplaySettings.DeepCopy();
                    }
                }
            }
            // Always allows leaving; the send prompt does not hold up navigation whatever the user
            // answers.
            return true;
        }
        #endregion
        #region IPageVmメソッドここまで

        /// <summary>
        /// 2点チューニングモードのチェック操作時の処理。
        /// </summary>
        public void TwoTuningModePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event handled stops the check box from toggling itself. The mode
            // then changes only through ExecutTwoTuningModeChangeCommand and its dialog.
            e.Handled = true;
            ExecutTwoTuningModeChangeCommand();
        }
        public void IsTwoTuningModePreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard counterpart of the mouse handler: any key press on the check box goes
            // through the same dialog-based change.
            e.Handled = true;
            ExecutTwoTuningModeChangeCommand();
        }
        #endregion メソッドここまで


        #region コマンドメソッド


        /// <summary>
        /// 「送信」ボタンにバインドされるコマンド。
        /// </summary>
        void ExecuteSendDeviceCommand()
        {
            // 問い合わせダイアログを表示する
            ExecuteSendDevice(Resources.MsgSendSettingSelectSensor);
        }

        /// <summary>
        /// Builds the confirmation text from the serial number and the label, using the default
        /// unit label when the label is null or empty.
        /// </summary>
        void ExecuteSendDeviceWhenDeviceChanged()
        {
            // 書込確認用のメッセージを取得しておく
            string label = string.IsNullOrEmpty(HLGController.Label) ? Resources.ComUnitLabelDefault : HLGController.Label;
            var writeConfirmationMessage = string.Format(Resources.MsgSettingWriteConfirmationWithLabelAndSerial, 
                HLGController.SerialNo, 
                label);

            // 問い合わせダイアログを表示する
            ExecuteSendDevice(writeConfirmationMessage);
        }

        void ExecuteSendDevice(string writeConfirmationMessage)
        {
            // With auto-send on, the && short-circuits and no question is shown, so automatic
            // sends from IsModified go straight to the threshold check. Otherwise only a Yes
            // answer continues.
            if (!IsAutoCheck && ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(writeConfirmationMessage, MessageTypes.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // This check runs after the question, so a threshold error is reported even after the
            // user agreed to send, and nothing is written.
            if (IsThresholdError)
            {
                // エラーなら設定しない
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgHLGSendSettingThresholdError, MessageTypes.Error);
                return;
            }

            // Started without awaiting, because SendDeviceAsync is async void; this method returns
            // while the write is still running.
            SendDeviceAsync();
        }


        /// <summary>
        /// 「送信」ボタンにバインドされるコマンドを非同期実行するメソッド。
        /// </summary>
        async void SendDeviceAsync()
        {
            // 非同期WriteSettings実行前にチェックが必要
            if (AppSettings.Instance.IsWriteLock)
            {
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgWriteLock, MessageTypes.Error);
                return;
            }

            var mainWindowsVm = (MainWindowVm)Application.Current.MainWindow.DataContext;
            mainWindowsVm.ShowSplash(Resources.MsgWritingSetting);

            // WriteSettings runs on a thread-pool thread, which leaves the UI thread free to show
            // the splash.
            var task = Task.Run(() =>
            {
                return HLGController.WriteSettings();
            });

            // Both the write and WaitSplash must finish before the result is handled. CloseSplash
            // runs afterwards on success and on failure.
            await Task.WhenAll(task, mainWindowsVm.WaitSplash());

            // On success IsModified is raised so the view re-reads it after the write. A failure
            // shows the communication error while the splash is still open.
            if (task.Result == true)
            {
                OnPropertyChanged(() => IsModified);
            }
            else
            {
                mainWindowsVm.ShowMessageDialog(Resources.MsgComErrorWriteSetting, MessageTypes.Error);
            }

            mainWindowsVm.CloseSplash(true);
        }

        /// <summary>
        /// 「受信」ボタンにバインドされるコマンドを非同期実行するメソッド。
        /// </summary>
        async void ExecuteReceiveDeviceCommandAsync()
        {
            // Nothing is read unless the user answers Yes.
            var dialogResult = ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgRecvSettingSelectSensor, MessageTypes.Question);
            if (dialogResult != MessageBoxResult.Yes)
            {
                return;
            }

            var mainWindowsVm = (MainWindowVm)Application.Current.MainWindow.DataContext;
            mainWindowsVm.ShowSplash(Resources.MsgReadingSetting);

            // Unlike SendDeviceAsync, the read is awaited first and WaitSplash afterwards, one
            // after the other.
            bool ret = await Task.Run(HLGController.ReadSettings);

            await mainWindowsVm.WaitSplash();

            if (ret == false)
            {
                // The error text comes from the controller itself, not from a fixed resource.
                mainWindowsVm.ShowMessageDialog(HLGController.GetComErrorMessage(), MessageTypes.Error);
            }

            mainWindowsVm.CloseSplash(true);

            // コピー回避（ReadSettingsする場合がある為、その度に再取得）
            this.ConetDevice = AppManager.Instance.SelectedDevice;
            // Every binding is refreshed after the re-fetch, so all values shown come from the
            // device selected now.
            RaiseAllPropertyChanged();

            // ペースト出来ないように事前に設定しておく。
            ((MainWindowVm)Application.Current.MainWindow.DataContext).CancelCopyCommand.Execute(null);
        }

        /// <summary>
        /// バンク操作機能のポップアップを表示する
        /// </summary>
        void ExecuteBankOperationDialogCommand()
        {
            // シーケンスの書き込み制御
            if (AppSettings.Instance.IsWriteLock)
            {
                ((MainWindowVm)Application.Current.MainWindow.DataContext)
                    .ShowMessageDialog(
                        Resources.MsgWriteLock
                        , MessageTypes.Error);
                return;
            }

            // With auto-send on, the user is asked first, and any answer other than No opens the
            // dialog.
            if (IsAutoCheck)
            {
                if (((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgAutoCheck, MessageTypes.Question) == MessageBoxResult.No)
                {
                    return;
                }
            }

            ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowDialogWindow(new BankDialogVm());
            // All bindings are re-read once the dialog call returns.
            RaiseAllPropertyChanged();
        }

        /// <summary>
        /// ゼロ設定ボタンの操作機能のポップアップを表示する
        /// </summary>
        void ExecuteZeroSetOperationDialogCommand()
        {
            // シーケンスの書き込み制御
            if (AppSettings.Instance.IsWriteLock)
            {
                ((MainWindowVm)Application.Current.MainWindow.DataContext)
                    .ShowMessageDialog(
                        Resources.MsgWriteLock
                        , MessageTypes.Error);
                return;
            }

            ((MainWindowVm)Application.Current.MainWindow.DataContext)
                .ShowDialogWindow(new ZeroSetDialogVm());

            // Zero-set needs the write lock to be off, but unlike the bank dialog it does not ask
            // when auto-send is on.
            RaiseAllPropertyChanged();
        }

        /// <summary>
        /// スパン調整ダイアログを表示する
        /// </summary>
        void ExecuteSpanAdjustmentDialogCommand()
        {
            // No write-lock check is made before the span dialog, unlike the bank, zero-set and
            // teaching dialogs.
            ShowDialogWindow(new SpanAdjustmentDialogVm());

            // The dialog writes the span fields into DisplaySettings, so every binding is
            // refreshed afterwards.
            RaiseAllPropertyChanged();
        }

        /// <summary>
        /// 指定のダイアログを表示する
        /// </summary>
        /// <param name="dialog"></param>
        void ShowDialogWindow(IDialogVm dialog)
        {
            ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowDialogWindow(dialog);
        }

        /// <summary>
        /// 2点チューニング有効化の処理を行うメソッド。
        /// </summary>
        void ExecutTwoTuningModeChangeCommand()
        {
            // Turning the mode off needs no dialog: the flag is cleared and IsModified raised.
            // Turning it on only succeeds through the tuning dialog.
            if (IsTwoTuningMode)
            {
                // チェックが外れた。元に戻す。
                IsTwoTuningMode = false;
                OnPropertyChanged(() => IsModified);
            }
            else
            {
                var dialog = new HLGTwoTuningDialogVm();
                ShowDialogWindow(dialog);
                // Succeed turns the mode on, and Canceld starts the device-side cancel. Any other
                // result leaves the mode off with no message.
                switch (dialog.Result)
                {
                    case HLGController.TwoTuningResult.Succeed:
                        // After setting the flag, Settings.TwoTuningMode is set to match
                        // DisplaySettings, so both agree on this flag.
                        IsTwoTuningMode = true;

                        // 設定値ボタンへ状態遷移
                        HLGController.Settings.TwoTuningMode = HLGController.DisplaySettings.TwoTuningMode;
                        OnPropertyChanged(() => IsModified);
                        break;
                    case HLGController.TwoTuningResult.Canceld:
                        ExecuteTwoTuningCancelAsync();
                        break;
                }
            }
        }

        void ExecutTwoTuningCommand()
        {
            // Uses the same dialog as the check box path, but a Succeed result does not change
            // IsTwoTuningMode here; only Canceld leads to the cancel routine.
            var dialog = new HLGTwoTuningDialogVm();
            ShowDialogWindow(dialog);

            var result = dialog.Result;
            switch (result)
            {
                case HLGController.TwoTuningResult.Canceld:
                    ExecuteTwoTuningCancelAsync();
                    break;
            }
        }

        bool CanExecuteTeachingCommand()
        {
            // Read again only when RaiseCanExecuteChanged is called, which in this class happens
            // in EnterPage.
            return ConetDevice.IsOnline;
        }

        void ExecuteTeachingCommand()
        {
            // シーケンスの書き込み制御
            if (AppSettings.Instance.IsWriteLock)
            {
                ((MainWindowVm)Application.Current.MainWindow.DataContext)
                    .ShowMessageDialog(
                        Resources.MsgWriteLock
                        , MessageTypes.Error);
                return;
            }

            // The dialog receives the same limits and decimal places as the threshold fields on
            // this page.
            var vm = new HLGTeachingDialogVm();
            vm.ThresholdMax = ThresholdMaximum;
            vm.ThresholdMin = ThresholdMinimum;
            vm.ThresholdDecimalPlaces = ThresholdDecimalPlaces;
            ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowDialogWindow(vm);

            // Without a completed teaching the current high and low values are kept.
            if (!vm.IsTeaching)
            {
                return;
            }

            // もし値が違うなら反映する
            if (!EqualsHelper.ValueEquals(HighValue, vm.HighValue)
                || !EqualsHelper.ValueEquals(LowValue, vm.LowValue))
            {
                // Both values are written when either one differs. This bypasses the HighValue and
                // LowValue setters and their guards.
                HLGController.DisplaySettings.HighValue = vm.HighValue;
                HLGController.DisplaySettings.LowValue = vm.LowValue;

                // 直接DisplaySettingsを触るとプロパティ値更新が伝播しない。
                OnPropertyChanged(() => HighValue);
                OnPropertyChanged(() => LowValue);
                OnPropertyChanged(() => IsThresholdError);
                OnPropertyChanged(() => IsModified);
            }
        }
        #endregion コマンドメソッドここまで


        #region 非同期メソッド

        async void ExecuteTwoTuningCancelAsync()
        {
            // The device is taken from AppManager here, not from ConetDevice.
            var controller = (HLGController)AppManager.Instance.SelectedDevice;

            ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowSplash(Resources.MsgHLGTwoTuningCanceling);
            var task = Task.Run(() =>
            {
                // Polling is switched off inside the task, which then waits for it to stop with a
                // 50 ms delay and a 60000 ms timeout. A timeout yields OtherFailed without calling
                // TwoTuningCancel.
                PollingManager.Instance.IsEnabled = false;
                // ポーリング停止待機
                var ret = controller.WaitUntilStopPollingManager(delayMSec: 50, timeoutMSec: 60000);

                if (!ret)
                {
                    // タイムアウトしたのでOtherFailed返して終了する。
                    return HLGController.TwoTuningResult.OtherFailed;
                }

                return controller.TwoTuningCancel();
            });
            // Both the cancel and WaitSplash are awaited. Polling is turned back on afterwards
            // whatever the result, including after a timeout.
            await Task.WhenAll(task, ((MainWindowVm)Application.Current.MainWindow.DataContext).WaitSplash());
            PollingManager.Instance.IsEnabled = true;

            ((MainWindowVm)Application.Current.MainWindow.DataContext).CloseSplash(true);

            // Only Canceld counts as success: the mode is cleared and Settings synced as after a
            // successful tuning. Succeed, OtherFailed, ComError and any other value show the
            // failure message.
            switch (task.Result)
            {
                case HLGController.TwoTuningResult.Canceld:
                    ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgHLGTwoTuningCancelSuccess, MessageTypes.Error);

                    IsTwoTuningMode = false;

                    // 設定値ボタンへ状態遷移
                    HLGController.Settings.TwoTuningMode = HLGController.DisplaySettings.TwoTuningMode;
                    OnPropertyChanged(() => IsModified);

                    break;
                case HLGController.TwoTuningResult.Succeed:
                case HLGController.TwoTuningResult.OtherFailed:
                case HLGController.TwoTuningResult.ComError:
                default:
                    ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgHLGTwoTuningCancelFailed, MessageTypes.Error);
                    break;
            }
        }

        #endregion 非同期メソッドここまで


        private void ReceivedWaveFunc(object sender, PollingEventArgs arg)
        {
            if (HLGController == null)// リセット前のデバイスではnullになっている
            {
                return;
            }

            // Wave data is read only while online and while the poll reports that it is running.
            if (HLGController.IsOnline && arg.Running)
            {
                // ReadRecievedWave runs on the thread that raised EventFast; only the
                // notifications below are moved to the UI thread.
                HLGController.ReadRecievedWave();

                // Dispatcher.Invoke runs the notifications on the UI thread and waits for them to
                // finish before the polling callback returns.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // IsVisibleMonitorMask is raised before MonitorMaskText because reading it is
                    // what sets the text.
                    OnPropertyChanged(() => IsVisibleMonitorMask);
                    OnPropertyChanged(() => MonitorMaskText);

                    OnPropertyChanged(() => IsErrorColorRecievedWave);
                });
            }
        }

        /// <summary>
        /// データのコピーが出来たときのイベント。
        /// 画面を更新する。
        /// </summary>
        /// <param name="sender">未使用。</param>
        /// <param name="e">未使用。</param>
        private void OnCopyCompleted(object sender, EventArgs e)
        {
            // Subscribed in EnterPage to the controller's EventCopyCompleted.
            RaiseAllPropertyChanged();
        }

        /// <summary>
        /// 設定値が変更されたイベント。
        /// 画面を更新する。
        /// </summary>
        /// <param name="sender">未使用。</param>
        /// <param name="e">未使用。</param>
        private void OnSettingUpdated(object sender, EventArgs e)
        {
            // Subscribed in EnterPage to the controller's EventSettingUpdated.
            RaiseAllPropertyChanged();
        }
    }
}
