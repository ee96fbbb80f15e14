/*
 * Holds conversion and lifecycle helpers for the controller. It scales a four-decimal value to an
 * integer, maps product IDs to a model type, reverts pasted settings that fail range checks, and
 * picks elapsed-time decimal places from the sampling cycle. It also rebuilds state that is not
 * loaded during deserialization. The two serialization callbacks work as a pair: OnDeserializing
 * recreates collections and lookup tables before stored members are read. OnDeserialized then
 * builds values that depend on restored members, such as DisplaySettings from Settings and the
 * device image from ProductInfo.
 */
using CommonUI.UserControls.DeviceTree;
using Solriro.Models;
using Solriro.Utilities;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using DordeLin;
using BelriNor.Drivers.HLG;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model;
using BelriNor.Properties;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media.Imaging;

namespace BelriNor.Model
{
    /// <summary>
    /// コントローラクラス
    /// </summary>
    public partial class HLGController : ConetDevice, IDeviceTreeItem, IMonitor, IMaintenance, ISetting, IDisposable
    {
        /// <summary>
        /// 小数点以下4桁の数値を整数値に変換
        /// </summary>
        /// <param name="value">変換元の数値</param>
        /// <returns>10000倍した整数値</returns>
        private int ConvertToRangeInt(double value)
        {
            // The division by 0.0001 is done in decimal, so a value such as 0.1234 becomes exactly
            // 1234 without binary floating-point error. Convert.ToInt32 rounds any fifth decimal
            // to the nearest integer, with ties going to the even value: for example 1.23456
            // becomes 12345.6 and then 12346. It throws OverflowException when the scaled value
            // leaves the Int32 range.
            int convertedValue = Convert.ToInt32(Convert.ToDecimal(value) / 0.0001m);
            return convertedValue;
        }

        /// <summary>
        /// ProductIdから機種識別へ変換
        /// </summary>
        /// <param name="productId">ProductId</param>
        /// <returns>機種識別</returns>
        private HLG2ProductTypes ConvertProductIdToProductType(int productId)
        {
            // The J and Jrs product IDs of each model map to the same type. The checks run top to
            // bottom and the first matching pair decides; an ID that matches none of them ends up
            // as Hlg203.
            if (productId == this.productIdHLG203J ||
                productId == this.productIdHLG203Jrs)
            {
                return HLG2ProductTypes.Hlg203;
            }

            if (productId == this.productIdHLG205J ||
                productId == this.productIdHLG205Jrs)
            {
                return HLG2ProductTypes.Hlg205;
            }

            if (productId == this.productIdHLG208J ||
                productId == this.productIdHLG208Jrs)
            {
                return HLG2ProductTypes.Hlg208;
            }

            if (productId == this.productIdHLG212J ||
                productId == this.productIdHLG212Jrs)
            {
                return HLG2ProductTypes.Hlg212;
            }

            if (productId == this.productIdHLG225J ||
                productId == this.productIdHLG225Jrs)
            {
                return HLG2ProductTypes.Hlg225;
            }

            // 機種不明
            return HLG2ProductTypes.Hlg203;
        }

        /// <summary>
        /// Checks the values now held in DisplaySettings. Each field that fails its range check is
        /// overwritten with the matching field from srcDisplaySettings, and that field's localized
        /// label is added to the result. Fields within range keep their current value. The list
        /// follows the check order (offset, high, low, teaching tolerance, hysteresis, panel
        /// display) and is empty when every check passes.
        /// </summary>
        private List<string> CheckOutOfRangePasteParameters(HLGControllerSetting srcDisplaySettings)
        {
            var outOfRangeParams = new List<string>();

            // 差圧補正
            if (this.IsRangeOutForOffSet(this.DisplaySettings.OffSet))
            {
                this.DisplaySettings.OffSet = srcDisplaySettings.OffSet;
                outOfRangeParams.Add(Resources.ControllerCopiableRevisionValue);
            }

            // 上限2
            if (this.IsRangeOutForThreshold(this.DisplaySettings.HighValue))
            {
                this.DisplaySettings.HighValue = srcDisplaySettings.HighValue;
                outOfRangeParams.Add(Resources.ControllerCopiableG2HiSet);
            }

            // 下限2
            if (this.IsRangeOutForThreshold(this.DisplaySettings.LowValue))
            {
                this.DisplaySettings.LowValue = srcDisplaySettings.LowValue;
                outOfRangeParams.Add(Resources.ControllerCopiableG2LoSet);
            }

            // 教示トレランス
            if (this.IsRangeOutForTeachingTolerance(this.DisplaySettings.TeachingTolerance))
            {
                this.DisplaySettings.TeachingTolerance = srcDisplaySettings.TeachingTolerance;
                outOfRangeParams.Add(Resources.ControllerCopiableTol);
            }

            // ヒステリシス
            if (this.IsRangeOutForHysteresis(this.DisplaySettings.Hysteresis))
            {
                this.DisplaySettings.Hysteresis = srcDisplaySettings.Hysteresis;
                outOfRangeParams.Add(Resources.ControllerCopiableG2Hyster);
            }

            // パネル表示
            if (this.IsRangeOutForPanelDisplay(this.DisplaySettings.PanelDisplay))
            {
                this.DisplaySettings.PanelDisplay = srcDisplaySettings.PanelDisplay;
                // Panel display is labelled with the HLG2DigitType resource, not one of the
                // ControllerCopiable labels used for the other fields.
                outOfRangeParams.Add(Resources.HLG2DigitType);
            }

            return outOfRangeParams;
        }

        /// <summary>
        /// SamplingCycle から　小数点桁数を取得する
        /// </summary>
        /// <param name="samplingCycle">SamplingCycle</param>
        /// <returns>現在のサンプリング周期に応じた小数点桁数</returns>
        private int ElapsedTimeDecimalPlaces(SamplingCycleTypes samplingCycle)
        {
            // Starts at 0, so an unexpected cycle still returns zero decimal places after the
            // default branch logs its assertion.
            int decimalPlaces = 0;

            // Faster cycles get more decimal places: Speed1 or Speed2 gives 4, and Speed3 or
            // Speed4 gives 3. Speed5 and any other value reach the default branch.
            switch (samplingCycle)
            {
                case SamplingCycleTypes.Speed1:
                case SamplingCycleTypes.Speed2:
                    // 0.1秒、0.2秒の場合は、小数点以下は4桁
                    decimalPlaces = 4;
                    break;
                case SamplingCycleTypes.Speed3:
                case SamplingCycleTypes.Speed4:
                    // 0.5秒、1.0秒の場合は、小数点以下は3桁
                    decimalPlaces = 3;
                    break;
                // スピードコード5: 2.0秒は考慮しない。
                default:
                    ConetLog.Assert(false, LogTypes.Exception, "現状の仕様ではありえない想定。");
                    break;
            }

            return decimalPlaces;
        }

        /// <summary>
        /// deserializing
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // Runs before the stored members are read. It recreates the lock, the lookup tables,
            // the buffers and the collections the class uses after loading, and clears the
            // temporary settings.
            this.lockObject = new object();

            // Lists the panel display digit options allowed for each range, from most to fewest
            // digits. Range30 allows Digit4 down to Digit1; Range50, Range85 and Range120 allow
            // Digit3 down to Digit0; Range250 has only Digit2 down to Digit0.
            this.panelDisplayRangeItems = new Dictionary<HLG2RangeTypes, List<HLGDigitTypes>>()
                {
                    {
                        HLG2RangeTypes.Range30, new List<HLGDigitTypes>
                        {
                            HLGDigitTypes.Digit4,
                            HLGDigitTypes.Digit3,
                            HLGDigitTypes.Digit2,
                            HLGDigitTypes.Digit1
                        }
                    },
                    {
                        HLG2RangeTypes.Range50, new List<HLGDigitTypes>
                        {
                            HLGDigitTypes.Digit3,
                            HLGDigitTypes.Digit2,
                            HLGDigitTypes.Digit1,
                            HLGDigitTypes.Digit0
                        }
                    },
                    {
                        HLG2RangeTypes.Range85, new List<HLGDigitTypes>
                        {
                            HLGDigitTypes.Digit3,
                            HLGDigitTypes.Digit2,
                            HLGDigitTypes.Digit1,
                            HLGDigitTypes.Digit0
                        }
                    },
                    {
                        HLG2RangeTypes.Range120, new List<HLGDigitTypes>
                        {
                            HLGDigitTypes.Digit3,
                            HLGDigitTypes.Digit2,
                            HLGDigitTypes.Digit1,
                            HLGDigitTypes.Digit0
                        }
                    },
                    {
                        HLG2RangeTypes.Range250, new List<HLGDigitTypes>
                        {
                            HLGDigitTypes.Digit2,
                            HLGDigitTypes.Digit1,
                            HLGDigitTypes.Digit0
                        }
                    }
                };

            // ロギング情報のリスト
            this.loggingDataList = new List<MeasuredValueLoggingData>();

            // リアルタイムモニター測定値
            this.MeasuredValues = new ObservableCollection<DataPoint>();

            // グラフ上の文言表示領域の初期値
            this.ArrowTextPoint = new DataPoint(10, 950);

            // エラー情報
            this.ErrorItems = new ObservableCollection<DeviceErrorItem>();

            // サンプリング毎の計測周期を取得する際に使用
            this.MeasureCyclesMSec = new Dictionary<SamplingCycleTypes, double>()
            {
                { SamplingCycleTypes.Speed1, 0.1 },
                { SamplingCycleTypes.Speed2, 0.2 },
                { SamplingCycleTypes.Speed3, 0.5 },
                { SamplingCycleTypes.Speed4, 1.0 },
                { SamplingCycleTypes.Speed5, 2.0 },
            };

            // バッファ領域
            this.BuffMeasuredValue = new List<DataPoint>();

            // 付加情報（判別情報）をバッファ領域に格納するリスト。
            this.BuffAdditionalData = new List<byte>();

            // 一時保存用の設定
            this.tmpSettings = null;

            // 設定貼り付け時にサポート範囲外となった項目（ログに残す用）
            this.PasteOutRangeParams = new List<string>();
        }

        /// <summary>
        /// deserialized
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Runs after the stored members are restored, so Settings and ProductInfo can be read
            // here. Id is taken fresh from GetUniqueId on each load.
            Id = GetUniqueId();
            // DisplaySettings starts as an independent deep copy of Settings, so edits made
            // through DisplaySettings leave Settings unchanged.
            DisplaySettings = DeepCopyHelper.DeepCopy(Settings);
            // Whatever was stored, both SLMP settings are replaced here by new instances.
            SLMPSettings = new HLGSLMPSetting();
            SLMPDisplaySettings = new HLGSLMPSetting();

            // 製品画像設定
            if (File.Exists(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, ProductInfo.Thumbnail)))
            {
                // Loads the product thumbnail from the portal cache when that file exists.
                DeviceImage = new BitmapImage(new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, ProductInfo.Thumbnail)));
            }
            else
            {
                // Fallback to a placeholder image under the same cache root, so DeviceImage is set
                // in both cases.
                DeviceImage = new BitmapImage(new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, "_System/ProductImg/_dummy.png")));
            }

            // The lambda casts the main window's DataContext to MainWindowVm each time it is
            // invoked, not when it is assigned. It therefore uses whichever main window and view
            // model are current at the moment a dialog is shown.
            this.ShowMessageDialog = (message, type) =>
                ((ViewModel.MainWindowVm)(Application.Current.MainWindow.DataContext))
                    .ShowMessageDialog(message, type);
        }


        /// <summary>
        /// メッセージダイアログ表示
        /// </summary>
        /// <param name="message">メッセージ内容</param>
        /// <param name="type">メッセージタイプ</param>
        /// <returns>メッセージボックスのリザルト</returns>
        public delegate MessageBoxResult ShowMessageDialogDelegate(string message, SolveRex.MessageDialog.MessageTypes type);

        /// <summary>
        /// レート設定反映のリザルト
        /// </summary>
        public enum TwoTuningResult : int
        {
            /// <summary>
            /// The explicit values fix each result's integer code, whatever the member order.
            /// </summary>
            Succeed = 0,
            Failed = 1,
            Canceld = 2,
            CancelFailed = 3,
            OtherFailed = 4,
            None = 5,
            ComError = 6,
        }
    }
}
