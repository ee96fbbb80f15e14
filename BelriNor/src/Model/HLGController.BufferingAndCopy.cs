/*
 * Runs the device-side workflows of the PC-connected HLG controller, where each step is a command
 * object passed to SendCommand and checked through its bool result. Buffering reads the sampling
 * cycle and writes the thin-out setting before starting capture, then polls the device until
 * capture ends and pulls the measured values and the additional info in fixed-size chunks. Only a
 * full transfer replaces BuffMeasuredValue and BuffAdditionalData and raises their change
 * notifications through the UI dispatcher. The same methods keep Settings in step with the device
 * for thresholds, bank, timing and laser state, and copy, paste or roll back DisplaySettings
 * between controllers, trimming pasted values to the target's decimal places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using OxyPlot;
using static Solriro.Types.ConetEnums;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using CommonUI.UserControls.DeviceTree;
using Solriro.Models;
using static SolveRex.MessageDialog;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model.Managers;
using BelriNor.ViewModel;
using BelriNor.ViewModel.Items;
using BelriNor.ViewModel.Pages;

namespace BelriNor.Model
{
    /// <summary>
    /// PC接続型HLGコントローラモデルクラス
    /// </summary>
    public partial class HLGController : ConetDevice, IDeviceTreeItem, IMonitor, IMaintenance, ISetting, IDisposable
    {
        #region Methods

        #region Buffering

        /// <summary>
        /// バッファリングを開始する
        /// </summary>
        /// <param name="cancelToken">キャンセルトークン</param>
        /// <param name="thinOutSetting">使用する間引き設定</param>
        /// <param name="samplingCount">バッファリングする件数</param>
        /// <returns>結果</returns>
        public BufferingResult StartBuffering(CancellationToken cancelToken, HLGThinOutSettings thinOutSetting
            , int samplingCount = 30000)
        {
            // The cycle read here is stored in Settings.SamplingCycle, and the timestamp loop
            // further down indexes MeasureCyclesMSec with it, so this read must come before the
            // transfer.
            ComSamplingCycle comSamplingCycle = new ComSamplingCycle();
            if (!SendCommand(comSamplingCycle))
            {
                LogPrint(LogLevels.Error, "設定読込み時にサンプリング周期取得に失敗しました");
                return BufferingResult.Failed;
            }
            this.Settings.SamplingCycle = comSamplingCycle.SamplingCycle;

            // The thin-out setting has to be written before buffering starts, because the device
            // thins the data while capturing. The same setting is kept in BuffThinOutSetting at
            // the end so the stored data can be interpreted later.
            ComBuffThinOut comBuffThinOut = new ComBuffThinOut(thinOutSetting);
            if (!SendCommand(comBuffThinOut))
            {
                LogPrint(LogLevels.Error, "バッファリング開始前の間引き設定書き込みに失敗しました");
                return BufferingResult.Failed;
            }

            ComStartBuffering comStartBuffering = new ComStartBuffering(samplingCount);
            if (!SendCommand(comStartBuffering))
            {
                LogPrint(LogLevels.Error, "バッファリングの開始に失敗しました");
                return BufferingResult.Failed;
            }

            // The loop sleeps before every status check, so even a capture that is already done
            // costs at least one bufferingSampleSpan. Cancellation is checked only after each
            // sleep, and returning here does not send any cancel command to the device.
            while (true)
            {
                Thread.Sleep(bufferingSampleSpan);
                if (cancelToken.IsCancellationRequested)
                {
                    return BufferingResult.CancellationRequest;
                }

                ComBuffState comBufferingGetState = new ComBuffState();
                if (!SendCommand(comBufferingGetState))
                {
                    LogPrint(LogLevels.Error, "バッファリングの状態取得に失敗しました");
                    // A failed status query right after a disconnect is reported separately, so
                    // callers can tell a lost connection from a device error.
                    return ConnectionState == ConnectionStatus.Disconnected ? BufferingResult.DisConnectedWhileBuffering
                        : BufferingResult.Failed;
                }

                if (comBufferingGetState.Status == HLGBufferingStatus.Success)
                {
                    break;
                }
                else if (comBufferingGetState.Status == HLGBufferingStatus.Unknown
                    || comBufferingGetState.Status == HLGBufferingStatus.Error)
                {
                    LogPrint(LogLevels.Error, "バッファリングが異常終了しました");
                    return BufferingResult.Failed;
                }
                else
                {
                    // Any status other than Success, Unknown or Error is treated as still
                    // buffering. The assert only logs an unexpected value and the loop keeps
                    // polling anyway.
                    ConetLog.Assert(comBufferingGetState.Status == HLGBufferingStatus.Buffering
                        , LogTypes.HardError, "想定にないバッファリングのステータスが使用されています");
                    continue;
                }
            }

            // Data is read in chunks of at most measuredReadMaxCount. With 2500 samples and a
            // chunk size of 1000, loopCount is 3 and restCount is 500, so reads of 1000, 1000 and
            // 500 start at offsets 0, 1000 and 2000. With 2000 samples restCount is 0, and the
            // last chunk reads a full 1000. A samplingCount of 0 gives no reads and an empty list,
            // yet the method still returns Succeed.
            List<DataPoint> buffMeasuredValue = new List<DataPoint>();
            double loopCount = Math.Ceiling((double)samplingCount / measuredReadMaxCount);
            int restCount = samplingCount % measuredReadMaxCount;
            int readCount = measuredReadMaxCount;
            decimal millisecond = 0m;
            for (int i = 0; i < loopCount; i++)
            {
                // A cancel inside this loop leaves BuffMeasuredValue as it was, because the new
                // list is assigned only after the loop finishes.
                if (cancelToken.IsCancellationRequested)
                {
                    return BufferingResult.DataTransferCanceled;
                }

                // Only the final chunk may be shorter than the maximum, and a zero remainder means
                // the total divides evenly, so the last chunk is also full size.
                if (i == loopCount - 1)
                {
                    if (restCount == 0)
                    {
                        readCount = measuredReadMaxCount;
                    }
                    else
                    {
                        readCount = restCount;
                    }
                }
                else
                {
                    readCount = measuredReadMaxCount;
                }

                // Each chunk takes two commands in a fixed order: set the start index first, then
                // read readCount values from that index.
                ComSetBuffMeasuredValue comSetBuffMeasuredValue = new ComSetBuffMeasuredValue(i * measuredReadMaxCount);
                if (!SendCommand(comSetBuffMeasuredValue))
                {
                    LogPrint(LogLevels.Error, string.Format("バッファリングの測定値{0}番のセットに失敗しました", i));
                    return BufferingResult.Failed;
                }

                ComBuffMeasuredValue comBuffMeasuredValue = new ComBuffMeasuredValue(readCount);
                if (!SendCommand(comBuffMeasuredValue))
                {
                    LogPrint(LogLevels.Error, string.Format("バッファリングの測定値{0}番の取得に失敗しました", i));
                    return BufferingResult.Failed;
                }

                for (int j = 0; j < readCount; j++)
                {
                    // The X value is the elapsed time of each sample and starts at 0. Each step
                    // adds the cycle value times the thin-out multiplier, divided by 1000. For
                    // example, a cycle of 500 with a multiplier of 4 adds 2 per sample. Adding up
                    // in decimal keeps these decimal fractions exact, where repeated double
                    // addition would drift.
                    buffMeasuredValue.Add(new DataPoint(Convert.ToDouble(millisecond)
                        , ConvertToRangeDouble(comBuffMeasuredValue.MeasuredValue[j])));

                    decimal cycle = Convert.ToDecimal(MeasureCyclesMSec
                        [this.Settings.SamplingCycle]);
                    decimal times = Convert.ToDecimal(BuffThinOutNumberOfTimes[thinOutSetting]);
                    millisecond += cycle * times / 1000;
                }
            }
            // The measured values are published before the additional info is read. A cancel or
            // failure in the next loop therefore leaves a new BuffMeasuredValue next to an old
            // BuffAdditionalData, and no change notification is raised for either.
            BuffMeasuredValue = buffMeasuredValue;

            // The additional info uses the same chunk arithmetic as the measured values, with
            // additionalReadMaxCount as the chunk size. It stores one byte per sample.
            List<byte> buffAdditionalData = new List<byte>();
            loopCount = Math.Ceiling((double)samplingCount / additionalReadMaxCount);
            restCount = samplingCount % additionalReadMaxCount;
            readCount = additionalReadMaxCount;
            for (int i = 0; i < loopCount; i++)
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return BufferingResult.DataTransferCanceled;
                }

                if (i == loopCount - 1)
                {
                    if (restCount == 0)
                    {
                        readCount = additionalReadMaxCount;
                    }
                    else
                    {
                        readCount = restCount;
                    }
                }
                else
                {
                    readCount = additionalReadMaxCount;
                }

                ComSetBuffInfo comSetBuffInfo = new ComSetBuffInfo(i * additionalReadMaxCount);
                if (!SendCommand(comSetBuffInfo))
                {
                    LogPrint(LogLevels.Error, string.Format("バッファリングの付加情報{0}番のセットに失敗しました", i));
                    return BufferingResult.Failed;
                }

                ComBuffInfo comBuffInfo = new ComBuffInfo(readCount);
                if (!SendCommand(comBuffInfo))
                {
                    LogPrint(LogLevels.Error, string.Format("バッファリングの付加情報{0}番の取得に失敗しました", i));
                    return BufferingResult.Failed;
                }

                for (int j = 0; j < readCount; j++)
                {
                    buffAdditionalData.Add(comBuffInfo.BuffInfo[j]);
                }
            }
            BuffAdditionalData = buffAdditionalData;

            BuffThinOutSetting = thinOutSetting;

            // The notifications go through the dispatcher so bound views update on the UI thread.
            // Invoke blocks until they have been raised.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                OnPropertyChanged(() => this.BuffMeasuredValue);
                OnPropertyChanged(() => this.BuffAdditionalData);
            }));

            return BufferingResult.Succeed;
        }

        /// <summary>
        /// バッファリングをキャンセルする
        /// </summary>
        /// <returns>結果</returns>
        public BufferingResult CancelBuffering()
        {
            // When the cancel command itself fails, buffering may have finished already. A Success
            // status in that case is reported as Canceled, since there is no capture left to stop.
            if (!SendCommand(new ComCancelBuffering()))
            {
                ComBuffState comBufferingGetState = new ComBuffState();
                if (!SendCommand(comBufferingGetState))
                {
                    LogPrint(LogLevels.Error, "バッファリングの状態取得に失敗しました");
                    return BufferingResult.CancelFailed;
                }

                if (comBufferingGetState.Status == HLGBufferingStatus.Success)
                {
                    return BufferingResult.Canceled;
                }
                else
                {
                    LogPrint(LogLevels.Error, "バッファリングのキャンセルに失敗しました");
                    return BufferingResult.CancelFailed;
                }
            }

            // 送信は出来ているが動作完了が分からないのでバッファリング状態で待ち続けるのを避けるため
            // リトライできる場合は最大数回、リトライ可能な状態になるまで待機させる
            int cancelRetryCount = 0;
            // The status is queried while the count is 0, 1, 2 and 3, with a one-second sleep
            // after each check. After the fourth check the count is 3, which is greater than 2, so
            // the method gives up having spent about four seconds sleeping.
            const int cancelRetryCountMax = 2; // リトライ回数
            ComBuffState bufferingState = new ComBuffState();
            while (true)
            {
                if (!SendCommand(bufferingState))
                {
                    LogPrint(LogLevels.Error, "バッファリングの状態取得に失敗しました");
                    return BufferingResult.CancelFailed;
                }

                // Once the command has been sent, a status of Unknown is taken as confirmation
                // that buffering was cancelled. Any other status keeps the loop waiting.
                if (bufferingState.Status == HLGBufferingStatus.Unknown)
                {
                    LogPrint(LogLevels.Info, "バッファリングのキャンセルに成功しました");
                    return BufferingResult.Canceled;
                }

                Thread.Sleep(1000);

                if (cancelRetryCount > cancelRetryCountMax)
                {
                    LogPrint(LogLevels.Error, "バッファリングのキャンセルに失敗しました");
                    return BufferingResult.CancelFailed;
                }

                cancelRetryCount++;
                continue;
            }
        }

        /// <summary>
        /// バッファリング測定値をクリアする
        /// </summary>
        public void ClearBuffMeasuredValue()
        {
            // A fresh empty list is assigned instead of clearing the old one, so anything holding
            // the previous list keeps its contents. The notification is raised on the calling
            // thread, not through the dispatcher.
            this.BuffMeasuredValue = new List<DataPoint>();
            OnPropertyChanged(() => this.BuffMeasuredValue);
        }

        #endregion

        #region ReadWrite

        /// <summary>
        /// タイミング入力を読み込む
        /// </summary>
        /// <returns>結果</returns>
        public bool ReadTimingInput()
        {
            // The timing mode is read first and written into Settings.TimingMode as a side effect,
            // even though the method returns only the input state.
            ComTimingMode comTimingMode = new ComTimingMode();
            if (!SendCommand(comTimingMode))
            {
                LogPrint(LogLevels.Error, "トリガモードの取得に失敗しました");
                return false;
            }
            this.Settings.TimingMode = comTimingMode.TimingMode;

            ComTimingState comTimingState = new ComTimingState();
            if (!SendCommand(comTimingState))
            {
                LogPrint(LogLevels.Error, "タイミング入力の取得に失敗しました");
                return false;
            }

            // False means either that a command failed or that the timing input is off. Callers
            // can tell the two apart only through the error log.
            return comTimingState.TimingInput;
        }

        /// <summary>
        /// タイミング入力を書き込む
        /// </summary>
        /// <param name="input">タイミング入力の値</param>
        /// <returns>結果</returns>
        public bool WriteTimingInput(bool input)
        {
            // The method returns true as soon as the device accepts the command. The timing input
            // is not read back to confirm it.
            ComTimingInput comTimingInput = new ComTimingInput(input);
            if (!SendCommand(comTimingInput))
            {
                LogPrint(LogLevels.Error, "タイミング入力の設定に失敗しました");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 測定値リセットを行う
        /// </summary>
        /// <returns>結果</returns>
        public bool WriteMeasuredValueReset()
        {
            if (!SendCommand(new ComMeasuredValueReset()))
            {
                LogPrint(LogLevels.Error, "測定値リセットに失敗しました");
                return false;
            }

            return true;
        }

        /// <summary>
        /// しきい値を読み込む
        /// </summary>
        /// <returns>結果</returns>
        public bool ReadThreshold()
        {
            // The flag is cleared before the read, so it stays false after any failure and never
            // carries over an old success.
            IsSucceedReadThreshold = false;
            ComThreshold comThreshold = new ComThreshold();
            if (!SendCommand(comThreshold))
            {
                LogPrint(LogLevels.Error, "しきい値取得に失敗しました");
                return IsSucceedReadThreshold;
            }

            // The raw device values go through ConvertToRangeDouble before they are stored, so
            // Settings holds the converted figures. Settings is updated only after a successful
            // read.
            Settings.HighValue = ConvertToRangeDouble(comThreshold.HighValue);
            Settings.LowValue = ConvertToRangeDouble(comThreshold.LowValue);
            Settings.Hysteresis = ConvertToRangeDouble(comThreshold.Hysteresis);

            IsSucceedReadThreshold = true;
            return IsSucceedReadThreshold;
        }

        /// <summary>
        /// しきい値を読み込む
        /// </summary>
        /// <returns>結果</returns>
        public bool ReadThresholdLogging()
        {
            // Same read as ReadThreshold, except that the command gets a CdcTimeout of 100.
            IsSucceedReadThreshold = false;
            ComThreshold comThreshold = new ComThreshold() { CdcTimeout = 100 };
            if (!SendCommand(comThreshold))
            {
                LogPrint(LogLevels.Error, "しきい値取得に失敗しました");
                return IsSucceedReadThreshold;
            }

            Settings.HighValue = ConvertToRangeDouble(comThreshold.HighValue);
            Settings.LowValue = ConvertToRangeDouble(comThreshold.LowValue);
            Settings.Hysteresis = ConvertToRangeDouble(comThreshold.Hysteresis);

            IsSucceedReadThreshold = true;
            return IsSucceedReadThreshold;
        }

        /// <summary>
        /// バンク情報を読み込む
        /// </summary>
        /// <returns>結果</returns>
        public bool ReadBankNumber()
        {
            IsSucceedReadBankNumber = false;
            ComBankNumber comBankNumber = new ComBankNumber();
            if (!SendCommand(comBankNumber))
            {
                LogPrint(LogLevels.Error, "バンク情報取得に失敗しました");
                return IsSucceedReadBankNumber;
            }

            // The detail-text notification is raised only when the bank actually changes, which
            // avoids a UI refresh on every poll.
            if (this.SelectedBank != comBankNumber.BankNumber)
            {
                this.SelectedBank = comBankNumber.BankNumber;
                OnPropertyChanged(() => MeasuredValueDetailText);
            }

            // BankNumber is reassigned on every successful read, whether or not SelectedBank
            // changed.
            this.BankNumber = (int)comBankNumber.BankNumber;

            IsSucceedReadBankNumber = true;
            return IsSucceedReadBankNumber;
        }

        /// <summary>
        /// バンク情報を読み込む
        /// </summary>
        /// <returns>結果</returns>
        public bool ReadBankNumberLogging()
        {
            IsSucceedReadBankNumber = false;
            // Same read as ReadBankNumber, except that the command gets a CdcTimeout of 100.
            ComBankNumber comBankNumber = new ComBankNumber() { CdcTimeout = 100 };
            if (!SendCommand(comBankNumber))
            {
                LogPrint(LogLevels.Error, "バンク情報取得に失敗しました");
                return IsSucceedReadBankNumber;
            }

            if (this.SelectedBank != comBankNumber.BankNumber)
            {
                this.SelectedBank = comBankNumber.BankNumber;
                OnPropertyChanged(() => MeasuredValueDetailText);
            }

            this.BankNumber = (int)comBankNumber.BankNumber;

            IsSucceedReadBankNumber = true;
            return IsSucceedReadBankNumber;
        }

        #endregion

        #region IMaintenance

        /// <summary>
        /// 設定値をパラメータへ保存する
        /// </summary>
        public void SaveSettingsToTemp()
        {
            // A deep copy is taken so that later edits to Settings cannot change the saved
            // snapshot.
            this.tmpSettings = DeepCopyHelper.DeepCopy(Settings);
        }

        /// <summary>
        /// 設定値をパラメータから読込む
        /// </summary>
        public void LoadSettingsFromTemp()
        {
            // Restoring uses up the snapshot, so a second call without a new SaveSettingsToTemp
            // changes nothing. Calling it before any save is also a no-op.
            if (this.tmpSettings != null)
            {
                this.Settings = DeepCopyHelper.DeepCopy(this.tmpSettings);
                this.tmpSettings = null;
            }
        }

        /// <summary>
        /// コピー可能か確認する
        /// </summary>
        /// <returns>結果</returns>
        public CopyStatus CanCopy()
        {
            // Copying is always allowed. Copy returns null, and Paste receives the source
            // controller itself instead of a copied payload.
            return CopyStatus.Possibility;
        }

        /// <summary>
        /// コピー先から貼り付け要求があったとき
        /// </summary>
        /// <returns>コピー対象のパラメータ</returns>
        public object Copy()
        {
            return null;
        }

        /// <summary>
        /// 貼り付け可能か確認する
        /// </summary>
        /// <param name="sourceObject">コピー対象のパラメータ</param>
        /// <returns>結果</returns>
        public PasteStatus CanPaste(object sourceObject)
        {
            // Only another HLGController is accepted. Null is also rejected, because the type test
            // is false for null.
            if (sourceObject is HLGController)
            {
                return PasteStatus.Possibility;
            }
            return PasteStatus.Impossible;
        }

        /// <summary>
        /// 貼り付け要求があったとき
        /// </summary>
        /// <param name="sourceObject">コピー対象のパラメータ</param>
        /// <returns>貼り付け成否</returns>
        public bool Paste(object sourceObject)
        {
            // The source controller here is the paste target: this controller's DisplaySettings
            // overwrite the settings of sourceObject.
            if (!(sourceObject is HLGController))
            {
                return false;
            }

            HLGController pasteHLGController = sourceObject as HLGController;
            // The target's settings before the paste are kept both for the range check at the end
            // and to restore the fields below.
            HLGControllerSetting tmpPasteSettings = DeepCopyHelper.DeepCopy(pasteHLGController.DisplaySettings);
            // The whole settings object is deep-copied so the two controllers never share one
            // instance.
            pasteHLGController.DisplaySettings = DeepCopyHelper.DeepCopy(this.DisplaySettings);

            // TwoTuningMode and ZeroSet keep the target's own values and are not copied from this
            // controller.
            pasteHLGController.DisplaySettings.TwoTuningMode = tmpPasteSettings.TwoTuningMode;
            pasteHLGController.DisplaySettings.ZeroSet = tmpPasteSettings.ZeroSet;

            // 測定設定画面:センサ群が指定する小数点桁数の足りない設定を送ると送信に失敗する
            pasteHLGController.DisplaySettings.OffSet = pasteHLGController.Truncate(
                pasteHLGController.DisplaySettings.OffSet
                , pasteHLGController.MeasuredValueDecimalPlaces);
            pasteHLGController.DisplaySettings.HighValue = pasteHLGController.Truncate(
                pasteHLGController.DisplaySettings.HighValue
                , pasteHLGController.MeasuredValueDecimalPlaces);
            pasteHLGController.DisplaySettings.LowValue = pasteHLGController.Truncate(
                pasteHLGController.DisplaySettings.LowValue
                , pasteHLGController.MeasuredValueDecimalPlaces);
            pasteHLGController.DisplaySettings.Hysteresis = pasteHLGController.Truncate(
                pasteHLGController.DisplaySettings.Hysteresis
                , pasteHLGController.MeasuredValueDecimalPlaces);
            pasteHLGController.DisplaySettings.TeachingTolerance = pasteHLGController.Truncate(
                pasteHLGController.DisplaySettings.TeachingTolerance
                , pasteHLGController.MeasuredValueDecimalPlaces);

            // 貼り付け設定を設定
            this.PasteOutRangeParams = pasteHLGController.CheckOutOfRangePasteParameters(tmpPasteSettings);
            return true;
        }

        /// <summary>
        /// コピー先への貼り付けが完了したとき
        /// </summary>
        public async void CopyCompleted()
        {
            // オンライン以外ではチェックしないから
            if (!IsOnline)
            {
                return;
            }

            // 自動送信チェックが無効なら貼り付けと同時に送信を行わない
            if (!AppManager.Instance.IsAutoCheck)
            {
                return;
            }

            // 未更新ならチェック不要
            if (!IsModified())
            {
                return;
            }

            HLGControllerSettingTabPageVm settingTabPageVm = null;
            // The settings tab page view model is looked up through the main window's DataContext
            // on the UI thread. If any link in that chain is missing, the result is null and
            // nothing is sent.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                settingTabPageVm = ((Application.Current.MainWindow?.DataContext as
                    MainWindowVm)?.CurrentPageVm as MainPageVm)?.CurrentTabPageVm as HLGControllerSettingTabPageVm;
            }));

            if (settingTabPageVm == null)
            {
                return;
            }

            // An invalid combination of high value, low value and hysteresis shows a warning and
            // sends nothing.
            if (IsThresholdError(DisplaySettings.HighValue
                           , DisplaySettings.LowValue
                           , DisplaySettings.Hysteresis))
            {
                // ShowMessageDialogはUIスレッドで実行する必要がある
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ShowMessageDialog(Properties.Resources.MsgHLGSendSettingThresholdError
                        , MessageTypes.Warning);
                }));

                return;
            }

            // 書き込みロック中は送信しない
            if (AppSettings.Instance.IsWriteLock)
            {
                // ShowMessageDialogはUIスレッドで実行する必要がある
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ShowMessageDialog(Properties.Resources.MsgWriteLock, MessageTypes.Warning);
                }));
                return;
            }

            // Splashを表示
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                (Application.Current.MainWindow.DataContext as MainWindowVm).ShowSplash(
                    Properties.Resources.MsgWritingSetting);
            }));
            // WriteSettings runs on the thread pool, and the method waits for both the write and
            // the splash wait task. By the time Result is read, the task has finished, so reading
            // Result does not block.
            var task = Task.Run(() => WriteSettings());

            await Task.WhenAll(task, (Application.Current.MainWindow.DataContext as MainWindowVm).WaitSplash());

            // 送信に失敗していた場合、割り込みでダイアログを表示する。
            if (!task.Result)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The error dialog is shown while the splash is still open, and the splash
                    // closes after the dialog call returns.
                    ShowMessageDialog(this.GetComErrorMessage(), MessageTypes.Warning);
                }));
            }

            // Splash消去
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                (Application.Current.MainWindow.DataContext as MainWindowVm).CloseSplash(true);
            }));

            return;
        }

        /// <summary>
        /// 指定パラメータを貼り付ける
        /// </summary>
        /// <param name="pasteDevice">貼り付け対象の設定</param>
        /// <param name="parameterList">貼り付けする設定値</param>
        /// <returns>結果</returns>
        public bool SelectPaste(object pasteDevice, List<Enum> parameterList)
        {
            // As in Paste, the argument is the target that receives this controller's values. Only
            // the groups named in parameterList are copied, and parameterList must not be null.
            if (!(pasteDevice is HLGController))
            {
                return false;
            }

            HLGController pasteHLGController = pasteDevice as HLGController;
            // This snapshot of the target's settings before the paste is used only for the range
            // check at the end.
            HLGControllerSetting tmpPasteSettings = DeepCopyHelper.DeepCopy(pasteHLGController.DisplaySettings);

            if (parameterList.Contains(ParameterTypes.MeasuredValueReverse))
            {
                pasteHLGController.DisplaySettings.MeasuredValueReversal = this.DisplaySettings.MeasuredValueReversal;
            }

            if (parameterList.Contains(ParameterTypes.G2MeasureCycle))
            {
                pasteHLGController.DisplaySettings.SamplingCycle = this.DisplaySettings.SamplingCycle;
            }

            if (parameterList.Contains(ParameterTypes.G2Speed))
            {
                pasteHLGController.DisplaySettings.ResponseSpeed = this.DisplaySettings.ResponseSpeed;
            }

            // The span group copies the span value together with all five adjustment fields, so
            // they stay consistent with one another.
            if (parameterList.Contains(ParameterTypes.Span))
            {
                pasteHLGController.DisplaySettings.Span = this.DisplaySettings.Span;
                pasteHLGController.DisplaySettings.SpanAdjustmentType = this.DisplaySettings.SpanAdjustmentType;
                pasteHLGController.DisplaySettings.SpanAdjustmentAngle = this.DisplaySettings.SpanAdjustmentAngle;
                pasteHLGController.DisplaySettings.SpanAdjustmentVertical = this.DisplaySettings.SpanAdjustmentVertical;
                pasteHLGController.DisplaySettings.SpanAdjustmentHorizontal = this.DisplaySettings.SpanAdjustmentHorizontal;
                pasteHLGController.DisplaySettings.SpanAdjustmentHypotenuse = this.DisplaySettings.SpanAdjustmentHypotenuse;
            }

            if (parameterList.Contains(ParameterTypes.RevisionValue))
            {
                // Each numeric value is copied first and then cut down to the target's decimal
                // places, the same way Paste does it.
                pasteHLGController.DisplaySettings.OffSet = this.DisplaySettings.OffSet;
                pasteHLGController.DisplaySettings.OffSet = pasteHLGController.Truncate(
                pasteHLGController.DisplaySettings.OffSet
                , pasteHLGController.MeasuredValueDecimalPlaces);
            }

            // The hold-mode group carries both the measure mode and the timing mode.
            if (parameterList.Contains(ParameterTypes.HoldMode))
            {
                pasteHLGController.DisplaySettings.MeasureMode = this.DisplaySettings.MeasureMode;
                pasteHLGController.DisplaySettings.TimingMode = this.DisplaySettings.TimingMode;
            }

            if (parameterList.Contains(ParameterTypes.G2HiSet))
            {
                pasteHLGController.DisplaySettings.HighValue = this.DisplaySettings.HighValue;
                pasteHLGController.DisplaySettings.HighValue = pasteHLGController.Truncate(
                pasteHLGController.DisplaySettings.HighValue
                , pasteHLGController.MeasuredValueDecimalPlaces);

            }

            if (parameterList.Contains(ParameterTypes.G2LoSet))
            {
                pasteHLGController.DisplaySettings.LowValue = this.DisplaySettings.LowValue;
                pasteHLGController.DisplaySettings.LowValue = pasteHLGController.Truncate(
                pasteHLGController.DisplaySettings.LowValue
                , pasteHLGController.MeasuredValueDecimalPlaces);
            }

            if (parameterList.Contains(ParameterTypes.Teach))
            {
                pasteHLGController.DisplaySettings.TeachingMode = this.DisplaySettings.TeachingMode;
            }

            if (parameterList.Contains(ParameterTypes.Tol))
            {
                pasteHLGController.DisplaySettings.TeachingTolerance = this.DisplaySettings.TeachingTolerance;
                pasteHLGController.DisplaySettings.TeachingTolerance = pasteHLGController.Truncate(
                pasteHLGController.DisplaySettings.TeachingTolerance
                , pasteHLGController.MeasuredValueDecimalPlaces);
            }

            if (parameterList.Contains(ParameterTypes.G2Hyster))
            {
                pasteHLGController.DisplaySettings.Hysteresis = this.DisplaySettings.Hysteresis;
                pasteHLGController.DisplaySettings.Hysteresis = pasteHLGController.Truncate(
                pasteHLGController.DisplaySettings.Hysteresis
                , pasteHLGController.MeasuredValueDecimalPlaces);
            }

            // The output-judgement group copies the delay timer type together with its delay time.
            if (parameterList.Contains(ParameterTypes.OutJudge))
            {
                pasteHLGController.DisplaySettings.DelayTimerType = this.DisplaySettings.DelayTimerType;
                pasteHLGController.DisplaySettings.DelayTime = this.DisplaySettings.DelayTime;
            }

            if (parameterList.Contains(ParameterTypes.AlarmDeferredTimes))
            {
                pasteHLGController.DisplaySettings.AlarmDelayCount = this.DisplaySettings.AlarmDelayCount;
            }

            if (parameterList.Contains(ParameterTypes.AlarmDigitalOutputType))
            {
                pasteHLGController.DisplaySettings.AlarmDigitalOutputType = this.DisplaySettings.AlarmDigitalOutputType;
            }

            if (parameterList.Contains(ParameterTypes.BankSetting))
            {
                pasteHLGController.DisplaySettings.BankSetting = this.DisplaySettings.BankSetting;
            }

            if (parameterList.Contains(ParameterTypes.G2Digit))
            {
                pasteHLGController.DisplaySettings.PanelDisplay = this.DisplaySettings.PanelDisplay;
            }

            if (parameterList.Contains(ParameterTypes.G2Eco))
            {
                pasteHLGController.DisplaySettings.IsEcoMode = this.DisplaySettings.IsEcoMode;
            }

            if (parameterList.Contains(ParameterTypes.DisplayReverse))
            {
                pasteHLGController.DisplaySettings.IsReverse = this.DisplaySettings.IsReverse;
            }

            if (parameterList.Contains(ParameterTypes.KeyLock))
            {
                pasteHLGController.DisplaySettings.IsKeyLock = this.DisplaySettings.IsKeyLock;
            }

            if (parameterList.Contains(ParameterTypes.LanguageSetting))
            {
                pasteHLGController.DisplaySettings.LanguageSetting = this.DisplaySettings.LanguageSetting;
            }

            // 貼り付け設定を設定
            pasteHLGController.PasteOutRangeParams.Clear();
            pasteHLGController.PasteOutRangeParams.AddRange(
                pasteHLGController.CheckOutOfRangePasteParameters(tmpPasteSettings));

            return true;
        }
        #endregion

        /// <summary>
        /// レーザ投光を開始する
        /// </summary>
        /// <returns>結果</returns>
        public bool StartLaser()
        {
            // ComLazerOff with true starts emission, and the same command with false stops it in
            // StopLaser. ComSave is sent next. If ComSave fails, the method returns false even
            // though the emission change was already accepted.
            ComLazerOff comLazerOff = new ComLazerOff(true);
            if (!SendCommand(comLazerOff))
            {
                LogPrint(LogLevels.Error, "投光開始に失敗しました");
                return false;
            }

            ComSave comSave = new ComSave();
            if (!SendCommand(comSave))
            {
                LogPrint(LogLevels.Error, "レーザーON保存に失敗しました");
                return false;
            }

            return true;
        }

        /// <summary>
        /// レーザ投光を停止する
        /// </summary>
        /// <returns>結果</returns>
        public bool StopLaser()
        {
            // Mirrors StartLaser with false. A failed save also returns false after the laser has
            // already been stopped.
            ComLazerOff comLazerOff = new ComLazerOff(false);
            if (!SendCommand(comLazerOff))
            {
                LogPrint(LogLevels.Error, "投光停止に失敗しました");
                return false;
            }

            ComSave comSave = new ComSave();
            if (!SendCommand(comSave))
            {
                LogPrint(LogLevels.Error, "レーザーOFF保存に失敗しました");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the sensor status and sets IsLaserStart from its Lazer flag. On failure it returns
        /// false and leaves IsLaserStart unchanged.
        /// </summary>
        public bool ReadLaserStatus()
        {
            ComSensorStatus comSensorStatus = new ComSensorStatus();
            if (!SendCommand(comSensorStatus))
            {
                LogPrint(LogLevels.Error, "レーザ投光状態取得に失敗しました");
                return false;
            }

            this.IsLaserStart = comSensorStatus.State.HasFlag(HLGStatus.Lazer);

            return true;
        }

        /// <summary>
        /// 値の切り捨て
        /// </summary>
        /// <param name="value">切り捨てる値</param>
        /// <param name="digits">小数点以下桁数</param>
        /// <returns>truncate後の値</returns>
        public double Truncate(double value , int digits)
        {
            // The value is converted to decimal so the scaling is exact. Convert.ToDecimal throws
            // for NaN, infinity and values outside the decimal range, and it rounds to 15
            // significant digits.
            decimal decimalValue = System.Convert.ToDecimal(value);
            decimalValue = Truncate(decimalValue, digits);
            return System.Convert.ToDouble(decimalValue);
        }

        /// <summary>
        /// 値の切り捨て
        /// </summary>
        /// <param name="value">切り捨てる値</param>
        /// <param name="digits">小数点以下桁数</param>
        /// <returns>truncate後の値</returns>
        public decimal Truncate(decimal value, int digits)
        {
            // The multiplier is 10 to the power of digits. A digits value of 0 or less leaves it
            // at 1, which cuts the value to a whole number.
            decimal decimalDigit = 1.0m;
            for (int i = 0; i < digits; i++)
            {
                decimalDigit = decimalDigit * 10;
            }
            value = value * decimalDigit;
            // Math.Truncate cuts toward zero. With 2 digits, 1.239 becomes 123.9, then 123, then
            // 1.23, and -1.239 becomes -1.23. A very large digits value can overflow the decimal
            // multiply.
            value = Math.Truncate(value);
            return value / decimalDigit;
        }

        #endregion

    }
}
