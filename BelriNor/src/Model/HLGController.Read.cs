/*
 * Reads the sensor's state and settings through command objects and publishes the results as bound
 * properties and graph points. Each read builds a command and sends it with SendCommand; on
 * failure it logs and returns false at once, and on success it copies the results into fields and
 * raises change notifications, most of them through the application dispatcher.
 * UpdateMeasuredGraph consumes LoggingDataList from plottedCount onward and adds points to
 * MeasuredValues on the UI thread. It shares plottedCount, the X-axis bounds and the slider state
 * with the slider-drag handlers and ClearLoggingValue. ReadBank and WriteBank switch the bank and
 * then call ReadSettings or WriteSettings, and ReadSettings fills Settings before it replaces
 * DisplaySettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using CommonUI.UserControls.DeviceTree;
using OxyPlot;

using BelriNor.Drivers.HLG.Command;
using BelriNor.Properties;
using BelriNor.UserControls.MeasuredValueGraph;

namespace BelriNor.Model
{
    /// <summary>
    /// ビューからデータにアクセスするためのクラスです。
    /// スレッドからはルートのディスパッチャを使用してください。
    /// </summary>
    public partial class HLGController : ConetDevice, IDeviceTreeItem, Solriro.Models.IMonitor, Solriro.Models.IMaintenance, Solriro.Models.ISetting, IDisposable
    {
        #region Methods

        /// <summary>
        /// 外部データから画面反映用として値を作る場合に利用する。
        /// 内部で配列を作って代入しているので、ロギング周期を短くすると
        /// オーバーヘッドが大きくなる可能性がある。
        /// </summary>
        public void UpdateMeasuredGraph()
        {
            // スライダが右端なら追従する
            if (SliderValue < SliderMaximum)
            {
                // When the slider is left of its maximum, nothing is consumed and plottedCount
                // stays put, so the logged entries wait and are plotted in one batch once the
                // slider is back at the right end.
                return;
            }

            int finishIndex = 0;
            // Searches from the end for the newest entry flagged IsUpdated and yields -1 when no
            // entry is flagged.
            int lastIndex = LoggingDataList.FindLastIndex(loggingData => loggingData.IsUpdated);
            if (lastIndex >= 0)
            {
                // finishIndex is the number of new entries from plottedCount through lastIndex
                // inclusive. For example, plottedCount 10 and lastIndex 14 give 5 entries (10 to
                // 14), and lastIndex 9 gives 0, an empty batch.
                finishIndex = lastIndex - plottedCount + 1;
            }
            else
            {
                // With no updated entry at all, the graph, counters and axes are left unchanged.
                return;
            }

            // GetRange takes a start index and a count, so finishIndex is used here as a length,
            // not as an end index.
            List<MeasuredValueLoggingData> plotData = this.LoggingDataList.GetRange(plottedCount, finishIndex);
            List<DataPoint> tmpPlotData = new List<DataPoint>();
            // Both lists hold indices within this batch, which match the positions in tmpPlotData
            // that the dispatcher loop below looks them up by.
            List<int> errorIndexList = new List<int>();
            List<int> notAcquiredIndexList = new List<int>();

            for (int i = 0; i < finishIndex; i++)
            {
                // axisXLastValue persists across calls and advances by plotInterval for each
                // point, so X keeps growing from where the previous batch ended.
                double currentValueX = axisXLastValue;
                double currentValueY = 0;
                if (plotData[i].IsAcquired == true)
                {
                    switch (plotData[i].MeasuredValueProperty)
                    {
                        // 正常データ
                        case MeasuredValuePropertyType.Valid:
                            // 測定値
                            currentValueY = plotData[i].MeasuredValue;
                            // A valid entry is drawn at its measured value and lands in neither
                            // index list, so it gets the normal background.
                            break;

                        // 測定値表示＋警報
                        case MeasuredValuePropertyType.Alarm1_With_Value:
                            currentValueY = plotData[i].MeasuredValue;
                            // The two valued alarm cases keep the real measured value for Y but
                            // are still marked for the error or alarm background.
                            errorIndexList.Add(i);
                            break;

                        case MeasuredValuePropertyType.Alarm2:
                            currentValueY = plotData[i].MeasuredValue;
                            errorIndexList.Add(i);
                            break;

                        // 不定＋エラー
                        case MeasuredValuePropertyType.Indefinite:
                            // MeasuredValues only grows inside the dispatcher block below, so
                            // every filled point in this batch repeats the last point of earlier
                            // batches, not an earlier point of the same batch. On an empty graph,
                            // LastOrDefault yields the default DataPoint, so Y becomes 0.
                            currentValueY = this.MeasuredValues.LastOrDefault().Y;
                            // Plain Indefinite is coloured as not acquired, while
                            // Indefinite_With_Alarm1 below is coloured as error or alarm.
                            notAcquiredIndexList.Add(i);
                            break;

                        // 不定＋警報
                        case MeasuredValuePropertyType.Indefinite_With_Alarm1:
                            currentValueY = this.MeasuredValues.LastOrDefault().Y;
                            errorIndexList.Add(i);
                            break;

                        // 測定値非表示＋警報も、不定も、エラーも、過負荷も、直前の値で埋める
                        case MeasuredValuePropertyType.Alarm1_Without_Value:
                        case MeasuredValuePropertyType.Error:
                        case MeasuredValuePropertyType.Over_Plus:
                        case MeasuredValuePropertyType.Over_Minus:
                            // These four properties carry no usable value, so they repeat the last
                            // plotted Y and are coloured as error or alarm.
                            currentValueY = this.MeasuredValues.LastOrDefault().Y;
                            errorIndexList.Add(i);
                            break;
                    }
                }
                else
                {
                    // 取得自体に失敗している場合
                    currentValueY = this.MeasuredValues.LastOrDefault().Y;
                    // An entry whose acquisition failed is handled like Indefinite: it repeats the
                    // last Y and gets the not-acquired background.
                    notAcquiredIndexList.Add(i);
                }

                // A property value not matched by the switch keeps Y at 0 and lands in neither
                // list, so it is drawn with the normal background.
                tmpPlotData.Add(new DataPoint(currentValueX, currentValueY));
                axisXLastValue += plotInterval;
                // plottedCount advances once per consumed entry, so the next call starts at the
                // first entry not yet plotted.
                plottedCount++;
            }

            // 途中で止めていた対象期間のグラフの描画が終わった段階で、可動し始める
            if (plottedCount >= AxisXBasePlotCount)
            {
                // ロギング時はX軸を右端に追従させる
                AxisXMax = plotInterval * finishIndex + AxisXMax;
                // Both bounds move by the same amount, so the window width stays fixed; for
                // example, 5 new entries with plotInterval 0.1 shift it right by 0.5. Until
                // plottedCount reaches AxisXBasePlotCount, the window stays where it is and points
                // fill it from the left.
                AxisXMin = plotInterval * finishIndex + AxisXMin;
                // SliderMaximum grows by the batch size and the value is pinned to it, so the
                // follow check at the top passes on the next call.
                SliderMaximum += finishIndex;
                SliderValue = SliderMaximum;
            }

            // Invoke runs synchronously on the UI thread, so MeasuredValues and the background
            // event subscribers are touched only there, and all points are added by the time the
            // method returns.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                for (int i = 0; i < tmpPlotData.Count; i++)
                {
                    // Each batch index sits in at most one of the two lists, so exactly one
                    // background event is raised per point.
                    bool normalFlg = true;

                    // 背景色を更新
                    if (errorIndexList.Any(index => index == i))
                    {
                        normalFlg = false;
                        // LastBackgroundColorType passes the colour of the previous point. Because
                        // lastBackgroundColorType is a field, the first point of a batch is
                        // compared with the last point of the previous call.
                        this.EventMeasuredValueGraphBackgroundUpdated?.Invoke(this, new AnnotationEventArgs()
                        {
                            XPoint = tmpPlotData[i].X,
                            Width = plotInterval,
                            BackgroundColorType = AnnotationEventArgs.ColorType.ErrorOrAlarm,
                            LastBackgroundColorType = lastBackgroundColorType
                        });
                        lastBackgroundColorType = AnnotationEventArgs.ColorType.ErrorOrAlarm;
                    }

                    // 無反応
                    if (notAcquiredIndexList.Any(index => index == i))
                    {
                        normalFlg = false;
                        this.EventMeasuredValueGraphBackgroundUpdated?.Invoke(this, new AnnotationEventArgs()
                        {
                            XPoint = tmpPlotData[i].X,
                            Width = plotInterval,
                            BackgroundColorType = AnnotationEventArgs.ColorType.NotAcquired,
                            LastBackgroundColorType = lastBackgroundColorType
                        });
                        lastBackgroundColorType = AnnotationEventArgs.ColorType.NotAcquired;
                    }

                    // 通常時
                    if (normalFlg)
                    {
                        this.EventMeasuredValueGraphBackgroundUpdated?.Invoke(this, new AnnotationEventArgs()
                        {
                            XPoint = tmpPlotData[i].X,
                            Width = plotInterval,
                            BackgroundColorType = AnnotationEventArgs.ColorType.Normal,
                            LastBackgroundColorType = lastBackgroundColorType
                        });
                        lastBackgroundColorType = AnnotationEventArgs.ColorType.Normal;
                    }

                    // グラフに値を提示
                    this.MeasuredValues.Add(tmpPlotData[i]);
                }
            });
        }

		/// <summary>
		/// 記録された値を消去します
		/// </summary>
		public void ClearLoggingValue()
		{
            // The list is cleared and then refilled with loggingDataMax blank entries, so it keeps
            // its fixed length rather than becoming empty.
            LoggingDataList.Clear();
            // The logging position, logging number and graph update flag are reset together with
            // the list, so the next logging run starts from the first slot.
            this.loggingIndex = 0;
			this.measureGraphUpdatingFlg = true;
			this.nowLoggingNo = 0;

			for (int i = 0; i < loggingDataMax; i++)
			{
				LoggingDataList.Add(new MeasuredValueLoggingData());
			}

			// The graph is cleared only after the logging list has been rebuilt.
			ClearMeasuredValueGraph();
		}

        /// <summary>
        /// マウスでスライダを動かしているときは可動をとめる
        /// </summary>
        public void MeasuredValueGraphStartSliderDrag()
        {
            // 先頭まで表示していない間は、マウスでスライダを動かしている場合でも更新を停めない
            if (plottedCount < AxisXBasePlotCount)
            {
                // While the window is still filling, the drag is ignored and isSliderDrag stays
                // false.
                return;
            }
            // Records that the drag started once the window was full; the completion handler acts
            // only when this flag is set.
            isSliderDrag = true;
        }

        /// <summary>
        /// スライダを動かしたことで一度停まっていた可動ステータスを可動に戻す
        /// </summary>
        public void MeasuredValueGraphCompletedSliderDrag()
        {
            // A completion without a recorded start leaves the axes alone.
            if (!isSliderDrag)
            {
                return;
            }
            // Following resumes only if the slider is released at its maximum; otherwise the flag
            // stays set and the window stays where the user left it.
            if (this.SliderValue >= this.SliderMaximum)
            {
                // Rebuilds the window to show the last AxisXBasePlotCount points. For example,
                // plottedCount 150, AxisXBasePlotCount 100 and plotInterval 0.1 give AxisXMin 5.1
                // and AxisXMax 15.1, a width of 10.0.
                this.AxisXMin = (plottedCount - AxisXBasePlotCount + 1) * plotInterval;
                this.AxisXMax = (plottedCount + 1) * plotInterval;
                this.isSliderDrag = false;
            }
        }

        /// <summary>
        /// エラー・アラームを表示する為のリードコマンドです
        /// </summary>
        /// <returns>取得に成功したか</returns>
        public bool ReadErrorAndAlarm()
		{
			BelriNor.Drivers.HLG.Command.ComSensorStatus statusCommand = new BelriNor.Drivers.HLG.Command.ComSensorStatus();
			// The status command is sent first; if it fails, the error items are not read and
			// HLGStatus keeps its previous value.
			if (!SendCommand(statusCommand))
			{
				this.LogPrint(LogLevels.Error, "センサ状態取得に失敗しました");
				return false;
			}

            bool backLightControlState;
            // ReadErrorItems reports through its out parameter whether the display must be
            // refreshed; if it fails, the method returns false without touching HLGStatus.
            if (!ReadErrorItems(out backLightControlState))
            {
                return false;
            }

            // The condition is true when the status changed or the out flag is set. With the flag
            // set, HLGStatus is reassigned and notifications are raised even for an unchanged
            // status.
            if (!(this.HLGStatus == statusCommand.State) | backLightControlState)
            {
                this.HLGStatus = statusCommand.State;
                // Notifications are marshalled synchronously to the UI thread, because this method
                // is called from worker threads.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    OnPropertyChanged(() => this.DisplayState);
                    OnPropertyChanged(() => this.DisplayStateText);
                    OnPropertyChanged(() => this.IoTFlagType);
                });
            }

            return true;
		}

		/// <summary>
		/// インジケータの表示更新を行います
		/// バンク1ならティーチング中はIO出力を反映させない。
		/// </summary>
		/// <returns>コマンドに正常に応答したか</returns>
		public bool ReadIoIndicatorLogging()
		{
			BelriNor.Drivers.HLG.Command.ComSensorStatus statusCommand = new BelriNor.Drivers.HLG.Command.ComSensorStatus();
			if (!SendCommand(statusCommand))
			{
				this.LogPrint(LogLevels.Error, "センサ状態取得に失敗しました");
				return false;
			}

			// An unchanged status returns success without any notification. This variant reads no
			// error items and notifies Input only.
			if (this.HLGStatus == statusCommand.State)
				return true;

			this.HLGStatus = statusCommand.State;
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				OnPropertyChanged(() => this.Input);
			});

			return true;
		}

		public bool ReadIoIndicator()
		{
			BelriNor.Drivers.HLG.Command.ComSensorStatus statusCommand = new BelriNor.Drivers.HLG.Command.ComSensorStatus();
			if (!SendCommand(statusCommand))
			{
				this.LogPrint(LogLevels.Error, "センサ状態取得に失敗しました");
				return false;
			}

            bool backLightControlState;
            if (!ReadErrorItems(out backLightControlState))
            {
                return false;
            }

            // Same change test as ReadErrorAndAlarm, but IoTFlagType is not notified here.
            if (!(this.HLGStatus == statusCommand.State) | backLightControlState)
            {
                this.HLGStatus = statusCommand.State;
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    OnPropertyChanged(() => this.DisplayState);
                    OnPropertyChanged(() => this.DisplayStateText);
                });
			}

			// Output and Input are notified on every successful call, whether or not the status
			// changed.
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				OnPropertyChanged(() => this.Output);
				OnPropertyChanged(() => this.Input);
			});

			return true;
		}

        /// <summary>
        /// IO表示取得をCDCのタイムアウト時間を短くして行います
        /// </summary>
        public bool MultiLoggingReadIoIndicator()
        {
            BelriNor.Drivers.HLG.Command.ComSensorStatus statusCommand = new BelriNor.Drivers.HLG.Command.ComSensorStatus();

            // CdcTimeout is set to 100 before sending; apart from this, the method follows the
            // same steps as ReadIoIndicator.
            statusCommand.CdcTimeout = 100;

            //コマンドが正常に応答しなかった場合
            if (!SendCommand(statusCommand))
            {
                this.LogPrint(LogLevels.Error, "センサ状態取得に失敗しました");
                return false;
            }

            bool backLightControlState;
            if(!ReadErrorItems(out backLightControlState))
            {
                return false;
            }

            if (!(this.HLGStatus == statusCommand.State) | backLightControlState)
            {
                this.HLGStatus = statusCommand.State;
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    OnPropertyChanged(() => this.DisplayState);
                    OnPropertyChanged(() => this.DisplayStateText);
                });
            }

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                OnPropertyChanged(() => this.Output);
                OnPropertyChanged(() => this.Input);
            });

            return true;
        }

		/// <summary>
		/// 情報タブ更新時に実行します
		/// </summary>
		/// <returns>コマンドが正常に応答したか</returns>
		public bool ReadInfo()
		{
			// The reads run one after another and stop at the first failure; properties assigned
			// by earlier steps keep their new values.
			BelriNor.Drivers.HLG.Command.ComFirmwareVersion firmCommand = new BelriNor.Drivers.HLG.Command.ComFirmwareVersion();
			//コマンドが正常に応答しなかった場合
			if (!SendCommand(firmCommand))
			{
				this.LogPrint(LogLevels.Error, "ファームバージョンの取得に失敗しました");
				return false;
			}

			BelriNor.Drivers.HLG.Command.ComFPGAVersion fpgaCommand = new BelriNor.Drivers.HLG.Command.ComFPGAVersion();
			//コマンドが正常に応答しなかった場合
			if (!SendCommand(fpgaCommand))
			{
				this.LogPrint(LogLevels.Error, "FPGAバージョンの取得に失敗しました");
				return false;
			}

			// The two versions are joined with a dot; for example, firmware 1.2 and FPGA 3 give
			// "1.2.3".
			this.Version = firmCommand.Version + "." + fpgaCommand.Version;

			BelriNor.Drivers.HLG.Command.ComOperatingTime timeCommand = new BelriNor.Drivers.HLG.Command.ComOperatingTime();
			//コマンドが正常に応答しなかった場合
			if (!SendCommand(timeCommand))
			{
				this.LogPrint(LogLevels.Error, "累積稼働時間取得に失敗しました");
				return false;
			}

			this.OperatingTime = timeCommand.OperatingTime;

			BelriNor.Drivers.HLG.Command.ComBankNumber bankCommand = new BelriNor.Drivers.HLG.Command.ComBankNumber();
			//コマンドが正常に応答しなかった場合
			if (!SendCommand(bankCommand))
			{
				this.LogPrint(LogLevels.Error, "バンク情報取得に失敗しました");
				return false;
			}

			// This notification is raised on the calling thread, not through the dispatcher like
			// the Label update below.
			if (this.SelectedBank != bankCommand.BankNumber)
			{
				this.SelectedBank = bankCommand.BankNumber;
				OnPropertyChanged(() => this.MeasuredValueDetailText);
			}

			BelriNor.Drivers.HLG.Command.ComLabel labelCommand = new BelriNor.Drivers.HLG.Command.ComLabel();
			//コマンドが正常に応答しなかった場合
			if (!SendCommand(labelCommand))
			{
				this.LogPrint(LogLevels.Error, "ラベルの読み込みに失敗しました");
				return false;
			}

			//バインドプロパティのを更新
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				// The comparison and the assignment both run inside the dispatcher, so Label and
				// its notification change together on the UI thread.
				if (this.Label != labelCommand.Label)
				{
					this.Label = labelCommand.Label;
					OnPropertyChanged(() => this.Label);
				}
			});


			BelriNor.Drivers.HLG.Command.ComEthernetConfig networkCommand = new BelriNor.Drivers.HLG.Command.ComEthernetConfig();
			//コマンドが正常に応答しなかった場合
			if (!SendCommand(networkCommand))
			{
				this.LogPrint(LogLevels.Error, "Ethernet設定の書き込みに失敗しました");
				return false;
			}

			//まとめて接続情報を作り直す事ができないモデルなので、今回のような作りにしてます。
			// Only a link that has an IPv4 entry takes the Ethernet settings.
			if (this.DeviceInfo.ConnectionInfo.IPv4.Count > 0)
			{
				// Only the first IPv4 entry is updated: Port2 receives the tool port and Port1
				// receives the Modbus port.
				this.DeviceInfo.ConnectionInfo.IPv4[0].IpAddress = networkCommand.IpAddress;
				this.DeviceInfo.ConnectionInfo.IPv4[0].Subnet = networkCommand.SubnetMask;
				this.DeviceInfo.ConnectionInfo.IPv4[0].Gateway = networkCommand.DefaultGateway;
				this.DeviceInfo.ConnectionInfo.IPv4[0].Port2.Number = networkCommand.ToolPortNo;
				this.DeviceInfo.ConnectionInfo.IPv4[0].Port1.Number = networkCommand.ModbusPortNo;
			}

			return true;
		}

		/// <summary>
		/// IoTフラグ用メソッドです
		/// </summary>
		/// <returns>コマンドに正常に応答したか</returns>
		public bool ReadIoTFlg()
		{
			// Alarm, warning and error status are read in that order. Each is compared with its
			// stored value and notified only on change, and a failure stops the sequence with the
			// earlier statuses already updated.
			BelriNor.Drivers.HLG.Command.ComAlarmStatus alarmStatusCommand = new BelriNor.Drivers.HLG.Command.ComAlarmStatus();
			//コマンドが正常に応答しなかった場合
			if (!SendCommand(alarmStatusCommand))
			{
				this.LogPrint(LogLevels.Error, "アラーム状態取得に失敗しました");
				return false;
			}

			//読み込んだアラームが前回の内容と異なる場合
			if (this.AlarmStatus != alarmStatusCommand.AlarmState)
			{
				this.AlarmStatus = alarmStatusCommand.AlarmState;
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					OnPropertyChanged(() => this.AlarmStatus);
				});
			}

			BelriNor.Drivers.HLG.Command.ComWarnStatus warnStatusCommand = new BelriNor.Drivers.HLG.Command.ComWarnStatus();
			//コマンドが正常に応答しなかった場合
			if (!SendCommand(warnStatusCommand))
			{
				this.LogPrint(LogLevels.Error, "警告状態取得に失敗しました");
				return false;
			}

			//読み込んだ警告が前回の内容と異なる場合
			if (this.WarnStatus != warnStatusCommand.WarnState)
			{
				this.WarnStatus = warnStatusCommand.WarnState;
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					OnPropertyChanged(() => this.WarnStatus);
				});
			}

			BelriNor.Drivers.HLG.Command.ComErrorStatus errorStatusCommand = new BelriNor.Drivers.HLG.Command.ComErrorStatus();
			//コマンドが正常に応答しなかった場合
			if (!SendCommand(errorStatusCommand))
			{
				this.LogPrint(LogLevels.Error, "エラー状態取得に失敗しました");
				return false;
			}

			//読み込んだエラーが前回の内容と異なる場合
			if (this.ErrorStatus != errorStatusCommand.ErrorState)
			{
				this.ErrorStatus = errorStatusCommand.ErrorState;
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					OnPropertyChanged(() => this.ErrorStatus);
				});
			}

			return true;
		}

		/// <summary>
		/// バンクを切り替えます。
		/// 書き込みを行った後、現在の設定を読み込みます。
		/// この動作によって切り替え先のバンクの設定が読み込まれて接続設定が変化するが、
		/// アプリ上では未反映の場合がある。
		/// </summary>
		/// <param name="number">対象のバンクの番号</param>
		/// <returns>バンク書き込みの成否</returns>
		public bool ReadBank(Solriro.Models.BankNumbers number)
		{
			// The constructor with a bank number is used here to switch the bank; the save command
			// is sent only after it succeeds.
			BelriNor.Drivers.HLG.Command.ComBankNumber bankCommand = new BelriNor.Drivers.HLG.Command.ComBankNumber(number);
			//コマンドが正常に応答しなかった場合
			if (!SendCommand(bankCommand))
			{
				LogPrint(LogLevels.Error, "バンク番号の書き込みに失敗しました");
				return false;
			}

			BelriNor.Drivers.HLG.Command.ComSave saveCommand = new BelriNor.Drivers.HLG.Command.ComSave();
			//コマンドが正常に応答しなかった場合
			if (!SendCommand(saveCommand))
			{
				LogPrint(LogLevels.Error, "バンク番号の保存に失敗しました");
				return false;
			}

			// センサの切り替えが完了するまで100msかかる
			System.Threading.Thread.Sleep(100);

			// SelectedBank is set before the settings read, and the method returns ReadSettings'
			// result, so false can also mean the bank switched but reading its settings failed.
			this.SelectedBank = number;
			OnPropertyChanged(() => this.MeasuredValueDetailText);

			// Passing true limits which setting groups are read, depending on the bank setting
			// read first.
			return ReadSettings(true);
		}

		/// <summary>
		/// バンクを切り替えます。画面上の既存の設定を対象のバンクに上書きします。
		/// </summary>
		/// <param name="number">対象のバンクの番号</param>
		/// <returns>バンク書き込みの成否</returns>
		public bool WriteBank(Solriro.Models.BankNumbers number)
		{
			// The copy is taken first because a successful ReadSettings replaces DisplaySettings;
			// it carries the on-screen values over to the new bank.
			var currentDisplaySetting = DeepCopyHelper.DeepCopy(this.DisplaySettings);

			BelriNor.Drivers.HLG.Command.ComBankNumber bankCommand = new BelriNor.Drivers.HLG.Command.ComBankNumber(number);
			//コマンドが正常に応答しなかった場合
			if (!SendCommand(bankCommand))
			{
				LogPrint(LogLevels.Error, "バンク番号の書き込みに失敗しました");
				return false;
			}

			// 現在の設定を読み込みます。
			if (!ReadSettings())
			{
				LogPrint(LogLevels.Error, "現在の設定の読み込みに失敗しました");
				return false;
			}

			// GUI上の設定を引き継ぎます。
			this.DisplaySettings = currentDisplaySetting;

			// 現在の設定を書き込みます。
			if (!WriteSettings(true))
			{
				LogPrint(LogLevels.Error, "現在の設定の書き込みに失敗しました");
				return false;
			}

			// SelectedBank changes only after the write succeeds; on an earlier failure it keeps
			// the old number even though the bank command was already accepted.
			this.SelectedBank = number;
			OnPropertyChanged(() => this.MeasuredValueDetailText);

			return true;
		}

		/// <summary>
		/// センサから設定を読みこみます
		/// </summary>
		/// <returns>正常に応答したか</returns>
		public bool ReadSettings()
		{
			// The parameterless form reads every group, because isReadBank false satisfies both
			// conditions below.
			return this.ReadSettings(isReadBank: false);
		}

		/// <summary>
		/// バンクから設定を読み込みます
		/// </summary>
		/// <param name="isReadBank">バンク読込処理内で呼ばれた設定読込であるか</param>
		/// <returns>正常に応答したか</returns>
		public bool ReadSettings(bool isReadBank)
		{
			//バンクの書き込み設定の読み込み
			BelriNor.Drivers.HLG.Command.ComBankSetting bankSettingCommand = new BelriNor.Drivers.HLG.Command.ComBankSetting();
			// The bank setting is read first because both group conditions below depend on it.
			if (!SendCommand(bankSettingCommand))
			{
				LogPrint(LogLevels.Error, "バンクの書き込み設定の読み込みに失敗しました");
				// Settings fields are assigned one by one as each read succeeds, so a failure part
				// way leaves Settings partly refreshed while DisplaySettings keeps its previous
				// value.
				return false;
			}
			this.Settings.BankSetting = bankSettingCommand.BankSetting;


			//バンク読込で呼び出された場合
			//バンク書き込み設定でS1のしきい値・出力設定を使用する場合か、ティーチングバンクと通常測定バンク以外
			if (!isReadBank || this.Settings.BankSetting == BelriNor.Drivers.HLG.Command.HLG2BankSetting.SaveThresholdSense
				 || this.Settings.BankSetting == BelriNor.Drivers.HLG.Command.HLG2BankSetting.Others)
			{
				// 1. バンクからの読み込みであり、書き込み設定がティーチングバンクへの共有でない
				// 2. バンクからの読み込みでない
				// の２つのパターンのときに読込

				//コマンドが正常に応答しなかった場合
				BelriNor.Drivers.HLG.Command.ComSpan spanCommand = new BelriNor.Drivers.HLG.Command.ComSpan();
				// This group runs when isReadBank is false or the bank setting is
				// SaveThresholdSense or Others. The raw span is divided by 10000; for example,
				// 25000 becomes 2.5.
				if (!SendCommand(spanCommand))
				{
					LogPrint(LogLevels.Error, "スパンの読み込みに失敗しました");
					return false;
				}

				//10000倍されていて取り扱いに困るため、正規化します
				this.Settings.Span = spanCommand.Span / 10000d;

				//スパン調整方法の読み込み
				BelriNor.Drivers.HLG.Command.ComSpanAdjustmentParameters spanAdjustmentParameters = new BelriNor.Drivers.HLG.Command.ComSpanAdjustmentParameters();
				if (!SendCommand(spanAdjustmentParameters))
				{
					LogPrint(LogLevels.Error, "スパン調整パラメータの読み込みに失敗しました");
					return false;
				}

				// The span adjustment type and its angle, horizontal, vertical and hypotenuse
				// values are all stored, whatever type is selected.
				this.Settings.SpanAdjustmentType = spanAdjustmentParameters.Type;
				this.Settings.SpanAdjustmentAngle = spanAdjustmentParameters.Angle;
				this.Settings.SpanAdjustmentHorizontal = spanAdjustmentParameters.Horizontal;
				this.Settings.SpanAdjustmentVertical = spanAdjustmentParameters.Vertical;
				this.Settings.SpanAdjustmentHypotenuse = spanAdjustmentParameters.Hypotenuse;

				BelriNor.Drivers.HLG.Command.ComOffSetValue offsetCommand = new BelriNor.Drivers.HLG.Command.ComOffSetValue();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(offsetCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時にオフセット値取得に失敗しました");
					return false;
				}
				this.Settings.OffSet = ConvertToRangeDouble(offsetCommand.OffSetValue);

				BelriNor.Drivers.HLG.Command.ComZeroSet zerosetCommand = new BelriNor.Drivers.HLG.Command.ComZeroSet();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(zerosetCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時にゼロセット設定取得に失敗しました");
					return false;
				}
				this.Settings.IsZeroSetOn = zerosetCommand.IsZeroSetOn;

				BelriNor.Drivers.HLG.Command.ComZeroSetValue zerosetValueCommand = new BelriNor.Drivers.HLG.Command.ComZeroSetValue();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(zerosetValueCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時にゼロセット補正値取得に失敗しました");
					return false;
				}
				this.Settings.ZeroSet = ConvertToRangeDouble(zerosetValueCommand.ZeroSetValue);


				BelriNor.Drivers.HLG.Command.ComMeasuredModes holdCommand = new BelriNor.Drivers.HLG.Command.ComMeasuredModes();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(holdCommand))
				{
					LogPrint(LogLevels.Error, "ホールドの取得に失敗しました");
					return false;
				}
				this.Settings.MeasureMode = holdCommand.MeasureMode;

				BelriNor.Drivers.HLG.Command.ComTimingMode triggerCommand = new BelriNor.Drivers.HLG.Command.ComTimingMode();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(triggerCommand))
				{
					LogPrint(LogLevels.Error, "トリガモードの取得に失敗しました");
					return false;
				}

				this.Settings.TimingMode = triggerCommand.TimingMode;
			}


			// しきい値を読み込めないのはZPLしかない
			BelriNor.Drivers.HLG.Command.ComThreshold thresholdCommand = new BelriNor.Drivers.HLG.Command.ComThreshold();
			//コマンドが正常に応答しなかった場合
			if (!SendCommand(thresholdCommand))
			{
				LogPrint(LogLevels.Error, "設定読込み時にしきい値の取得に失敗しました");
                // Thresholds are read in every case, whatever isReadBank and the bank setting are.
                return false;
			}
			this.Settings.HighValue = ConvertToRangeDouble(thresholdCommand.HighValue);
			this.Settings.LowValue = ConvertToRangeDouble(thresholdCommand.LowValue);
			this.Settings.Hysteresis = ConvertToRangeDouble(thresholdCommand.Hysteresis);

			if (!isReadBank || this.Settings.BankSetting == BelriNor.Drivers.HLG.Command.HLG2BankSetting.Others)
			{
				// This group runs only when isReadBank is false or the bank setting is Others, so
				// a bank read with SaveThresholdSense skips it.
				BelriNor.Drivers.HLG.Command.ComTeaching teachingCommand = new BelriNor.Drivers.HLG.Command.ComTeaching();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(teachingCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時にティーチングモード取得に失敗しました");
					return false;
				}
				this.Settings.TeachingMode = teachingCommand.TeachingMode;

				BelriNor.Drivers.HLG.Command.ComTeachingTolerance toleranceCommand = new BelriNor.Drivers.HLG.Command.ComTeachingTolerance();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(toleranceCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時に1点ティーチング(公差)取得に失敗しました");
					return false;
				}
				this.Settings.TeachingTolerance = ConvertToRangeDouble(toleranceCommand.TeachingTolerance);

				// 過去の動作でプリセット値がゼロ設定されていても、公差の初期値を設定する。
				if (this.Settings.TeachingTolerance == 0)
				{
					// Only an exact zero tolerance is replaced by TeachingToleranceInitValue; any
					// other value read is kept.
					this.Settings.TeachingTolerance = TeachingToleranceInitValue;
				}

				BelriNor.Drivers.HLG.Command.ComDelayTimerType delayTimerType = new BelriNor.Drivers.HLG.Command.ComDelayTimerType();
                //コマンドが正常に応答しなかった場合
                if (!SendCommand(delayTimerType))
                {
                    LogPrint(LogLevels.Error, "設定読込み時にタイマ選択取得に失敗しました");
                    return false;
                }
                this.Settings.DelayTimerType = delayTimerType.DelayTimerType;

                BelriNor.Drivers.HLG.Command.ComDelayTime delayCommand = new BelriNor.Drivers.HLG.Command.ComDelayTime();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(delayCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時にタイマ設定取得に失敗しました");
					return false;
				}
				this.Settings.DelayTime = delayCommand.DelayTime;

				BelriNor.Drivers.HLG.Command.ComAlarmDelayCount countCommand = new BelriNor.Drivers.HLG.Command.ComAlarmDelayCount();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(countCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時にアラーム遅延回数取得に失敗しました");
					return false;
				}
				this.Settings.AlarmDelayCount = countCommand.Count;

				BelriNor.Drivers.HLG.Command.ComAlarmDigitalOutputType alarmCommand = new BelriNor.Drivers.HLG.Command.ComAlarmDigitalOutputType();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(alarmCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時にアラーム時デジタル出力タイプ取得に失敗しました");
					return false;
				}
				this.Settings.AlarmDigitalOutputType = alarmCommand.Type;

				BelriNor.Drivers.HLG.Command.ComPanelDisplay panelCommand = new BelriNor.Drivers.HLG.Command.ComPanelDisplay();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(panelCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時にパネル測定値表示取得に失敗しました");
					return false;
				}
				this.Settings.PanelDisplay = panelCommand.Type;

				BelriNor.Drivers.HLG.Command.ComEcoMode econCommand = new BelriNor.Drivers.HLG.Command.ComEcoMode();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(econCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時にエコモード取得に失敗しました");
					return false;
				}
				this.Settings.IsEcoMode = econCommand.IsEcoMode;

				BelriNor.Drivers.HLG.Command.ComOrganicElExtinctionInversionMode reverseCommand = new BelriNor.Drivers.HLG.Command.ComOrganicElExtinctionInversionMode();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(reverseCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時に有機EL表示反転取得に失敗しました");
					return false;
				}
				this.Settings.IsReverse = reverseCommand.IsReverse;

				BelriNor.Drivers.HLG.Command.ComKeyLock lockCommand = new BelriNor.Drivers.HLG.Command.ComKeyLock();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(lockCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時にキーロック取得に失敗しました");
					return false;
				}
				this.Settings.IsKeyLock = lockCommand.KeyLock;

				BelriNor.Drivers.HLG.Command.ComLanguageSetting langCommand = new BelriNor.Drivers.HLG.Command.ComLanguageSetting();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(langCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時に言語設定取得に失敗しました");
					return false;
				}
				this.Settings.LanguageSetting = langCommand.Mode;

				BelriNor.Drivers.HLG.Command.ComPowerMode ldCommand = new BelriNor.Drivers.HLG.Command.ComPowerMode();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(ldCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時にLDパワー調整モード取得に失敗しました");
					return false;
				}
				// TwoTuningMode is reset first and becomes true only for PowerModeTypes.TwoTuning;
				// every other power mode leaves it false.
				this.Settings.TwoTuningMode = false;
				if (ldCommand.PowerMode == BelriNor.Drivers.HLG.Command.PowerModeTypes.TwoTuning)
				{
					this.Settings.TwoTuningMode = true;
				}

				BelriNor.Drivers.HLG.Command.ComSamplingCycle sampleCommand = new BelriNor.Drivers.HLG.Command.ComSamplingCycle();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(sampleCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時にサンプリング周期取得に失敗しました");
					return false;
				}
				this.Settings.SamplingCycle = sampleCommand.SamplingCycle;

				BelriNor.Drivers.HLG.Command.ComAverageTimes averageCommand = new BelriNor.Drivers.HLG.Command.ComAverageTimes();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(averageCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時に平均回数取得に失敗しました");
					return false;
				}
				this.Settings.ResponseSpeed = averageCommand.ResponseSpeed;

				BelriNor.Drivers.HLG.Command.ComMeasuredValueReversal rotateCommand = new BelriNor.Drivers.HLG.Command.ComMeasuredValueReversal();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(rotateCommand))
				{
					LogPrint(LogLevels.Error, "設定読込み時に測定値反転取得に失敗しました");
					return false;
				}
				this.Settings.MeasuredValueReversal = rotateCommand.MeasuredValueReversal;

				//バンク1のリードからでない場合
				BelriNor.Drivers.HLG.Command.ComBankNumber bankCommand = new BelriNor.Drivers.HLG.Command.ComBankNumber();
				//コマンドが正常に応答しなかった場合
				if (!SendCommand(bankCommand))
				{
					LogPrint(LogLevels.Error, "バンク情報取得に失敗しました");
					return false;
				}

				if (this.SelectedBank != bankCommand.BankNumber)
				{
					// SelectedBank is updated here without a property notification, unlike in
					// ReadInfo.
					this.SelectedBank = bankCommand.BankNumber;
				}
			}

			//SLMP設定の読み込み
			if (!ReadSLMPSettings())
			{
				// The SLMP settings are read last; a failure here returns before DisplaySettings
				// is replaced, so it keeps its previous value.
				return false;
			}

			//設定タブ更新時に読み込んだ値をディスプレイ設定用変数にコピーします
			this.DisplaySettings = DeepCopyHelper.DeepCopy(this.Settings);

			return true;
		}


		/// <summary>
		/// センサに設定を書き込みます
		/// 書き込みが失敗したとき、書きかけの設定が保存された状態になっている可能性がある。
		/// </summary>
		/// <returns>書き込みが正常に終了したか</returns>
		public bool WriteSettings()
		{
			// The parameterless form passes false, while WriteBank calls WriteSettings(true).
			return this.WriteSettings(false);
		}

        #endregion
    }
}
