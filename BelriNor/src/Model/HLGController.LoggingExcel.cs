/*
 * Exports the buffered logging data of a controller to a workbook. It first builds four columns in
 * memory: label and value rows for the summary, then a heading row, then one row per sample with
 * elapsed time, value, alarm state and light-peak position range. It then copies a template file
 * to the target path, writes the columns into the measured-value sheet, puts the X range into
 * every other sheet, and asks the spreadsheet to recalculate fully on load. Any exception, or a
 * sheet without a worksheet part, is logged and returns false.
 */
using Solriro.Models;
using Solriro.Types;
using Solriro.Utilities;
using AldaTia.Logs;
using AldaTia.Utilities.Attributes;
using CommonUI.UserControls.DeviceTree;
using BelriNor.Drivers.HLG;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Properties;
using BelriNor.Utilities.Helpers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using Excel = DocumentFormat.OpenXml.Spreadsheet;
using System;
using CommonUI;
using MessageBox = System.Windows.MessageBox;
using DordeLin;
using DocumentFormat.OpenXml.Validation;
using OxyPlot;
using OxyPlot.Wpf;
using ExcelColumn = DocumentFormat.OpenXml.Spreadsheet.Column;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace BelriNor.Model
{
    /// <summary>
    /// HL-G2コントローラークラス
    /// </summary>
    public partial class HLGController : ConetDevice
    {
        /// <summary>
        /// Returns true once the workbook is saved. The start date is written only as a short date.
        /// </summary>
        public bool OutputLoggingExcelData(string filePath, DateTime startDate)
        {
            // The whole export sits in one try block, so parse, file and spreadsheet errors all
            // end in a logged false.
            try
            {
                //出力用のリスト
                List<List<KeyValuePair<CellValues, string>>> excelDataList = new List<List<KeyValuePair<CellValues, string>>>();
                // Each inner list is one spreadsheet column, and element i of a list goes to row
                // i+1. The four lists must stay the same length, which is why every summary row
                // adds one entry to each.
                excelDataList.Add(new List<KeyValuePair<CellValues, string>>());
                excelDataList.Add(new List<KeyValuePair<CellValues, string>>());
                excelDataList.Add(new List<KeyValuePair<CellValues, string>>());
                excelDataList.Add(new List<KeyValuePair<CellValues, string>>());

                //------------------------基本データ----------------

                //測定開始時刻
                string st = startDate.ToShortDateString();

                //出力データ
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataMeasurementStartDate));
                // ToShortDateString follows the current culture and drops the time of day.
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.String, st));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //モデル名
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataModelName));
                // Columns 3 and 4 get empty strings on summary rows, so that the per-sample rows
                // later stay aligned across all four columns.
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.String, ModelName));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //接続方法
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataInterface));
                // The interface is written as its display label, not as the enum value.
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.String, ConnectionType.GetLabel()));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //シリアル
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataSerial));
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.String, this.SerialNo));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //バージョン
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataVersion));
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.String, this.Version));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //測定タイプ
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataMeasurementType));
                // The range type label is joined with a fixed suffix into one text cell.
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.String, RangeType.GetLabel() + Resources.OutputValueRangeType));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //測定値のサンプリング周期
                var samplingCycle = this.Settings.SamplingCycle.GetLabel();
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataSamplingCycle));
                // Marked as a number even though the text comes from a display label, so the cell
                // holds whatever that label says.
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.Number, samplingCycle));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //応答速度
                var responseSpeed = this.Settings.ResponseSpeed.GetLabel();
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.ControllerCopiableG2Speed));
                // The response speed is also written from its display label into a number-typed
                // cell.
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.Number, responseSpeed));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //ホールドモード
                var holdMode = this.Settings.MeasureMode.GetLabel();
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.ControllerCopiableHoldMode));
                // The hold mode row takes its label from Settings.MeasureMode.
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.String, holdMode));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //計測値の符号反転
                var sign = Settings.MeasuredValueReversal ? Resources.OutputValueOn : Resources.OutputValueOff;
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.ControllerParameterMeasuredValueReverse));
                // The sign-reversal setting is written as the localized On or Off text.
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.String, sign));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //バッファリング間隔
                var samplingCycleMSec = MeasureCyclesMSec[this.Settings.SamplingCycle] * BuffThinOutNumberOfTimes[BuffThinOutSetting];
                // The interval is the measuring cycle in milliseconds times the thinning factor.
                // For example, a 1 ms cycle with a factor of 10 writes 10.
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.HLGOutputValueMeasureSamplingCycle));
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.Number, samplingCycleMSec.ToString()));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //サンプリング数
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataNumberOfSamplings));
                // The number of buffered samples, which is also the number of data rows written
                // below the heading row.
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.Number, BuffMeasuredValue.Count.ToString()));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //バッファ間引き設定
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataBuffThinOut));
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.String, BuffThinOutSetting.GetLabel()));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //測定SEC MAX
                var measuredSecMax = BuffMeasuredValue.Max(dataPoint => dataPoint.X);
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataMaxSec));
                // X is the elapsed time in seconds, so these two rows hold the last and first
                // sample times of the buffer.
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.Number, measuredSecMax.ToString()));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //測定SEC MIN
                var measuredSecMin = BuffMeasuredValue.Min(dataPoint => dataPoint.X);
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataMinSec));
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.Number, measuredSecMin.ToString()));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //測定値 MAX
                var measuredValueMax = BuffMeasuredValue.Max(dataPoint => dataPoint.Y);
                // The padded string is reused both for the cell and for the precision calculation
                // below, so both use the same rounded value.
                var measuredValueMaxString = ZeroPaddingForDecimalPlaces(measuredValueMax, BufferingDecimalPlaces);
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataMaxMeasuredValue));
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.Number, measuredValueMaxString));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //測定値 MIN
                var measuredValueMin = BuffMeasuredValue.Min(dataPoint => dataPoint.Y);
                var measuredValueMinString = ZeroPaddingForDecimalPlaces(measuredValueMin, BufferingDecimalPlaces);
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataMinMeasuredValue));
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.Number, measuredValueMinString));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //測定値精度（測定値の最大値と最小値の差で表現する）
                var measuredValuePrecision = Convert.ToDecimal(measuredValueMaxString) - Convert.ToDecimal(measuredValueMinString);
                // Subtracting the two strings as decimals avoids binary rounding noise. For
                // example, 2.5 and 1.25 give exactly 1.25, which is then made absolute and padded
                // again.
                var measuredValueRound = Convert.ToDouble(measuredValuePrecision);
                var measuredValueAbs = Math.Abs(measuredValueRound);
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataPrecision));
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.Number, ZeroPaddingForDecimalPlaces(measuredValueAbs, BufferingDecimalPlaces)));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));

                //------------------------計測値データ
                excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataElapsedTime));
                // The summary fills rows 1 to 18, so these headings land in row 19 and the first
                // sample in row 20.
                excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OtherCSVOutputHeaderMeasure2));
                excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataAlarm));
                excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedLightIntensityPeakLocation));

                //リストに計測値データの中身を追加する
                for (int i = 0; i < BuffMeasuredValue.Count; i++)
                {
                    // BuffAdditionalData is read at the same index as BuffMeasuredValue, so it
                    // must hold at least as many entries.
                    var measuredValue = BuffMeasuredValue[i];
                    var additionalData = BuffAdditionalData[i];

                    var measuredValueState = string.Empty;
                    // Only one state is written per sample. Over-range alarms outrank under-range
                    // alarms, which outrank disturbance alarms, and a sample with none of these
                    // flags is Normal.
                    if (((HLGAdditionalInfo)additionalData).HasFlag(HLGAdditionalInfo.OverAlarm))
                        measuredValueState = Resources.OutputValueAlarmExcessive;
                    else if(((HLGAdditionalInfo)additionalData).HasFlag(HLGAdditionalInfo.UnderAlarm))
                        measuredValueState = Resources.OutputValueAlarmInsufficiency;
                    else if (((HLGAdditionalInfo)additionalData).HasFlag(HLGAdditionalInfo.DisturbanceAlarm))
                        measuredValueState = Resources.OutputValueAlarmDisturbance;
                    else
                        measuredValueState = Resources.OutputValueNormal;
                    //断面位置
                    int receivedFrom = ((int)additionalData >> 4)*64;
                    // The bits above the low four select a block of 64 pixels. For example, a
                    // value of 0x30 shifts to 3 and gives the range 192-255.
                    int receivedTo = (((int)additionalData >> 4) + 1)*64-1;
                    string receivedRange = $"{receivedFrom}-{receivedTo}";

                    // The elapsed time and the padded value are number cells; the alarm state and
                    // the range are text cells.
                    excelDataList[0].Add(new KeyValuePair<CellValues, string>(CellValues.Number, measuredValue.X.ToString()));
                    excelDataList[1].Add(new KeyValuePair<CellValues, string>(CellValues.Number, ZeroPaddingForDecimalPlaces(measuredValue.Y, BufferingDecimalPlaces)));
                    excelDataList[2].Add(new KeyValuePair<CellValues, string>(CellValues.String, measuredValueState));
                    excelDataList[3].Add(new KeyValuePair<CellValues, string>(CellValues.String, receivedRange));
                }

                // The template is copied over the target, replacing any existing file, and is then
                // edited in place.
                string originalLogSheet = Path.Combine(AppPath.Instance.ExcelFormatPath, fileNameEvidence);
                File.Copy(originalLogSheet, filePath, true);
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(filePath, true))
                {
                    var workbookPart = document.WorkbookPart;
                    var sharedStringTablePart = workbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();

                    // Every sheet in the template is visited. Only the measured-value sheet
                    // receives the columns; every other sheet gets the X range.
                    foreach (Sheet sheet in workbookPart.Workbook.Descendants<Sheet>())
                    {
                        var worksheetPart = workbookPart.GetPartById(sheet.Id) as WorksheetPart;
                        if (worksheetPart is null)
                        {
                            // Ends the export at the first sheet without a worksheet part, and
                            // later sheets are not written.
                            LogPrint(LogLevels.ERROR, "WorksheetPart Not Found !!");
                            return false;
                        }

                        SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                        // The sheet is matched by its localized name from the resources, so the
                        // template's sheet names must use the same text.
                        if (sheet.Name == Resources.FormatSheetNameMeasuredValueData)
                        {
                            for (int index = 0; index < excelDataList.Count; index++)
                            {
                                var dataList = excelDataList[index];

                                //ここでのindexは０から始まるので列番号が足りない場合は、+１して数えるように補正
                                uint columIndex = (uint)(index + 1);

                                //列番号を列名に変換する
                                var columnLetter = ExcelHelper.ToColumnName(columIndex);

                                // The row lookup is taken fresh from the sheet's current rows for
                                // each column, so rows created while an earlier column was written
                                // are included.
                                var existingRow = sheetData.Elements<Row>().ToDictionary(row => row.RowIndex);
                                for (int i = 0; i < dataList.Count; i++)
                                {
                                    var data = dataList[i];
                                    //上と同じ理由
                                    uint rowIndex = (uint)(i + 1);

                                    // Column and row numbers are 1-based, matching the index+1
                                    // correction above.
                                    var cell = ExcelHelper.GetCellInWorksheet(columnLetter, rowIndex, existingRow, sheetData);

                                    // Every value is stored as text in CellValue, and the type
                                    // from the pair tells the spreadsheet whether to read it as a
                                    // number or a string.
                                    cell.CellValue = new CellValue(data.Value);
                                    cell.DataType = data.Key;
                                }
                            }
                        }
                        else
                        {
                            // ＤＢ Count =０ の場合は 最大値と最小値が取得できず ArgumentNullException で落ちてしまうので分岐を作っています
                            // X軸はTime[sec]です。
                            if (BuffMeasuredValue.Count > 0)
                            {
                                //最大値
                                var measuredValueMaxX = BuffMeasuredValue.Max(data => data.X);
                                //最小値
                                var measuredValueMinX = BuffMeasuredValue.Min(data => data.X);

                                // Only a non-empty buffer writes the X maximum and minimum into
                                // column 3, at row indexes held in fields of the class.
                                var existingRow = sheetData.Elements<Row>().ToDictionary(row => row.RowIndex);
                                var cell = ExcelHelper.GetCellInWorksheet(ExcelHelper.ToColumnName(3), maxXRowIndexForEvidenceGraphSheet, existingRow, sheetData);
                                cell.CellValue = new CellValue(measuredValueMaxX.ToString());
                                cell.DataType = new EnumValue<CellValues>(CellValues.Number);

                                var cell2 = ExcelHelper.GetCellInWorksheet(ExcelHelper.ToColumnName(3), minXRowIndexForEvidenceGraphSheet, existingRow, sheetData);
                                cell2.CellValue = new CellValue(measuredValueMinX.ToString());
                                cell2.DataType = new EnumValue<CellValues>(CellValues.Number);
                            }
                        }
                    }

                    // A workbook without calculation properties gets an empty set, so the flag
                    // below can be set.
                    if (workbookPart.Workbook.CalculationProperties is null)
                    {
                        workbookPart.Workbook.CalculationProperties = new CalculationProperties();
                    }

                    // Forces formulas and charts in the template to recalculate from the written
                    // cells when the file is opened.
                    workbookPart.Workbook.CalculationProperties.FullCalculationOnLoad = true;

                    // Saves the workbook part before the document is closed at the end of the
                    // using block.
                    workbookPart.Workbook.Save();
                }


                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The copied template file stays at the
                // target path.
                LogPrint(LogLevels.ERROR, ex.Message);
                return false;
            }
        }

    }
}
