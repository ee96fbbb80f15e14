/*
 * Presents a side-by-side comparison of two devices' settings, read as HLG controllers. The
 * constructor keeps both devices as ConetDevice and they are converted with as on every access.
 * Each displayed item pairs a value or label for device 1 and device 2 with an Is…Difference flag.
 * Every property reads DisplaySettings when evaluated and none raises a change notification, so
 * the view shows whatever the bindings read. Enum values become text through
 * EnumDisplayNameBaseAttribute.GetLabel. The dialog hooks do nothing, and the only action is
 * closing through CloseDialogWindow.
 */
using AldaTia.Utilities.Attributes;
using AldaTia.Utilities.Helpers;
using SolveRex;
using SolveRex.ViewModel;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model;
using BelriNor.Properties;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// Implements IDialogVm with empty lifecycle hooks, since nothing here polls, subscribes or
    /// starts timers.
    /// </summary>
    public class SettingVerificationDialogVm : ViewModelBase, IDialogVm
    {
        /// <summary>
        /// Held as the general device type; conversion to HLGController is deferred to the two
        /// accessor properties.
        /// </summary>
        private ConetDevice device1;
        private ConetDevice device2;

        public HLGController HLGController1
        {
            get
            {
                // as yields null when the device is not an HLGController, and every property below
                // then throws NullReferenceException on first use; the constructor does not check
                // this.
                return this.device1 as HLGController;
            }
        }

        public HLGController HLGController2
        {
            get
            {
                // Same conversion for the second device; every "2" property and one side of each
                // comparison depend on it.
                return this.device2 as HLGController;
            }
        }
        #region 表示用プロパティ

        #region 設定1

        /// <summary>
        /// 受光器1側のシリアルNoのテキスト情報
        /// </summary>
        public string SerialNo1
        {
            get
            {
                // The serial number is inserted into the localized format resource; SerialNo2 uses
                // the same resource for device 2.
                return string.Format(Resources.HLGSettingVerificationSerialNo, this.HLGController1.SerialNo);
            }
        }

        /// <summary>
        /// ２点調整モードの2値・4値＆カットオフ値が異なる設定か
        /// </summary>
        public bool IsTwoTuningModeDifference
        {
            get
            {
                // A difference in online state counts as a difference on its own, before the
                // tuning modes are looked at.
                if (this.HLGController1.IsOnline != this.HLGController2.IsOnline)
                {
                    return true;
                }

                // Two online or two offline devices are compared by TwoTuningMode alone.
                return this.HLGController1.DisplaySettings.TwoTuningMode != this.HLGController2.DisplaySettings.TwoTuningMode;
            }
        }

        /// <summary>
        /// 測定値反転設定が異なる設定か
        /// </summary>
        public bool IsMeasuredValueReversalDifference
        {
            get
            {
                // Plain inequality; the same pattern serves sampling cycle, response speed,
                // measure mode, delay type, alarm count, output type, panel display, eco mode,
                // reverse, key lock and bank.
                return this.HLGController1.DisplaySettings.MeasuredValueReversal != this.HLGController2.DisplaySettings.MeasuredValueReversal;
            }
        }

        /// <summary>
        /// サンプリング周期設定が異なる設定か
        /// </summary>
        public bool IsSamplingCycleDifference
        {
            get
            {
                // The two enum values compared here are the ones SamplingCycle1 and SamplingCycle2
                // turn into text.
                return this.HLGController1.DisplaySettings.SamplingCycle != this.HLGController2.DisplaySettings.SamplingCycle;
            }
        }

        /// <summary>
        /// サンプリング周期を文字列に変換して取得する
        /// </summary>
        public string SamplingCycle1
        {
            get
            {
                // GetLabel turns the enum value into its display text; each 1/2 label pair shows
                // the raw values while the matching Is…Difference property says whether they
                // differ.
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController1.DisplaySettings.SamplingCycle);
            }
        }

        /// <summary>
        /// 受光器2側のサンプリング周期を文字列に変換して取得する
        /// </summary>
        public string SamplingCycle2
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController2.DisplaySettings.SamplingCycle);
            }
        }

        /// <summary>
        /// 応答速度設定が異なる設定か
        /// </summary>
        public bool IsResponseSpeedDifference
        {
            get
            {
                // Enum comparison behind the ResponseSpeed1 and ResponseSpeed2 labels.
                return this.HLGController1.DisplaySettings.ResponseSpeed != this.HLGController2.DisplaySettings.ResponseSpeed;
            }
        }

        /// <summary>
        /// 応答速度を文字列に変換して取得する
        /// </summary>
        public string ResponseSpeed1
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController1.DisplaySettings.ResponseSpeed);
            }
        }

        /// <summary>
        /// 受光器2側の応答速度を文字列に変換して取得する
        /// </summary>
        public string ResponseSpeed2
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController2.DisplaySettings.ResponseSpeed);
            }
        }

        /// <summary>
        /// スパン設定が異なる設定か
        /// </summary>
        public bool IsSpanDifference
        {
            get
            {
                // Span is compared with EqualsHelper.ValueEquals and negated rather than with !=,
                // as are offset, high value, low value and hysteresis.
                return !EqualsHelper.ValueEquals(this.HLGController1.DisplaySettings.Span, this.HLGController2.DisplaySettings.Span);
            }
        }

        /// <summary>
        /// 補正値設定が異なる設定か
        /// </summary>
        public bool IsRevisionValueDifference
        {
            get
            {
                // OffSet is shown elsewhere but compared here through the same helper as Span.
                return !EqualsHelper.ValueEquals(this.HLGController1.DisplaySettings.OffSet, this.HLGController2.DisplaySettings.OffSet);
            }
        }

        /// <summary>
        /// ホールドモード設定が異なる設定か
        /// </summary>
        public bool IsHoldModeDifference
        {
            get
            {
                // MeasureMode drives both this flag and the hold-mode labels;
                // IsTriggerModeDifference reuses it to decide whether timing matters.
                return this.HLGController1.DisplaySettings.MeasureMode != this.HLGController2.DisplaySettings.MeasureMode;
            }
        }

        /// <summary>
        /// ホールドモードを文字列に変換して取得する
        /// </summary>
        public string HoldMode1
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController1.DisplaySettings.MeasureMode);
            }
        }

        /// <summary>
        /// 受光器2側のホールドモードを文字列に変換して取得する
        /// </summary>
        public string HoldMode2
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController2.DisplaySettings.MeasureMode);
            }
        }

        /// <summary>
        /// ホールドタイミング設定が異なる設定か
        /// </summary>
        public bool IsTriggerModeDifference
        {
            get
            {
                // Timing only matters when a device is in Normal measure mode, so both modes are
                // classified first.
                bool flg1 = this.HLGController1.DisplaySettings.MeasureMode == MeasuredModes.Normal;
                bool flg2 = this.HLGController2.DisplaySettings.MeasureMode == MeasuredModes.Normal;
                if (flg1 != flg2)
                {
                    // One device Normal and the other not counts as a difference regardless of
                    // timing.
                    return true;
                }

                if (!flg1)
                {
                    // Neither is Normal, so the timing modes are not compared and no difference is
                    // reported even if they differ.
                    return false;
                }

                // Both are Normal, so only the timing modes decide.
                return this.HLGController1.DisplaySettings.TimingMode != this.HLGController2.DisplaySettings.TimingMode;
            }
        }

        /// <summary>
        /// ホールドタイミングを文字列に変換して取得する
        /// </summary>
        public string TriggerMode1
        {
            get
            {
                // The label is shown even when IsTriggerModeDifference ignores the timing mode.
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController1.DisplaySettings.TimingMode);
            }
        }

        /// <summary>
        /// 受光器2側のホールドタイミングを文字列に変換して取得する
        /// </summary>
        public string TriggerMode2
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController2.DisplaySettings.TimingMode);
            }
        }

        /// <summary>
        /// 高比較値設定が異なる設定か
        /// </summary>
        public bool IsHighValueDifference
        {
            get
            {
                return !EqualsHelper.ValueEquals(this.HLGController1.DisplaySettings.HighValue, this.HLGController2.DisplaySettings.HighValue);
            }
        }

        /// <summary>
        /// 低比較値設定が異なる設定か
        /// </summary>
        public bool IsLowValueDifference
        {
            get
            {
                return !EqualsHelper.ValueEquals(this.HLGController1.DisplaySettings.LowValue, this.HLGController2.DisplaySettings.LowValue);
            }
        }

        /// <summary>
        /// ヒステリシス設定が異なる設定か
        /// </summary>
        public bool IsHysteresisDifference
        {
            get
            {
                // Hysteresis uses the same helper comparison as Span.
                return !EqualsHelper.ValueEquals(this.HLGController1.DisplaySettings.Hysteresis, this.HLGController2.DisplaySettings.Hysteresis);
            }
        }

        /// <summary>
        /// ディレイ種別設定が異なる設定か
        /// </summary>
        public bool IsDelayTimerTypeDifference
        {
            get
            {
                // Compares delay types directly, while IsDelayTimeDifference groups types before
                // comparing times.
                return this.HLGController1.DisplaySettings.DelayTimerType != this.HLGController2.DisplaySettings.DelayTimerType;
            }
        }

        /// <summary>
        /// ディレイ種別を文字列に変換して取得する
        /// </summary>
        public string DelayTimerType1
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController1.DisplaySettings.DelayTimerType);
            }
        }

        /// <summary>
        /// 受光器2側のディレイ種別を文字列に変換して取得する
        /// </summary>
        public string DelayTimerType2
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController2.DisplaySettings.DelayTimerType);
            }
        }

        /// <summary>
        /// ディレイ時間設定が異なる設定か判定する
        /// </summary>
        public bool IsDelayTimeDifference
        {
            get
            {
                // A delay type whose underlying byte is 0, or Hold, marks a device whose delay
                // time is not compared; example: device 1 Hold and device 2 with byte value 0 are
                // both flagged, so the result is false even if their DelayTime values differ.
                bool flg1 = ((byte)this.HLGController1.DisplaySettings.DelayTimerType == 0)
                            || (this.HLGController1.DisplaySettings.DelayTimerType == HLG2DelayTimerTypes.Hold);
                bool flg2 = ((byte)this.HLGController2.DisplaySettings.DelayTimerType == 0)
                            || (this.HLGController2.DisplaySettings.DelayTimerType == HLG2DelayTimerTypes.Hold);
                if (flg1 != flg2)
                {
                    // Exactly one device flagged: reported as different without looking at
                    // DelayTime.
                    return true;
                }

                if (flg1)
                {
                    return false;
                }

                // Neither flagged: the delay times themselves decide.
                return this.HLGController1.DisplaySettings.DelayTime != this.HLGController2.DisplaySettings.DelayTime;
            }
        }

        /// <summary>
        /// アラーム遅延回数設定が異なる設定か
        /// </summary>
        public bool IsAlarmDelayCountDifference
        {
            get
            {
                // Any inequality counts, including 0 against a nonzero value.
                return this.HLGController1.DisplaySettings.AlarmDelayCount != this.HLGController2.DisplaySettings.AlarmDelayCount;
            }
        }

        /// <summary>
        /// アラーム デジタル出力種別設定が異なる設定か
        /// </summary>
        public bool IsAlarmDigitalOutputTypeDifference
        {
            get
            {
                // If both devices have an alarm delay count of 0, the output type is irrelevant
                // and never differs here.
                bool delayCountZero = (this.HLGController1.DisplaySettings.AlarmDelayCount == 0)
                                    && (this.HLGController2.DisplaySettings.AlarmDelayCount == 0);
                // If only one count is zero, for example 0 and 3, the output types are still
                // compared.
                if (delayCountZero)
                {
                    return false;
                }

                return this.HLGController1.DisplaySettings.AlarmDigitalOutputType != this.HLGController2.DisplaySettings.AlarmDigitalOutputType;
            }
        }

        /// <summary>
        /// アラーム デジタル出力種別を文字列に変換して取得する
        /// </summary>
        public string AlarmDigitalOutputType1
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController1.DisplaySettings.AlarmDigitalOutputType);
            }
        }

        /// <summary>
        /// 受光器2側のアラーム デジタル出力種別を文字列に変換して取得する
        /// </summary>
        public string AlarmDigitalOutputType2
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController2.DisplaySettings.AlarmDigitalOutputType);
            }
        }

        /// <summary>
        /// パネル表示設定が異なる設定か
        /// </summary>
        public bool IsPanelDisplayDifference
        {
            get
            {
                // Enum comparison behind the PanelDisplay1 and PanelDisplay2 labels.
                return this.HLGController1.DisplaySettings.PanelDisplay != this.HLGController2.DisplaySettings.PanelDisplay;
            }
        }

        /// <summary>
        /// エコモード時の設定が異なる設定か
        /// </summary>
        public bool IsEcoModeDifference
        {
            get
            {
                // Boolean settings such as eco mode, reverse and key lock are compared directly
                // and have no label pair in this class.
                return this.HLGController1.DisplaySettings.IsEcoMode != this.HLGController2.DisplaySettings.IsEcoMode;
            }
        }

        /// <summary>
        /// 反転設定が異なる設定か
        /// </summary>
        public bool IsReverseDifference
        {
            get
            {
                return this.HLGController1.DisplaySettings.IsReverse != this.HLGController2.DisplaySettings.IsReverse;
            }
        }

        /// <summary>
        /// キーロックが異なる設定か
        /// </summary>
        public bool IsKeyLockDifference
        {
            get
            {
                return this.HLGController1.DisplaySettings.IsKeyLock != this.HLGController2.DisplaySettings.IsKeyLock;
            }
        }

        /// <summary>
        /// パネル表示を文字列に変換して取得する
        /// </summary>
        public string PanelDisplay1
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController1.DisplaySettings.PanelDisplay);
            }
        }

        /// <summary>
        /// 受光器2側のパネル表示を文字列に変換して取得する
        /// </summary>
        public string PanelDisplay2
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController2.DisplaySettings.PanelDisplay);
            }
        }
        #endregion

        #region 設定2

        /// <summary>
        /// 受光器2側のシリアルNoのテキスト情報
        /// </summary>
        public string SerialNo2
        {
            get
            {
                // Same format resource as SerialNo1, applied to the second device.
                return string.Format(Resources.HLGSettingVerificationSerialNo, this.HLGController2.SerialNo);
            }
        }

        /// <summary>
        /// 言語設定を文字列に変換して取得する
        /// </summary>
        public string LanguageSetting1
        {
            get
            {
                // These language labels are the values IsLanguageDifference compares.
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController1.DisplaySettings.LanguageSetting);
            }
        }

        /// <summary>
        /// 受光器2側の言語設定を文字列に変換して取得する
        /// </summary>
        public string LanguageSetting2
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController2.DisplaySettings.LanguageSetting);
            }
        }

        /// <summary>
        /// 言語設定が異なる設定か
        /// </summary>
        public bool IsLanguageDifference
        {
            get
            {
                // Unlike the other flags, this compares label strings, so two enum values sharing
                // the same display text count as equal.
                return this.LanguageSetting1 != this.LanguageSetting2;
            }
        }

        /// <summary>
        /// バンク設定を文字列に変換して取得する
        /// </summary>
        public string BankSetting1
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController1.DisplaySettings.BankSetting);
            }
        }

        /// <summary>
        /// 受光器2側のバンク設定を文字列に変換して取得する
        /// </summary>
        public string BankSetting2
        {
            get
            {
                return EnumDisplayNameBaseAttribute.GetLabel(this.HLGController2.DisplaySettings.BankSetting);
            }
        }

        /// <summary>
        /// バンク設定が異なる設定か
        /// </summary>
        public bool IsBankSettingDifference
        {
            get
            {
                // Bank compares the enum values directly, not the labels.
                return this.HLGController1.DisplaySettings.BankSetting != this.HLGController2.DisplaySettings.BankSetting;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Both devices are stored unchecked; a null or non-HLG device only fails when a property
        /// is first read.
        /// </summary>
        public SettingVerificationDialogVm(ConetDevice device1, ConetDevice device2)
        {
            this.device1 = device1;
            this.device2 = device2;

            // Close has no can-execute check and simply delegates to the host.
            this.CloseCommand = new DelegateCommand(this.ExecuteCloseCommand);
        }

        #region Commandプロパティ
        /// <summary>
        /// 閉じるボタン押下コマンドバインド先
        /// </summary>
        public DelegateCommand CloseCommand { get; private set; }

        #region コマンド移譲プロパティ
        /// <summary>
        /// ダイアログ閉処理の実装を格納するプロパティ
        /// </summary>
        public Action CloseDialogWindow { get; set; }
        #endregion

        #endregion

        #region ダイアログ表示移譲要求プロパティ
        /// <summary>
        /// EventDialog表示移譲要求プロパティ
        /// </summary>
        public Func<string, MessageDialog.MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// WarningDialog表示移譲要求プロパティ
        /// </summary>
        public Func<string, MessageDialog.MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }
        #endregion

        #region スプラッシュ画面表示・終了移譲要求プロパティ
        /// <summary>
        /// SplashWindow表示要求プロパティ
        /// 表示するMessageとTaskの非同期処理の本体をデリゲート渡し
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// SplashWindow終了移譲プロパティ
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// SplashWindow表示中処理終了待ちのための
        /// Task<>返却メソッドのデリゲート
        /// </summary>
        public Func<Task> WaitSplash { get; set; }
        #endregion

        #region ダイアログ登録要求プロパティ
        /// <summary>
        /// ダイアログの表示の登録
        /// MainWindowVM.ShowPopUpで、CurrentDialogへ登録
        /// ダイアログを閉じる際はCommanderから、
        /// MainWindowVM.HidePopUpを呼んで開放するようにすること
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }
        #endregion

        #region ダイアログイベントハンドラ
        /// <summary>
        /// ダイアログが表示された際の動作
        /// </summary>
        public void EnterDialog()
        {
        }

        /// <summary>
        /// ダイアログが閉じられる際の動作
        /// </summary>
        public void ExitDialog()
        {
        }

        /// <summary>
        /// 選択デバイスが変更された際の動作
        /// </summary>
        public void SelectedDeviceChanged()
        {
        }
        #endregion

        /// <summary>
        /// 閉じるボタン押下コマンド終端ハンドラ
        /// </summary>
        private void ExecuteCloseCommand()
        {
            // CloseDialogWindow must have been assigned by the host; invoking it while null throws
            // NullReferenceException.
            this.CloseDialogWindow();
        }
    }
}
