/*
 * Backs a page that runs one buffered measurement on the selected HLG controller, graphs the
 * buffered points both whole and within a chosen X window, and exports them as evidence. Every
 * figure is read live from HLGController.BuffMeasuredValue. The whole-buffer and window Y bounds
 * both go through CalcAxisYMax or CalcAxisYMin, then CalcRange, then AdjustAxisYMax or
 * AdjustAxisYMin, and tick steps come from the two Calc…MajorStep helpers. ExecuteStartCommand
 * first lets ConfirmSaveBeforeDeleteValuationData discard old data, then runs StartBuffering on a
 * worker behind a cancellable splash and maps the BufferingResult to a dialog and, on success, to
 * UpdateState(Done). UpdateState enables or disables the window inputs, resets the window to the
 * full X axis and re-announces the bound properties, since most getters raise no notice of their
 * own. The SelectedRangeStart and SelectedRangeEnd setters keep start strictly below end, so the
 * order in which they are assigned matters.
 */
using AldaTia.Logs;
using AldaTia.Utilities.Attributes;
using SolveRex.ViewModel;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Path = System.IO.Path;
using MessageBox = System.Windows.MessageBox;
using System.Linq;
using OxyPlot;
using System.Text.RegularExpressions;
using System.Globalization;

namespace BelriNor.ViewModel.Pages
{
    /// <summary>
    /// Implements IPageVm through EnterPage and ExitPage; the page state lives in CurrentState, and
    /// the data always stays in the controller's buffer rather than in this class.
    /// </summary>
    public class HLGValuationTabPageVm : ViewModelBase, IPageVm
    {
        /// <summary>
        /// 表示画面の状態
        /// </summary>
        public enum StateFlag
        {
            /// <summary>
            /// データ計測の前
            /// </summary>
            Waiting = 0, 

            /// <summary>
            /// データ計測の後
            /// </summary>
            Done = 1
        }

        // 上下限値のマージンとして、軸全体に対し、倍する係数
        private readonly double axisYRangeCoeffi = 1.2;

        // 浮動小数点数を整数型に変換するために乗算する係数
        private readonly int axisXToIntCoeffi = (int)Math.Pow(10.0, 4.0);

        // グラフの横軸の主目盛の最小値
        private readonly decimal axisXStepMinimum = Convert.ToDecimal(Math.Pow(10.0, -4.0));

        // 選択範囲グラフのY軸の主目盛を5本分で表す
        private readonly int selectedRangeAxisYMajorStepNum = 5;

        // 選択範囲グラフのX軸の主目盛を7本分で表す
        private readonly int selectedRangeAxisXMajorStepNum = 7;

        // グラフの横軸のサンプリング数
        private int samplingNumberOfTimes = 1000;

        // 選択されたrangeの測定値(大)の表示値を保管(Graphがある時)
        private double prevRangeMeasuredValueMax = Double.NaN;
        /// <summary>
        /// Like the maximum cache above, this starts as NaN and is only overwritten by
        /// RangeMeasuredValueMin when the window holds at least one point, so a window with no
        /// points before that yields NaN.
        /// </summary>
        private double prevRangeMeasuredValueMin = Double.NaN;

        #region プロパティ
        /// <summary>
        /// 測定前、測定完了に紐づく状態フラグを保持します。純粋なデータです。
        /// </summary>
        public StateFlag CurrentState { get; set; }

        /// <summary>
        /// 評価データが空かどうかを返却する
        /// </summary>
        public bool IsValuationDataEmpty
        {
            // Read from the controller's buffer on every access, so it follows
            // ClearBuffMeasuredValue and new buffering with no field here; UpdateState raises its
            // change notice.
            get { return HLGController.BuffMeasuredValue.Count <= 0; }
        }

        /// <summary>
        /// 測定開始時刻
        /// </summary>
        private DateTime BuffStartDate { get; set; }

        /// <summary>
        /// 取得データの取得周期
        /// </summary>
        public string DataCycle
        {
            get
            {
                if (IsValuationDataEmpty)
                {
                    return "-";
                }
                // Uses the controller's BuffThinOutSetting rather than the page's
                // SelectedThinOutSetting. With a cycle of 0.5 and a thin-out factor of 10 the
                // product is 5 and the text is "5".
                return (this.MeasureCycleMSec * this.HLGController.BuffThinOutNumberOfTimes[this.HLGController.BuffThinOutSetting]).ToString();
            }
        }

        /// <summary>
        /// 間引き設定
        /// </summary>
        public List<HLGThinOutSettings> ThinOutSettingItems
        {
            // Builds a fresh list of every defined HLGThinOutSettings value on each read.
            get { return Enum.GetValues(typeof(HLGThinOutSettings)).Cast<HLGThinOutSettings>().ToList(); }
        }

        /// <summary>
        /// 間引き設定選択値
        /// </summary>
        private HLGThinOutSettings selectedThinOutSetting;

        /// <summary>
        /// 間引き設定選択値
        /// </summary>
        public HLGThinOutSettings SelectedThinOutSetting
        {
            get => this.selectedThinOutSetting;
            set
            {
                this.selectedThinOutSetting = value;
                // Only WaitingTime is announced; AxisXMax uses the same setting but is refreshed
                // only through UpdateState or RaiseAllPropertyChanged.
                this.OnPropertyChanged(() => this.WaitingTime);
            }
        }

        /// <summary>
        /// 表示中のレンジの測定値(大)
        /// </summary>
        private double RangeMeasuredValueMax
        {
            get
            {

                // There are three outcomes. Points inside [selectedRangeStart, selectedRangeEnd]
                // give their largest Y and refresh the cache. A non-empty buffer with no point in
                // the window gives the last cached maximum, or NaN if there is none yet. An empty
                // buffer falls back to AxisYMax, which is then MeasurableScope / 2.
                if (this.HLGController.BuffMeasuredValue.Count != 0)
                {
                    // 表示中のレンジの測定値の配列を取得
                    var filteredValueList = this.HLGController.BuffMeasuredValue.Where(datapoint => datapoint.X >= this.selectedRangeStart && datapoint.X <= this.selectedRangeEnd).ToList();
                    // Both window ends are inclusive, so a point lying exactly on selectedRangeEnd
                    // counts.
                    if (filteredValueList.Count > 0)
                    {
                        var rangedValueListMax = filteredValueList.Max(datapoint => datapoint.Y);

                        // 計算成功時はキャッシュとして保存(データがとられていない時の値としても使う)
                        this.prevRangeMeasuredValueMax = rangedValueListMax;

                        return rangedValueListMax;
                    }
                    else
                    {
                        // 表示レンジはデータ無し場合はグラフ表示を更新しない、キャッシュから表示を行う
                        return this.prevRangeMeasuredValueMax;
                    }
                }
                else
                {
                    return AxisYMax; 
                }
            }
        }
        /// <summary>
        /// Y軸最小値
        /// </summary>
        public double AxisYRangeMin
        {
            get
            {
                double axisYRangeMin = 0;
                // This is the smallest Y span the graph may show for the controller's range type;
                // AdjustAxisYMax and AdjustAxisYMin widen any narrower span up to it. Range types
                // not listed keep 0, which turns that widening off, because CalcRange never
                // returns a negative span for max ≥ min.
                switch (HLGController.RangeType)
                {
                    case HLG2RangeTypes.Range50:
                    case HLG2RangeTypes.Range85:
                    case HLG2RangeTypes.Range120:
                        axisYRangeMin = (double)0.01; 
                        break;
                    case HLG2RangeTypes.Range250:
                        axisYRangeMin = (double)0.1;
                        break;
                    case HLG2RangeTypes.Range30:
                        axisYRangeMin = (double)0.001;
                        break;
                    default:
                        break;
                }
                return axisYRangeMin;
            }
        }

        /// <summary>
        /// Y軸最小単位
        /// </summary>
        public double AxisYUnitMin
        {
            get
            {
                double axisYUnitMin = 0;
                // For each listed range type this is one tenth of AxisYRangeMin, and it is added
                // as extra margin on each side when a span is widened. Unlisted range types give
                // 0.
                switch (HLGController.RangeType)
                {
                    case HLG2RangeTypes.Range50:
                    case HLG2RangeTypes.Range85:
                    case HLG2RangeTypes.Range120:
                        axisYUnitMin = (double)0.001;
                        break;
                    case HLG2RangeTypes.Range250:
                        axisYUnitMin = (double)0.01;
                        break;
                    case HLG2RangeTypes.Range30:
                        axisYUnitMin = (double)0.0001;
                        break;
                    default:
                        break;
                }
                return axisYUnitMin;
            }
        }

        /// <summary>
        /// Double型の数値をInt値に切り上げるための係数
        /// </summary>
        public double AxisYToIntCoeffi
        {
            get
            {
                int AxisYToIntCoeffi = 0;
                // For each listed range type this is the reciprocal of AxisYUnitMin (1000 for
                // 0.001), so multiplying a Y value by it counts the value in smallest units before
                // CalcSelectedRangeAxisYMajorStep floors it. Unlisted range types give 0.
                switch (HLGController.RangeType)
                {
                    case HLG2RangeTypes.Range50:
                    case HLG2RangeTypes.Range85:
                    case HLG2RangeTypes.Range120:
                        AxisYToIntCoeffi = (int)Math.Pow(10.0, 3.0);
                        break;
                    case HLG2RangeTypes.Range250:
                        AxisYToIntCoeffi = (int)Math.Pow(10.0, 2.0);
                        break;
                    case HLG2RangeTypes.Range30:
                        AxisYToIntCoeffi = (int)Math.Pow(10.0, 4.0);
                        break;
                    default:
                        break;
                }
                return AxisYToIntCoeffi;
            }
        }

        /// <summary>
        /// X軸最大値
        /// </summary>
        public double AxisXMax
        {
            get
            {
                // This is the length of the full X axis: sample count × measuring cycle × thin-out
                // factor of SelectedThinOutSetting, divided by 1000. For example, 1000 samples, a
                // cycle of 0.5 and a factor of 10 give 5.
                double value = this.SamplingNumberOfTimes * this.MeasureCycleMSec * this.HLGController.BuffThinOutNumberOfTimes[this.SelectedThinOutSetting] / 1000;
                return value;
            }
        }

        /// <summary>
        /// 測定データの取得時間
        /// </summary>
        public double WaitingTime
        {
            get
            {
                // Same formula as AxisXMax. The SamplingNumberOfTimes and SelectedThinOutSetting
                // setters announce only this property, not AxisXMax.
                var thinOutNumberOfTimes = this.HLGController.BuffThinOutNumberOfTimes[this.SelectedThinOutSetting];
                var value = this.SamplingNumberOfTimes * this.MeasureCycleMSec * thinOutNumberOfTimes / 1000;
                return value;
            }
        }

        /// <summary>
        /// X軸最小値
        /// </summary>
        public double AxisXMin => 0;

        /// <summary>
        /// Y軸最大値
        /// </summary>
        public double AxisYMax
        {
            get
            {
                // With no data the axis is centred on zero and spans MeasurableScope, half on each
                // side; AxisYMin mirrors this. The check must come first because MeasuredValueMax
                // calls Enumerable.Max, which throws on an empty sequence.
                if (this.HLGController.BuffMeasuredValue.Count == 0)
                {
                    return this.HLGController.MeasurableScope / 2;
                }
                // Worked example with data Y between 1 and 3: CalcAxisYMax gives 2 + 1 × 1.2 =
                // 3.2, CalcAxisYMin gives 0.8, and CalcRange gives 2.4. That span exceeds every
                // listed AxisYRangeMin, so AdjustAxisYMax returns 3.2 unchanged.
                double axisYMax = CalcAxisYMax(MeasuredValueMax, MeasuredValueMin);
                double axisYMin = CalcAxisYMin(MeasuredValueMax, MeasuredValueMin);

                double axisYRange = CalcRange(axisYMax, axisYMin);
                axisYMax = AdjustAxisYMax(axisYRange, axisYMax);
                return axisYMax;
            }
        }

        /// <summary>
        /// Y軸最小値
        /// </summary>
        public double AxisYMin
        {
            get
            {
                if (this.HLGController.BuffMeasuredValue.Count == 0)
                {
                    return -(this.HLGController.MeasurableScope / 2);
                }
                // Both bounds are recomputed because the span passed to AdjustAxisYMin needs the
                // maximum as well. After any widening the result stays symmetric with AxisYMax
                // about the data midpoint.
                double axisYMax = CalcAxisYMax(MeasuredValueMax, MeasuredValueMin);
                double axisYMin = CalcAxisYMin(MeasuredValueMax, MeasuredValueMin);

                double axisYRange = CalcRange(axisYMax, axisYMin);
                axisYMin = AdjustAxisYMin(axisYRange, axisYMin);
                return axisYMin;
            }
        }

        /// <summary>
        /// Gives the Y tick spacing of the window graph. It takes the span between
        /// SelectedRangeAxisYMax and SelectedRangeAxisYMin, splits it into
        /// selectedRangeAxisYMajorStepNum (5) parts, and rounds down to at most two leading digits
        /// in CalcSelectedRangeAxisYMajorStep.
        /// </summary>
        public double SelectedRangeAxisYMajorStep
        {
            get
            {
                double range = CalcRange(SelectedRangeAxisYMax, SelectedRangeAxisYMin);
                var result = CalcSelectedRangeAxisYMajorStep(range, selectedRangeAxisYMajorStepNum);
                return result;
            }
        }

        /// <summary>
        /// Gives the X tick spacing of the window graph: the window width split into 7 parts and
        /// rounded up. Converting each end to decimal before subtracting gives 0.2 for 0.3 − 0.1,
        /// where double arithmetic would give 0.19999999999999998.
        /// </summary>
        public double SelectedRangeAxisXMajorStep
        {
            get
            {
                decimal range = Convert.ToDecimal(selectedRangeEnd) - Convert.ToDecimal(selectedRangeStart);
                decimal result = CalcSelectedRangeAxisXMajorStep(range, selectedRangeAxisXMajorStepNum);
                return Convert.ToDouble(result);
            }
        }
        /// <summary>
        /// Same computation as SelectedRangeAxisXMajorStep over the same window fields. Only
        /// UpdateState (and a whole-object refresh) announces it, so bindings keep the value
        /// computed right after the window was reset to the full axis, even while the window later
        /// narrows.
        /// </summary>
        public double AllRangeAxisXMajorStep
        {
            get
            {
                decimal range = Convert.ToDecimal(selectedRangeEnd) - Convert.ToDecimal(selectedRangeStart);
                decimal result = CalcSelectedRangeAxisXMajorStep(range, selectedRangeAxisXMajorStepNum);
                return Convert.ToDouble(result);
            }
        }

        /// <summary>
        /// Together with selectedRangeEnd this holds the X window that every range filter in this
        /// class reads; both start at 0.
        /// </summary>
        private double selectedRangeStart;
        public double SelectedRangeStart
        {
            get => selectedRangeStart;
            set
            {
                // A value at or beyond the current end is refused: an error dialog is shown, the
                // field keeps its old value, and no change notice is raised.
                if (value >= selectedRangeEnd)
                {
                    ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.ErrorValuationGraphRange, SolveRex.MessageDialog.MessageTypes.Error);
                    return;
                }

                selectedRangeStart = value;
                this.OnPropertyChanged(() => this.SelectedRangeStart);
                // Announces every value derived from the window: the window statistics, the window
                // Y bounds and both tick steps. Each of these getters filters the buffer again
                // when read.
                this.OnPropertyChanged(() => this.RangeDisplayMeasuredValueMax);
                this.OnPropertyChanged(() => this.RangeDisplayMeasuredValueMin);
                this.OnPropertyChanged(() => this.RangeDisplayMeasuredValuePrecision);
                this.OnPropertyChanged(() => this.SelectedRangeAxisYMax);
                this.OnPropertyChanged(() => this.SelectedRangeAxisYMin);
                this.OnPropertyChanged(() => this.SelectedRangeAxisYMajorStep);
                this.OnPropertyChanged(() => this.SelectedRangeAxisXMajorStep);


            }
        }

        private double selectedRangeEnd;
        public double SelectedRangeEnd
        {
            get => selectedRangeEnd;
            set
            {
                // Mirror of the start check: an end at or before the current start is refused with
                // the same error dialog.
                if (this.selectedRangeStart >= value)
                {
                    ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.ErrorValuationGraphRange, SolveRex.MessageDialog.MessageTypes.Error);
                    return;
                }

                selectedRangeEnd = value;
                this.OnPropertyChanged(() => this.SelectedRangeEnd);
                this.OnPropertyChanged(() => this.RangeDisplayMeasuredValueMax);
                this.OnPropertyChanged(() => this.RangeDisplayMeasuredValueMin);
                this.OnPropertyChanged(() => this.RangeDisplayMeasuredValuePrecision);
                this.OnPropertyChanged(() => this.SelectedRangeAxisYMax);
                this.OnPropertyChanged(() => this.SelectedRangeAxisYMin);
                this.OnPropertyChanged(() => this.SelectedRangeAxisYMajorStep);
                this.OnPropertyChanged(() => this.SelectedRangeAxisXMajorStep);
            }
        }
        /// <summary>
        /// AllRangeStart and AllRangeEnd return the same window fields as the selected range, but
        /// only UpdateState and whole-object refreshes announce them, so the full-range graph keeps
        /// the values from the last reset.
        /// </summary>
        public double AllRangeStart
        {
            get => selectedRangeStart;
        }
        public double AllRangeEnd
        {
            get => selectedRangeEnd;
        }


        /// <summary>
        /// 選択範囲グラフのY軸最大値
        /// 
        /// 条件:
        /// 1.  測定値が存在しない場合 -> 全体グラフのY軸最大値
        /// 
        /// </summary>
        public double SelectedRangeAxisYMax
        {
            // Applies the same 1.2 margin and minimum-span widening as AxisYMax, but to the
            // extremes of the points inside the window. An empty window makes
            // RangeMeasuredValueMax and RangeMeasuredValueMin return their cached values, so the
            // axis keeps the last window that had data, or NaN if none did.
            get
            {

                if (this.HLGController.BuffMeasuredValue.Count == 0)
                {
                    return this.AxisYMax;
                }
                // RangeMeasuredValueMax and RangeMeasuredValueMin are each read twice here, and
                // every read filters the whole buffer again.
                double axisYMax = CalcAxisYMax(RangeMeasuredValueMax, RangeMeasuredValueMin);
                double axisYMin = CalcAxisYMin(RangeMeasuredValueMax, RangeMeasuredValueMin);

                double axisYRange = CalcRange(axisYMax, axisYMin);
                axisYMax = AdjustAxisYMax(axisYRange, axisYMax);
                return axisYMax;
            }
        }

        /// <summary>
        /// 選択範囲グラフのY軸最小値
        /// 
        /// 条件:
        /// 1.  測定値が存在しない場合 -> 全体グラフのY軸最小値
        /// 
        /// </summary>
        public double SelectedRangeAxisYMin
        {
            get
            {

                if (this.HLGController.BuffMeasuredValue.Count == 0)
                {
                    return AxisYMin;
                }
                double axisYMax = CalcAxisYMax(RangeMeasuredValueMax, RangeMeasuredValueMin);
                double axisYMin = CalcAxisYMin(RangeMeasuredValueMax, RangeMeasuredValueMin);

                double axisYRange = CalcRange(axisYMax, axisYMin);
                axisYMin = AdjustAxisYMin(axisYRange, axisYMin);
                return axisYMin;
            }
        }

        /// <summary>
        /// Builds a .NET fixed-point format string from the controller's decimal places; for
        /// example, 3 gives "F3", which formats 1.5 as "1.500".
        /// </summary>
        public string DigitByTypes
        {
            get
            {
                return string.Format("F{0}", HLGController.BufferingDecimalPlaces);
            }
        }

        /// <summary>
        /// 選択範囲の開始値の入力可否
        /// </summary>
        public bool IsEnabledForSelectedRangeStart { get; set; }

        /// <summary>
        /// 選択範囲の終了値の入力可否
        /// </summary>
        public bool IsEnabledForSelectedRangeEnd { get; set; }

        /// <summary>
        /// X軸のサンプリング数
        /// </summary>
        public int SamplingNumberOfTimes
        {
            get
            {
                return this.samplingNumberOfTimes;
            }
            set
            {
                // Only WaitingTime is announced here; AxisXMax, which uses the same count, is not.
                this.samplingNumberOfTimes = value;
                this.OnPropertyChanged(() => this.WaitingTime);
            }
        }

        /// <summary>
        /// 表示中のレンジの測定値(小)
        /// </summary>
        private double RangeMeasuredValueMin
        {
            get
            {
                // Same three outcomes as RangeMeasuredValueMax, with Min in place of Max and
                // AxisYMin (−MeasurableScope / 2) as the empty-buffer fallback.
                if (this.HLGController.BuffMeasuredValue.Count != 0)
                {
                    // 表示中のレンジの測定値の配列を取得
                    var filteredValueList = this.HLGController.BuffMeasuredValue.Where(datapoint => datapoint.X >= this.selectedRangeStart && datapoint.X <= this.selectedRangeEnd).ToList();
                    if (filteredValueList.Count > 0)
                    {
                        var rangedValueListMin = filteredValueList.Min(datapoint => datapoint.Y);

                        // 計算成功時はキャッシュとして保存(データがとられていない時の値としても使う)
                        this.prevRangeMeasuredValueMin = rangedValueListMin;

                        return rangedValueListMin;
                    }
                    else
                    {
                        // 表示レンジはデータ無し場合はグラフ表示を更新しない、キャッシュから表示を行う
                        return this.prevRangeMeasuredValueMin;
                    }
                }
                else
                {
                    return AxisYMin;
                }

            }
        }

        /// <summary>
        /// データ件数とThinOutSettingを結合した文字列
        /// </summary>
        public string BuffMeasuredValueCountAndActualThinkOutSettings
        {
            get
            {
                // Fills a resource format string with the buffered point count and the label of
                // the controller's BuffThinOutSetting, using "-" for both when the buffer is
                // empty. The two emptiness tests read the same Count, so they always agree.
                var numberOfSamplingsString = string.Empty;
                if (this.HLGController.BuffMeasuredValue.Count == 0)
                {
                    numberOfSamplingsString = "-";
                }
                else
                {
                    numberOfSamplingsString = this.HLGController.BuffMeasuredValue.Count.ToString();
                }
                var bufferingThinOutString = string.Empty;
                if (this.IsValuationDataEmpty)
                {
                    bufferingThinOutString = "-";
                }
                else
                {
                    bufferingThinOutString = this.HLGController.BuffThinOutSetting.GetLabel();
                }
                return string.Format(Resources.HLGValuationDispNumberOfSamplingsAndBuffThinOut, numberOfSamplingsString, bufferingThinOutString);
            }
        }

        /// <summary>
        /// 測定時間
        /// </summary>
        public double MeasureCycleMSec
        {
            get
            {
                // Looks up the cycle length for the controller's current SamplingCycle in
                // MeasureCyclesMSec; the value feeds AxisXMax, WaitingTime and DataCycle.
                return this.HLGController.MeasureCyclesMSec[this.HLGController.Settings.SamplingCycle];
            }
        }

        /// <summary>
        /// 測定時間(文字列)
        /// </summary>
        public string MeasureCycleMSecString
        {
            get
            {
                return this.HLGController.Settings.SamplingCycle.GetLabel();
            }
        }

        /// <summary>
        /// 表示中のレンジの測定値(大)
        /// </summary>
        public string RangeDisplayMeasuredValueMax
        {
            get
            {
                // The window is filtered here first, so an empty window shows "-" instead of the
                // cached value that RangeMeasuredValueMax would return. Otherwise the window
                // maximum is formatted to BufferingDecimalPlaces.
                var filteredValueList = this.HLGController.BuffMeasuredValue.Where(datapoint => datapoint.X >= this.selectedRangeStart && datapoint.X <= this.selectedRangeEnd).ToList();
                if (filteredValueList.Count == 0)
                {
                    // 表示レンジはデータが無い時は表示しない
                    return "-";
                }

                return this.HLGController.ZeroPaddingForDecimalPlaces(this.RangeMeasuredValueMax, this.HLGController.BufferingDecimalPlaces);
            }
        }

        /// <summary>
        /// 表示中のレンジの測定値(小)
        /// </summary>
        public string RangeDisplayMeasuredValueMin
        {
            get
            {
                var filteredValueList = this.HLGController.BuffMeasuredValue.Where(datapoint => datapoint.X >= this.selectedRangeStart && datapoint.X <= this.selectedRangeEnd).ToList();
                if (filteredValueList.Count == 0)
                {
                    // 表示レンジはデータが無い時は表示しない
                    return "-";
                }

                return this.HLGController.ZeroPaddingForDecimalPlaces(this.RangeMeasuredValueMin, this.HLGController.BufferingDecimalPlaces);
            }
        }

        /// <summary>
        /// 表示中のレンジの測定値の精度
        /// </summary>
        public string RangeDisplayMeasuredValuePrecision
        {
            get
            {
                // Shows "-" for an empty window; otherwise shows the spread between the window
                // maximum and minimum as displayed, from RangeMeasuredValuePrecision.
                var filteredValueList = this.HLGController.BuffMeasuredValue.Where(datapoint => datapoint.X >= this.selectedRangeStart && datapoint.X <= this.selectedRangeEnd).ToList();
                if (filteredValueList.Count == 0)
                {
                    // 表示レンジはデータが無い時は表示しない
                    return "-";
                }

                return this.HLGController.ZeroPaddingForDecimalPlaces(this.RangeMeasuredValuePrecision, this.HLGController.BufferingDecimalPlaces);
            }
        }

        /// <summary>
        /// グラフ表示用 測定値(大)
        /// </summary>
        public string DisplayMeasuredValueMax
        {
            get
            {
                // The Count check keeps MeasuredValueMax from being read on an empty buffer, where
                // Enumerable.Max throws.
                if (this.HLGController.BuffMeasuredValue.Count == 0)
                {
                    return "-";
                }

                return this.HLGController.ZeroPaddingForDecimalPlaces(this.MeasuredValueMax, this.HLGController.BufferingDecimalPlaces);
            }
        }

        /// <summary>
        /// グラフ表示用 測定値(小)
        /// </summary>
        public string DisplayMeasuredValueMin
        {
            get
            {
                if (this.HLGController.BuffMeasuredValue.Count == 0)
                {
                    return "-";
                }

                return this.HLGController.ZeroPaddingForDecimalPlaces(this.MeasuredValueMin, this.HLGController.BufferingDecimalPlaces);
            }
        }


        /// <summary>
        /// グラフ表示用 測定値の精度を取得するための測定値(大)。動的に再計算。
        /// </summary>
        private double MeasuredValueMax
        {
            // Has no empty check of its own; every caller in this class tests
            // BuffMeasuredValue.Count first.
            get { return this.HLGController.BuffMeasuredValue.Max(datapoint => datapoint.Y); }
        }

        /// <summary>
        /// グラフ表示用 測定値の精度を取得するための測定値(小)。動的に再計算。
        /// </summary>
        private double MeasuredValueMin
        {
            // Same caller rule as MeasuredValueMax: it is only read after a Count check.
            get { return this.HLGController.BuffMeasuredValue.Min(datapoint => datapoint.Y); }
        }

        /// <summary>
        /// グラフ表示用 測定値の精度
        /// </summary>
        public string DisplayMeasuredValuePrecision
        {
            get
            {
                if (this.HLGController.BuffMeasuredValue.Count == 0)
                {
                    return "-";
                }

                return this.HLGController.ZeroPaddingForDecimalPlaces(this.MeasuredValuePrecision, this.HLGController.BufferingDecimalPlaces);
            }
        }

        /// <summary>
        /// 表示中のレンジの測定値の精度
        /// </summary>
        private double RangeMeasuredValuePrecision
        {
            get
            {
                // Works on the formatted strings rather than the raw doubles, so the spread is the
                // difference of the values as shown. For example, "1.234" and "0.987" become
                // decimals 1.234 and 0.987, giving 0.247, which is then truncated to
                // BufferingDecimalPlaces and made absolute. An empty buffer uses "0" for both and
                // gives 0.
                string filterValueListMax = this.HLGController.BuffMeasuredValue.Count == 0 ? "0" : this.HLGController.ZeroPaddingForDecimalPlaces(this.RangeMeasuredValueMax, this.HLGController.BufferingDecimalPlaces);
                string filterValueListMin = this.HLGController.BuffMeasuredValue.Count == 0 ? "0" : this.HLGController.ZeroPaddingForDecimalPlaces(this.RangeMeasuredValueMin, this.HLGController.BufferingDecimalPlaces);
                var precision = Convert.ToDecimal(filterValueListMax) - Convert.ToDecimal(filterValueListMin);
                precision = this.HLGController.Truncate(precision, this.HLGController.BufferingDecimalPlaces);
                // 絶対値
                precision = Math.Abs(precision);

                return Convert.ToDouble(precision);
            }
        }

        /// <summary>
        /// グラフ表示用 測定値の精度
        /// </summary>
        private double MeasuredValuePrecision
        {
            get
            {
                // Same string-based spread as RangeMeasuredValuePrecision, taken over the whole
                // buffer instead of the window.
                string filterValueListMax = this.HLGController.BuffMeasuredValue.Count == 0 ? "0" : this.HLGController.ZeroPaddingForDecimalPlaces(this.MeasuredValueMax, this.HLGController.BufferingDecimalPlaces);
                string filterValueListMin = this.HLGController.BuffMeasuredValue.Count == 0 ? "0" : this.HLGController.ZeroPaddingForDecimalPlaces(this.MeasuredValueMin, this.HLGController.BufferingDecimalPlaces);
                var precision = Convert.ToDecimal(filterValueListMax) - Convert.ToDecimal(filterValueListMin);
                precision = this.HLGController.Truncate(precision, this.HLGController.BufferingDecimalPlaces);
                // 絶対値
                precision = Math.Abs(precision);

                return Convert.ToDouble(precision);
            }
        }

        /// <summary>
        /// 計測モード(文字列)
        /// </summary>
        public string MeasureMode
        {
            get { return this.HLGController.Settings.MeasureMode.GetLabel(); }
        }

        /// <summary>
        /// 計測値反転(文字列)
        /// </summary>
        public string MeasuredValueReversal
        {
            get
            {
                // Maps the controller's reversal flag to fixed "ON" or "OFF" text rather than to a
                // resource string.
                if (this.HLGController.Settings.MeasuredValueReversal == false)
                {
                    return "OFF";
                }
                else
                {
                    return "ON";
                }
            }
        }

        /// <summary>
        /// 応答速度(文字列)
        /// </summary>
        public string ResponseSpeed
        {
            get { return this.HLGController.Settings.ResponseSpeed.GetLabel(); }
        }
        #endregion
        /// <summary>
        /// Resets the page for display: the window spans the full X axis, thin-out returns to Non,
        /// and every binding is refreshed.
        /// </summary>
        public void EnterPage()
        {
            // End is assigned before start because each setter refuses a value that would not keep
            // start below end. With both fields at their initial 0, assigning start first would be
            // refused and would raise the error dialog.
            SelectedRangeEnd = AxisXMax;
            SelectedRangeStart = 0;
            SelectedThinOutSetting = HLGThinOutSettings.Non;
            RaiseAllPropertyChanged();
        }

        /// <summary>
        /// Passes on the answer of ConfirmSaveBeforeDeleteValuationData, which is false when the
        /// user declines or a save attempt fails.
        /// </summary>
        public bool ExitPage()
        {
            return this.ConfirmSaveBeforeDeleteValuationData(Resources.MsgHLGValuationDataDelete);
        }

        /// <summary>
        /// Runs before buffered data is discarded, returning false to abort and true once the page
        /// has been put back into Waiting. With data present it first asks whether to delete; No,
        /// or a dismissed dialog, aborts. It then asks whether to save.
        /// </summary>
        public bool ConfirmSaveBeforeDeleteValuationData(string delteConfirmationMessage)
        {


            // 表示データ削除の確認
            if (!this.IsValuationDataEmpty)
            {
                var result = ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowWarningDialog(delteConfirmationMessage, SolveRex.MessageDialog.MessageTypes.YesNo);
                if (result == MessageBoxResult.No || result == MessageBoxResult.None)
                {
                    // いいえ は中断
                    return false;
                }
                else
                {
                    var saveResult = ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgHLGValuationSaveDataBeforeDelete, SolveRex.MessageDialog.MessageTypes.Question);
                    // Cancel or a dismissed dialog aborts. Yes continues only when
                    // SaveEvidenceAsFile returns true, which includes the case with no controller.
                    // Any other answer continues without saving.
                    if (saveResult == MessageBoxResult.Cancel || saveResult == MessageBoxResult.None)
                    {
                        // キャンセル　は中断
                        return false;
                    }
                    else if (
                        saveResult == MessageBoxResult.Yes &&
                        !this.SaveEvidenceAsFile())
                    {
                        // いいえ は保存に失敗したので中断
                        return false;
                    }
                }
            }
            // UpdateState(Waiting) clears the buffer only when the current state is Done; a page
            // already in Waiting, including the initial default state, is left as it is.
            this.UpdateState(StateFlag.Waiting);

            return true;
        }

        #region コマンド
        /// <summary>
        /// 測定開始コマンド
        /// </summary>
        public DelegateCommand StartCommand { get; private set; }

        /// <summary>
        /// エビデンス出力コマンド
        /// </summary>
        public DelegateCommand EvidenceOutputCommand { get; private set; }

        /// <summary>
        /// モジュール情報
        /// </summary>
        public Model.HLGController HLGController
        {
            get
            {
                // Read anew from AppManager.Instance.SelectedDevice on every access; the as cast
                // yields null when the selected device is not an HLGController. Only
                // SaveEvidenceAsFile tests it for null.
                return AppManager.Instance.SelectedDevice as Model.HLGController;
            }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HLGValuationTabPageVm()
        {
            StartCommand = new SolveRex.ViewModel.DelegateCommand(ExecuteStartCommand);
            EvidenceOutputCommand = new SolveRex.ViewModel.DelegateCommand(ExecuteEvidenceOutputCommand);
        }
        #endregion

        /// <summary>
        /// 測定処理
        /// </summary>
        private async void ExecuteStartCommand()
        {
            // Old data is confirmed and possibly cleared first. If the user backs out, nothing
            // else runs and BuffStartDate keeps the time of the earlier measurement.
            if (!this.ConfirmSaveBeforeDeleteValuationData(Resources.MsgHLGValuationDataDelete))
            {
                // 中断
                return;
            }

            // Recorded before buffering starts; SaveEvidenceAsFile passes it to both export
            // writers as the measurement start time.
            this.BuffStartDate = System.DateTime.Now;

            using (var tokenSource = new CancellationTokenSource())
            {
                // The write-lock check sits inside the using block, so this early return still
                // disposes the token source; ConfirmSaveBeforeDeleteValuationData has already run
                // by this point.
                if (AppSettings.Instance.IsWriteLock)
                {
                    ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgWriteLock, SolveRex.MessageDialog.MessageTypes.Error);
                    return;
                }

                CancellationToken cancelToken = tokenSource.Token;

                ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowSplash(Resources.MsgHLGValuationStart, () =>
                {
                    // キャンセルボタンが押されたらCancellationTokenにキャンセル要求(再度キャンセル不可)
                    tokenSource.Cancel();
                });
                // The worker first waits in WaitUntilStopPollingManager and reports Failed if that
                // returns false, then runs StartBuffering with the token, thin-out setting and
                // sample count. Because cancelToken is also passed to Task.Run, a cancel before
                // the task starts leaves it Canceled, and awaiting it throws
                // TaskCanceledException.
                var startBufferingTask = Task.Run(() =>
                {
                    // ポーリングの解除
                    if (!this.HLGController.WaitUntilStopPollingManager(50, 60000))
                    {
                        return BufferingResult.Failed;
                    }

                    return this.HLGController.StartBuffering(
                        cancelToken,
                        this.SelectedThinOutSetting,
                        this.SamplingNumberOfTimes);
                }
                , cancelToken);
                
                // Starts as Failed, so any exception path below, including TaskCanceledException,
                // ends in the Failed branch of the switch.
                var bufferingResult = BufferingResult.Failed;
                // Continues only after both the buffering task and the WaitSplash task have
                // completed, then takes the buffering result.
                try
                {
                    // 処理Taskと画像Taskの2つのTaskを渡し、両方のTaskの実行が終わるまで待機する
                    await Task.WhenAll(new Task[] {
                        startBufferingTask,
                        ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).WaitSplash()
                    });

                    // 測定の処理が終わった場合結果を取得
                    bufferingResult = startBufferingTask.Result;

                    // 測定終了時にキャンセルが押されていた時
                    if (bufferingResult == BufferingResult.CancellationRequest)
                    {
                        // 測定時の画像を閉じる
                        ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).CloseSplash(true);

                        // 切断リクエスト投げて、切断したら処理を終了
                        ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowSplash(Resources.MsgHLGValuationCanceling, null);
                        // CancellationRequest means cancel was pressed during buffering. The first
                        // splash is replaced by a cancelling splash, CancelBuffering runs on a
                        // worker, and its result replaces bufferingResult for the switch below.
                        var cancelBufferingTask = Task.Run(() =>
                        {
                            return this.HLGController.CancelBuffering();

                        });

                        // WaitSplash(1000) runs alongside the cancel task, and execution continues
                        // once both have completed.
                        await Task.WhenAll(new Task[] {
                            cancelBufferingTask,
                            ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).WaitSplash(1000),
                        });

                        // From here the switch sees the outcome of the cancel request rather than
                        // the original CancellationRequest.
                        bufferingResult = cancelBufferingTask.Result;

                    }
                    else if(bufferingResult == BufferingResult.DataTransferCanceled)
                    {
                        // 測定時の画像を閉じる
                        ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).CloseSplash(true);

                        // キャンセル中の画像を表示
                        ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowSplash(Resources.MsgHLGValuationCanceling, null);

                        // 切断待機
                        await ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).WaitSplash(1000);
                    }

                }
                catch(TaskCanceledException)
                {
                    // Logged at Debug level only; bufferingResult is still Failed, so the switch
                    // clears the buffer and shows the communication error message.
                    ConetLog.Print(AldaTia.Logs.LogLevels.Debug, AldaTia.Logs.LogTypes.Application, "TaskCanceledException バッファリングデータ取得時に開始前にキャンセル済み", 2);
                }
                catch(Exception ex)
                {
                    // Any other exception is logged through ConetLog.Assert, and bufferingResult
                    // keeps the last value assigned before it was thrown.
                    ConetLog.Assert(false, AldaTia.Logs.LogTypes.Application, "バッファリングデータ取得時に予期しない例外発生: " + ex.Message);
                }

                // ポーリングの再開
                PollingManager.Instance.IsEnabled = true;

                ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).CloseSplash(true);

                // Polling is re-enabled and the splash closed above on every path before the
                // result is shown. Failure outcomes clear the buffer; Canceled keeps whatever was
                // buffered and leaves the page state unchanged.
                switch (bufferingResult)
                {
                    // 正常にバッファリング完了で実行完了
                    case BufferingResult.Succeed:

                        // A success is reported as an alarm when any buffered additional-info
                        // entry carries the over, under or disturbance alarm flag; each entry is
                        // cast to HLGAdditionalInfo to test its flags.
                        var buffAdditionalData = HLGController.BuffAdditionalData.Any(x =>
                        ((HLGAdditionalInfo)x).HasFlag(HLGAdditionalInfo.OverAlarm) ||
                        ((HLGAdditionalInfo)x).HasFlag(HLGAdditionalInfo.UnderAlarm) ||
                        ((HLGAdditionalInfo)x).HasFlag(HLGAdditionalInfo.DisturbanceAlarm));

                        var msg = buffAdditionalData ? Resources.MsgHLGValuationAlarm : Resources.MsgHLGValuationSuccess;

                        ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowMessageDialog(msg, SolveRex.MessageDialog.MessageTypes.Error);
                        // Only this branch moves the page to Done, which enables the window inputs
                        // and resets the window to the full X axis.
                        this.UpdateState(StateFlag.Done);
                        break;

                    case BufferingResult.Canceled:
                        // 測定時にキャンセル
                        ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgHLGValuationCancel, SolveRex.MessageDialog.MessageTypes.Error);
                        break;

                    // Covers a false from WaitUntilStopPollingManager, a Failed answer from
                    // StartBuffering, and exceptions caught above.
                    case BufferingResult.Failed:
                        // 測定開始時エラー
                        // 失敗時にはバッファリングで取得したデータを破棄する
                        this.HLGController.ClearBuffMeasuredValue();
                        ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowMessageDialog(this.HLGController.GetComErrorMessage(), SolveRex.MessageDialog.MessageTypes.Error);
                        break;

                    // The cancel request itself failed; buffered data is discarded and the
                    // cancel-failure message is shown.
                    case BufferingResult.CancelFailed:
                        // 測定時のキャンセルリクエストでエラー
                        // 失敗時にはバッファリングで取得したデータを破棄する
                        this.HLGController.ClearBuffMeasuredValue();
                        ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgHLGValuationCancelFailure, SolveRex.MessageDialog.MessageTypes.Error);
                        break;

                    // The connection dropped while buffering; the buffer is cleared and the
                    // controller's buffering communication error text is shown.
                    case BufferingResult.DisConnectedWhileBuffering:
                        // 測定時に通信エラー
                        // 失敗時にはバッファリングで取得したデータを破棄する
                        this.HLGController.ClearBuffMeasuredValue();
                        ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowMessageDialog(this.HLGController.GetBufferingComErrorMessage(), SolveRex.MessageDialog.MessageTypes.Error);
                        break;

                    // Reported with the same cancel message as Canceled, but unlike Canceled the
                    // buffer is cleared here.
                    case BufferingResult.DataTransferCanceled:
                        // 通信途絶で切断(キャンセルシーケンス中に長時間ポールが失敗して切断すると割りと発生)
                        // 失敗時にはバッファリングで取得したデータを破棄する
                        this.HLGController.ClearBuffMeasuredValue();
                        ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgHLGValuationCancel, SolveRex.MessageDialog.MessageTypes.Error);
                        break;

                    // Reached when the cancel path leaves this value in place; nothing is shown
                    // and the page state is kept.
                    case BufferingResult.CancellationRequest:
                        break;
                }
            }
        }

        /// <summary>
        /// ファイル名を取得
        /// </summary>
        /// <returns></returns>
        private string GetOutputFileName()
        {
            // The name is the model name, an underscore, then the current date and time in the
            // current culture's short patterns, with the date separator, the time separator and
            // all whitespace removed.
            var fileName = this.HLGController.ModelName + "_";
            // NOTE : 時間をファイル名に使用するのでフォーマットはCurrentCultureでいい
            var fileDate = DateTime.Now;
            fileName += fileDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace(CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, String.Empty);
            fileName += fileDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern).Replace(CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator, String.Empty);
            // The \s pattern removes any whitespace the patterns leave behind, such as a space
            // before an AM/PM designator.
            fileName = Regex.Replace(fileName, @"\s", string.Empty);

            return fileName;
        }

        private void ExecuteEvidenceOutputCommand()
        {
            // The Boolean result is dropped; SaveEvidenceAsFile shows its own dialogs for the
            // failures it reports.
            this.SaveEvidenceAsFile();
        }

        /// <summary>
        /// Returns true when a file was written or when there is no HLGController to write from.
        /// Returns false when the dialog is cancelled, the default name is kept, a writer reports
        /// failure or an exception is thrown. The main window overlay is shown for the whole call
        /// and cleared in finally on every exit.
        /// </summary>
        private bool SaveEvidenceAsFile()
        {
            try
            {
                ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).OverlayVisiblity = true;
                var defaultName = GetOutputFileName();
                // 既定のファイル名で保存ファイルダイアログを表示する。
                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    Filter = Resources.OtherFileDialogXLSMFilter + "|" + Resources.OtherFileDialogCSVFilter,
                    FileName = defaultName,
                };
                // ShowDialog returns a nullable bool, and only an explicit false counts as a
                // cancel here.
                var result = saveFileDialog.ShowDialog();
                if (result == false)
                {
                    return false;
                }

                // 初期設定のままファイル名を変えないでOKを押下したときはキャンセルしたと判断する
                if (saveFileDialog.FileName == defaultName)
                {
                    ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgFileSaveFailure, SolveRex.MessageDialog.MessageTypes.Error);
                    // An unchanged default name is reported with the file-save failure message and
                    // treated as not saved.
                    return false;
                }

                if (this.HLGController != null)
                {
                    var writeResult = false;
                    // The extension test is an exact, case-sensitive match on ".xlsm"; every other
                    // extension goes to the CSV writer.
                    if(Path.GetExtension(saveFileDialog.FileName) == ".xlsm" )
                    {
                        // Excel
                        writeResult = this.HLGController.OutputLoggingExcelData(saveFileDialog.FileName, BuffStartDate);

                    }
                    else
                    {
                        // CSV
                        writeResult = this.HLGController.OutputLoggingCsvData(saveFileDialog.FileName, BuffStartDate);
                    }
                    
                    // Both writers receive the chosen path and BuffStartDate; a false result shows
                    // the save-failure dialog and returns false.
                    if (!writeResult)
                    {
                        ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgFileSaveFailure, SolveRex.MessageDialog.MessageTypes.Error);
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                // Any exception from the dialog or the writers ends here: it is logged at Error
                // level, false is returned, and no dialog is shown.
                ConetLog.Print(AldaTia.Logs.LogLevels.Error, AldaTia.Logs.LogTypes.Application, "評価画面 エビデンス出力 ファイル出力に失敗しました。", 2);
                return false;
            }
            finally
            {
                ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).OverlayVisiblity = false;
            }
        }

        /// <summary>
        /// 状態遷移
        /// </summary>
        private void UpdateState(StateFlag newState)
        {
            // 状態が同じ場合は処理をしない
            if (this.CurrentState == newState)
            {
                // Because of this early return, UpdateState(Waiting) on a page already in Waiting
                // neither clears the buffer nor resets the window; CurrentState starts at Waiting,
                // its default value 0.
                return;
            }

            switch (newState)
            {
                // 待機中
                case StateFlag.Waiting:
                    // Clearing comes before the notices, so AxisYMax, AxisYMin and the display
                    // strings read an empty buffer and answer ±MeasurableScope / 2 and "-".
                    this.HLGController.ClearBuffMeasuredValue();
                    this.OnPropertyChanged(() => this.DisplayMeasuredValueMax);
                    this.OnPropertyChanged(() => this.DisplayMeasuredValueMin);
                    this.OnPropertyChanged(() => this.DisplayMeasuredValuePrecision);
                    this.OnPropertyChanged(() => this.AxisXMax);
                    this.OnPropertyChanged(() => this.WaitingTime);
                    this.OnPropertyChanged(() => this.AxisXMin);
                    this.OnPropertyChanged(() => this.AxisYMax);
                    this.OnPropertyChanged(() => this.AxisYMin);
                    // The two IsEnabledFor… flags are plain auto-properties, so each assignment is
                    // followed by an explicit notice.
                    this.IsEnabledForSelectedRangeStart = false;
                    this.IsEnabledForSelectedRangeEnd = false;
                    this.OnPropertyChanged(() => this.IsEnabledForSelectedRangeStart);
                    this.OnPropertyChanged(() => this.IsEnabledForSelectedRangeEnd);
                    // Start goes to AxisXMin (0) first, which its setter accepts only while the
                    // current end is above 0; end is then set to AxisXMax.
                    this.SelectedRangeStart = this.AxisXMin;
                    this.SelectedRangeEnd = this.AxisXMax;
                    this.OnPropertyChanged(() => this.DataCycle);
                    this.OnPropertyChanged(() => this.BuffMeasuredValueCountAndActualThinkOutSettings);
                    // The All… properties are announced after the window reset, so the full-range
                    // graph picks up the window from AxisXMin to AxisXMax.
                    this.OnPropertyChanged(() => this.AllRangeAxisXMajorStep);
                    this.OnPropertyChanged(() => this.AllRangeStart);
                    this.OnPropertyChanged(() => this.AllRangeEnd);

                    break;

                case StateFlag.Done:
                    // Done repeats the Waiting notices without clearing the buffer, so the axes
                    // and statistics now come from the fresh data; it also enables the window
                    // inputs.
                    this.OnPropertyChanged(() => this.DisplayMeasuredValueMax);
                    this.OnPropertyChanged(() => this.DisplayMeasuredValueMin);
                    this.OnPropertyChanged(() => this.DisplayMeasuredValuePrecision);
                    this.OnPropertyChanged(() => this.AxisXMax);
                    this.OnPropertyChanged(() => this.WaitingTime);
                    this.OnPropertyChanged(() => this.AxisXMin);
                    this.OnPropertyChanged(() => this.AxisYMax);
                    this.OnPropertyChanged(() => this.AxisYMin);
                    this.IsEnabledForSelectedRangeStart = true;
                    this.IsEnabledForSelectedRangeEnd = true;
                    this.OnPropertyChanged(() => this.IsEnabledForSelectedRangeStart);
                    this.OnPropertyChanged(() => this.IsEnabledForSelectedRangeEnd);
                    this.SelectedRangeStart = this.AxisXMin;
                    this.SelectedRangeEnd = this.AxisXMax;
                    this.OnPropertyChanged(() => this.DataCycle);
                    this.OnPropertyChanged(() => this.BuffMeasuredValueCountAndActualThinkOutSettings);
                    this.OnPropertyChanged(() => this.AllRangeAxisXMajorStep);
                    this.OnPropertyChanged(() => this.AllRangeStart);
                    this.OnPropertyChanged(() => this.AllRangeEnd);
                    break;
                // 状態が判定出来なかった場合は安全のため待機中とする
                default:
                    // Only reached for a StateFlag value other than Waiting and Done. It records
                    // Waiting and resets the window without clearing the buffer or sending the
                    // per-property notices.
                    newState = StateFlag.Waiting;
                    this.SelectedRangeStart = this.AxisXMin;
                    this.SelectedRangeEnd = this.AxisXMax;
                    break;
            }

            // CurrentState is set and announced on every path past the early return, and
            // IsValuationDataEmpty is announced with it.
            this.CurrentState = newState;
            this.OnPropertyChanged(() => this.CurrentState);
            this.OnPropertyChanged(() => this.IsValuationDataEmpty);

            // コマンドの可否更新
            this.StartCommand.RaiseCanExecuteChanged();
        }


        /// <summary>
        /// Y軸最大値算出
        /// </summary>
        /// <param name="max"></param>
        /// <param name="min"></param>
        /// <returns></returns>
        private double CalcAxisYMax(double max, double min)
        {
            // Midpoint plus half the data span times axisYRangeCoeffi (1.2), which leaves 10% of
            // the data span as margin above the maximum. For example, max 3 and min 1 give 2 + 1 ×
            // 1.2 = 3.2. Equal max and min return that value unchanged, and AdjustAxisYMax then
            // widens it.
            return (max + min) / 2 + (max - min) / 2 * this.axisYRangeCoeffi;
        }

        /// <summary>
        /// Y軸最小値算出
        /// </summary>
        /// <param name="max"></param>
        /// <param name="min"></param>
        /// <returns></returns>
        private double CalcAxisYMin(double max, double min)
        {
            // Mirror of CalcAxisYMax: the same data gives 2 − 1 × 1.2 = 0.8.
            return (max + min) / 2 - (max - min) / 2 * this.axisYRangeCoeffi;
        }

        /// <summary>
        /// Y軸最大値調整
        /// </summary>
        /// <param name="range"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        private double AdjustAxisYMax(double range, double max)
        {
            // Widening happens only when the span is below AxisYRangeMin: half the shortfall plus
            // one AxisYUnitMin is added on each side. For example, Range50 (minimum span 0.01,
            // unit 0.001) with a span of 0.004 gives (0.01 − 0.004) / 2 + 0.001 = 0.004, so the
            // final span is 0.012.
            if (range < this.AxisYRangeMin)
            {
                double intFromOdd = this.AxisYRangeMin - range;
                double intFromEven = (intFromOdd / 2) + this.AxisYUnitMin;
                return max + intFromEven;
            }

            return max;
        }

        /// <summary>
        /// Y軸最小値調整
        /// </summary>
        /// <param name="range"></param>
        /// <param name="min"></param>
        /// <returns></returns>
        private double AdjustAxisYMin(double range, double min)
        {
            // Same shift as AdjustAxisYMax but subtracted, so the widened axis stays centred on
            // the data midpoint.
            if (range < this.AxisYRangeMin)
            {
                double intFromOdd =  this.AxisYRangeMin - range;
                double intFromEven = (intFromOdd / 2) + this.AxisYUnitMin;
                return min - intFromEven;
            }
            return min;
        }

        /// <summary>
        /// X軸のサンプリング数の主目盛を算出
        /// </summary>
        /// <param name="range"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        private decimal CalcSelectedRangeAxisXMajorStep(decimal range, int num)
        {
            // rangeをnum段階で表示したいので、num分で割る。1段目に入る長さを計算。
            decimal rangeStep = range / num;

            // Scales the per-tick width to whole units of 0.0001 (axisXToIntCoeffi) and rounds up,
            // then keeps two leading digits and rounds up again, using the string length as the
            // digit count. For example, width 10: 10 / 7 × 10000 → 14286, which has five digits,
            // so ceiling(14.286) × 1000 = 15000, giving 1.5.
            rangeStep = Math.Ceiling(rangeStep * this.axisXToIntCoeffi);

            if (rangeStep.ToString().Length > 2)
            {
                var decimalDigit = rangeStep.ToString().Length - 2;
                decimal tmp = 1;
                for (int i = 0; i < decimalDigit; i++)
                {
                    tmp *= 10;
                }
                rangeStep = Math.Ceiling(rangeStep / tmp) * tmp;
            }

            // 元の浮動小数点数に戻す。
            rangeStep = rangeStep / this.axisXToIntCoeffi;

            // A width of 0 gives a step of 0, which is raised here to axisXStepMinimum (0.0001).
            if (rangeStep < axisXStepMinimum)
            {
                return axisXStepMinimum;
            }

            return rangeStep;
        }

        /// <summary>
        /// Y軸のサンプリング数の主目盛を算出
        /// </summary>
        /// <param name="range"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        private double CalcSelectedRangeAxisYMajorStep(double range, int num)
        {
            // 範囲が0の場合は主目盛を0とする
            if (Math.Abs(range) < Double.Epsilon)
            {
                // Values smaller in magnitude than double.Epsilon count as a zero span.
                return 0;
            }

            // rangeをnum段階で表示したいので、num分で割る。1段目に入る長さを計算。
            double rangeStep = range / num;

            // Like the X version, but it rounds down twice, in units of AxisYUnitMin via
            // AxisYToIntCoeffi. For example, Range50 with span 1.2345: 0.2469 × 1000 → 246; three
            // digits, so floor(24.6) × 10 = 240, giving 0.24. A span below five units, such as
            // 0.004, floors to 0.
            rangeStep = Math.Floor(rangeStep * this.AxisYToIntCoeffi);
            if (rangeStep.ToString().Length > 2)
            {
                var decimalDigit = rangeStep.ToString().Length - 2;
                var tmp = Math.Pow(10, decimalDigit);
                rangeStep = (int)(Math.Floor(rangeStep / tmp) * tmp);
            }

            // 元の浮動小数点数に戻す。
            rangeStep = rangeStep / this.AxisYToIntCoeffi;

            return rangeStep;
        }

        /// <summary>
        /// Absolute distance between max and min: each of the three sign cases reduces to max − min
        /// when max ≥ min. For example, max 2 and min −1 take the last branch and give 2 + 1 = 3.
        /// </summary>
        private double CalcRange(double max, double min)
        {
            if(min >= 0)
            {
                return max - min;
            }
            else if(max < 0)
            {
                return Math.Abs(min - max);
            }
            else
            {
                return max + Math.Abs(min);
            }
        }
    }
}
