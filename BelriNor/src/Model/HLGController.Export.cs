/*
 * Exports the controller's data to files. OutputLoggingCsvData writes a block of device and
 * setting labels, then summary statistics computed from BuffMeasuredValue, then one row per
 * sample, pairing BuffMeasuredValue with BuffAdditionalData at the same index.
 * OutputRecievedValueCsvData writes the received-light waveform as a two-field CSV.
 * OutputRecievedValueExcelData builds the same waveform content as two columns, copies a template
 * workbook, fills one sheet and asks Excel to recalculate on open. All three methods catch any
 * exception, log its message and return false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelriNor.Drivers.HLG.Command;
using Solriro.Models;
using Solriro.Types;
using Solriro.Drivers;
using AldaTia.Logs;
using AldaTia.Utilities;
using AldaTia.Utilities.Attributes;
using CommonUI.UserControls.DeviceTree;
using BelriNor.Utilities.Helpers;
using System.IO;
using System.Windows;
using BelriNor.Drivers.HLG;
using OxyPlot;
using BelriNor.Properties;
using System.Globalization;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace BelriNor.Model
{
    /// <summary>
    /// Holographic Centering Sensor HLG-G2 Series
    /// </summary>
    public partial class HLGController : ConetDevice, IDeviceTreeItem, IMonitor, IMaintenance, ISetting, IDisposable
    {
        #region ILoggable Member

        /// <summary>
        /// ログ出力データをCSVで出力する
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="startDate">計測開始時間</param>
        /// <returns>成功可否</returns>
        public bool OutputLoggingCsvData(string filePath, DateTime startDate)
        {
            // Any exception lands in the catch and yields false. That includes an empty
            // BuffMeasuredValue, because Max and Min throw on an empty sequence. No file is
            // written in that case, since the write happens only at the end.
            try
            {
                var csvList = new List<string>();
                // The field separator follows the current culture, for example "," under en-US but
                // ";" under many European cultures, so the output format depends on the machine's
                // culture.
                var separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

                // Only the date part is written, formatted in the current culture; the time of day
                // is dropped.
                var startDateStr = startDate.ToShortDateString();
                csvList.Add(string.Join(separator, Resources.OutputDataMeasurementStartDate, startDateStr));
                csvList.Add(string.Join(separator, Resources.OutputDataModelName, ModelName));
                csvList.Add(string.Join(separator, Resources.OutputDataInterface, EnumDisplayNameBaseAttribute.GetLabel(ConnectionType)));
                csvList.Add(string.Join(separator, Resources.OutputDataSerial, SerialNo));
                csvList.Add(string.Join(separator, Resources.OutputDataVersion, Version));
                csvList.Add(string.Join(separator, Resources.OutputDataMeasurementType, EnumDisplayNameBaseAttribute.GetLabel(RangeType) + Resources.OutputValueRangeType));

                //測定周期
                var samplingCycle = EnumDisplayNameBaseAttribute.GetLabel(Settings.SamplingCycle);
                csvList.Add(string.Join(separator, Resources.OutputDataSamplingCycle, samplingCycle));

                //応答速度
                var responseSpeed = EnumDisplayNameBaseAttribute.GetLabel(Settings.ResponseSpeed);
                csvList.Add(string.Join(separator, Resources.ControllerCopiableG2Speed, responseSpeed));

                //ホールド
                var holdMode = EnumDisplayNameBaseAttribute.GetLabel(Settings.MeasureMode);
                csvList.Add(string.Join(separator, Resources.ControllerCopiableHoldMode, holdMode));

                //判定値反転
                var judgeValueReversal = Settings.MeasuredValueReversal ? Resources.OutputValueOn : Resources.OutputValueOff;
                csvList.Add(string.Join(separator, Resources.ControllerParameterMeasuredValueReverse, judgeValueReversal));

                //計測値サンプリング周期
                var measureValueSamplingCycle = MeasureCyclesMSec[Settings.SamplingCycle] * BuffThinOutNumberOfTimes[BuffThinOutSetting];
                csvList.Add(string.Join(separator, Resources.HLGOutputValueMeasureSamplingCycle, measureValueSamplingCycle.ToString()));

                //計測データ数
                csvList.Add(string.Join(separator, Resources.OutputDataNumberOfSamplings, BuffMeasuredValue.Count));
                //バッファ間引き
                csvList.Add(string.Join(separator, Resources.OutputDataBuffThinOut, EnumDisplayNameBaseAttribute.GetLabel(BuffThinOutSetting)));
                //経過時間Max 経過時間計測周期
                var elapsedTimeMax = BuffMeasuredValue.Max(dataPoint => dataPoint.X);
                // X is the elapsed time. Its decimal places depend on the sampling cycle, so the
                // summary and the data rows share one format.
                csvList.Add(string.Join(separator, Resources.OutputDataMaxSec, ZeroPaddingForDecimalPlaces(elapsedTimeMax, ElapsedTimeDecimalPlaces(Settings.SamplingCycle))));
                //経過時間Min 経過時間計測周期
                var ElapsedTimeMin = BuffMeasuredValue.Min(dataPoint => dataPoint.X);
                csvList.Add(string.Join(separator, Resources.OutputDataMinSec, ZeroPaddingForDecimalPlaces(ElapsedTimeMin, ElapsedTimeDecimalPlaces(Settings.SamplingCycle))));
                //計測値Max
                var measuredValueMax = BuffMeasuredValue.Max(dataPoint => dataPoint.Y);
                // The formatted strings are kept because the precision below is computed from
                // them, not from the raw doubles.
                var measuredValueMaxCsv = ZeroPaddingForDecimalPlaces(measuredValueMax, BufferingDecimalPlaces);
                csvList.Add(string.Join(separator, Resources.OutputDataMaxMeasuredValue, measuredValueMaxCsv));
                //計測値Min
                var measuredValueMin = BuffMeasuredValue.Min(dataPoint => dataPoint.Y);
                var measuredValueMinCsv = ZeroPaddingForDecimalPlaces(measuredValueMin, BufferingDecimalPlaces);
                csvList.Add(string.Join(separator, Resources.OutputDataMinMeasuredValue, measuredValueMinCsv));
                //精度
                decimal decimalMeasuredValueMax = Convert.ToDecimal(measuredValueMaxCsv);
                decimal decimalMeasuredValueMin = Convert.ToDecimal(measuredValueMinCsv);
                decimal sub = decimalMeasuredValueMax - decimalMeasuredValueMin;
                double subAbs = Math.Abs(Convert.ToDouble(sub));
                string precision = ZeroPaddingForDecimalPlaces(subAbs, BufferingDecimalPlaces);
                csvList.Add(string.Join(separator, Resources.OutputDataPrecision, precision));

                //経過時間 受光量 アラーム ピーク位置
                csvList.Add(string.Join(separator,
                    Resources.OutputDataElapsedTime,
                    Resources.OtherCSVOutputHeaderMeasure2,
                    Resources.OutputDataAlarm,
                    Resources.OutputDataReceivedLightIntensityPeakLocation));
                // BuffAdditionalData is read at the same index as BuffMeasuredValue. If it is
                // shorter, the indexer throws and the method returns false.
                for (int i = 0; i < BuffMeasuredValue.Count; i++)
                {
                    var dataPoint = BuffMeasuredValue[i];
                    var info = BuffAdditionalData[i];

                    string alarm = string.Empty;
                    // Only one alarm label is written per row, in the order over, under, then
                    // disturbance. If several flags are set, the earliest in that order wins, and
                    // a row with none of them is labelled normal.
                    if (((HLGAdditionalInfo)info).HasFlag(HLGAdditionalInfo.OverAlarm))
                    {
                        alarm = Resources.OutputValueAlarmExcessive;
                    }
                    else if (((HLGAdditionalInfo)info).HasFlag(HLGAdditionalInfo.UnderAlarm))
                    {
                        alarm = Resources.OutputValueAlarmInsufficiency;
                    }
                    else if (((HLGAdditionalInfo)info).HasFlag(HLGAdditionalInfo.DisturbanceAlarm))
                    {
                        alarm = Resources.OutputValueAlarmDisturbance;
                    }
                    else
                    {
                        alarm = Resources.OutputValueNormal;
                    }

                    // The bits of info above the low four select a block of 64 cells, written as
                    // an inclusive range. For example, info 0x35 shifts to 3 and gives "192-255".
                    var start = ((int)(info >> 4)) * 64;
                    var end = (((int)(info >> 4)) + 1) * 64 - 1;
                    var cell = $"{start}-{end}";

                    csvList.Add(string.Join(separator,
                      ZeroPaddingForDecimalPlaces(dataPoint.X, ElapsedTimeDecimalPlaces(Settings.SamplingCycle)),
                      ZeroPaddingForDecimalPlaces(dataPoint.Y, BufferingDecimalPlaces),
                      alarm,
                      cell));
                }

                // This overwrites any existing file. Encoding.UTF8 writes a byte-order mark ahead
                // of the text.
                File.WriteAllLines(filePath, csvList, Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the caller sees just false.
                LogPrint(LogLevels.Error, ex.Message);
                return false;
            }

        }

        /// <summary>
        /// 受光量波形データをEXCELで出力する
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>成功可否</returns>
        public bool OutputRecievedValueExcelData(string filePath)
        {
            try
            {
                // 出力用ログ情報を作成する
                // ※出力用ログ情報 = ヘッダ情報、値
                // ※出力用ログ情報:List<出力行単位>[ヘッダと値]に対しのKey->出力するログの型、Value->書き込む値
                var resultLogRowList = new List<List<KeyValuePair<CellValues, string>>>();
                {
                    resultLogRowList.Add(new List<KeyValuePair<CellValues, string>>());    // 出力用ログヘッダー部
                    resultLogRowList.Add(new List<KeyValuePair<CellValues, string>>());    // 出力用ログ値部

                    // 受光光量波形データ関連出力コンテンツ
                    resultLogRowList[0].Add(
                        new KeyValuePair<CellValues, string>(
                            CellValues.String, Resources.OtherCSVOutputTitleWave));

                    // An empty value pairs with the title label so both columns stay the same
                    // length and row numbers line up.
                    resultLogRowList[1].Add(
                        new KeyValuePair<CellValues, string>(
                            CellValues.String, string.Empty));

                    //HLGg2ステータス
                    var hlgG2Status = HLGStatus.HasFlag(HLGStatus.Alarm) ? Resources.OutputValueAbnormal : Resources.OutputValueNormal;
                    resultLogRowList[0].Add(
                        new KeyValuePair<CellValues, string>(
                            CellValues.String, Resources.OutputDataReceivedLightIntensityPeakStatus));

                    resultLogRowList[1].Add(
                       new KeyValuePair<CellValues, string>(
                           CellValues.String, hlgG2Status));

                    //ピーク値
                    resultLogRowList[0].Add(
                        new KeyValuePair<CellValues, string>(
                            CellValues.String, Resources.OutputDataReceivedLightIntensityPeakValue));

                    // A "-" placeholder is stored as a string cell; any other peak value is stored
                    // as a number so sheet formulas can use it.
                    resultLogRowList[1].Add(
                        new KeyValuePair<CellValues, string>(
                            PeakString == "-" ? CellValues.String : CellValues.Number, PeakString));

                    //ピークセル
                    resultLogRowList[0].Add(
                        new KeyValuePair<CellValues, string>(
                            CellValues.String, Resources.OutputDataReceivedLightIntensityPeakCell));

                    // The peak cell follows the same rule: "-" becomes text, anything else becomes
                    // a number.
                    resultLogRowList[1].Add(
                            new KeyValuePair<CellValues, string>(
                                    PeakCellString == "-" ? CellValues.String : CellValues.Number, PeakCellString));

                    //セル位置:受光量
                    resultLogRowList[0].Add(
                        new KeyValuePair<CellValues, string>(
                            CellValues.String, Resources.OutputDataCellNumber));

                    // This header row is followed by one row per wave point, with the cell index
                    // in column A and its received light value in column B.
                    resultLogRowList[1].Add(
                        new KeyValuePair<CellValues, string>(
                            CellValues.String, Resources.OtherCSVOutputHeaderWave2));
                    for (int i = 0; i < ReceivedWave.Count; i++)
                    {
                        resultLogRowList[0].Add(
                        new KeyValuePair<CellValues, string>(
                            CellValues.Number, i.ToString()));

                        resultLogRowList[1].Add(
                            new KeyValuePair<CellValues, string>(
                                CellValues.Number, ReceivedWave[i].Y.ToString()));
                    }
                }

                // 出力用ログ情報を出力用ログファイルに転記する
                var originalLogFileUri = Path.Combine(AppPath.Instance.ExcelFormatPath, this.fileNameReceivedLightIntensity);
                File.Copy(originalLogFileUri, filePath, true);

                // The workbook is opened for editing, and the using block disposes it even when a
                // return or exception leaves early.
                using (var spreadSheetDocument = SpreadsheetDocument.Open(filePath, true))
                {
                    var workBookPart = spreadSheetDocument.WorkbookPart;
                    var sharedStringTablePart = workBookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();

                    // Only the sheet whose SheetId equals sheetIdReceivedLightIntensityData is
                    // written; every other sheet of the template is left as it is.
                    foreach (Sheet sheet in workBookPart.Workbook.Descendants<Sheet>())
                    {
                        // シート番号判定
                        if ((string)sheet.SheetId != this.sheetIdReceivedLightIntensityData)
                        {
                            continue;
                        }

                        // If that sheet has no worksheet part, the method returns false, but the
                        // copied template remains at filePath.
                        WorksheetPart worksheetPart = workBookPart.GetPartById((string)sheet.Id) as WorksheetPart;
                        if (worksheetPart == null)
                        {
                            LogPrint(LogLevels.Error, "WorksheetPart Not Found !!");
                            return false;
                        }

                        var sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                        for (int rowCount = 0; rowCount < resultLogRowList.Count; rowCount++)
                        {
                            // 値列取得
                            var logInfoRow = resultLogRowList[rowCount];

                            // 出力列番号
                            var columnIndexOrigin = Convert.ToUInt32(rowCount + 1);
                            // Column numbers are 1-based: pass 0 writes column A and pass 1 writes
                            // column B.
                            var columnName = ExcelHelper.ToColumnName(columnIndexOrigin);
                            // The row lookup is rebuilt for each column from the sheet's current
                            // rows before that column's cells are fetched.
                            var rows = sheetData.Elements<Row>().ToDictionary(row => row.RowIndex);

                            for (int rowIndex = 0; rowIndex < logInfoRow.Count; rowIndex++)
                            {
                                // 値取得
                                var logValueCell = logInfoRow[rowIndex];

                                // 出力行番号
                                var rowIndexOrigin = Convert.ToUInt32(rowIndex + 1);

                                // 指定セルに出力データをセット
                                var cell = ExcelHelper.GetCellInWorksheet(columnName, rowIndexOrigin, rows, sheetData);
                                // The value is stored as text, and the data type from the pair
                                // tells Excel whether to read it as a string or a number.
                                cell.CellValue = new CellValue(logValueCell.Value);
                                cell.DataType = logValueCell.Key;
                            }
                        }
                    }

                    // 出力したEXCEL記載値からExcelによる再計算にて生成される値を更新する為の処理
                    if (workBookPart.Workbook.CalculationProperties == null)
                    {
                        // A template without calculation properties gets a new element so the flag
                        // below can be set.
                        workBookPart.Workbook.CalculationProperties = new CalculationProperties();
                    }

                    // Excel then recalculates every formula when the file is opened, so template
                    // formulas that refer to the written cells show values based on this data.
                    workBookPart.Workbook.CalculationProperties.FullCalculationOnLoad = true;
                    // The workbook must be saved before the using block ends for the calculation
                    // setting to be kept.
                    workBookPart.Workbook.Save();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogPrint(LogLevels.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 受光量波形データをCSVで出力する
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>成功可否</returns>
        public bool OutputRecievedValueCsvData(string filePath)
        {
            try
            {
                var csvList = new List<string>();
                // This uses the same culture-dependent separator as the logging CSV.
                var separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
                //受光量波形データ識別子
                csvList.Add(string.Join(separator, Resources.OtherCSVOutputTitleWave, string.Empty));

                //HLGg2ステータス
                var hlgG2Status = HLGStatus.HasFlag(HLGStatus.Alarm) ? Resources.OutputValueAbnormal : Resources.OutputValueNormal;
                csvList.Add(string.Join(separator, Resources.OutputDataReceivedLightIntensityPeakStatus, hlgG2Status));

                //ピーク値
                csvList.Add(string.Join(separator, Resources.OutputDataReceivedLightIntensityPeakValue, PeakString));

                //ピークセル
                csvList.Add(string.Join(separator, Resources.OutputDataReceivedLightIntensityPeakCell, PeakCellString));
                
                //セル位置:受光量
                csvList.Add(string.Join(separator, Resources.OutputDataCellNumber, Resources.OtherCSVOutputHeaderWave2));

                for (int i = 0; i < ReceivedWave.Count; i++)
                {
                    // Each wave point becomes one row: its position in ReceivedWave, used as the
                    // cell number, then its Y value formatted with default ToString.
                    csvList.Add(string.Join(separator, i, ReceivedWave[i].Y));
                }

                // As in the logging export, any existing file is overwritten and the text is
                // written as UTF-8 with a byte-order mark.
                File.WriteAllLines(filePath, csvList, Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                LogPrint(LogLevels.Error, ex.Message);
                return false;
            }
        }
        #endregion
    }
}
