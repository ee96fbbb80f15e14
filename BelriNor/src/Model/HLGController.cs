/*
 * Models one measuring controller as a device-tree node and monitor source. It derives the tree
 * icon, status text and measured-value strings from the raw measured value, the HLGStatus flags
 * and the error count. It compares the edited DisplaySettings with the Settings that were read. It
 * polls the controller by passing command objects to SendCommand: the received-light wave, the
 * tree measured value and the logging records. Results are stored in shared fields and properties.
 * Change notifications are raised on the UI thread through Application.Current.Dispatcher.Invoke.
 * Logging fills preallocated LoggingDataList slots at loggingIndex, while nowLoggingNo tracks the
 * last device record number taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Solriro.Models;
using Solriro.Types;
using CommonUI.UserControls.DeviceTree;
using AldaTia.Logs;
using AldaTia.Utilities;
using AldaTia.Utilities.Attributes;
using AldaTia.Utilities.Helpers;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using OxyPlot;

namespace BelriNor.Model
{
	/// <summary>
	/// HLG（HL-G2-B1/B2/B3）コントローラーを表すクラス
	/// </summary>
	public partial class HLGController : ConetDevice, IDeviceTreeItem, IMonitor, IMaintenance, ISetting, IDisposable
	{
		#region -- プロパティ --

		/// <summary>
		/// 接続状態
		/// </summary>
		public ConetEnums.ConnectionStatus ConnectionState
		{
			get
			{
				// While offline, DeviceInfo is not read at all and the getter returns
				// byte.MaxValue cast to the enum, so callers get that fixed value instead of the
				// stored connection state.
				if (!this.IsOnline)
				{
					return (ConetEnums.ConnectionStatus)byte.MaxValue;
				}

				return this.DeviceInfo.ConnectionInfo.ConnectionState;
			}

			set
			{
				// Writes made while offline are dropped silently, and no change notification is
				// raised for them.
				if (!this.IsOnline)
				{
					return;
				}

				this.DeviceInfo.ConnectionInfo.ConnectionState = value;
				this.OnPropertyChanged(() => this.ConnectionState);
			}
		}

		#region -- IDeviceTreeItem --

		/// <summary>
		/// 子階層があること
		/// </summary>
		public bool HasChildrenItem
		{
			get { return false; }
		}

		/// <summary>
		/// 現在のテレグラムタイプをクリッピングしているかどうか
		/// </summary>
		public bool IsClipping
		{
			get
			{
				return this.isClipping;
			}

			set
			{
				// The equality guard means a notification is raised only on a real change, unlike
				// IsSelected, which notifies on every set.
				if (this.isClipping == value)
				{
					return;
				}

				this.isClipping = value;
				this.OnPropertyChanged(() => this.IsClipping);
			}
		}

		/// <summary>
		/// 子階層リスト
		/// </summary>
		public List<IDeviceTreeItem> Children
		{
			get { return null; }
		}

		/// <summary>
		/// 表示状態（アイコン）
		/// </summary>
		public DisplayStates DisplayState
		{
			get
			{
				// The checks run in priority order: error count, the Alarm flag, the three
				// sentinel raw values, then the Go, High and Low flags, and Off otherwise. For
				// example, a status with both Alarm and GoBeforeTimer set shows Alarm, and a raw
				// value equal to plusOverMeasuredValue shows Error even when Go is set.
				if (this.ErrorCount > 0)
				{
					return DisplayStates.Error;
				}

				if (this.HLGStatus.HasFlag(HLGStatus.Alarm))
				{
					return DisplayStates.Alarm;
				}
				else if (this.RealMeasuredValue == this.measureOffValue)
				{
					return DisplayStates.Off;
				}
				else if (this.RealMeasuredValue == this.plusOverMeasuredValue)
				{
					return DisplayStates.Error;
				}
				else if (this.RealMeasuredValue == this.minusOverMeasuredValue)
				{
					return DisplayStates.Error;
				}
				else if (this.HLGStatus.HasFlag(HLGStatus.GoBeforeTimer))
				{
					return DisplayStates.Go;
				}
				else if (this.HLGStatus.HasFlag(HLGStatus.HighBeforeTimer))
				{
					return DisplayStates.Warn;
				}
				else if (this.HLGStatus.HasFlag(HLGStatus.LowBeforeTimer))
				{
					return DisplayStates.Warn;
				}

				return DisplayStates.Off;
			}
		}

		/// <summary>
		/// <see cref="P:BelriNor.Model.HLGController.DisplayState" />プロパティのテキスト。
		/// </summary>
		public string DisplayStateText
		{
			get
			{
				// Follows the same order as DisplayState, so the two must be changed together.
				// Here the two over-range cases get separate OverPlus and OverMinus texts, while
				// the icon shows Error for both.
				if (this.ErrorCount > 0)
				{
					return Resources.ControllerStatusError;
				}

				if ((this.HLGStatus & HLGStatus.Alarm) == HLGStatus.Alarm)
				{
					return Resources.ControllerStatusAlarm;
				}
				else if (this.RealMeasuredValue == this.measureOffValue)
				{
					return Resources.ControllerStatusOff;
				}
				else if (this.RealMeasuredValue == this.plusOverMeasuredValue)
				{
					return Resources.ControllerStatusOverPlus;
				}
				else if (this.RealMeasuredValue == this.minusOverMeasuredValue)
				{
					return Resources.ControllerStatusOverMinus;
				}
				else if ((this.HLGStatus & HLGStatus.GoBeforeTimer) == HLGStatus.GoBeforeTimer)
				{
					return Resources.ControllerStatusGo;
				}
				else if ((this.HLGStatus & HLGStatus.HighBeforeTimer) == HLGStatus.HighBeforeTimer)
				{
					return Resources.ControllerStatusHigh;
				}
				else if ((this.HLGStatus & HLGStatus.LowBeforeTimer) == HLGStatus.LowBeforeTimer)
				{
					return Resources.ControllerStatusLow;
				}

				return Resources.ControllerStatusOff;
			}
		}

		public string OperationAppText
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// 測定値（デバイスリストで表示する文字列）
		/// </summary>
		public string MeasuredValueText
		{
			get
			{
				// Online, the text comes from MeasuredValueToString, which may itself return
				// MeasureOffString. Offline, MeasureOffString is used directly; the "mm" suffix is
				// added in both cases.
				if (this.IsOnline)
				{
					return this.MeasuredValueToString() + "mm";
				}

				return this.MeasureOffString + "mm";
			}
		}

		/// <summary>
		/// 測定値（デバイスリストの下に表示する文字列）
		/// </summary>
		public string MeasuredValueDetailText
		{
			get
			{
				// Offline yields an empty detail line; online it shows the display label of
				// SelectedBank.
				if (!this.IsOnline)
				{
					return string.Empty;
				}

				return EnumDisplayNameBaseAttribute.GetLabel(this.SelectedBank);
			}
		}

		/// <summary>
		/// センサヘッドの種類。
		/// </summary>
		public string HeadTypeText
		{
			get
			{
				return EnumDisplayNameBaseAttribute.GetLabel(this.RangeType);
			}
		}

		/// <summary>
		/// [追加]ボタンが使用可能か
		/// </summary>
		public bool IsAddDeviceButtonEnabled
		{
			get { return false; }
		}

		/// <summary>
		/// 有効か
		/// </summary>
		public bool IsEnabled { get; set; }

		/// <summary>
		/// 展開しているか
		/// </summary>
		public bool IsExpanded
		{
			// The node never expands, which matches HasChildrenItem being false and Children being
			// null, so the setter discards any value.
			get { return false; }

			set { }
		}

		/// <summary>
		/// 選択されているか
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return this.isSelected;
			}

			set
			{
				// There is no equality check here, so setting the same value still raises
				// PropertyChanged.
				this.isSelected = value;
				this.OnPropertyChanged(() => this.IsSelected);
			}
		}

		/// <summary>
		/// レーザ照射状態
		/// </summary>
		public bool IsLaserStart
		{
			get
			{
				return this.isLaserStart;
			}

			set
			{
				this.isLaserStart = value;
				this.OnPropertyChanged(() => this.IsLaserStart);
			}
		}

		/// <summary>
		/// 最後の要素か
		/// </summary>
		public bool IsLastItem
		{
			get { return true; }
			set { }
		}

		/// <summary>
		/// 親も選択されているか
		/// </summary>
		public bool IsParentSelected
		{
			get { return false; }
			set { }
		}

		/// <summary>
		/// マスターかどうか
		/// </summary>
		public bool IsMaster
		{
			get { return false; }
		}

		/// <summary>
		/// Get/Set書き込み確認を必要とするか
		/// </summary>
		public bool IsWriteConfirmation { get; set; }

		/// <summary>
		/// 表示状態
		/// </summary>
		public Visibility Visibility
		{
			get
			{
				return this.visibility;
			}
			set
			{
				this.visibility = value;
				this.OnPropertyChanged(() => this.Visibility);
			}
		}

		/// <summary>
		/// エラー状態
		/// </summary>
		public bool IsLabelError { get; set; }

		/// <summary>
		/// 現在値。
		/// </summary>
		public int RealMeasuredValue { get; set; }


		#endregion

		/// <summary>
		/// バンク番号
		/// </summary>
		public double BankNumber { get; set; }

		/// <summary>
		/// バンク番号を読み込めたかどうか。
		/// </summary>
		public bool IsSucceedReadBankNumber { get; private set; }

		/// <summary>
		/// しきい値を読み込めたかどうか。
		/// </summary>
		public bool IsSucceedReadThreshold { get; private set; }

		/// <summary>
		/// ロギングデータインデックス
		/// </summary>
		public int LoggingIndex
		{
			get { return this.loggingIndex; }
		}

		/// <summary>
		/// ロギングデータリスト
		/// </summary>
		public List<MeasuredValueLoggingData> LoggingDataList
		{
			get
			{
				// The lock is held only while the reference is read; the caller gets the shared
				// list instance and indexes it after the lock is released.
				lock (this.lockObject)
				{
					return this.loggingDataList;
				}
			}
		}

		/// <summary>
		/// 測定値表示モードのアイコンリスト
		/// </summary>
		public List<HLGDigitTypes> PanelDisplayItems
		{
			get { return this.panelDisplayRangeItems[this.RangeType]; }
		}

		/// <summary>
		/// 測定可能スコープ[mm]
		/// </summary>
		public int MeasurableScope
		{
			get
			{
				// Maps each range type to a fixed scope in millimetres. An unexpected type
				// triggers a design assertion and falls back to 10, the same value as Range30.
				switch (this.RangeType)
				{
					case HLG2RangeTypes.Range30:
						return 10;
					case HLG2RangeTypes.Range50:
						return 20;
					case HLG2RangeTypes.Range85:
						return 40;
					case HLG2RangeTypes.Range120:
						return 60;
					case HLG2RangeTypes.Range250:
						return 300;
					default:
						ConetLog.Assert(false, LogTypes.HardwareDesignCheck, "設計上距離タイプが5種以外になることはない想定。");
						return 10;
				}
			}
		}

		/// <summary>
		/// 測定値（mm）の小数点桁数（精度）
		/// </summary>
		public int MeasuredValueDecimalPlaces
		{
			get
			{
				// The same count drives both the round-down and the format width in
				// MeasuredValueToString; for example, Range30 gives four decimals and Range250
				// gives two.
				switch (this.RangeType)
				{
					case HLG2RangeTypes.Range30:
						return 4;
					case HLG2RangeTypes.Range50:
						return 3;
					case HLG2RangeTypes.Range85:
						return 3;
					case HLG2RangeTypes.Range120:
						return 3;
					case HLG2RangeTypes.Range250:
						return 2;
					default:
						return 2;
				}
			}
		}

		/// <summary>
		/// デバイスタイプ情報
		/// </summary>
		public DeviceTreeDeviceTypes DeviceTreeDeviceTypes
		{
			get { return DeviceTreeDeviceTypes.HLG; }
		}


		public SLMPDemandRunStatus SLMPDemandRunStatus
		{
			get;
			private set;
		}

		public HLGThinOutSettings BuffThinOutSetting
		{
			get;
			private set;
		}


		/// <summary>
		/// 受光量ピーク文字列
		/// </summary>
		public string PeakString
		{
			get
			{
				// Shows "-" when the peak still equals the initial sentinel or the cell lies
				// outside 0 to 511. This is the same test that ReadRecievedWave uses before
				// placing the peak points.
				if (this.peakRaw == this.recievedWaveGraphPeekInit
					|| this.peakCellRaw < 0
					|| this.peakCellRaw > 511)
				{
					return "-";
				}
				return this.peakRaw.ToString();
			}
		}

		/// <summary>
		/// 受光量ピーク位置文字列
		/// </summary>
		public string PeakCellString
		{
			get
			{
				if (this.peakRaw == this.recievedWaveGraphPeekInit
					|| this.peakCellRaw < 0
					|| this.peakCellRaw > 511)
				{
					return "-";
				}
				return this.peakCellRaw.ToString();
			}
		}

		#endregion

		/// <summary>
		/// 初期化
		/// </summary>
		public void CommInit()
		{
			// Does nothing when no communication object has been assigned.
			if (null != comm)
			{
				comm.Init();
			}
		}

		/// <summary>
		/// Disposeする。
		/// </summary>
		public void Dispose()
		{
			// Only comm is released, and only if it implements IDisposable; no other state of the
			// controller is cleared.
			IDisposable disposable = this.comm as IDisposable;

			if (null != disposable)
			{
				disposable.Dispose();
			}
		}

		/// <summary>
		/// コピー完了を通知する
		/// </summary>
		public void EventCopyComplete()
		{
			// The event is raised with null event arguments, so handlers must not depend on them.
			if (this.EventCopyCompleted != null)
			{
				this.EventCopyCompleted(this, null);
			}
		}

		/// <summary>
		/// 設定更新を通知する
		/// </summary>
		public void EvenSettingUpdate()
		{
			// Like EventCopyComplete, this raises its event with null arguments and does nothing
			// when no handler is attached.
			if (EventSettingUpdated != null)
			{
				EventSettingUpdated(this, null);
			}
		}

		/// <summary>
		/// 現在の設定が読み込んだ設定から変更されているかどうかを判定する。
		/// </summary>
		/// <returns>変更されていればtrue、そうではなければfalse。</returns>
		public bool IsModified()
		{
			// Each difference is ORed into result, so every comparison runs and any single
			// mismatch makes the method return true.
			bool result = false;

			result |= !EqualsHelper.ValueEquals<bool>(this.Settings.MeasuredValueReversal, this.DisplaySettings.MeasuredValueReversal);
			result |= !EqualsHelper.ValueEquals<double>(this.Settings.Span, this.DisplaySettings.Span);
			result |= !EqualsHelper.ValueEquals<double>(this.Settings.OffSet, this.DisplaySettings.OffSet);
			result |= !EqualsHelper.ValueEquals<TimingModes>(this.Settings.TimingMode, this.DisplaySettings.TimingMode);
			result |= !EqualsHelper.ValueEquals<MeasuredModes>(this.Settings.MeasureMode, this.DisplaySettings.MeasureMode);
			result |= !EqualsHelper.ValueEquals<double>(this.Settings.HighValue, this.DisplaySettings.HighValue);
			result |= !EqualsHelper.ValueEquals<double>(this.Settings.LowValue, this.DisplaySettings.LowValue);
			result |= !EqualsHelper.ValueEquals<double>(this.Settings.Hysteresis, this.DisplaySettings.Hysteresis);
			result |= !EqualsHelper.ValueEquals<HLGTeachingModes>(this.Settings.TeachingMode, this.DisplaySettings.TeachingMode);
			result |= !EqualsHelper.ValueEquals<double>(this.Settings.TeachingTolerance, this.DisplaySettings.TeachingTolerance);
			result |= !EqualsHelper.ValueEquals<HLG2DelayTimerTypes>(this.Settings.DelayTimerType, this.DisplaySettings.DelayTimerType);
			// DelayTime counts only when the edited timer type is neither Off nor Hold, so a
			// changed delay that those types hide does not mark the settings modified.
			if (this.DisplaySettings.DelayTimerType != HLG2DelayTimerTypes.Off && this.DisplaySettings.DelayTimerType != HLG2DelayTimerTypes.Hold)
			{
				result |= !EqualsHelper.ValueEquals<int>(this.Settings.DelayTime, this.DisplaySettings.DelayTime);
			}
			result |= !EqualsHelper.ValueEquals<ushort>(this.Settings.AlarmDelayCount, this.DisplaySettings.AlarmDelayCount);
			// The alarm output type counts only when the edited AlarmDelayCount is not zero.
			if (this.DisplaySettings.AlarmDelayCount != 0)
			{
				result |= !EqualsHelper.ValueEquals<AlarmOutputTypes>(this.Settings.AlarmDigitalOutputType, this.DisplaySettings.AlarmDigitalOutputType);
			}
			result |= !EqualsHelper.ValueEquals<HLGDigitTypes>(this.Settings.PanelDisplay, this.DisplaySettings.PanelDisplay);
			result |= !EqualsHelper.ValueEquals<bool>(this.Settings.IsEcoMode, this.DisplaySettings.IsEcoMode);
			result |= !EqualsHelper.ValueEquals<bool>(this.Settings.IsReverse, this.DisplaySettings.IsReverse);
			result |= !EqualsHelper.ValueEquals<bool>(this.Settings.IsKeyLock, this.DisplaySettings.IsKeyLock);
			result |= !EqualsHelper.ValueEquals<LanguageModes>(this.Settings.LanguageSetting, this.DisplaySettings.LanguageSetting);
			result |= !EqualsHelper.ValueEquals<bool>(this.Settings.TwoTuningMode, this.DisplaySettings.TwoTuningMode);
			result |= !EqualsHelper.ValueEquals<SamplingCycleTypes>(this.Settings.SamplingCycle, this.DisplaySettings.SamplingCycle);
			result |= !EqualsHelper.ValueEquals<AverageTimeTypes>(this.Settings.ResponseSpeed, this.DisplaySettings.ResponseSpeed);

			result |= !EqualsHelper.ValueEquals<HLG2BankSetting>(this.Settings.BankSetting, this.DisplaySettings.BankSetting);
			//// バンク選択設定は想定しないため、IsModified判定から除外

			return result;
		}

		/// <summary>
		/// 測定値を表示用の文字列に変換する
		/// </summary>
		/// <returns>測定値の文字列</returns>
		public string MeasuredValueToString()
		{
			// ErrorCount and the four sentinel raw values all yield MeasureOffString. Note that
			// alarmMeasuredValue is checked here but not in DisplayState.
			if (this.ErrorCount > 0
				|| this.RealMeasuredValue == this.plusOverMeasuredValue
				|| this.RealMeasuredValue == this.alarmMeasuredValue
				|| this.RealMeasuredValue == this.minusOverMeasuredValue
				|| this.RealMeasuredValue == this.measureOffValue)
			{
				return this.MeasureOffString;
			}

			// The raw integer is first converted by ConvertToRangeDouble and then passed to
			// ToRoundDown with the range's decimal place count.
			double result = this.ConvertToRangeDouble(this.RealMeasuredValue);
			result = ConvertHelper.ToRoundDown(result, this.MeasuredValueDecimalPlaces);

			// The inner Format builds the pattern itself; for example, three places gives
			// "{0:F3}", so 1.5 would print as "1.500".
			return string.Format(string.Format("{{0:F{0}}}", this.MeasuredValueDecimalPlaces), result);
		}

		#region -- ビジネスロジック --

		/// <summary>
		/// 受光量波形取得
		/// </summary>
		/// <returns></returns>
		public bool ReadRecievedWave()
		{
			var waveList = new List<DataPoint>();

			// With errors present or the Lazer flag clear, no commands are sent. An empty wave is
			// published, both peak points move to the out-of-range value, and the method still
			// returns true.
			if (this.ErrorCount > 0 || !this.HLGStatus.HasFlag(HLGStatus.Lazer))
			{
				this.ReceivedWave = waveList;
				this.PeekPoint = new DataPoint(this.recievedWaveGraphOutOfRangeValue, this.recievedWaveGraphOutOfRangeValue);
				this.PeekCellPoint = new DataPoint(this.recievedWaveGraphOutOfRangeValue, this.recievedWaveGraphOutOfRangeValue);

				// Invoke runs synchronously on the UI thread, so the polling thread waits until
				// the bindings have been notified.
				Application.Current.Dispatcher.Invoke(
					() =>
					{
						this.OnPropertyChanged(() => this.ReceivedWave);
						this.OnPropertyChanged(() => this.PeekPoint);
						this.OnPropertyChanged(() => this.PeekCellPoint);
					});

				return true;
			}

			// The wave is read in five blocks. Each point's x is its index in the block plus
			// blockNo times 123; for example, block 2 index 5 gives x = 251. If any block fails,
			// the method returns false and the points already gathered are discarded, leaving
			// ReceivedWave as it was.
			for (int blockNo = 0; blockNo < 5; blockNo++)
			{
				var receivedWave = new ComReceivedWave(blockNo);

				if (!this.SendCommand(receivedWave))
				{
					this.LogPrint(LogLevels.ERR, string.Format("受光量波形（{0}）取得に失敗しました", blockNo));
					return false;
				}

				var cellList = receivedWave.ReceivedWave.Select((v, i) => new { v, i });

				foreach (var data in cellList)
				{
					waveList.Add(new DataPoint((data.i + (blockNo * 123)), data.v));
				}

				// デバイスリスト用のステータス情報取得
				if (blockNo == 4)
				{
					if (this.HLGStatus != receivedWave.Status)
					{
						this.HLGStatus = receivedWave.Status;
						Application.Current.Dispatcher.Invoke(
							() =>
							{
								this.OnPropertyChanged(() => this.DisplayState);
								this.OnPropertyChanged(() => this.DisplayStateText);
								this.OnPropertyChanged(() => this.IoTFlagType);
								this.OnPropertyChanged(() => this.Input);
							});
					}

					if (this.AlarmStatus != receivedWave.AlarmStatus)
					{
						this.AlarmStatus = receivedWave.AlarmStatus;
						Application.Current.Dispatcher.Invoke(
							() =>
							{
								this.OnPropertyChanged(() => this.AlarmStatus);
							});
					}

					if (this.WarnStatus != receivedWave.WarnStatus)
					{
						this.WarnStatus = receivedWave.WarnStatus;
						Application.Current.Dispatcher.Invoke(
							() =>
							{
								this.OnPropertyChanged(() => this.WarnStatus);
							});
					}

					if (this.ErrorStatus != receivedWave.ErrorStatus)
					{
						this.ErrorStatus = receivedWave.ErrorStatus;
						Application.Current.Dispatcher.Invoke(
							() =>
							{
								this.OnPropertyChanged(() => this.ErrorStatus);
							});
					}

					if (RealMeasuredValue != receivedWave.MeasuredValue)
					{
						this.RealMeasuredValue = receivedWave.MeasuredValue;

						Application.Current.Dispatcher.Invoke(
							() =>
							{
								this.OnPropertyChanged(() => this.MeasuredValueText);
								this.OnPropertyChanged(() => this.DisplayState);
								this.OnPropertyChanged(() => this.DisplayStateText);
							});
					}

					// An invalid peak moves both points to the out-of-range value. Otherwise
					// PeekPoint sits at (cell, peak) and PeekCellPoint marks the same cell on the
					// x axis at zero.
					if (receivedWave.Peek == this.recievedWaveGraphPeekInit
						|| receivedWave.PeekCell < 0
						|| receivedWave.PeekCell > 511)
					{
						this.PeekPoint = new DataPoint(this.recievedWaveGraphOutOfRangeValue, this.recievedWaveGraphOutOfRangeValue);
						this.PeekCellPoint = new DataPoint(this.recievedWaveGraphOutOfRangeValue, this.recievedWaveGraphOutOfRangeValue);
					}
					else
					{
						this.PeekPoint = new DataPoint(receivedWave.PeekCell, receivedWave.Peek);
						this.PeekCellPoint = new DataPoint(receivedWave.PeekCell, 0);
					}
					// The raw peak and cell are stored even when invalid, so PeakString and
					// PeakCellString repeat the validity check themselves.
					this.peakRaw = receivedWave.Peek;
					this.peakCellRaw = receivedWave.PeekCell;


				}
			}

			this.ReceivedWave = waveList;
			Application.Current.Dispatcher.Invoke(
				() =>
				{
					this.OnPropertyChanged(() => this.ReceivedWave);
					this.OnPropertyChanged(() => this.PeekPoint);
					this.OnPropertyChanged(() => this.PeekCellPoint);
					this.OnPropertyChanged(() => this.ArrowStartPoint);
					this.OnPropertyChanged(() => this.ArrowEndPoint);
					this.OnPropertyChanged(() => this.ArrowTextContent);
				});

			return true;
		}

		/// <summary>
		/// ツリー表示データ取得
		/// </summary>
		/// <returns></returns>
		public bool ReadTreeValue()
		{
			// 測定値取得
			var measuredValue = new ComMeasuredValue();

			// A single measured-value command is sent. On failure the error is logged, false is
			// returned, and RealMeasuredValue keeps its previous value.
			if (!this.SendCommand(measuredValue))
			{
				this.LogPrint(LogLevels.ERR, "測定値取得に失敗しました");
				return false;
			}

			if (RealMeasuredValue != measuredValue.MeasuredValue)
			{
				this.RealMeasuredValue = measuredValue.MeasuredValue;

				Application.Current.Dispatcher.Invoke(
					() =>
					{
						this.OnPropertyChanged(() => this.MeasuredValueText);
						this.OnPropertyChanged(() => this.DisplayState);
						this.OnPropertyChanged(() => this.DisplayStateText);
					});
			}

			return true;
		}

		/// <summary>
		/// ロギングデータ取得
		/// </summary>
		/// <returns></returns>
		public LoggingStatus ReadLoggingValue()
		{

			// Values that were not read successfully are logged as NaN, so a record never carries
			// BankNumber or threshold values unless their read flags are set.
			double unwrappedBankNumber = this.IsSucceedReadBankNumber ? this.BankNumber : double.NaN;
			double unwrappedHighValue = this.IsSucceedReadThreshold ? this.Settings.HighValue : double.NaN;
			double unwrappedLowValue = this.IsSucceedReadThreshold ? this.Settings.LowValue : double.NaN;
			double unwrappedHysteresis = this.IsSucceedReadThreshold ? this.Settings.Hysteresis : double.NaN;

			var loggingData = new ComLoggingData();
			bool commSucceed = this.SendCommand(loggingData);
			if (commSucceed)
			{
				// If the record number being followed is no longer in the returned batch, tracking
				// resets to 0, and the next step resynchronises on the newest record.
				if (this.nowLoggingNo != 0 && !loggingData.Datas.Any(a => a.No == this.nowLoggingNo))
				{
					this.nowLoggingNo = 0;
				}

				if (nowLoggingNo == 0)
				{
					// When resynchronising, only the single record chosen by SearchNewLoggingData
					// is stored, using one slot.
					var newData = SearchNewLoggingData(loggingData.Datas);

					// Timestamps are synthetic: each stored slot advances LoggingDatetime by
					// SamplingCycle milliseconds rather than reading the clock.
					this.LoggingDatetime = LoggingDatetime.AddMilliseconds(AppManager.Instance.SamplingCycle);

					this.LoggingDataList[loggingIndex].AcquiredTime = this.LoggingDatetime;
					this.LoggingDataList[loggingIndex].BankNumber = unwrappedBankNumber;
					this.LoggingDataList[loggingIndex].HighValue = unwrappedHighValue;
					this.LoggingDataList[loggingIndex].LowValue = unwrappedLowValue;
					this.LoggingDataList[loggingIndex].Hysteresis = unwrappedHysteresis;
					this.UpdateLoggingData(loggingIndex, newData.Value, newData.ErrorCode, true);

					this.nowLoggingNo = newData.No;
					this.loggingIndex++;
				}
				else
				{
					// ExtractLoggingData picks records from the batch based on nowLoggingNo. They
					// are stored in order until the list reaches loggingDataMax, and nowLoggingNo
					// follows the last one stored.
					var getLoggingDataList = ExtractLoggingData(nowLoggingNo, loggingData.Datas);

					for (int i = 0; i < getLoggingDataList.Count && loggingIndex < this.loggingDataMax; i++)
					{
						var loggingDat = getLoggingDataList[i];
						this.LoggingDatetime = LoggingDatetime.AddMilliseconds(AppManager.Instance.SamplingCycle);

						this.LoggingDataList[loggingIndex].AcquiredTime = this.LoggingDatetime;
						// A slot already marked IsUpdated keeps its values and gets only a new
						// timestamp, but loggingIndex still advances past it.
						if (!this.LoggingDataList[loggingIndex].IsUpdated)
						{
							this.LoggingDataList[loggingIndex].BankNumber = unwrappedBankNumber;
							this.LoggingDataList[loggingIndex].HighValue = unwrappedHighValue;
							this.LoggingDataList[loggingIndex].LowValue = unwrappedLowValue;
							this.LoggingDataList[loggingIndex].Hysteresis = unwrappedHysteresis;
							this.UpdateLoggingData(loggingIndex, loggingDat.Value, loggingDat.ErrorCode, true);
						}
						this.loggingIndex++;
						this.nowLoggingNo = loggingDat.No;
					}
				}
			}
			else //データ取り損ねたコマンド
			{
				// 取得していない分のデータを補間する。
				int addValueNum = 0;
				// 最後にデータ取得した時間
				var befChkTime = this.LoggingDatetime;
				// 現在時刻
				var nowTime = DateTime.Now;
				// 差分時間
				var difTime = nowTime.Subtract(befChkTime);

				// どのくらいタイマを指定しても取れる部分をマージナルとして設定
				int marginalValue = 10;

				// This fills the gap after a failed read. Because timestamps are synthetic, the
				// gap is how far LoggingDatetime lags the clock. For example, with SamplingCycle
				// 100 and 350 ms elapsed: 100 / 10 = 10 and 350 / 10 = 35, so Floor(3.5) = 3 empty
				// slots are written. The integer division drops remainders, so a cycle of 105 is
				// also treated as 10.
				int tmpSamplingCyrcle = AppManager.Instance.SamplingCycle / marginalValue;
				double logDat = difTime.TotalMilliseconds / marginalValue;
				// 量を検出する
				addValueNum = (int)Math.Floor(logDat / tmpSamplingCyrcle);

				// 差の数分回してデータを作成する
				for (int cnt = 0; cnt < addValueNum && loggingIndex < this.loggingDataMax; cnt++)
				{
					// データ格納箇所には、NGや入力値が無い値を設定する。

					this.LoggingDatetime = LoggingDatetime.AddMilliseconds(AppManager.Instance.SamplingCycle);
					// Filler slots get the current bank and threshold values but are written
					// through UpdateLoggingData with a value and code of zero and the final flag
					// false.
					this.LoggingDataList[loggingIndex].AcquiredTime = this.LoggingDatetime;
					this.LoggingDataList[loggingIndex].BankNumber = unwrappedBankNumber;
					this.LoggingDataList[loggingIndex].HighValue = unwrappedHighValue;
					this.LoggingDataList[loggingIndex].LowValue = unwrappedLowValue;
					this.LoggingDataList[loggingIndex].Hysteresis = unwrappedHysteresis;
					this.UpdateLoggingData(loggingIndex, 0, 0, false);
					this.loggingIndex++;
				}

				// After a failure, tracking resets, so the next successful read resynchronises on
				// the newest device record.
				this.nowLoggingNo = 0;
			}

			// Once the list is full, DataMax is returned before the graph refresh, so the slots
			// filled in this call are not drawn here.
			if (this.loggingIndex >= this.loggingDataMax)
			{
				return LoggingStatus.DataMax;
			}


			Application.Current.Dispatcher.Invoke(
					() =>
					{
						// measureGraphUpdatingFlg works as a re-entrancy guard. It is cleared
						// before UpdateMeasuredGraph and restored in finally, so an exception
						// never leaves the graph refresh disabled.
						if (measureGraphUpdatingFlg)
						{
							try
							{
								// 多重処理のNGを避けるため、処理の最初にFalseをセット、
								measureGraphUpdatingFlg = false;
								this.UpdateMeasuredGraph();
							}
							catch (Exception e)
							{
								// 表示が閉じたタイミングで呼ばれるため、Nullやサイズで落ちるのを防ぐ。
								LogPrint(LogLevels.ERR, e.Message);
							}
							finally
							{
								measureGraphUpdatingFlg = true;
							}
						}
					});

			return LoggingStatus.Continue;
		}

		#endregion
	}
}
