/*
 * Sends edited settings, the label, network configuration, zero-set and two-point tuning actions
 * to the controller. Each item is built as its own command object and passed to SendCommand, and
 * the first failed send is logged and ends the method. Settings serves as a cache of what the
 * device holds and DisplaySettings as the edited values, so writes go out only for fields where
 * the two differ, and the cache is updated after each successful send. Several write paths end
 * with a ComSave command, and nothing is saved when an earlier step fails. Two-point tuning runs
 * as TwoTuningFirst, then TwoTuningSecond or TwoTuningCancel, and each checks the device's tuning
 * status before acting.
 */
using CommonUI.UserControls.DeviceTree;
using Solriro.Models;
using BelriNor.Drivers.HLG;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model.Managers;
using System;
using System.Diagnostics;
using System.Threading;
using AldaTia.Utilities.Helpers;
using AldaTia.Logs;
using System.Text;

namespace BelriNor.Model
{
    /// <summary>
    /// HL-Gコントローラ
    /// </summary>
    public partial class HLGController : ConetDevice, IDeviceTreeItem, IMonitor, IMaintenance, ISetting, IDisposable
    {
        /// <summary>
        /// バンクの書き込み設定
        /// </summary>
        /// <param name="isBankWrite">バンク設定中か</param>
        /// <returns></returns>
        public bool WriteSettings(bool isBankWrite)
        {
            // writeSettings is read for every comparison below, while this.Settings is updated
            // field by field after each successful send. A failure part way therefore leaves the
            // earlier fields cached as written and the later ones still differing, so a repeat
            // call with the same edits sends only what remains.
            var writeSettings = this.DisplaySettings;

            // バンクの書き込み設定
            if (this.DisplaySettings.BankSetting != this.Settings.BankSetting)
            {
                // The bank selection is sent before any other setting, and only when it differs
                // from the cached value.
                ComBankSetting comBankSet = new ComBankSetting(this.DisplaySettings.BankSetting);

                if (!this.SendCommand(comBankSet))
                {
                    this.LogPrint(LogLevels.Error, "バンクの書き込み設定の書き込みに失敗しました");
                    return false;
                }

                // The bank is cached only after a successful send, so a failed bank write returns
                // false without touching any other setting or sending ComSave.
                this.Settings.BankSetting = writeSettings.BankSetting;
            }

            // スパン含む共通設定値
            if (!isBankWrite || writeSettings.BankSetting == HLG2BankSetting.SaveThresholdSense || writeSettings.BankSetting == HLG2BankSetting.Teaching)
            {
                // スパン
                if (!writeSettings.Span.ValueEquals(this.Settings.Span))
                {
                    // This group runs when the call is not a bank write, or when the bank is
                    // SaveThresholdSense or Teaching. The span is sent as an integer scaled by
                    // 10000, so 1.2345 becomes 12345. Convert.ToInt32 rounds to the nearest
                    // integer with ties to even, and it throws OverflowException if the scaled
                    // value leaves the int range.
                    ComSpan comSpan = new ComSpan(Convert.ToInt32(writeSettings.Span * 10000));

                    if (!this.SendCommand(comSpan))
                    {
                        this.LogPrint(LogLevels.Error, "スパンの書き込みに失敗しました");
                        return false;
                    }

                    this.Settings.Span = writeSettings.Span;
                }

                // スパン調整パラメータ
                if (writeSettings.SpanAdjustmentType != this.Settings.SpanAdjustmentType ||
                    writeSettings.SpanAdjustmentAngle != this.Settings.SpanAdjustmentAngle ||
                    writeSettings.SpanAdjustmentHorizontal != this.Settings.SpanAdjustmentHorizontal ||
                    writeSettings.SpanAdjustmentVertical != this.Settings.SpanAdjustmentVertical ||
                    writeSettings.SpanAdjustmentHypotenuse != this.Settings.SpanAdjustmentHypotenuse)
                {
                    // All five adjustment values travel in one command, so a change to any single
                    // one resends the whole set, and all five cached values are updated together
                    // after it succeeds.
                    ComSpanAdjustmentParameters comSpanAdjust = new ComSpanAdjustmentParameters(
                        writeSettings.SpanAdjustmentType,
                        writeSettings.SpanAdjustmentAngle,
                        writeSettings.SpanAdjustmentHorizontal,
                        writeSettings.SpanAdjustmentVertical,
                        writeSettings.SpanAdjustmentHypotenuse);

                    if (!this.SendCommand(comSpanAdjust))
                    {
                        this.LogPrint(LogLevels.Error, "スパン調整パラメータの書き込みに失敗しました");
                        return false;
                    }

                    this.Settings.SpanAdjustmentType = writeSettings.SpanAdjustmentType;
                    this.Settings.SpanAdjustmentAngle = writeSettings.SpanAdjustmentAngle;
                    this.Settings.SpanAdjustmentHorizontal = writeSettings.SpanAdjustmentHorizontal;
                    this.Settings.SpanAdjustmentVertical = writeSettings.SpanAdjustmentVertical;
                    this.Settings.SpanAdjustmentHypotenuse = writeSettings.SpanAdjustmentHypotenuse;
                }

                // オフセット
                if (!writeSettings.OffSet.ValueEquals(this.Settings.OffSet))
                {
                    // The offset goes through ConvertToRangeInt before sending, the same
                    // conversion used for the thresholds and the teaching tolerance.
                    ComOffSetValue comOffset = new ComOffSetValue(ConvertToRangeInt(writeSettings.OffSet));

                    if (!this.SendCommand(comOffset))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込み時にオフセット・目標値設定のオフセット設定に失敗しました");
                        return false;
                    }

                    this.Settings.OffSet = writeSettings.OffSet;
                }

                // 計測モード
                if (writeSettings.MeasureMode != this.Settings.MeasureMode)
                {
                    // The measure mode written here is also what TwoTuningFirst reads back, and
                    // tuning will not start unless the device reports MeasuredModes.Normal.
                    ComMeasuredModes comMeasuredModes = new ComMeasuredModes(writeSettings.MeasureMode);

                    if (!this.SendCommand(comMeasuredModes))
                    {
                        this.LogPrint(LogLevels.Error, "ホールドの書き込みに失敗しました");
                        return false;
                    }

                    this.Settings.MeasureMode = writeSettings.MeasureMode;
                }

                // タイミングモード
                if (writeSettings.TimingMode != this.Settings.TimingMode)
                {
                    // If this send fails, the fields written earlier in this group stay cached and
                    // the final save is skipped.
                    ComTimingMode comTimingMode = new ComTimingMode(writeSettings.TimingMode);

                    if (!this.SendCommand(comTimingMode))
                    {
                        this.LogPrint(LogLevels.Error, "トリガモードの書き込みに失敗しました");
                        return false;
                    }

                    this.Settings.TimingMode = writeSettings.TimingMode;
                }
            }

            // しきい値
            if ((!writeSettings.HighValue.ValueEquals(this.Settings.HighValue)) ||
                (!writeSettings.LowValue.ValueEquals(this.Settings.LowValue)) ||
                (!writeSettings.Hysteresis.ValueEquals(this.Settings.Hysteresis)))
            {
                // Thresholds are written on every call, whether or not it is a bank write. High,
                // low and hysteresis share one command, so all three are converted and sent even
                // when only one of them differs.
                int highValue = ConvertToRangeInt(writeSettings.HighValue);
                int lowValue = ConvertToRangeInt(writeSettings.LowValue);
                int hysteresis = ConvertToRangeInt(writeSettings.Hysteresis);

                ComThreshold comThreshold = new ComThreshold(highValue, lowValue, hysteresis);

                if (!this.SendCommand(comThreshold))
                {
                    this.LogPrint(LogLevels.Error, "設定書き込み時にしきい値の設定に失敗しました");
                    return false;
                }

                // The three cached values are updated together, and only after the combined
                // command succeeds.
                this.Settings.HighValue = writeSettings.HighValue;
                this.Settings.LowValue = writeSettings.LowValue;
                this.Settings.Hysteresis = writeSettings.Hysteresis;
            }

            // 共通設定値 バンク設定でない、あるいはTeachingModeの時
            if (!isBankWrite || HLG2BankSetting.Teaching == writeSettings.BankSetting)
            {
                // ティーチングモード
                if (writeSettings.TeachingMode != this.Settings.TeachingMode)
                {
                    // This group runs only when the call is not a bank write or the bank being
                    // written is Teaching. For SaveThresholdSense the method writes the span group
                    // and thresholds and then goes straight to the save.
                    ComTeaching comTeaching = new ComTeaching(writeSettings.TeachingMode);

                    if (!this.SendCommand(comTeaching))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込み時にティーチングモード設定に失敗しました");
                        return false;
                    }

                    this.Settings.TeachingMode = writeSettings.TeachingMode;
                }

                // 1点ティーチング(公差)
                if (!writeSettings.TeachingTolerance.ValueEquals(this.Settings.TeachingTolerance))
                {
                    // Like the other numeric settings, the tolerance is compared with ValueEquals
                    // rather than != and converted with ConvertToRangeInt.
                    int teachingTolerance = ConvertToRangeInt(writeSettings.TeachingTolerance);

                    ComTeachingTolerance comTolerance = new ComTeachingTolerance(teachingTolerance);

                    if (!this.SendCommand(comTolerance))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込み時に1点ティーチング(公差)設定に失敗しました");
                        return false;
                    }

                    this.Settings.TeachingTolerance = writeSettings.TeachingTolerance;
                }

                // タイマ選択
                if (writeSettings.DelayTimerType != this.Settings.DelayTimerType)
                {
                    // The timer type is written before the time so that the check which follows
                    // sees the type just cached.
                    ComDelayTimerType comDelayTimerType = new ComDelayTimerType(writeSettings.DelayTimerType);

                    if (!this.SendCommand(comDelayTimerType))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込み時にタイマ選択設定に失敗しました");
                        return false;
                    }

                    this.Settings.DelayTimerType = writeSettings.DelayTimerType;
                }

                // タイマ、タイマ選択がOFFもしくはHoldでない時書く:タイマ
                if (this.Settings.DelayTimerType != HLG2DelayTimerTypes.Off &&
                    this.Settings.DelayTimerType != HLG2DelayTimerTypes.Hold)
                {
                    // The enclosing check reads this.Settings rather than writeSettings, so it
                    // sees the type cached a moment ago. Changing the type from Off to another
                    // value in one call therefore writes the type and then the time. With Off or
                    // Hold, the time is neither sent nor cached, so a differing DelayTime stays
                    // pending for later calls.
                    if (writeSettings.DelayTime != this.Settings.DelayTime)
                    {
                        ComDelayTime comTimer = new ComDelayTime(writeSettings.DelayTime);

                        if (!this.SendCommand(comTimer))
                        {
                            this.LogPrint(LogLevels.Error, "設定書き込み時にタイマ設定設定に失敗しました");
                            return false;
                        }

                        this.Settings.DelayTime = writeSettings.DelayTime;
                    }
                }

                // アラーム遅延回数
                if (writeSettings.AlarmDelayCount != this.Settings.AlarmDelayCount)
                {
                    // The count is cached here before the check below, which uses the cached value
                    // to decide whether the alarm output type is written.
                    ComAlarmDelayCount comAlarmDelayCount = new ComAlarmDelayCount(writeSettings.AlarmDelayCount);

                    if (!this.SendCommand(comAlarmDelayCount))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込みにアラーム遅延回数設定に失敗しました");
                        return false;
                    }

                    this.Settings.AlarmDelayCount = writeSettings.AlarmDelayCount;
                }

                // アラーム遅延回数書かれている時のみ
                if (this.Settings.AlarmDelayCount != 0)
                {
                    // アラーム時出力
                    if (writeSettings.AlarmDigitalOutputType != this.Settings.AlarmDigitalOutputType)
                    {
                        // This is reached only when the cached alarm delay count is nonzero after
                        // the step above. With a count of 0, a differing output type is neither
                        // sent nor cached.
                        ComAlarmDigitalOutputType comAlarmDigital = new ComAlarmDigitalOutputType(writeSettings.AlarmDigitalOutputType);

                        if (!this.SendCommand(comAlarmDigital))
                        {
                            this.LogPrint(LogLevels.Error, "設定書き込み時にアラーム時デジタル出力タイプ設定に失敗しました");
                            return false;
                        }

                        this.Settings.AlarmDigitalOutputType = writeSettings.AlarmDigitalOutputType;
                    }
                }

                //表示桁数
                if (writeSettings.PanelDisplay != this.Settings.PanelDisplay)
                {
                    // Display digits, eco mode, display reversal, key lock and language each
                    // follow the same compare, send and cache pattern, each with its own log
                    // message.
                    ComPanelDisplay comPanelDisplay = new ComPanelDisplay(writeSettings.PanelDisplay);

                    if (!this.SendCommand(comPanelDisplay))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込み時に表示桁数設定に失敗しました");
                        return false;
                    }

                    this.Settings.PanelDisplay = writeSettings.PanelDisplay;
                }

                // エコーモード
                if (writeSettings.IsEcoMode != this.Settings.IsEcoMode)
                {
                    ComEcoMode comEcoMode = new ComEcoMode(writeSettings.IsEcoMode);

                    if (!this.SendCommand(comEcoMode))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込み時にエコーモード設定に失敗しました");
                        return false;
                    }

                    this.Settings.IsEcoMode = writeSettings.IsEcoMode;
                }

                // 有機EL 表示反転
                if (writeSettings.IsReverse != this.Settings.IsReverse)
                {
                    ComOrganicElExtinctionInversionMode comOrganicEl = new ComOrganicElExtinctionInversionMode(writeSettings.IsReverse);

                    if (!this.SendCommand(comOrganicEl))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込み時に有機EL表示反転設定に失敗しました");
                        return false;
                    }

                    this.Settings.IsReverse = writeSettings.IsReverse;
                }

                // ロック
                if (writeSettings.IsKeyLock != this.Settings.IsKeyLock)
                {
                    ComKeyLock comKeyLock = new ComKeyLock(writeSettings.IsKeyLock);

                    if (!this.SendCommand(comKeyLock))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込み時にキーロック設定に失敗しました");
                        return false;
                    }

                    this.Settings.IsKeyLock = writeSettings.IsKeyLock;
                }

                // 言語設定
                if (writeSettings.LanguageSetting != this.Settings.LanguageSetting)
                {
                    ComLanguageSetting comLanguage = new ComLanguageSetting(writeSettings.LanguageSetting);

                    if (!this.SendCommand(comLanguage))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込み時に言語設定に失敗しました");
                        return false;
                    }

                    this.Settings.LanguageSetting = writeSettings.LanguageSetting;
                }

                //2点チューニングありへの変更ではLDパワー調整モードの設定は変更しない
                if (writeSettings.TwoTuningMode != this.Settings.TwoTuningMode)
                {
                    // 2点チューニングなし→あり
                    if (writeSettings.TwoTuningMode == true)
                    {
                        // キャンセル扱いにする
                        this.DisplaySettings.TwoTuningMode = false;
                    }
                    else
                    {
                        // Turning two-point tuning off sends power mode Auto and caches false.
                        // Turning it on sends nothing here: the displayed flag is reset to false
                        // and the cache is left unchanged, so enabling takes effect only through
                        // TwoTuningFirst, which sends the TwoTuning power mode.
                        PowerModeTypes type = PowerModeTypes.Auto;
                        ComPowerMode comPowerMode = new ComPowerMode(type);

                        if (!this.SendCommand(comPowerMode))
                        {
                            this.LogPrint(LogLevels.Error, "設定書き込み時にLDパワー調整モード設定に失敗しました");
                            return false;
                        }

                        // Only false is cached, since this branch is reached only when the edited
                        // flag is false.
                        this.Settings.TwoTuningMode = false;
                    }
                }

                // サンプリング周期
                if (writeSettings.SamplingCycle != this.Settings.SamplingCycle)
                {
                    // Like the settings before it in this group, the sampling cycle is skipped for
                    // bank writes other than Teaching.
                    ComSamplingCycle comSamplingCycle = new ComSamplingCycle(writeSettings.SamplingCycle);

                    if (!this.SendCommand(comSamplingCycle))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込み時にサンプリング周期設定に失敗しました");
                        return false;
                    }

                    this.Settings.SamplingCycle = writeSettings.SamplingCycle;
                }

                // 平均回数
                if (writeSettings.ResponseSpeed != this.Settings.ResponseSpeed)
                {
                    // The ResponseSpeed value is carried by the averaging-count command.
                    ComAverageTimes comAverageTimes = new ComAverageTimes(writeSettings.ResponseSpeed);

                    if (!this.SendCommand(comAverageTimes))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込み時に平均回数設定に失敗しました");
                        return false;
                    }

                    this.Settings.ResponseSpeed = writeSettings.ResponseSpeed;
                }

                // 測定値反転
                if (writeSettings.MeasuredValueReversal != this.Settings.MeasuredValueReversal)
                {
                    ComMeasuredValueReversal comMeasureValueReversal = new ComMeasuredValueReversal(writeSettings.MeasuredValueReversal);

                    if (!this.SendCommand(comMeasureValueReversal))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込み時に測定値反転設定に失敗しました");
                        return false;
                    }

                    this.Settings.MeasuredValueReversal = writeSettings.MeasuredValueReversal;
                }
            }

            // 保存
            ComSave comSave = new ComSave();

            // ComSave is sent even when no field differed, so every successful call ends with a
            // save command. Any earlier failure returns before reaching it.
            if (!this.SendCommand(comSave))
            {
                this.LogPrint(LogLevels.Error, "設定の保存に失敗しました");
                return false;
            }

            return true;
        }

        /// <summary>
        /// RAMメモリを初期化する
        /// </summary>
        /// <returns>処理の成否</returns>
        public bool Initialize()
        {
            // RAMメモリの初期化
            ComResetSetting comReset = new ComResetSetting(InitParameter.InitAll);

            // InitAll is passed to the same reset command that InitializeBank sends with a
            // caller-chosen pattern.
            if (!this.SendCommand(comReset))
            {
                this.LogPrint(LogLevels.Error, "RAMメモリ初期化に失敗しました");
                return false;
            }

            // After the reset is accepted, the calling thread blocks for
            // initializeCommandStandBySpan. No ComSave follows, and the Settings cache is not
            // changed here.
            Thread.Sleep(this.initializeCommandStandBySpan);

            return true;
        }

        /// <summary>
        /// バンクを初期化する。パターン2は使用しない
        /// </summary>
        /// <returns>処理の成否</returns>
        public bool InitializeBank(InitParameter pattern)
        {
            // バンクの初期化
            ComResetSetting comReset = new ComResetSetting(pattern);

            // Unlike Initialize, no wait follows this reset, so a caller that sends further
            // commands straight away gets no standby pause.
            if (!this.SendCommand(comReset))
            {
                this.LogPrint(LogLevels.Error, $"バンク{pattern}の初期化に失敗しました");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 本体通信設定をリスタートする
        /// </summary>
        /// <returns>処理の成否</returns>
        public bool Restart()
        {
            // Only the Ethernet configuration reset is sent, and no save command follows.
            ComEthernetConfigReset comReset = new ComEthernetConfigReset();

            if (!this.SendCommand(comReset))
            {
                this.LogPrint(LogLevels.Error, "通信設定のリセットに失敗しました");
                return false;
            }

            return true;
        }

        /// <summary>
        /// ラベルを書き込む
        /// </summary>
        /// <param name="label">ラベル</param>
        /// <returns></returns>
        public bool WriteLabel(string label)
        {
            // The command is built first because its LabelByteSize gives the limit checked below.
            ComLabel comLabel = new ComLabel(label);
            
            // サイズチェック
            byte[] strBytes = Encoding.UTF8.GetBytes(label);
            // The limit counts UTF-8 bytes, not characters, so a Japanese label of 10 characters
            // at 3 bytes each counts as 30. An oversized label is rejected before anything is sent
            // or stored locally.
            if (strBytes.Length > comLabel.LabelByteSize)
            {
                this.LogPrint(LogLevels.Error, $"ラベル書込みで最大サイズを超過した");
                return false;
            }

            // 本体に書き込み
            if (this.IsOnline)
            {
                // When offline, the label is only stored locally and the method still returns
                // true. When online it is written and then saved, and a failure in either step
                // leaves the local Label unchanged.
                if (!this.SendCommand(comLabel))
                {
                    this.LogPrint(LogLevels.Error, "ラベルの書き込みで失敗しました");
                    return false;
                }

                // 保存
                ComSave comSave = new ComSave();

                if (!this.SendCommand(comSave))
                {
                    this.LogPrint(LogLevels.Error, "ラベルの保存に失敗しました");
                    return false;
                }
            }

            // Label changes locally only after the device steps succeed or are skipped while
            // offline, and the change notification lets bound views refresh.
            this.Label = label;
            base.OnPropertyChanged(() => this.Label);
            return true;
        }

        /// <summary>
        /// Ethernet設定を書き込む
        /// </summary>
        /// <param name="modbusPortNo">ポート番号:Modbus TCP</param>
        /// <param name="toolPortNo">ポート番号:Tool(通信モード1、2)</param>
        /// <param name="ipAddress">IPアドレス</param>
        /// <param name="subnetMask">サブネットマスク</param>
        /// <param name="defaultGateway">デフォルトローゲートウェイ</param>
        /// <returns>処理の成否</returns>
        public bool WriteEthernetConfig(ushort modbusPortNo, ushort toolPortNo, string ipAddress, string subnetMask, string defaultGateway)
        {
            // The command carries both ports and the three address strings. The values stored
            // locally below are read back from the command object, not taken from the arguments.
            ComEthernetConfig comEthernetConfig = new ComEthernetConfig(modbusPortNo, toolPortNo, ipAddress, subnetMask, defaultGateway);

            // 本体Offlineなら保存もしない
            if (!this.SendCommand(comEthernetConfig))
            {
                this.LogPrint(LogLevels.Error, "Ethernet設定の書き込みに失敗しました");
                return false;
            }
            // The first IPv4 entry is updated as soon as the config write succeeds and before the
            // save, so a failed ComSave still leaves the new values in the local connection info.
            // Port2 takes the tool port and Port1 the Modbus port.
            this.DeviceInfo.ConnectionInfo.IPv4[0].IpAddress = comEthernetConfig.IpAddress;
            this.DeviceInfo.ConnectionInfo.IPv4[0].Subnet = comEthernetConfig.SubnetMask;
            this.DeviceInfo.ConnectionInfo.IPv4[0].Gateway = comEthernetConfig.DefaultGateway;
            this.DeviceInfo.ConnectionInfo.IPv4[0].Port2.Number = comEthernetConfig.ToolPortNo;
            this.DeviceInfo.ConnectionInfo.IPv4[0].Port1.Number = comEthernetConfig.ModbusPortNo;

            // 保存
            ComSave comSave = new ComSave();

            if (!this.SendCommand(comSave))
            {
                this.LogPrint(LogLevels.Error, "Ethernet設定の保存に失敗しました");
                return false;
            }

            return true;
        }

        /// <summary>
        /// ゼロセットの状態を設定する
        /// </summary>
        /// <returns>処理の成否</returns>
        /// <remarks>
        /// 本体へ「ゼロセットON」送信後一定時間待ち、設定されているか確認する
        /// 設定されていた場合、設定に「ゼロセット補正値」と「ゼロセットon/off」を書き、書き込みを行う
        /// 設定されていなかったら、処理を失敗する
        /// </remarks>
        public bool ZeroSetSetting()
        {
            // ゼロセットON
            ComZeroSet comZeroSet = new ComZeroSet(true);

            // Zero-set ON is sent first, and the wait below gives the device time to apply it
            // before it is read back.
            if (!this.SendCommand(comZeroSet))
            {
                this.LogPrint(LogLevels.Error, "ゼロセットの設定に失敗しました");
                return false;
            }

            // Blocks the calling thread for zeroSetSettingDelayMSec.
            Thread.Sleep(this.zeroSetSettingDelayMSec);

            // ゼロセットＯＮの設定が本体に設定されているか取得
            ComZeroSet comZeroSetCheck = new ComZeroSet();
            // The parameterless ComZeroSet reads the device's current zero-set state.
            if (!this.SendCommand(comZeroSetCheck))
            {
                this.LogPrint(LogLevels.Error, "ゼロセットの設定の取得に失敗しました");
                return false;
            }

            // If the device still reports zero-set off after the wait, the method fails and
            // nothing is saved.
            if (!comZeroSetCheck.IsZeroSetOn)
            {
                this.LogPrint(LogLevels.Error, "ゼロセットの設定ON後に本体のゼロセット設定がOFFのままになっている。");
                return false;
            }

            // ゼロセット補正値
            ComZeroSetValue comValue = new ComZeroSetValue();

            // The correction value is read from the device before saving and is converted with
            // ConvertToRangeDouble when it is stored.
            if (!this.SendCommand(comValue))
            {
                this.LogPrint(LogLevels.Error, "ゼロセット補正値の取得に失敗しました");
                return false;
            }

            // 本体に保存
            ComSave comSave = new ComSave();

            if (!this.SendCommand(comSave))
            {
                this.LogPrint(LogLevels.Error, "ゼロセットONの保存に失敗しました");
                return false;
            }

            // Settings and DisplaySettings are updated only after the save succeeds, so both hold
            // the same value and flag. IsZeroSetOn is true here, because the check above returns
            // otherwise.
            this.Settings.ZeroSet = ConvertToRangeDouble(comValue.ZeroSetValue);
            this.Settings.IsZeroSetOn = comZeroSetCheck.IsZeroSetOn;

            this.DisplaySettings.ZeroSet = this.Settings.ZeroSet;
            this.DisplaySettings.IsZeroSetOn = this.Settings.IsZeroSetOn;

            return true;
        }

        /// <summary>
        /// ゼロセットの状態を解除する
        /// </summary>
        /// <returns>処理の成否</returns>
        public bool ZeroSetOff()
        {
            // Unlike ZeroSetSetting, turning zero-set off is not read back from the device. The
            // method waits the same delay, saves, and then resets the local values.
            ComZeroSet comZeroSet = new ComZeroSet(false);

            if (!this.SendCommand(comZeroSet))
            {
                this.LogPrint(LogLevels.Error, "ゼロセットの解除に失敗しました");
                return false;
            }

            Thread.Sleep(this.zeroSetSettingDelayMSec);

            ComSave comSave = new ComSave();

            if (!this.SendCommand(comSave))
            {
                this.LogPrint(LogLevels.Error, "ゼロセットOFFの保存に失敗しました");
                return false;
            }

            // Both caches are set directly to 0 and false rather than from a device read.
            this.Settings.ZeroSet = 0;
            this.Settings.IsZeroSetOn = false;

            this.DisplaySettings.ZeroSet = this.Settings.ZeroSet;
            this.DisplaySettings.IsZeroSetOn = this.Settings.IsZeroSetOn;
            
            return true;
        }

        /// <summary>
        /// 型式情報を読み込む
        /// </summary>
        /// <param name="isSuccess">処理の成否</param>
        /// <param name="seriesInfo">出力：シリーズ別情報</param>
        /// <returns>出力：型式情報</returns>
        /// <remarks>見守り用の読み込みに相当</remarks>
        public int ReadProductCode(out bool isSuccess, out int seriesInfo)
        {
            // Both read methods lock this.comm and call it directly instead of going through
            // this.SendCommand, so this query cannot overlap with other code that locks the same
            // object.
            ComProductNumber comProductNum = new ComProductNumber();

            lock (this.comm)
            {
                //見守り通信
                if (!this.comm.SendCommand(comProductNum))
                {
                    this.LogPrint(LogLevels.Error,"型式情報の読み込みに失敗しました");
                    // On failure the method still passes back whatever SeriesInfo the command
                    // object holds and returns 0 with isSuccess false, so callers should check
                    // isSuccess rather than the returned code.
                    seriesInfo = comProductNum.SeriesInfo;
                    isSuccess = false;
                    return 0;
                }

                isSuccess = true;
                seriesInfo = comProductNum.SeriesInfo;
                return comProductNum.ProductCode;
            }
        }

        /// <summary>
        /// メンテナンス情報を読み込む
        /// </summary>
        /// <returns>処理の成否</returns>
        public bool ReadMaintenanceInfo()
        {
            return true;
        }

        /// <summary>
        /// シリアル番号を読み込む
        /// </summary>
        /// <param name="isSuccess">処理の成否</param>
        /// <returns>シリアル番号</returns>
        public byte[] ReadSerialNumber(out bool isSuccess)
        {
            ComSerialNumber comSerialNumber = new ComSerialNumber();

            lock (this.comm)
            {
                // Uses the same locking pattern as ReadProductCode.
                if (!this.comm.SendCommand(comSerialNumber))
                {
                    this.LogPrint(LogLevels.Error,"シリアル番号の読み込みに失敗しました");
                    isSuccess = false;
                    // A failed read returns an empty array, not null, together with isSuccess
                    // false.
                    return new byte[0];
                }

                isSuccess = true;
                return comSerialNumber.SerialNumber;
            }
        }

        /// <summary>
        /// PollingManagerが停止するのを待つ(Polling停止待ち)
        /// </summary>
        /// <param name="delayMSec">待機時間(ms)初期値：50 ms</param>
        /// <param name="timeoutMSec">タイムアウト時間(ms) 初期値：60,000 ms(1分)</param>
        /// <returns></returns>
        public bool WaitUntilStopPollingManager(int delayMSec = 50, int timeoutMSec = 60000)
        {
            // Polls the PollingManager singleton until it reports that it is no longer running.
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // If polling is not running on entry, the method returns true at once without changing
            // IsEnabled.
            while (PollingManager.Instance.IsRunning)
            {
                // IsEnabled is set to false on every pass of the loop, not just once.
                PollingManager.Instance.IsEnabled = false;

                // タイムアウト処理
                if (sw.ElapsedMilliseconds > timeoutMSec)
                {
                    // The timeout is checked before each sleep, so the total wait can exceed
                    // timeoutMSec by up to one delayMSec. With the defaults of 50 and 60000 that
                    // is about 1200 passes. IsEnabled stays false after a timeout.
                    this.LogPrint(LogLevels.Warn, $"Polling停止待ち タイムアウト発生");
                    return false;
                }

                Thread.Sleep(delayMSec);
            }

            return true;
        }

        /// <summary>
        /// 2点チューニングの実行状態を読み込む
        /// </summary>
        /// <param name="status">チューニング実行状態</param>
        /// <returns>取得結果 true:成功 false:失敗</returns>
        public bool ReadTwoTuningStatus(ref TwoTuningStatus status)
        {
            ComTwoTuningStatus comTwoTuningStatus = new ComTwoTuningStatus();
            if (!this.SendCommand(comTwoTuningStatus))
            {
                this.LogPrint(LogLevels.Error, $"2点チューニング実行状態の読み込みに失敗しました");
                return false;
            }

            // status is assigned only on success. On failure it keeps the value the caller passed
            // in.
            status = comTwoTuningStatus.Status;
            return true;
        }

        /// <summary>
        /// 2点チューニング(1点目)を実行する
        /// </summary>
        /// <returns>実行結果</returns>
        public TwoTuningResult TwoTuningFirst()
        {
            // status starts as TuneFailed but is overwritten by the read below before it is used.
            TwoTuningResult result = TwoTuningResult.None;
            TwoTuningStatus status = TwoTuningStatus.TuneFailed;

            // 計測モード確認 
            ComMeasuredModes comMeasureMode = new ComMeasuredModes();
            // The parameterless ComMeasuredModes reads the current measure mode from the device.
            if (!this.SendCommand(comMeasureMode))
            {
                this.LogPrint(LogLevels.Error, $"ホールドの取得に失敗しました");
                return TwoTuningResult.OtherFailed;
            }

            // Any mode other than Normal returns Failed, which is distinct from the OtherFailed
            // used for communication and state errors, and nothing is sent.
            if (comMeasureMode.MeasureMode != MeasuredModes.Normal)
            {
                return TwoTuningResult.Failed;
            }

            // 事前の実行状態を取得
            if (!ReadTwoTuningStatus(ref status)) return TwoTuningResult.OtherFailed;

            // Waiting, SecondTuneSucceed and TuneFailed start a fresh run by switching the power
            // mode to TwoTuning. FirstTuning skips that step and resends the first-point command.
            // Any other status, including SecondTuning, is rejected.
            switch (status)
            {
                case TwoTuningStatus.Waiting:
                case TwoTuningStatus.SecondTuneSucceed:
                case TwoTuningStatus.TuneFailed:
                    // LDパワー調整モードの設定 2点にする
                    PowerModeTypes type = PowerModeTypes.TwoTuning;
                    ComPowerMode comPowerMode = new ComPowerMode(type);

                    if (!this.SendCommand(comPowerMode))
                    {
                        this.LogPrint(LogLevels.Error, "設定書き込み時にLDパワー調整モード設定に失敗しました");
                        return TwoTuningResult.OtherFailed;
                    }
                    // Copies the displayed flag into the cache rather than writing true.
                    this.Settings.TwoTuningMode = this.DisplaySettings.TwoTuningMode;

                    // 2点チューニング1度目実行
                    break;

                case TwoTuningStatus.FirstTuning:
                    break;

                default:
                    this.LogPrint(LogLevels.Error, $"2点チューニング(1点目)の実行前に状態が実行不可能な状態({status})");
                    return TwoTuningResult.OtherFailed;
            }

            // Every status that leaves the switch without returning is one of these four, so this
            // block always runs at this point.
            if (status == TwoTuningStatus.Waiting ||
                status == TwoTuningStatus.SecondTuneSucceed ||
                status == TwoTuningStatus.TuneFailed ||
                status == TwoTuningStatus.FirstTuning)
            {
                // コマンド送信
                if (!ExecuteTwoTuningFirst()) return TwoTuningResult.OtherFailed;

                // 実行状況 2点目実行中になるのを待つ
                result = WaitUntilChangeStatusForTwoTuning(ref status, TwoTuningStatus.SecondTuning);
                // The wait is for the status to reach SecondTuning, and any outcome other than
                // Succeed is passed straight back to the caller.
                if (result != TwoTuningResult.Succeed) return result;
            }

            return TwoTuningResult.Succeed;
        }

        /// <summary>
        /// 2点チューニング(2点目)を実行する
        /// </summary>
        /// <returns>実行結果</returns>
        public TwoTuningResult TwoTuningSecond()
        {
            // As in TwoTuningFirst, this placeholder status is replaced by the read below.
            TwoTuningResult result = TwoTuningResult.None;
            TwoTuningStatus status = TwoTuningStatus.TuneFailed;

            // 事前の実行状態を取得
            if (!ReadTwoTuningStatus(ref status)) return TwoTuningResult.OtherFailed;

            // Only SecondTuning, the state TwoTuningFirst waits for, lets the second point run.
            if (status != TwoTuningStatus.SecondTuning)
            {
                this.LogPrint(LogLevels.Error, $"2点チューニング(2点目)の実行前に状態が実行可能な状態(1点目成功)では無かった");
                return TwoTuningResult.OtherFailed;
            }

            // コマンド送信
            if (!ExecuteTwoTuningSecond()) return TwoTuningResult.OtherFailed;

            //実行状況　成功になるのを待つ
            result = WaitUntilChangeStatusForTwoTuning(ref status, TwoTuningStatus.SecondTuneSucceed);
            // The method waits for SecondTuneSucceed, and any other outcome returns before the
            // save.
            if (result != TwoTuningResult.Succeed) return result;

            // 保存
            ComSave comSave = new ComSave();
            // Unlike TwoTuningFirst, a successful second point ends with ComSave.
            if (!this.SendCommand(comSave))
            {
                this.LogPrint(LogLevels.Error, "チューニング保存に失敗しました");
                return TwoTuningResult.OtherFailed;
            }

            return TwoTuningResult.Succeed;
        }

        /// <summary>
        /// 2点チューニングのキャンセルを実行
        /// </summary>
        /// <returns>処理の成否</returns>
        public TwoTuningResult TwoTuningCancel()
        {
            TwoTuningStatus status = TwoTuningStatus.TuneFailed;

            //LDパワー調整モードの設定 自動にする
            PowerModeTypes type = PowerModeTypes.Auto;
            ComPowerMode comPowerMode = new ComPowerMode(type);

            // Setting power mode Auto is the cancel action itself. A failed send returns
            // CancelFailed, while a failed status read returns OtherFailed.
            if (!this.SendCommand(comPowerMode))
            {
                this.LogPrint(LogLevels.Error, "設定書き込み時にLDパワー調整モード設定に失敗しました");
                return TwoTuningResult.CancelFailed;
            }

            // 確認 実行状態でWaitingならCanceld
            if (!ReadTwoTuningStatus(ref status)) return TwoTuningResult.OtherFailed;

            // The cancel counts only if the device reports Waiting straight after the power-mode
            // change. Any other status returns CancelFailed without retrying.
            if (status == TwoTuningStatus.Waiting)
            {
                return TwoTuningResult.Canceld;
            }
            else
            {
                return TwoTuningResult.CancelFailed;
            }
        }
    }
}
