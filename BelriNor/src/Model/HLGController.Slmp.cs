/*
 * Sits between the sensor's command layer and the UI-bound state of the controller. It reads and
 * writes SLMP settings, keeping SLMPSettings as the copy that mirrors the device and
 * SLMPDisplaySettings as the copy the user edits, which is compared field by field to decide what
 * to send. Every command goes through SendCommand, which picks the dummy or real path, checks once
 * per connection that the same unit is still attached, and updates ConnectionState. The other
 * parts poll two-point tuning status, turn error and alarm codes into ErrorItems on the dispatcher
 * thread, and locate, extract and classify logging data. Graph reset, range checks and unit
 * scaling complete the state that the graph and panels read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Solriro.Models;
using Solriro.Models.Managers;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using DordeLin;
using BelriNor.Drivers.HLG;
using BelriNor.Drivers.HLG.Command;
using static BelriNor.UserControls.MeasuredValueGraph.AnnotationEventArgs;
using BelriNor.Model.Managers;
using static Solriro.Types.ConetEnums;

namespace BelriNor.Model
{
    public partial class HLGController : ConetDevice, CommonUI.UserControls.DeviceTree.IDeviceTreeItem, IMonitor, IMaintenance, ISetting, IDisposable
    {
        #region パブリックメソッド
        /// <summary>
        /// Returns true only when every needed write and the final ComSave succeed. The first
        /// failed command logs, returns false and skips every later field and the save. A caller
        /// that wants the device to mirror the edited copy passes true; false leaves the
        /// destination, source port and write-cycle fields untouched on the device.
        /// </summary>
        public bool WriteSLMPSettings(bool writeClientCommunicationSettings)
        {
            // Client-side destination settings are sent only when requested. The remaining
            // settings below are always compared and sent. Each field is written only when it
            // differs, and the stored copy is updated after each success, so a failure partway
            // leaves earlier writes recorded and a retry resends only what still differs.
            if (writeClientCommunicationSettings)
            {
                // SLMP要求先IPアドレスを書き込む
                if (SLMPDisplaySettings.DstIpAddress != SLMPSettings.DstIpAddress)
                {
                    // The command is built from the edited value. The comparison above keeps an
                    // unchanged address off the link.
                    var info = new ComSLMPDstIpAddress(SLMPDisplaySettings.DstIpAddress);
                    if (!SendCommand(info))
                    {
                        // The fields after this one are not attempted and ComSave is not sent, so
                        // the device may hold new values that were never saved.
                        LogPrint(LogLevels.Exception, "SLMP要求先IPアドレスの書き込みに失敗しました");
                        return false;
                    }
                    // 成功していればDeviceIOの情報を同期
                    SLMPSettings.DstIpAddress = SLMPDisplaySettings.DstIpAddress;
                }
                // SLMP要求先ポートNo.を書き込む
                if (SLMPDisplaySettings.DstPortNo != SLMPSettings.DstPortNo)
                {
                    var info = new ComSLMPDstPortNo(SLMPDisplaySettings.DstPortNo);
                    if (!SendCommand(info))
                    {
                        LogPrint(LogLevels.Exception, "SLMP要求先ポートNo.の書き込みに失敗しました");
                        return false;
                    }
                    // 成功していればDeviceIOの情報を同期
                    SLMPSettings.DstPortNo = SLMPDisplaySettings.DstPortNo;
                }
                // SLMP要求先プロセッサ番号を書き込む
                if (SLMPDisplaySettings.DstProcessorNo != SLMPSettings.DstProcessorNo)
                {
                    var info = new ComSLMPDstProcessorNo(SLMPDisplaySettings.DstProcessorNo);
                    if (!SendCommand(info))
                    {
                        LogPrint(LogLevels.Exception, "SLMP要求先プロセッサ番号の書き込みに失敗しました");
                        return false;
                    }
                    // 成功していればDeviceIOの情報を同期
                    SLMPSettings.DstProcessorNo = SLMPDisplaySettings.DstProcessorNo;
                }
                // SLMP要求先ネットワーク番号と局番を書き込む
                if (SLMPDisplaySettings.DstNetworkNo != SLMPSettings.DstNetworkNo || SLMPDisplaySettings.DstNodeNo != SLMPSettings.DstNodeNo)
                {
                    // Network number and node number go out in one command, so a change to either
                    // one resends both.
                    var info = new ComSLMPDstNetworkNoAndNodeNo(SLMPDisplaySettings.DstNetworkNo, SLMPDisplaySettings.DstNodeNo);
                    if (!SendCommand(info))
                    {
                        LogPrint(LogLevels.Exception, "SLMP要求先ネットワーク番号と局番の書き込みに失敗しました");
                        return false;
                    }
                    // 成功していればDeviceIOの情報を同期
                    SLMPSettings.DstNetworkNo = SLMPDisplaySettings.DstNetworkNo;
                    // Both fields are copied together because the one command above wrote both of
                    // them.
                    SLMPSettings.DstNodeNo = SLMPDisplaySettings.DstNodeNo;
                }
                // SLMP要求元ポートNo.を書き込む
                if (SLMPDisplaySettings.SrcPortNo != SLMPSettings.SrcPortNo)
                {
                    var info = new ComSLMPSrcPortNo(SLMPDisplaySettings.SrcPortNo);
                    if (!SendCommand(info))
                    {
                        LogPrint(LogLevels.Exception, "SLMP要求元ポートNo.の書き込みに失敗しました");
                        return false;
                    }
                    // 成功していればDeviceIOの情報を同期
                    SLMPSettings.SrcPortNo = SLMPDisplaySettings.SrcPortNo;
                }
                // SLMP書き込み周期を書き込む
                if (SLMPDisplaySettings.WriteCycle != SLMPSettings.WriteCycle)
                {
                    var info = new ComSLMPWriteCycle(SLMPDisplaySettings.WriteCycle);
                    if (!SendCommand(info))
                    {
                        LogPrint(LogLevels.Exception, "SLMP書き込み周期の書き込みに失敗しました");
                        return false;
                    }
                    // 成功していればDeviceIOの情報を同期
                    SLMPSettings.WriteCycle = SLMPDisplaySettings.WriteCycle;
                }
            }
            // SLMP起動時連続書き込み設定を書き込む
            if (SLMPDisplaySettings.IsAutoWrite != SLMPSettings.IsAutoWrite)
            {
                // Runs whether or not client settings were requested. From here to the save, every
                // call compares the settings and writes any that differ.
                var info = new ComSLMPBootAutoWriting(SLMPDisplaySettings.IsAutoWrite);
                if (!SendCommand(info))
                {
                    LogPrint(LogLevels.Exception, "SLMP起動時連続書き込み設定の書き込みに失敗しました");
                    return false;
                }
                // 成功していればDeviceIOの情報を同期
                SLMPSettings.IsAutoWrite = SLMPDisplaySettings.IsAutoWrite;
            }
            // SLMP開始レジスタNo.を書き込む
            if (SLMPDisplaySettings.StartRegisterNo != SLMPSettings.StartRegisterNo)
            {
                var info = new ComSLMPStartRegister(SLMPDisplaySettings.StartRegisterNo);
                if (!SendCommand(info))
                {
                    LogPrint(LogLevels.Exception, "SLMP開始レジスタNo.の書き込みに失敗しました");
                    return false;
                }
                // 成功していればDeviceIOの情報を同期
                SLMPSettings.StartRegisterNo = SLMPDisplaySettings.StartRegisterNo;
            }
            // SLMP書き込みデータ種別を書き込む
            if (SLMPDisplaySettings.WriteDataSelection != SLMPSettings.WriteDataSelection)
            {
                var info = new ComSLMPWriteDataSelection(SLMPDisplaySettings.WriteDataSelection);
                if (!SendCommand(info))
                {
                    LogPrint(LogLevels.Exception, "SLMP書き込みデータ種別の書き込みに失敗しました");
                    return false;
                }
                // 成功していればDeviceIOの情報を同期
                SLMPSettings.WriteDataSelection = SLMPDisplaySettings.WriteDataSelection;
            }
            // サーバのネットワークNo./ノードNo./ポートNo.の設定を書き込む
            if (SLMPDisplaySettings.ServerNetworkNo != SLMPSettings.ServerNetworkNo ||
                SLMPDisplaySettings.ServerNodeNo != SLMPSettings.ServerNodeNo ||
                SLMPDisplaySettings.ServerPortNo != SLMPSettings.ServerPortNo)
            {
                // The three server fields share one command, so a change to any of them rewrites
                // all three.
                var info = new ComSLMPServerNetworkSetting(SLMPDisplaySettings.ServerNetworkNo, SLMPDisplaySettings.ServerNodeNo, SLMPDisplaySettings.ServerPortNo);
                if (!SendCommand(info))
                {
                    LogPrint(LogLevels.Exception, "SLMPサーバのNetwork No.、Node No.、Port No.の書き込みに失敗しました");
                    return false;
                }
                // 成功していればDeviceIOの情報を同期
                SLMPSettings.ServerNetworkNo = SLMPDisplaySettings.ServerNetworkNo;
                SLMPSettings.ServerNodeNo = SLMPDisplaySettings.ServerNodeNo;
                // All three server fields are copied after one success. A partial update of this
                // group therefore never shows in SLMPSettings.
                SLMPSettings.ServerPortNo = SLMPDisplaySettings.ServerPortNo;
            }

            // 設定値を保存する
            var save = new ComSave();
            // Save is sent even when nothing changed, so the device persists its current values on
            // every call.
            if (!SendCommand(save))
            {
                // SLMPSettings has already been updated for every field written above.
                // IsSLMPSettingsModified cannot report the fields that were written but not saved.
                LogPrint(LogLevels.Exception, "設定値保存に失敗しました");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares thirteen fields of the device copy against the edited copy through
        /// EqualsHelper.ValueEquals. Returns true if any pair differs. It sends nothing to the
        /// device.
        /// </summary>
        public bool IsSLMPSettingsModified()
        {
            // The flag starts false and each comparison can only set it, so any one mismatch makes
            // the result true.
            bool IsModified = false;
            // Every field is compared, including the client-side ones that WriteSLMPSettings may
            // skip. Modified can therefore stay true after a write made without client settings.
            IsModified |= !EqualsHelper.ValueEquals(SLMPSettings.DstIpAddress, SLMPDisplaySettings.DstIpAddress);
            IsModified |= !EqualsHelper.ValueEquals(SLMPSettings.DstPortNo, SLMPDisplaySettings.DstPortNo);
            IsModified |= !EqualsHelper.ValueEquals(SLMPSettings.DstProcessorNo, SLMPDisplaySettings.DstProcessorNo);
            IsModified |= !EqualsHelper.ValueEquals(SLMPSettings.DstNetworkNo, SLMPDisplaySettings.DstNetworkNo);
            IsModified |= !EqualsHelper.ValueEquals(SLMPSettings.DstNodeNo, SLMPDisplaySettings.DstNodeNo);
            IsModified |= !EqualsHelper.ValueEquals(SLMPSettings.SrcPortNo, SLMPDisplaySettings.SrcPortNo);
            IsModified |= !EqualsHelper.ValueEquals(SLMPSettings.WriteCycle, SLMPDisplaySettings.WriteCycle);
            IsModified |= !EqualsHelper.ValueEquals(SLMPSettings.IsAutoWrite, SLMPDisplaySettings.IsAutoWrite);
            IsModified |= !EqualsHelper.ValueEquals(SLMPSettings.StartRegisterNo, SLMPDisplaySettings.StartRegisterNo);
            IsModified |= !EqualsHelper.ValueEquals(SLMPSettings.WriteDataSelection, SLMPDisplaySettings.WriteDataSelection);
            IsModified |= !EqualsHelper.ValueEquals(SLMPSettings.ServerPortNo, SLMPDisplaySettings.ServerPortNo);
            IsModified |= !EqualsHelper.ValueEquals(SLMPSettings.ServerNetworkNo, SLMPDisplaySettings.ServerNetworkNo);
            IsModified |= !EqualsHelper.ValueEquals(SLMPSettings.ServerNodeNo, SLMPDisplaySettings.ServerNodeNo);
            return IsModified;
        }

        /// <summary>
        /// Sends a status read and stores the reply in SLMPDemandRunStatus only on success. On
        /// failure the previous status stays and nothing is logged here.
        /// </summary>
        public bool ReadSLMPDemandStates()
        {
            var info = new ComSLMPDemandRunStatus();
            if (!SendCommand(info))
            {
                return false;
            }
            SLMPDemandRunStatus = info.Status;
            return true;
        }

        /// <summary>
        /// Sends the requested run state once. The result only tells whether the command got
        /// through; it does not say that the device reached that state, which ReadSLMPDemandStates
        /// reports.
        /// </summary>
        public bool WriteSLMPDemandRequest(SLMPDemandRunRequestStatus desiredStatus)
        {
            var info = new ComSLMPDemandRunRequest(desiredStatus);
            if (!SendCommand(info))
            {
                return false;
            }
            return true;
        }

        public bool IsThresholdError(double highValue, double lowValue, double hysteresis)
        {
            // Convert.ToDecimal throws OverflowException for NaN, infinity or values beyond the
            // decimal range, so all three arguments must be finite.
            decimal maxThreshold = Convert.ToDecimal(highValue);
            decimal minThreshold = Convert.ToDecimal(lowValue);
            decimal hysteresisWidth = Convert.ToDecimal(hysteresis);

            // Decimal is used so that doubles such as 0.1 compare exactly. The thresholds are in
            // error when the gap between them is no more than twice the hysteresis. For example,
            // high 1.0, low 0.6 and hysteresis 0.2 give 0.4 <= 0.4, which is an error.
            return maxThreshold - minThreshold <= hysteresisWidth * 2;
        }

        /// <summary>
        /// Returns the label text with isSuccess set true, or an empty string with isSuccess false.
        /// The empty string alone cannot tell a failure from an empty label, so callers must check
        /// isSuccess.
        /// </summary>
        public string ReadLabel(out bool isSuccess)
        {
            var info = new ComLabel();
            // This bypasses SendCommand, so a label read neither updates ConnectionState nor runs
            // the same-unit check.
            lock (comm)
            {
                // Holding the comm lock keeps this exchange from interleaving with SendCommand on
                // the same connection. There is no Mock check here, so the label is always read
                // through comm.
                if (!comm.SendCommand(info))
                {
                    LogPrint(LogLevels.Exception, "ラベルの読み込みに失敗しました");
                    isSuccess = false;
                    return string.Empty;
                }
                isSuccess = true;
                return info.Label;
            }
        }
        #endregion

        #region オーバーライドメソッド
        public override string GetComErrorMessage()
        {
            // Returns the resource message for a failed sensor initialisation. It is the same for
            // every failure cause.
            return Properties.Resources.MsgInitSensorFailure;
        }

        public string GetBufferingComErrorMessage()
        {
            return Properties.Resources.MsgBufferingComError;
        }
        #endregion

        #region パブリックメソッド
        /// <summary>
        /// True only for the one series code held in seriesCodeHLG2. Any other code, including
        /// zero, gives false.
        /// </summary>
        public bool IsHLGSeriesInfo(int seriesCode)
        {
            return seriesCode == seriesCodeHLG2;
        }
        public void LogPrint(LogLevels level, string message)
        {
            // Every line carries the serial number, the current status and the comma-joined
            // display codes that ReadErrorItems last built. For example, it reads as
            // "[serial][status][E103,W2] message". Before any errors are read, the third bracket
            // holds whatever errorCodes was initialised to.
            ConetLog.Print(level, LogTypes.DeviceComLog, $"[{SerialNo}][{HLGStatus}][{errorCodes}] {message}");
        }

        /// <summary>
        /// 測定値の小数桁数で0埋めした文字列にする
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>文字列</returns>
        public string ZeroPaddingForDecimalPlaces(double value)
        {
            // Uses the precision configured for measured values, so measured values look the same
            // wherever this overload formats them.
            return ZeroPaddingForDecimalPlaces(value, MeasuredValueDecimalPlaces);
        }

        /// <summary>
        /// 指定の小数桁数で0埋めした文字列にする(現在のカルチャ)
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="decimalPlaces">小数桁数</param>
        /// <returns>文字列</returns>
        public string ZeroPaddingForDecimalPlaces(double value, int decimalPlaces)
        {
            // The "F" format rounds to a fixed number of decimals in the current culture. For
            // example, 1.5 with 3 places gives "1.500" where the culture uses a dot.
            return value.ToString("F" + decimalPlaces);
        }

        /// <summary>
        /// ロギングデータのアラーム状態を出力用の文字列にする
        /// </summary>
        /// <param name="data">ロギングデータ</param>
        /// <returns>文字列(未取得は空)</returns>
        public string MeasuredValueDataToCSVFieldString(MeasuredValueLoggingData data)
        {
            // A point that was never acquired gives an empty CSV field rather than a state word.
            if (!data.IsAcquired)
            {
                return string.Empty;
            }

            // The checks run in a fixed order, so when several flags are set the first match wins.
            // Over and Under both set gives the excessive text, and Disturbance shows only when
            // neither is set.
            var alarm = (HLGAdditionalInfo)data.AlarmInfo;
            if (alarm.HasFlag(HLGAdditionalInfo.OverAlarm))
            {
                return Properties.Resources.OutputValueAlarmExcessive;
            }
            if (alarm.HasFlag(HLGAdditionalInfo.UnderAlarm))
            {
                return Properties.Resources.OutputValueAlarmInsufficiency;
            }
            if (alarm.HasFlag(HLGAdditionalInfo.DisturbanceAlarm))
            {
                return Properties.Resources.OutputValueAlarmDisturbance;
            }
            return Properties.Resources.OutputValueNormal;
        }
        #endregion

        #region プライベートメソッド
        /// <summary>
        /// SLMP設定をセンサから読み込みます
        /// </summary>
        /// <returns>正常に応答したか</returns>
        private bool ReadSLMPSettings()
        {
            // Each command is built with no arguments and used here as a read. The values are
            // taken from its properties after the exchange.
            var dstIpAddress = new ComSLMPDstIpAddress();
            var dstPortNo = new ComSLMPDstPortNo();
            var dstProcessorNo = new ComSLMPDstProcessorNo();
            var dstNetworkNoAndNodeNo = new ComSLMPDstNetworkNoAndNodeNo();
            var srcPortNo = new ComSLMPSrcPortNo();
            var writeCycle = new ComSLMPWriteCycle();
            var bootAutoWriting = new ComSLMPBootAutoWriting();
            var startRegister = new ComSLMPStartRegister();
            var writeDataSelection = new ComSLMPWriteDataSelection();
            var serverNetworkSetting = new ComSLMPServerNetworkSetting();
            var label = new ComLabel();
            // The commands are sent in this order. The first failure logs, returns false and
            // stores nothing. The label command is included, but only its valid data length is
            // kept.
            foreach (CommandBase command in new CommandBase[] { dstIpAddress, dstPortNo, dstProcessorNo, dstNetworkNoAndNodeNo, srcPortNo,
                                                                writeCycle, bootAutoWriting, startRegister, writeDataSelection, serverNetworkSetting, label })
            {
                if (!SendCommand(command))
                {
                    LogPrint(LogLevels.Error, "SLMP設定の読み込みに失敗しました");
                    return false;
                }
            }
            // Copying starts only after all eleven reads succeed, so SLMPSettings never mixes
            // fresh values with stale ones from this read.
            SLMPSettings.DstIpAddress = dstIpAddress.IpAddress;
            SLMPSettings.DstPortNo = dstPortNo.PortNo;
            SLMPSettings.DstProcessorNo = dstProcessorNo.ProcessorNo;
            SLMPSettings.DstNetworkNo = dstNetworkNoAndNodeNo.NetworkNo;
            SLMPSettings.DstNodeNo = dstNetworkNoAndNodeNo.NodeNo;
            SLMPSettings.SrcPortNo = srcPortNo.PortNo;
            SLMPSettings.WriteCycle = writeCycle.WriteCycle;
            SLMPSettings.IsAutoWrite = bootAutoWriting.IsAutoWrite;
            SLMPSettings.StartRegisterNo = startRegister.StartRegister;
            SLMPSettings.WriteDataSelection = writeDataSelection.WriteDataSelection;
            SLMPSettings.ServerNetworkNo = serverNetworkSetting.NetworkNo;
            SLMPSettings.ServerNodeNo = serverNetworkSetting.NodeNo;
            SLMPSettings.ServerPortNo = serverNetworkSetting.PortNo;
            SLMPSettings.LabelValidDataLength = label.ValidDataLength;
            // A deep copy gives the edit form its own instance. Editing SLMPDisplaySettings does
            // not change SLMPSettings until WriteSLMPSettings copies the fields across after each
            // successful write.
            SLMPDisplaySettings = DeepCopyHelper.DeepCopy(SLMPSettings);
            return true;
        }

        #region 2点チューニング
        /// <summary>
        /// Polls until the tuning status reaches targetStatus. Because nowStatus is passed by ref,
        /// the caller sees the last status read. Returns Succeed on reaching the target, Failed
        /// when the device reports TuneFailed, and OtherFailed on a timeout or a failed read. The
        /// do-while always sleeps and reads at least once, even when nowStatus already equals the
        /// target.
        /// </summary>
        private TwoTuningResult WaitUntilChangeStatusForTwoTuning(ref TwoTuningStatus nowStatus,
                                                                  TwoTuningStatus targetStatus)
        {
            TwoTuningResult result = TwoTuningResult.None;
            // Elapsed time is measured from this moment, so the timeout covers the whole polling
            // loop and not each read.
            var start = DateTime.Now;

            do
            {
                // The sleep comes first in each pass, so the first status read happens at least 20
                // ms after the call.
                Thread.Sleep(20);
                // The timeout is checked before the status read, so a device that never reaches
                // the target status still ends with OtherFailed. Polling every 20 ms bounds the
                // load on the link.
                if ((DateTime.Now - start).TotalMilliseconds > changeTuningStatusTimeoutMSec)
                {
                    LogPrint(LogLevels.Exception, "2点チューニングの状態がタイムアウトまで変更しませんでした");
                    result = TwoTuningResult.OtherFailed;
                    break;
                }
                if (!ReadTwoTuningStatus(ref nowStatus))
                {
                    result = TwoTuningResult.OtherFailed;
                    break;
                }
                else
                {
                    // TuneFailed ends the wait at once, even when the target status is a different
                    // value.
                    if (nowStatus == TwoTuningStatus.TuneFailed)
                    {
                        result = TwoTuningResult.Failed;
                        break;
                    }
                }
            } while (nowStatus != targetStatus);

            // Succeed is returned only when the loop exits through the while condition, that is,
            // when the status reached the target.
            if (result == TwoTuningResult.None)
            {
                // Reached only through the loop condition, since every break above has already set
                // a result.
                result = TwoTuningResult.Succeed;
            }

            return result;
        }

        /// <summary>
        /// Only starts the first tuning point. The caller has to wait for the status change
        /// separately, for example with WaitUntilChangeStatusForTwoTuning.
        /// </summary>
        private bool ExecuteTwoTuningFirst()
        {
            var info = new ComTwoTuningFirst();
            if (!SendCommand(info))
            {
                LogPrint(LogLevels.Exception, "2点チューニング実行（1点目）に失敗しました");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same pattern as the first point. A failed send is logged and returned as false, and
        /// nothing is waited for here.
        /// </summary>
        private bool ExecuteTwoTuningSecond()
        {
            var info = new ComTwoTuningSecond();
            if (!SendCommand(info))
            {
                LogPrint(LogLevels.Exception, "2点チューニング実行（2点目）に失敗しました");
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Every command in this class goes through here except the label read and the
        /// serial-number check. Returns the command result, forced to false when the connected unit
        /// turns out to be a different one.
        /// </summary>
        bool SendCommand(CommandBase command)
        {
            // A successful exchange resets the state to Connected, so a link marked Disconnected
            // recovers on the next command that gets through.
            var nextState = ConnectionStatus.Connected;

            bool result;
            // ダミー接続の場合
            if (DeviceInfo.ConnectionInfo.Type.HasFlag(ConnectionTypes.Mock))
            {
                // Dummy sensors never touch comm. Their result code is set here so the shared
                // disconnection check below sees Exception on a simulated failure.
                lock (lockObject)
                {
                    //標準コマンドの場合
                    command.DummyResponse(SerialNo);
                    // DummyResponse fills the command with simulated data for this serial number,
                    // and DummyConnection decides whether the exchange counts as a success. Both
                    // run under lockObject, the same lock UpdateLoggingData uses.
                    result = command.DummyConnection(SerialNo);
                }
                if (result)
                {
                    command.Result = CommandBase.CommandResultTypes.OkResponse;
                }
                else
                {
                    command.Result = CommandBase.CommandResultTypes.Exception;
                }
            }
            else
            {
                // The lock serialises all traffic on comm, including the serial-number check
                // below, so no other command can slip in between the send and the check.
                lock (comm)
                {
                    result = comm.SendCommand(command);

                    // 接続先が同一ユニットでない場合は切断して失敗とする
                    if (result && !comm.IsCheckedForConnectionToSameUnit)
                    {
                        // The check runs after the first successful exchange on this connection.
                        // Once it passes, the flag stops later commands from repeating it.
                        if (ConnectionToSameUnit())
                        {
                            comm.IsCheckedForConnectionToSameUnit = true;
                        }
                        else
                        {
                            // The connection is closed and the call reports failure. The flag
                            // stays false, so the check runs again after a reconnect.
                            comm.Close();
                            nextState = ConnectionStatus.Disconnected;
                            result = false;
                        }
                    }
                }
            }
            // A timeout or exception marks the link as disconnected even when the caller's own
            // result was false for another reason. ConnectionState is raised only when it actually
            // changes, so repeated failures do not re-notify the UI.
            if (command.Result == CommandBase.CommandResultTypes.Timeout || command.Result == CommandBase.CommandResultTypes.Exception)
            {
                nextState = ConnectionStatus.Disconnected;
            }
            // Compares against the current state so that OnPropertyChanged fires only on a real
            // transition between Connected and Disconnected.
            if (ConnectionState != nextState)
            {
                ConnectionState = nextState;
                OnPropertyChanged(() => ConnectionState);
            }

            return result;
        }


        /// <summary>
        /// Reads the serial number over comm directly, which keeps this read from re-entering the
        /// same-unit check in SendCommand. A failed read and a mismatch both return false, which
        /// disconnects the caller.
        /// </summary>
        private bool ConnectionToSameUnit()
        {
            bool result = false;
            var info = new ComSerialNumber();
            // これまで使用していたシリアルNo.が取得できた場合はTrue
            if (comm.SendCommand(info))
            {
                // The whole byte array is decoded as ASCII. Any trailing bytes become part of the
                // string and must also match SerialNo exactly.
                string newSerialNo = Encoding.ASCII.GetString(info.SerialNumber, 0, info.SerialNumber.Length);
                if (newSerialNo.Equals(SerialNo))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the error code and then the alarm code, and rebuilds ErrorItems from them. Returns
        /// false if either read fails, leaving the list unchanged. isModify reports whether the UI
        /// list was touched.
        /// </summary>
        private bool ReadErrorItems(out bool isModify)
        {
            isModify = false;
            var errorCommand = new ComError();

            // A failed error read stops here, so the alarm read is not attempted.
            if (!SendCommand(errorCommand))
            {
                LogPrint(LogLevels.Exception, "エラー情報取得に失敗しました");
                return false;
            }

            var alarmCommand = new ComAlarmStatus();
            if (!SendCommand(alarmCommand))
            {
                // This failure is logged at Debug level, unlike the error-read failure above,
                // which is logged at Exception level.
                LogPrint(LogLevels.Debug, "アラームの種類取得に失敗しました");
                return false;
            }

            // エラーもワーニングもない場合はエラー表示領域をクリアしてreturn
            if (errorCommand.ErrorCode == 0 && alarmCommand.AlarmCode == 0)
            {
                // isModify stays false when the list was already empty, so the caller can skip
                // work when nothing changed.
                if (ErrorItems.Count != 0)
                {
                    isModify = true;
                    // Dispatcher.Invoke is synchronous, so the clear is finished before this
                    // method returns.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ErrorItems.Clear();
                        errorCodes = string.Empty;
                        OnPropertyChanged(() => ErrorCount);
                        OnPropertyChanged(() => WarningCount);
                    });
                }
                return true;
            }

            // Set whenever either code is non-zero, even if the differences below turn out to add
            // and remove nothing.
            isModify = true;
            // ErrorItems is bound to the UI, so it is changed only on the dispatcher thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var nowErrorAndAlarms = new List<DeviceErrorItem>();
                if (errorCommand.ErrorCode != 0)
                {
                    // DB内にエラー情報が存在する
                    if (ConetManager.Instance.NotificationInfo.ContainsKey(ProductInfo.Key))
                    {
                        // Lookup is two-level: first by product key, then by the code reported by
                        // the device. A miss at either level falls into an undefined-error branch.
                        if (ConetManager.Instance.NotificationInfo[ProductInfo.Key].ContainsKey(errorCommand.ErrorCode))
                        {
                            var notification = ConetManager.Instance.NotificationInfo[ProductInfo.Key][errorCommand.ErrorCode];

                            List<string> rectificationContents = null;
                            if (!string.IsNullOrEmpty(notification.Content))
                            {
                                // Multi-line content is split on '\n' into separate rectification
                                // lines. Empty content leaves the list null.
                                rectificationContents = new List<string>(notification.Content.Split('\n'));
                            }
                            var notifyInfo = new DeviceError(ProductInfo.Key, errorCommand.ErrorCode, int.MaxValue, null, notification.Type);
                            // The two-digit branch suffix keeps errors that differ only by branch
                            // distinct. For example, branch 3 turns display code E1 into E103.
                            var index = errorCommand.BranchCode;
                            var postfix = index.ToString("D2");
                            nowErrorAndAlarms.Add(new DeviceErrorItem(notifyInfo, notification.DisplayCode + postfix, notification.Title, rectificationContents));
                        }
                        // DB内にエラー情報が見つからなかった場合、未規定エラー扱い
                        else
                        {
                            var errInfo = new DeviceError(ProductInfo.Key, errorCommand.ErrorCode, int.MaxValue, null, DeviceNotifyTypes.Error);
                            // Undefined codes are also recorded in the device status errors,
                            // once while a poll still reports them.
                            DeviceInfo.Status.AddError(errInfo);
                            // Every undefined error shares the display code "ERROR", so only one
                            // such item can be in ErrorItems at a time.
                            nowErrorAndAlarms.Add(new DeviceErrorItem(errInfo, "ERROR", "Undefined Error", null));
                        }
                    }
                    // DB内にエラー情報がない場合、未規定エラー扱い
                    else
                    {
                        var errInfo = new DeviceError(ProductInfo.Key, errorCommand.ErrorCode, int.MaxValue, null, DeviceNotifyTypes.Error);
                        DeviceInfo.Status.AddError(errInfo);
                        nowErrorAndAlarms.Add(new DeviceErrorItem(errInfo, "ERROR", "Undefined Error", null));
                    }
                }
                if (alarmCommand.AlarmCode != 0)
                {
                    // DB内にアラーム情報が存在する
                    if (ConetManager.Instance.NotificationInfo.ContainsKey(ProductInfo.Key))
                    {
                        if (ConetManager.Instance.NotificationInfo[ProductInfo.Key].ContainsKey(alarmCommand.AlarmCode))
                        {
                            var notification = ConetManager.Instance.NotificationInfo[ProductInfo.Key][alarmCommand.AlarmCode];

                            List<string> rectificationContents = null;
                            if (!string.IsNullOrEmpty(notification.Content))
                            {
                                rectificationContents = new List<string>(notification.Content.Split('\n'));
                            }
                            var notifyInfo = new DeviceError(ProductInfo.Key, alarmCommand.AlarmCode, int.MaxValue, null, notification.Type);
                            // Alarms take the display code as it stands, with no branch suffix,
                            // unlike errors.
                            nowErrorAndAlarms.Add(new DeviceErrorItem(notifyInfo, notification.DisplayCode, notification.Title, rectificationContents));
                        }
                        // DB内にアラーム情報が見つからなかった場合、未規定アラーム扱い
                        else
                        {
                            var errInfo = new DeviceError(ProductInfo.Key, alarmCommand.AlarmCode, int.MaxValue, null, DeviceNotifyTypes.Warning);
                            DeviceInfo.Status.AddError(errInfo);
                            // Every undefined warning shares "WARNING", so later unknown alarm
                            // codes replace each other rather than accumulate.
                            nowErrorAndAlarms.Add(new DeviceErrorItem(errInfo, "WARNING", "Undefined Warning", null));
                        }
                    }
                    // DB内にアラーム情報がない場合、未規定アラーム扱い
                    else
                    {
                        var errInfo = new DeviceError(ProductInfo.Key, alarmCommand.AlarmCode, int.MaxValue, null, DeviceNotifyTypes.Warning);
                        DeviceInfo.Status.AddError(errInfo);
                        nowErrorAndAlarms.Add(new DeviceErrorItem(errInfo, "WARNING", "Undefined Warning", null));
                    }
                }

                // 新規追加
                var newList = nowErrorAndAlarms.Where(item => !ErrorItems.Any(elem => elem.DisplayCode == item.DisplayCode));
                // 不要削除
                var delList = ErrorItems.Where(item => !nowErrorAndAlarms.Any(elem => elem.DisplayCode == item.DisplayCode)).ToList();
                foreach (var item in newList)
                {
                    ErrorItems.Add(item);
                }
                for (int i = 0; i < delList.Count(); i++)
                {
                    // Each stale item is found again by DisplayCode in the live collection and
                    // removed.
                    var target = ErrorItems.First(elem => elem.DisplayCode == delList.ElementAt(i).DisplayCode);
                    if (target != null)
                    {
                        ErrorItems.Remove(target);
                    }
                }
                // errorCodes carries the current display codes into each log line that LogPrint
                // writes.
                errorCodes = string.Join(",", ErrorItems.Select(item => item.DisplayCode));
                // Both counts are raised after the list settles, so bindings see the final
                // contents only once per poll.
                OnPropertyChanged(() => ErrorCount);
                OnPropertyChanged(() => WarningCount);
            });

            return true;
        }


        private LoggingData SearchNewLoggingData(LoggingData[] log)
        {
            // 連番が途切れる位置のデータを返す
            for (int i = 0; i < 39; i++)
            {
                // Log sequence numbers run upward and wrap from 255 back to 1, so the newest entry
                // is the last one before the first break in consecutive numbering. The loop
                // compares pairs 0..38 against 1..39, so it assumes the array holds at least 40
                // entries.
                if (log[i].No != log[i + 1].No - 1)
                {
                    // ただし、255と1は数値的に連続しない
                    if (!(log[i].No == 255 && log[i + 1].No == 1))
                    {
                        // Returns the entry just before the first break. For example, numbers 10,
                        // 11, 12, 5, 6 give the entry numbered 12. A run 254, 255, 1, 2 is not
                        // treated as a break.
                        return log[i];
                    }
                }
            }
            // 見つからない場合は最後のデータを返す
            return log[39];
        }

        /// <summary>
        /// Starting after the number given by index, this collects entries spaced downloadInterval
        /// apart in log number, with wrap-around. The starting entry itself is not included. For
        /// example, a SamplingCycle of 100 gives a step of 10, so index 5 collects numbers 15, 25
        /// and so on.
        /// </summary>
        private List<LoggingData> ExtractLoggingData(int index, LoggingData[] log)
        {
            // ダウンロード間隔で測定メモリを取得
            ushort downloadInterval = (ushort)(AppManager.Instance.SamplingCycle / 10);
            var extractedLog = new List<LoggingData>();
            while (true)
            {
                index += downloadInterval;
                // Wrap the index past loggingDataNoMax back into the low range. For example, with
                // a maximum of 255, an index of 258 becomes 3.
                if (index > loggingDataNoMax)
                {
                    index = (ushort)(index - loggingDataNoMax);
                }

                // Entries are matched by log number, not by array position. If two entries share a
                // number, the first one in the array is taken.
                var item = log.Where(data => data.No == index);
                // Extraction stops at the first step that has no matching entry, so a gap in the
                // log ends the list even if later entries exist.
                if (item.Count() == 0)
                {
                    break;
                }

                extractedLog.Add(item.First());
            }

            return extractedLog;
        }

        /// <summary>
        /// Updates one slot of LoggingDataList under lockObject, the same lock the dummy command
        /// path holds, so readers never see a half-written slot.
        /// </summary>
        private void UpdateLoggingData(int targetIndex, int measuredValue, byte alarmInfo, bool isAcquired)
        {
            lock (lockObject)
            {
                // Alarm bits and the acquired flag are stored on both paths, so an unacquired slot
                // still keeps its alarm byte.
                LoggingDataList[targetIndex].AlarmInfo = alarmInfo;
                LoggingDataList[targetIndex].IsAcquired = isAcquired;
                if (isAcquired)
                {
                    // Sentinel values are also scaled, so a slot marked Over or Indefinite still
                    // holds a number. MeasuredValueProperty is what tells consumers how to read
                    // it.
                    LoggingDataList[targetIndex].MeasuredValue = ConvertToRangeDouble(measuredValue);
                    // 正常
                    LoggingDataList[targetIndex].MeasuredValueProperty = MeasuredValuePropertyType.Valid;

                    // プラス側オーバー
                    if (measuredValue == plusOverMeasuredValue)
                    {
                        LoggingDataList[targetIndex].MeasuredValueProperty = MeasuredValuePropertyType.Over_Plus;
                    }
                    // マイナス側オーバー
                    else if (measuredValue == minusOverMeasuredValue)
                    {
                        LoggingDataList[targetIndex].MeasuredValueProperty = MeasuredValuePropertyType.Over_Minus;
                    }
                    // 投光量又は光量不足のアラーム(値あり)
                    else if (measuredValue == alarmMeasuredValue)
                    {
                        LoggingDataList[targetIndex].MeasuredValueProperty = MeasuredValuePropertyType.Alarm1_With_Value;
                    }
                    // 測定中止
                    else if (measuredValue == measureOffValue)
                    {
                        LoggingDataList[targetIndex].MeasuredValueProperty = MeasuredValuePropertyType.Indefinite;
                    }

                    // 投光量又は光量不足のアラーム(値なし)
                    if (((alarmInfo & 0x08) != 0) && (measuredValue != alarmMeasuredValue))
                    {
                        LoggingDataList[targetIndex].MeasuredValueProperty = MeasuredValuePropertyType.Alarm1_Without_Value;
                    }
                    // 投光素子断線のアラーム(値なし)
                    if (((alarmInfo & 0x10) != 0) && (measuredValue != alarmMeasuredValue))
                    {
                        LoggingDataList[targetIndex].MeasuredValueProperty = MeasuredValuePropertyType.Alarm1_Without_Value;
                    }

                    // センサ異常
                    if ((alarmInfo & measuredValueErrorInfoRange) != 0)
                    {
                        LoggingDataList[targetIndex].MeasuredValueProperty = MeasuredValuePropertyType.Error;
                    }
                }
                else
                {
                    // Unacquired points are stored as NaN so the graph leaves a gap instead of
                    // plotting zero.
                    LoggingDataList[targetIndex].MeasuredValue = double.NaN;
                }
                // IsUpdated is set on both paths, so the consumer refreshes this slot even when no
                // value was acquired.
                LoggingDataList[targetIndex].IsUpdated = true;
            }
        }

        private void ClearMeasuredValueGraph()
        {
            // Resets the graph to an empty 120-sample window built from the current SamplingCycle.
            // It should run again whenever the cycle changes, so that the axis matches the data.
            MeasuredValues.Clear();

            lastBackgroundColorType = ColorType.Normal;

            // Converts the sampling cycle to seconds per plot. This value sets both the axis width
            // and the step of later X values.
            plotInterval = AppManager.Instance.SamplingCycle / 1000.0;

            axisXLastValue = 0;

            AxisXMin = 0;
            // The X axis spans 120 samples in seconds. For example, a 100 ms cycle gives 0.1 s per
            // plot, a 12 s axis and a major step of 3 s.
            AxisXMax = 120 * plotInterval;
            AxisXMajorStep = (double)120 * plotInterval / 4;

            plottedCount = 0;
            // The slider starts at its maximum of 120, matching the 120-sample window, so the view
            // begins at the newest data.
            SliderValue = 120;
            SliderMaximum = 120;
            isSliderDrag = false;
        }

        private bool IsRangeOutForPanelDisplay(HLGDigitTypes panelDisplay)
        {
            // True when the requested display item is not in PanelDisplayItems, so an unknown enum
            // value counts as out of range.
            return !PanelDisplayItems.Contains(panelDisplay);
        }

        private bool IsRangeOutForThreshold(double value)
        {
            // Both bounds are inclusive, so a value equal to ThresholdMinimum or ThresholdMaximum
            // is accepted. The three checks below follow the same rule with their own limits.
            return value < ThresholdMinimum || value > ThresholdMaximum;
        }

        private bool IsRangeOutForHysteresis(double value)
        {
            return value < HysteresisMinimum || value > HysteresisMaximum;
        }

        private bool IsRangeOutForTeachingTolerance(double value)
        {
            return value < TeachingToleranceMinimum || value > TeachingToleranceMaximum;
        }

        private bool IsRangeOutForOffSet(double value)
        {
            return value < OffSetMinimum || value > OffSetMaximum;
        }

        private double ConvertToRangeDouble(int value)
        {
            // The raw device integer is in units of 0.0001. For example, 12345 becomes 1.2345.
            // Decimal scaling avoids binary rounding noise before the result is converted to
            // double.
            return Convert.ToDouble(Convert.ToDecimal(value) * 0.0001M);
        }
        #endregion
    }
}
