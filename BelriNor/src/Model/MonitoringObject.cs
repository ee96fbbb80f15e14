/*
 * Groups several MultiMonitorItem entries, each with an HLGController, under one device-tree node
 * and exports their received-light waveforms and measured-value logs to Excel or CSV. The Create*
 * helpers turn Items into a list of columns, where each column is a list of (cell type, text)
 * pairs and entry j belongs to row j+1. The Excel exports copy a template workbook from
 * AppPath.Instance.ExcelFormatPath, write those columns into one sheet, then clear template cells
 * and place guide-sheet formulas to match which items are shown. The CSV exports flatten the same
 * columns into text and transpose them with ConvertCsvData. Items is the only shared input, and
 * after deserialization it is an empty list until items are added again.
 */
using BelriNor.Drivers.HLG.Command;
using Solriro.Models;
using Solriro.Types;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.ViewModel;
using BelriNor.ViewModel.Items;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace BelriNor.Model
{
    /// <summary>
    /// 監視オブジェクト
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class MonitoringObject : ConetDevice, CommonUI.UserControls.DeviceTree.IDeviceTreeItem
    {
        #region Private Fields

        /// <summary>
        /// Backing field for IsSelected, whose setter also raises a property-change notification.
        /// </summary>
        private bool isSelected;
        #region Office2013ExcelライブラリでのExcelデータ出力用定義
        // Getters rather than initialized fields, since a deserialized object runs no initializers.
        /// <summary>受光波形出力用エクセルフォーマットファイル名</summary>
        private string fileNameMultiReceivedLightIntensity => "MultiReceivedLightIntensityFormat.xlsx";
        /// <summary>複数受光波形データ出力Excel処理用行開始位置</summary>
        private uint multiRecievedValueExcelGuidStartRowIndex => 27;
        /// <summary>複数受光波形データ出力Excel処理用列開始位置</summary>
        private uint multiRecievedValueExcelGuidStartColumnIndex => 2;
        /// <summary>複数受光波形データ出力Excel処理用列シリアル№位置</summary>
        private uint multiRecievedValueExcelGuidSerialNoColumnIndex => 3;
        /// <summary>複数受光波形データ出力Excel処理用列ラベル位置</summary>
        private uint multiRecievedValueExcelGuidLabelColumnIndex => 4;
        /// <summary>複数受光波形データ出力Excel処理用列ピーク値位置</summary>
        private uint multiRecievedValueExcelGuidPeakValueColumnIndex => 11;
        /// <summary>複数受光波形データ出力Excel処理用列ピークセル位置</summary>
        private uint multiRecievedValueExcelGuidPeakCellColumnIndex => 12;
        /// <summary>複数受光波形データ出力Excel処理用列ピークステート位置</summary>
        private uint multiRecievedValueExcelGuidPeakStatColumnIndex => 13;
        /// <summary>複数受光波形データ出力Excel処理用列データ開始位置</summary>
        private uint multiRecievedValueExcelDataStartColumnIndex => 2;
        /// <summary>複数受光波形データ出力Excel処理用列データ終端位置</summary>
        private uint multiRecievedValueExcelDataEndColumnIndex => 9;
        /// <summary>複数受光波形データ出力Excel処理用列ヘッダ波形位置</summary>
        private uint multiRecievedValueExcelDataHeaderWaveRowIndex => 7;
        /// <summary>複数受光波形データ出力Excel処理用列波形位置</summary>
        private uint multiRecievedValueExcelDataWaveRowIndex => 8;
        /// <summary>複数受光波形データ出力Excel処理用列サイズ最大値</summary>
        private uint multiRecievedValueExcelGuidMax => 8;
        /// <summary>測定値ロギング出力用エクセルフォーマットファイル名</summary>
        private string fileNameMultiMeasuredValue => "MultiMeasuredLoggingExcelFormat.xlsx";
        /// <summary>受光波形出力用エクセルフォーマット受光波形シートID</summary>
        private string sheetIdReceivedLightIntensityData => "2";
        #endregion
        #endregion

        #region Public Properties

        /// <summary>
        /// 監視アイテム
        /// </summary>
        public List<MultiMonitorItem> Items { get; set; } = new List<MultiMonitorItem>();

        #endregion

        #region Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="product">プロダクト情報</param>
        public MonitoringObject(Product product) : base(product)
        {
            // Invoke runs synchronously on the application's UI thread, so the constructor does
            // not return until DeviceImage is set; Application.Current must exist when an instance
            // is built.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // The image is looked up by the product's thumbnail key.
                this.DeviceImage = AppManager.Instance.GetDeviceImage(this.ProductInfo.Thumbnail);
            });
            // Marks the node as selectable in the device tree as soon as it is built.
            this.IsEnabled = true;
        }

        /// <summary>
        /// デシリアライズで復帰したときの読み込み完了事象ハンドラ
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // No constructor runs on deserialization; the monitored items are not saved.
            this.Id = GetUniqueId();
            // Rebuilds the image from the deserialized ProductInfo on whichever thread runs the
            // deserialization, without the dispatcher hop the constructor uses.
            this.DeviceImage = AppManager.Instance.GetDeviceImage(this.ProductInfo.Thumbnail);
            // A fresh empty list means every export sees zero items until the caller fills Items
            // again.
            this.Items = new List<MultiMonitorItem>();
        }

        #endregion

        #region Public Methods

        #region Implementation of CommonUI.UserControls.DeviceTree.IDeviceTreeItem
        /// <summary>
        /// デバイスツリーアイテム種別
        /// </summary>
        public CommonUI.UserControls.DeviceTree.DeviceTreeItemTypes DeviceTreeItemTypes
        {
            // Returns the same Device kind for every instance, whatever the contained items are.
            get { return CommonUI.UserControls.DeviceTree.DeviceTreeItemTypes.Device; }
        }

        /// <summary>
        /// ↑↓ボタン順序
        /// </summary>
        public int SequenceNo
        {
            get{ return 0; } //!< @note 使用しない
        }

        /// <summary>
        /// モデル名称
        /// </summary>
        public string ModelName
        {
            // Comes from resources, so every instance shows the same localized model name.
            get { return Resources.MonitoringObjectModelName; }
        }

        /// <summary>
        /// エラー件数
        /// </summary>
        public int ErrorCount
        {
            get { return 0; } //!< @note 使用しない
        }

        /// <summary>
        /// ワーニング件数
        /// </summary>
        public int WarningCount
        {
            get { return 0; } //!< @note 使用しない
        }

        /// <summary>
        /// 接続種別
        /// </summary>
        public ConetEnums.ConnectionTypes ConnectionType
        {
            // Reports the HLG controller connection type as a constant, independent of how many
            // items are attached or whether any are connected.
            get { return ConetEnums.ConnectionTypes.HLGController; }
        }

        /// <summary>
        /// 接続ステータス
        /// </summary>
        public ConetEnums.ConnectionStatus ConnectionState { get; set; }

        /// <summary>
        /// 子アイテム有無
        /// </summary>
        public bool HasChildrenItem
        {
            // The node reports no children, so the tree does not expand it even if Children is
            // assigned.
            get{ return false; }
        }

        /// <summary>
        /// クリックした位置を含む内側に子要素のクリック可能な場所があるか
        /// </summary>
        public bool IsClipping { get; set; }
        /// <summary>
        /// 子アイテム
        /// </summary>
        public List<CommonUI.UserControls.DeviceTree.IDeviceTreeItem> Children { get; set; }

        /// <summary>
        /// デバイスステート
        /// </summary>
        public CommonUI.UserControls.DeviceTree.DisplayStates DisplayState { get; }

        /// <summary>
        /// デバイスステートテキスト
        /// </summary>
        public string DisplayStateText { get; }

        /// <summary>
        /// 動作アプリテキスト
        /// </summary>
        public string OperationAppText { get; }

        /// <summary>
        /// 測定値テキスト
        /// </summary>
        public string MeasuredValueText { get; }

        /// <summary>
        /// 測定値詳細テキスト
        /// </summary>
        public string MeasuredValueDetailText { get { return string.Empty; }}

        /// <summary>
        /// IoTフラグ種別
        /// </summary>
        public IoTFlagTypes IoTFlagType { get; }

        /// <summary>
        /// ヘッドテキスト
        /// </summary>
        public string HeadTypeText { get; }

        /// <summary>
        /// Add device有効状態
        /// </summary>
        public bool IsAddDeviceButtonEnabled
        {
            // The add-device button stays disabled for this node.
            get { return false; }
        }

        /// <summary>
        /// 選択可能の有無
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// ツリー拡張可能であるか
        /// </summary>
        public bool IsExpanded { get; set; }

        /// <summary>
        /// 選択状態
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                // Raised after the field is stored, so bound views read the new value when they
                // react.
                this.OnPropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// 表示している項目の最後の要素であるか
        /// </summary>
        public bool IsLastItem { get; set; }
        
        /// <summary>
        /// 親要素の選択状態
        /// </summary>
        public bool IsParentSelected { get; set; }

        /// <summary>
        /// 親か
        /// </summary>
        public bool IsMaster { get; }

        /// <summary>
        /// 表示する場合はVisibility.Visible、行を開けるのが、Visibility.Hidden、詰める場合はVisibility.Collapsedを設定します
        /// </summary>
        public Visibility Visibility { get; set; }

        /// <summary>
        /// Labelがエラーであるか
        /// </summary>
        public bool IsLabelError { get; set; }

        /// <summary>
        /// デバイスツリーアイテムタイプ
        /// </summary>
        public CommonUI.UserControls.DeviceTree.DeviceTreeDeviceTypes DeviceTreeDeviceTypes
        {
            get { return CommonUI.UserControls.DeviceTree.DeviceTreeDeviceTypes.Monitouring; }
        }
        #endregion

        #region 複数受光波形データエクセル出力
        /// <summary>
        /// 複数受光波形データエクセル出力
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>成功/失敗</returns>
        /// <remarks>
        ///   ・データ構造
        ///   生成データ = [ リスト (横行), リスト (縦列) ]
        ///   ・形式
        ///   生成データ = [ [ヘッダー行], [1波形], [2波形], [3波形], [4波形], [5波形], [6波形], [7波形], [8波形] ]
        ///   ・サイズ
        ///   生成データ.Count == 1 + Items.Count (ヘッダー行追加のため+1)
        /// </remarks>
        public bool OutputMultiRecievedValueExcelData(string filePath)
        {
            // Any exception, such as a missing template, a locked destination or a malformed
            // sheet, is logged by the catch below and turned into a false result.
            try
            {
                // Each inner list is one sheet column: entry j of datas[i] goes to row j+1 of the
                // column whose 1-based index is i+1.
                var datas = new List<List<KeyValuePair<CellValues, string>>>();
                // Hidden items still add a placeholder column, so datas keeps one column per item
                // after the header. For example, Items [visible, hidden, visible] gives datas
                // [header, wave 1, placeholder, wave 3].
                for (var i = 0; i < this.Items.Count; i++)
                {
                    var isShowGraph = this.Items[i].IsGraphVisible;
                    var controller = this.Items[i].HlgController;
                    // The header column is built only once, from the first item's controller
                    // whether or not it is visible, so its cell-number entries follow that
                    // controller's ReceivedWave count.
                    if (datas.Count == 0)
                    {
                        var firstColumn = this.CreateFirstRowMultiRecievedValueOutputData(controller);
                        datas.Add(firstColumn);
                    }

                    if (!isShowGraph)
                    {
                        // Seven text entries, the same length as the header's fixed part, with the
                        // not-output marker from the second entry on; the column-clearing check
                        // below looks for that marker.
                        var columns = this.CreateNotOutputRowMultiRecievedValueOutputData();
                        datas.Add(columns);
                        continue;
                    }

                    // A visible item's column holds its serial, label, status, peak values and one
                    // number per received-wave point.
                    var datarows = this.CreateAfterFirstRowMultiRecievedValueOutputData(controller);
                    datas.Add(datarows);
                }

                // The template file is copied over the destination (overwrite true) and then
                // edited in place, so the output keeps the template's layout, charts and formulas.
                var soureFilePath = Path.Combine(AppPath.Instance.ExcelFormatPath, this.fileNameMultiReceivedLightIntensity);
                File.Copy(soureFilePath, filePath, true);

                using (var spreadSheet = SpreadsheetDocument.Open(filePath, true))
                {
                    var wbPart = spreadSheet.WorkbookPart;
                    foreach (var sheet in wbPart.Workbook.Descendants<Sheet>())
                    {
                        // With no visible item the loop stops at the first sheet, so the copied
                        // template is left without data; only the calculation flag below is set
                        // before saving.
                        if (Items.Count(item => item.IsGraphVisible) == 0)
                        {
                            //表示設定の波形が0の場合、処理は不要のため抜けます。
                            break;
                        }

                        // A sheet whose relationship target is not a worksheet yields null here;
                        // the method then logs and returns false, leaving the copied file as it
                        // is.
                        var wsPart = wbPart.GetPartById(sheet.Id) as WorksheetPart;
                        if (wsPart == null)
                        {
                            AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.Error, AldaTia.Logs.LogTypes.Item, "WorksheetPart Not Found !!");
                            return false;
                        }
                        var sheetData = wsPart.Worksheet.GetFirstChild<SheetData>();

                        // Only the sheet whose SheetId equals "2" receives the waveform table;
                        // every other worksheet goes to the guide-page block below.
                        if ((string)sheet.SheetId == this.sheetIdReceivedLightIntensityData)
                        {
                            //受光波形
                            for (int i = 0; i < datas.Count; i++)
                            {
                                var datarow = datas[i];
                                // Column index is 1-based, so datas[0], the header, goes to the
                                // first column.
                                uint columnIndex = (uint)(i + 1);
                                string columnName = Utilities.Helpers.ExcelHelper.ToColumnName(columnIndex);
                                // A RowIndex lookup rebuilt for every column; ToDictionary throws
                                // if two rows share a RowIndex, which the catch turns into false.
                                var rowDictionary = sheetData.Elements<Row>().ToDictionary(row => row.RowIndex);
                                for (int j = 0; j < datarow.Count; j++)
                                {
                                    var cellData = datarow[j];
                                    uint rowIndex = (uint)(j + 1);
                                    var cell = Utilities.Helpers.ExcelHelper.GetCellInWorksheet(columnName, rowIndex, rowDictionary, sheetData);
                                    // Every value is written as text, and the DataType taken from
                                    // the pair decides whether the cell is read as a string or a
                                    // number.
                                    cell.CellValue = new CellValue(cellData.Value);
                                    cell.DataType = cellData.Key;
                                }
                            }
                            // Sheet columns 2 to 9 are the eight waveform slots; sheet column i
                            // holds datas[i-1]. For example, with two items and the second hidden,
                            // datas has 3 columns: column 2 keeps its data, column 3 shows the
                            // not-output marker and is cleared, and columns 4 to 9 have no data
                            // and are cleared.
                            for (uint i = this.multiRecievedValueExcelDataStartColumnIndex; i <= this.multiRecievedValueExcelDataEndColumnIndex; i++)
                            {
                                //波形の出力データのない列は波形名も削除する
                                var notDeletedFlg = false;
                                // Entry [1] is row 2, which holds the serial number for a real
                                // waveform and the not-output marker for a placeholder.
                                if ((i - 1) < datas.Count)
                                {
                                    //受光波形出力していない列は削除対象なので、そのほかの出力をしている列があるかをチェックしています。
                                    if (datas[(int)i - 1][1].Value != Resources.OutputDataReceivedWaveNotOutput)
                                    {
                                        notDeletedFlg = true;
                                    }
                                }

                                //列を削除するのではなく、Excel側の描画位置の計算に使用しているセルをクリアしています。すると数式などで想定した位置で描画をしてくれます。
                                if (!notDeletedFlg)
                                {
                                    // Clearing the cells in rows 7 and 8 of an unused slot lets
                                    // the template's formulas treat that slot as empty, so the
                                    // drawing lines up with the remaining waveforms.
                                    Utilities.Helpers.ExcelHelper.DeleteCell(wsPart.Worksheet, Utilities.Helpers.ExcelHelper.ToColumnName(i), this.multiRecievedValueExcelDataHeaderWaveRowIndex);
                                    Utilities.Helpers.ExcelHelper.DeleteCell(wsPart.Worksheet, Utilities.Helpers.ExcelHelper.ToColumnName(i), this.multiRecievedValueExcelDataWaveRowIndex);
                                }
                            }
                            // Skips the guide-page block for the waveform sheet.
                            continue;
                        }

                        {
                            //ガイドページ
                            uint itemCount = 0;
                            // Walks all eight slots. Visible items fill rows from 27 downward
                            // without gaps, while the formula names keep the item's own slot
                            // number. For Items [visible, hidden, visible]: slot 0 fills row 27
                            // with names ending in 1; slot 1 calls DeleteRow at row 28 with count
                            // 7; slot 2 fills row 28 with names ending in 3; slots 3 to 7 call
                            // DeleteRow at row 29 with count 6.
                            for (int i = 0; i < this.multiRecievedValueExcelGuidMax; i++)
                            {

                                uint rowIndex = this.multiRecievedValueExcelGuidStartRowIndex + itemCount;
                                // Slots beyond Items.Count are handled the same way as hidden
                                // items.
                                var isItemEixst = this.Items.Count > i ? this.Items[i].IsGraphVisible : false;
                                if (isItemEixst)
                                {
                                    //あるのでデータをセット
                                    var rowDictionaryMenuSheet = sheetData.Elements<Row>().ToDictionary(row => row.RowIndex);
                                    // The formula text is passed with its leading "=", pointing at
                                    // the template name for slot i+1.
                                    Utilities.Helpers.ExcelHelper.SetCellFormula(string.Format("=SerialNoValue{0}", i + 1), Utilities.Helpers.ExcelHelper.GetCellInWorksheet(Utilities.Helpers.ExcelHelper.ToColumnName(this.multiRecievedValueExcelGuidSerialNoColumnIndex), rowIndex, rowDictionaryMenuSheet, sheetData));
                                    Utilities.Helpers.ExcelHelper.SetCellFormula(string.Format("=LabelValue{0}", i + 1), Utilities.Helpers.ExcelHelper.GetCellInWorksheet(Utilities.Helpers.ExcelHelper.ToColumnName(this.multiRecievedValueExcelGuidLabelColumnIndex), rowIndex, rowDictionaryMenuSheet, sheetData));
                                    Utilities.Helpers.ExcelHelper.SetCellFormula(string.Format("=PeakValueData{0}", i + 1), Utilities.Helpers.ExcelHelper.GetCellInWorksheet(Utilities.Helpers.ExcelHelper.ToColumnName(this.multiRecievedValueExcelGuidPeakValueColumnIndex), rowIndex, rowDictionaryMenuSheet, sheetData));
                                    Utilities.Helpers.ExcelHelper.SetCellFormula(string.Format("=PeakCellData{0}", i + 1), Utilities.Helpers.ExcelHelper.GetCellInWorksheet(Utilities.Helpers.ExcelHelper.ToColumnName(this.multiRecievedValueExcelGuidPeakCellColumnIndex), rowIndex, rowDictionaryMenuSheet, sheetData));
                                    Utilities.Helpers.ExcelHelper.SetCellFormula(string.Format("=PeakStatData{0}", i + 1), Utilities.Helpers.ExcelHelper.GetCellInWorksheet(Utilities.Helpers.ExcelHelper.ToColumnName(this.multiRecievedValueExcelGuidPeakStatColumnIndex), rowIndex, rowDictionaryMenuSheet, sheetData));
                                    itemCount += 1;
                                    continue;
                                }

                                //空行を詰めます
                                Utilities.Helpers.ExcelHelper.DeleteRow(wsPart, rowIndex, this.multiRecievedValueExcelGuidMax - itemCount, this.multiRecievedValueExcelGuidStartColumnIndex);
                            }

                        }
                    }

                    // Workbooks without calculation properties get a new element so that the flag
                    // below can be set.
                    if (wbPart.Workbook.CalculationProperties == null)
                    {
                        wbPart.Workbook.CalculationProperties = new CalculationProperties();
                    }
                    // The Open XML SDK does not evaluate formulas, so this asks Excel to
                    // recalculate everything on open; the formulas and charts then pick up the
                    // written cells.
                    wbPart.Workbook.CalculationProperties.FullCalculationOnLoad = true;
                    wbPart.Workbook.Save();
                }

                // Reached after the workbook is saved and the document is disposed.
                return true;
            }
            catch(Exception ex)
            {
                // Only the exception message is logged; the caller sees just the false result.
                AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.Error, AldaTia.Logs.LogTypes.Item, ex.Message);
                return false;
            }
        }
        #endregion

        #region 複数受光波形データCSV出力
        /// <summary>
        /// 複数受光波形CSVエクセル出力
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>成功/失敗</returns>
        /// <remarks>
        ///   ・データ構造
        ///   生成データ = [ リスト (横行), リスト (縦列) ]
        ///   ・形式
        ///   生成データ = [ [ヘッダー行], [1波形], [2波形], [3波形], [4波形], [5波形], [6波形], [7波形], [8波形] ]
        ///   ・サイズ
        ///   生成データ.Count == 1 + Items.Count (ヘッダー行追加のため+1)
        /// </remarks>
        public bool OutputMultiRecievedValueCsvData(string filePath)
        {
            // Same column layout as the Excel export, but with plain strings, because the CSV
            // needs no cell types.
            var datas = new List<List<string>>();
            for (var i = 0; i < this.Items.Count; i++)
            {
                var isShowGraph = this.Items[i].IsGraphVisible;
                var controller = this.Items[i].HlgController;
                // Hidden items are left out entirely, unlike in the Excel export, so CSV columns
                // hold visible items only and have no gaps.
                if (!isShowGraph)
                {
                    continue;
                }

                // The header comes from the first visible item's controller, so its cell numbers
                // follow that controller's ReceivedWave count.
                if (datas.Count == 0)
                {
                    var firstColumn = this.CreateFirstRowMultiRecievedValueOutputData(controller);
                    datas.Add(firstColumn.Select(r => r.Value).ToList());
                }

                var datarows = this.CreateAfterFirstRowMultiRecievedValueOutputData(controller);
                datas.Add(datarows.Select(r => r.Value).ToList());
            }

            if (datas.Count == 0)
            {
                // With no visible item the output still has the header labels and an empty second
                // column ending in its waveform heading.
                datas = this.CreateNoItemsMultiRecievedValueCsvData();
            }

            // The conversion happens before the try, so only the file write is covered by the
            // catch.
            var targetDatas = this.ConvertCsvData(datas);
            try
            {
                // Encoding.UTF8 makes WriteAllLines start the file with a byte order mark; one
                // line is written per transposed row.
                File.WriteAllLines(filePath, targetDatas, Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.Error, AldaTia.Logs.LogTypes.Item, ex.Message);
                return false;
            }
        }
        #endregion

        #region 複数測定値データエクセル出力
        /// <summary>
        /// 複数測定値データエクセル出力
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>成功/失敗</returns>
        public bool OutputMultiMeasuredValueExcelData(string filePath)
        {
            try
            {
                // Same copy-then-edit approach as the waveform export, using the measured-value
                // logging template.
                var soureFilePath = Path.Combine(AppPath.Instance.ExcelFormatPath, this.fileNameMultiMeasuredValue);
                File.Copy(soureFilePath, filePath, true);

                using (var spreadSheet = SpreadsheetDocument.Open(filePath, true))
                {
                    var wbPart = spreadSheet.WorkbookPart;
                    SharedStringTablePart shareStringPart = wbPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                    foreach (var sheet in wbPart.Workbook.Descendants<Sheet>())
                    {
                        // Stops at the first sheet when nothing is visible, leaving the template
                        // data as it was.
                        if (Items.Count(item => item.IsGraphVisible) == 0)
                        {
                            //表示設定の波形が0の場合、処理は不要のため抜けます。
                            break;
                        }

                        // A sheet that does not resolve to a worksheet aborts the export with
                        // false, after logging.
                        var wsPart = wbPart.GetPartById(sheet.Id) as WorksheetPart;
                        if (wsPart == null)
                        {
                            AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.Error, AldaTia.Logs.LogTypes.Item, "WorksheetPart Not Found !!");
                            return false;
                        }
                        var sheetData = wsPart.Worksheet.GetFirstChild<SheetData>();

                        // This sheet is found by its localized name from resources rather than by
                        // SheetId.
                        if ((string)sheet.Name == Resources.FormatSheetNameMeasuredValueLoggingData)
                        {
                            //測定値初期設定ページ
                            var datas = this.CreateMultiMeasuredValueData();
                            //時刻のスタイルはA列6行目のCellを参考にします
                            uint stringStyleId = Utilities.Helpers.ExcelHelper.GetCellInWorksheet(Utilities.Helpers.ExcelHelper.ToColumnName(1), 6, sheetData.Elements<Row>().ToDictionary(row => row.RowIndex), sheetData).StyleIndex;
                            // datas holds three columns per item, in the order time, value, alarm,
                            // so item k occupies datas[3k] to datas[3k+2], written to sheet
                            // columns 3k+1 to 3k+3.
                            for (int i = 0; i < datas.Count; i++)
                            {
                                var datarow = datas[i];
                                uint columnIndex = (uint)(i + 1);
                                string columnName = Utilities.Helpers.ExcelHelper.ToColumnName(columnIndex);
                                var rowDictionary = sheetData.Elements<Row>().ToDictionary(row => row.RowIndex);
                                for (int j = 0; j < datarow.Count; j++)
                                {
                                    var cellData = datarow[j];
                                    uint rowIndex = (uint)(j + 1);
                                    var cell = Utilities.Helpers.ExcelHelper.GetCellInWorksheet(columnName, rowIndex, rowDictionary, sheetData);
                                    cell.CellValue = new CellValue(cellData.Value);
                                    cell.DataType = cellData.Key;

                                    //時刻のCellにスタイルを併せる
                                    if (cell.DataType == CellValues.Date)
                                    {
                                        // Date-typed cells copy the style of cell A6, the first
                                        // log row of the time column, so every time stamp is shown
                                        // in the template's time format.
                                        cell.StyleIndex = stringStyleId;
                                    }
                                }
                            }
                            // Steps through eight groups of three columns; selectindex is the
                            // first 1-based sheet column of the group. For example, with two items
                            // and the second hidden, datas has 6 columns: group 1 keeps its data,
                            // group 4 has the marker and loses row 6 in columns 4 to 6, and groups
                            // 7 to 22 have no data and lose rows 5 and 6.
                            for (int i = 0; i < 8 * 3; i += 3)
                            {
                                //波形の出力データのない列は波形名も削除する
                                uint selectindex =(uint)(i + 1);
                                // selectindex - 1 equals i, the group's first datas index, so the
                                // group exists when i is below the column count.
                                if (selectindex - 1 < datas.Count)
                                {
                                    //受光波形出力していない列は削除対象なので、そのほかの出力をしている列があるかをチェックしています。
                                    if (datas[(int)selectindex][2].Value == Resources.OutputDataReceivedWaveNotOutput)
                                    {
                                        for (uint k = 0; k < 3; k++)
                                        {
                                            // datas[selectindex] is the group's value column,
                                            // whose entry [2] is the serial number, or the
                                            // not-output marker for a hidden item; in that case
                                            // only row 6 of the group is cleared.
                                            Utilities.Helpers.ExcelHelper.DeleteCell(wsPart.Worksheet, Utilities.Helpers.ExcelHelper.ToColumnName(selectindex + k), 6);
                                        }
                                    }
                                }
                                else
                                {
                                    //列を削除するのではなく、Excel側の描画位置の計算に使用しているセルをクリアしています。すると数式などで想定した位置で描画をしてくれます。
                                    for (uint j = 0; j < 3; j++)
                                    {
                                        //波形の出力データのない列は波形名も削除する
                                        Utilities.Helpers.ExcelHelper.DeleteCell(wsPart.Worksheet, Utilities.Helpers.ExcelHelper.ToColumnName(selectindex + j), 5);
                                        // Groups with no item at all also lose their row 5
                                        // headings.
                                        Utilities.Helpers.ExcelHelper.DeleteCell(wsPart.Worksheet, Utilities.Helpers.ExcelHelper.ToColumnName(selectindex + j), 6);
                                    }
                                }
                            }
                            // Skips the guide-page handling for the logging sheet.
                            continue;
                        }

                        {
                            //ガイドページ
                            uint itemCount = 0;
                            // Same compaction as the waveform guide page, but starting at row 4
                            // and using Device{n}.Serial and Device{n}.Label names; n stays the
                            // item's slot number.
                            for (int i = 0; i < this.multiRecievedValueExcelGuidMax; i++)
                            {
                                // Column positions are fixed here instead of using the waveform
                                // guide constants.
                                uint serialNoColumnIndex = 3; //シリアル番号
                                uint labelColumnIndex = 4; //ラベル番号

                                uint rowIndex = 4 + itemCount; //計算式が前詰めで開始
                                var isItemEixst = this.Items.Count > i ? this.Items[i].IsGraphVisible : false;
                                if (isItemEixst)
                                {
                                    //あるのでデータをセット
                                    var rowDictionaryMenuSheet = sheetData.Elements<Row>().ToDictionary(row => row.RowIndex);
                                    // Each formula points at the template name for slot i+1, even
                                    // when earlier slots were hidden and the row has moved up.
                                    Utilities.Helpers.ExcelHelper.SetCellFormula(string.Format("=Device{0}.Serial", i + 1), Utilities.Helpers.ExcelHelper.GetCellInWorksheet(Utilities.Helpers.ExcelHelper.ToColumnName(serialNoColumnIndex), rowIndex, rowDictionaryMenuSheet, sheetData));
                                    Utilities.Helpers.ExcelHelper.SetCellFormula(string.Format("=Device{0}.Label", i + 1), Utilities.Helpers.ExcelHelper.GetCellInWorksheet(Utilities.Helpers.ExcelHelper.ToColumnName(labelColumnIndex), rowIndex, rowDictionaryMenuSheet, sheetData));
                                    itemCount += 1;
                                    continue;
                                }

                                //空行を詰めます
                                Utilities.Helpers.ExcelHelper.DeleteRow(wsPart, rowIndex, this.multiRecievedValueExcelGuidMax - itemCount, this.multiRecievedValueExcelGuidStartColumnIndex);
                            }

                            // At least one visible item exists here, because the loop already
                            // breaks when none is visible, so FirstOrDefault is not null. Time
                            // stamps are written only when that first visible item has logged
                            // entries.
                            if (this.Items.Where(item => item.IsGraphVisible).FirstOrDefault().HlgController.LoggingIndex > 0)
                            {
                                //ガイドページの日時を出力する
                                var startlist = new List<DateTime>();
                                // Collects each item's earliest and latest acquired time.
                                var endlist = new List<DateTime>();
                                foreach (var item in this.Items)
                                {
                                    // Only visible items with logged entries take part;
                                    // Take(LoggingIndex) limits the scan to the entries filled so
                                    // far.
                                    if (item.IsGraphVisible && item.HlgController.LoggingIndex > 0)
                                    {
                                        // Min and Max are taken over that item's filled entries
                                        // only.
                                        startlist.Add(item.HlgController.LoggingDataList.Take(item.HlgController.LoggingIndex).Min(data => data.AcquiredTime));
                                        endlist.Add(item.HlgController.LoggingDataList.Take(item.HlgController.LoggingIndex).Max(data => data.AcquiredTime));
                                    }
                                }
                                // The span runs from the earliest start to the latest end across
                                // items; both lists contain the first visible item, so they are
                                // not empty.
                                var startTime = startlist.Min();
                                var endTime = endlist.Max();
                                //開始時間と終了時間を出力する
                                var rowDictionaryMenuSheet = sheetData.Elements<Row>().ToDictionary(row => row.RowIndex);
                                // Start and end go to C45 and C46 of the guide page; only the time
                                // of day is written, so the date part is dropped.
                                var startCell = Utilities.Helpers.ExcelHelper.GetCellInWorksheet("C", 45, rowDictionaryMenuSheet, sheetData);
                                startCell.CellValue = new CellValue(startTime.TimeOfDay.ToString());
                                startCell.DataType = new EnumValue<CellValues>(CellValues.Date);

                                var endCell = Utilities.Helpers.ExcelHelper.GetCellInWorksheet("C", 46, rowDictionaryMenuSheet, sheetData);
                                endCell.CellValue = new CellValue(endTime.TimeOfDay.ToString());
                                endCell.DataType = new EnumValue<CellValues>(CellValues.Date);
                            }
                        }
                    }
                    // Same forced full recalculation as the waveform export, so the guide formulas
                    // show current values when the file is opened.
                    if (wbPart.Workbook.CalculationProperties == null)
                    {
                        wbPart.Workbook.CalculationProperties = new CalculationProperties();
                    }
                    wbPart.Workbook.CalculationProperties.FullCalculationOnLoad = true;
                    wbPart.Workbook.Save();
                }
                // Success means the template was copied, edited and saved without an exception.
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged by message only and reported as false.
                AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.Error, AldaTia.Logs.LogTypes.Item, ex.Message);
                return false;
            }
        }
        #endregion

        #region 複数測定値データＣＳＶ出力
        /// <summary>
        /// 複数測定値データＣＳＶ出力
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>成功/失敗</returns>
        public bool OutputMultiMeasuredValueCSVData(string filePath)
        {
            //グラフの表示がオンになっている場合しか出力しない
            var isShowItems = this.Items.FindAll(item => item.IsGraphVisible);
            // This list is empty only when Items is empty, because each item adds exactly three
            // columns.
            var datas = this.CreateMultiMeasuredValueData();
            var csvdatas = new List<List<string>>();
            if (datas.Count == 0)
            {
                // Without items the CSV has two columns: the first holds the start-date and
                // sampling-cycle labels, the second today's date and the current sampling cycle.
                // After transposing, each row is a label and its value.
                var topdata = new List<string>();
                topdata.Add(Resources.OutputDataMeasurementStartDate);
                topdata.Add(Resources.HLGOutputValueMeasureSamplingCycle);
                var lastdata = new List<string>();
                lastdata.Add((DateTime.Now.ToShortDateString()));
                lastdata.Add((AppManager.Instance.SamplingCycle.ToString()));

                csvdatas.Add(topdata);
                csvdatas.Add(lastdata);
            }
            else
            {
                // Each data column becomes a CSV column, with time stamps reformatted and
                // everything else left as is.
                foreach (var column in datas)
                {
                    // Only Date-typed entries, the time stamps of the time columns, are rewritten;
                    // the rest pass through unchanged.
                    csvdatas.Add(column.Select(r => {
                        //Regexでミリ秒の出力を追加しています。
                        if (r.Key == CellValues.Date)
                        {
                            // Starts from the current culture's long time pattern so the CSV
                            // follows the user's time format.
                            string longtimePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
                            // Adds ".fff" after the seconds token, so "H:mm:ss" becomes
                            // "H:mm:ss.fff" and "h:mm:ss tt" becomes "h:mm:ss.fff tt"; the
                            // alternation tries ":ss" before ":s".
                            longtimePattern = Regex.Replace(longtimePattern, @"(:ss|:s)", @"$1.fff");
                            // The stored value is a TimeOfDay string such as "13:05:07.2500000";
                            // parsing it gives today's date at that time, and formatting prints
                            // only the time, for example "13:05:07.250".
                            return DateTime.Parse(r.Value).ToString(longtimePattern);
                        }
                        return r.Value;
                    }).ToList());
                }
            }

            // As in the waveform CSV, conversion runs before the try, so only writing the file is
            // guarded.
            var targetDatas = this.ConvertCsvData(csvdatas);
            try
            {
                File.WriteAllLines(filePath, targetDatas, Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.Error, AldaTia.Logs.LogTypes.Item, ex.Message);
                return false;
            }
        }

        #endregion
        #endregion

        #region Private Method
        /// <summary>
        /// ＣＳＶに出力するため、改行状態の多重リストを変換します。
        /// </summary>
        /// <param name="columns">変換データ</param>
        /// <returns>変換結果</returns>
        private List<string> ConvertCsvData(List<List<string>> columns)
        {
            // Turns a list of columns into one text line per row.
            var resultCsv = new List<string>();
            //デリミタを取得
            var delimiter = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            // The row count is the longest column's length; shorter columns contribute empty
            // fields. An empty input would make Max throw, and both callers always pass at least
            // one column.
            var rowIndex = columns.Max(rows => rows.Count);
            for (int rindex = 0; rindex < rowIndex; rindex++)
            {
                var outputValueCurrent = string.Empty;
                for (int cindex = 0; cindex < columns.Count; cindex++)
                {
                    var column = columns[cindex];
                    // Pads short columns, so for example columns [["a","b"],["c"]] with "," give
                    // the lines "a,c" and "b,".
                    string targetValue = rindex >= column.Count ? string.Empty : column[rindex];
                    // The first field is taken as is and every later one is added after the
                    // culture's list separator, so no line starts or ends with a delimiter.
                    if (cindex == 0)
                    {
                        outputValueCurrent = targetValue;
                    }
                    else
                    {
                        outputValueCurrent = string.Join(delimiter, new string[] { outputValueCurrent, targetValue });
                    }
                }
                //行選択を出力用にまとめます(table->rows->tds)
                resultCsv.Add(outputValueCurrent);
            }

            return resultCsv;
        }
        
        /// <summary>
        /// 先頭行データを作成します (複数受光波形用)
        /// </summary>
        /// <param name="controller">保持しているコントローラー</param>
        /// <returns>変換データ</returns>
        private List<KeyValuePair<CellValues, string>> CreateFirstRowMultiRecievedValueOutputData(HLGController controller)
        {
            // Seven fixed labels, then one cell number per received-wave point. The fixed part is
            // the same length as the data and placeholder columns, so waveform values line up with
            // their cell numbers.
            var firstRow= new List<KeyValuePair<CellValues, string>>();
            firstRow.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OtherCSVOutputTitleWave));
            firstRow.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedWaveSerialNo));
            firstRow.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedWaveLabel));
            firstRow.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedLightIntensityPeakStatus));
            firstRow.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedLightIntensityPeakValue));
            firstRow.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedLightIntensityPeakCell));
            firstRow.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataCellNumber));
            // Cell numbers start at 0 and run to ReceivedWave.Count - 1, typed as numbers.
            for (int i = 0; i < controller.ReceivedWave.Count; i++)
            {
                //受光データのセル番号
                firstRow.Add(new KeyValuePair<CellValues, string>(CellValues.Number, i.ToString()));
            }

            return firstRow;
        }
        
        /// <summary>
        /// 2行目以降のデータを作成します (複数受光波形用)
        /// </summary>
        /// <param name="controller">保持しているコントローラー</param>
        /// <returns>変換データ</returns>
        private List<KeyValuePair<CellValues, string>> CreateAfterFirstRowMultiRecievedValueOutputData(HLGController controller)
        {
            // The first entry is blank so that row 1 holds only the header column's title.
            var datarows = new List<KeyValuePair<CellValues, string>>();
            datarows.Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
            datarows.Add(new KeyValuePair<CellValues, string>(CellValues.String, controller.SerialNo));
            // A blank or whitespace label is replaced by the default unit label from resources.
            var label = string.IsNullOrWhiteSpace(controller.Label) ? Resources.ComUnitLabelDefault : controller.Label;
            datarows.Add(new KeyValuePair<CellValues, string>(CellValues.String, label));
            // Any state with the Alarm flag set is reported as abnormal, otherwise as normal.
            var statusValue = controller.HLGStatus.HasFlag(Drivers.HLG.Command.HLGStatus.Alarm) ? Resources.OutputValueAbnormal : Resources.OutputValueNormal;
            datarows.Add(new KeyValuePair<CellValues, string>(CellValues.String, statusValue));
            // A "-" peak is typed as a string so that a non-numeric value is never stored as a
            // number cell; the peak cell below follows the same rule.
            datarows.Add(new KeyValuePair<CellValues, string>(controller.PeakString == "-" ? CellValues.String : CellValues.Number, controller.PeakString.ToString()));
            datarows.Add(new KeyValuePair<CellValues, string>(controller.PeakCellString == "-" ? CellValues.String : CellValues.Number, controller.PeakCellString.ToString()));
            // The seventh entry sits in the same row as the header's cell-number label.
            datarows.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OtherCSVOutputHeaderWave2));
            for (int i = 0; i < controller.ReceivedWave.Count; i++)
            {
                // Only the Y value of each waveform point is exported, in the same order as the
                // header's cell numbers.
                var value = controller.ReceivedWave[i].Y;
                datarows.Add(new KeyValuePair<CellValues, string>(CellValues.Number, value.ToString()));
            }
            return datarows;
        }
        
        /// <summary>
        /// Not出力行データを作成します (複数受光波形用)
        /// </summary>
        /// <returns>変換データ</returns>
        private List<KeyValuePair<CellValues, string>> CreateNotOutputRowMultiRecievedValueOutputData()
        {
            // One blank entry and six not-output markers keep a hidden item's column as long as
            // the fixed header part.
            var columns = new List<KeyValuePair<CellValues, string>>();
            columns.Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
            columns.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedWaveNotOutput));
            columns.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedWaveNotOutput));
            columns.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedWaveNotOutput));
            columns.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedWaveNotOutput));
            columns.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedWaveNotOutput));
            columns.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedWaveNotOutput));
            return columns;
        }

        /// <summary>
        /// Not出力行データを作成します (複数受光波形用)
        /// </summary>
        /// <returns>変換データ</returns>
        private List<List<string>> CreateNoItemsMultiRecievedValueCsvData()
        {
            // Same seven labels as the waveform header, without any cell numbers, because there is
            // no waveform to number.
            var firstRow = new List<string>();
            firstRow.Add(Resources.OtherCSVOutputTitleWave);
            firstRow.Add(Resources.OutputDataReceivedWaveSerialNo);
            firstRow.Add(Resources.OutputDataReceivedWaveLabel);
            firstRow.Add(Resources.OutputDataReceivedLightIntensityPeakStatus);
            firstRow.Add(Resources.OutputDataReceivedLightIntensityPeakValue);
            firstRow.Add(Resources.OutputDataReceivedLightIntensityPeakCell);
            firstRow.Add(Resources.OutputDataCellNumber);
            var dataRows = new List<List<string>>();
            dataRows.Add(firstRow);
            var twoRow = new List<string>();
            // Six blanks put the waveform heading at index 6, next to the cell-number label.
            for (int i = 0; i < firstRow.Count - 1; i++)
            {
                twoRow.Add(string.Empty);
            }
            twoRow.Add(Resources.OtherCSVOutputHeaderWave2);
            dataRows.Add(twoRow);
            return dataRows;
        }


        /// <summary>
        /// データ情報を作成します (複数測定値用)
        /// </summary>
        /// <returns>変換データ</returns>
        private List<List<KeyValuePair<CellValues, string>>> CreateMultiMeasuredValueData()
        {
            //Measured Value Analysisの内部処理の測定値データを参考にしています。
            Func<List<KeyValuePair<CellValues, string>>, MultiMonitorItem, List<KeyValuePair<CellValues, string>>> putAColumn = (source, sourceItem) =>
            {
                // An empty column means this is not the first item, so two blanks take the place
                // of the setting rows. The serial, label and measure headings then fall on rows 3
                // to 5 for every item, and log entries start on row 6.
                if (source.Count == 0)
                {
                    source.Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                    source.Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                }
                source.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataSerial));
                source.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedWaveLabel));
                source.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OtherCSVOutputHeaderMeasure1));
                // Hidden items keep the three headings but get no time stamps.
                if (sourceItem.IsGraphVisible)
                {
                    for (int i = 0; i < sourceItem.HlgController.LoggingIndex; i++)
                    {
                        // Reads entries 0 to LoggingIndex-1, the filled part of the logging list,
                        // and stores only the time of day.
                        MeasuredValueLoggingData time = sourceItem.HlgController.LoggingDataList[i];
                        source.Add(new KeyValuePair<CellValues, string>(CellValues.Date, time.AcquiredTime.TimeOfDay.ToString()));
                    }
                }
                return source;
            };
            Func<List<KeyValuePair<CellValues, string>>, MultiMonitorItem, List<KeyValuePair<CellValues, string>>> putBColumn = (source, sourceItem) =>
            {
                // The same two-blank padding as the time column keeps headings and values on the
                // same rows.
                if (source.Count == 0)
                {
                    source.Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                    source.Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                }
                if (sourceItem.IsGraphVisible)
                {
                    // Entry [2] of this column is the serial number, which the Excel export checks
                    // to find hidden items.
                    source.Add(new KeyValuePair<CellValues, string>(CellValues.String, sourceItem.HlgController.SerialNo));
                    var label = string.IsNullOrWhiteSpace(sourceItem.HlgController.Label) ? Resources.ComUnitLabelDefault : sourceItem.HlgController.Label;
                    source.Add(new KeyValuePair<CellValues, string>(CellValues.String, label));
                    source.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OtherCSVOutputHeaderMeasure2));
                    for (int i = 0; i < sourceItem.HlgController.LoggingIndex; i++)
                    {
                        MeasuredValueLoggingData value = sourceItem.HlgController.LoggingDataList[i];
                        // NaN is stored as text, so the NaN symbol never goes into a number-typed
                        // cell.
                        if(double.IsNaN(value.MeasuredValue))
                        {
                            source.Add(new KeyValuePair<CellValues, string>(CellValues.String, value.MeasuredValue.ToString()));
                            continue;
                        }

                        // Values are formatted by the controller's decimal-place padding before
                        // being typed as numbers.
                        source.Add(new KeyValuePair<CellValues, string>(CellValues.Number, sourceItem.HlgController.ZeroPaddingForDecimalPlaces(value.MeasuredValue)));
                    }
                }
                else
                {
                    // Hidden items get the not-output marker in the serial and label rows, which
                    // the Excel export tests at entry [2].
                    source.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedWaveNotOutput));
                    source.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataReceivedWaveNotOutput));
                    source.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OtherCSVOutputHeaderMeasure2));
                }
                return source;
            };
            Func<List<KeyValuePair<CellValues, string>>, MultiMonitorItem, List<KeyValuePair<CellValues, string>>> putCColumn = (source, sourceItem) =>
            {
                // Four blanks put the alarm heading on row 5, the same row as the measure headings
                // in the other two columns.
                source.Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                source.Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                source.Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                source.Add(new KeyValuePair<CellValues, string>(CellValues.String, string.Empty));
                source.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataArarmStat));
                if (sourceItem.IsGraphVisible)
                {
                    for (int i = 0; i < sourceItem.HlgController.LoggingIndex; i++)
                    {
                        MeasuredValueLoggingData time = sourceItem.HlgController.LoggingDataList[i];
                        // The controller turns each logging entry into the text for this column.
                        source.Add(new KeyValuePair<CellValues, string>(CellValues.String, sourceItem.HlgController.MeasuredValueDataToCSVFieldString(time)));
                    }
                }
                return source;
            };

            // Columns are appended three per item, in item order, including hidden items, so
            // positions map directly to item slots.
            var datas = new List<List<KeyValuePair<CellValues, string>>>();
            for (int i = 0; i < this.Items.Count; i++)
            {
                MultiMonitorItem item = this.Items[i];
                var columnA = new List<KeyValuePair<CellValues, string>>();
                var columnB = new List<KeyValuePair<CellValues, string>>();
                var columnC = new List<KeyValuePair<CellValues, string>>();
                // Only the first item's time and value columns carry the shared settings in their
                // first two rows.
                if (i == 0)
                {
                    //共通の設定
                    columnA.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.OutputDataMeasurementStartDate));
                    columnA.Add(new KeyValuePair<CellValues, string>(CellValues.String, Resources.HLGOutputValueMeasureSamplingCycle));
                    //setting情報
                    var firstVisibleItem = this.Items.Where(monitorItem => monitorItem.IsGraphVisible).FirstOrDefault();
                    var date = (firstVisibleItem != null && firstVisibleItem.HlgController.LoggingIndex > 0) ? firstVisibleItem.HlgController.LoggingDataList[0].AcquiredTime.ToShortDateString() : DateTime.Now.ToShortDateString();
                    columnB.Add(new KeyValuePair<CellValues, string>(CellValues.String, date));
                    // The sampling cycle is read from AppManager and typed as a number, not taken
                    // from any controller.
                    columnB.Add(new KeyValuePair<CellValues, string>(CellValues.Number, AppManager.Instance.SamplingCycle.ToString()));
                }

                //A
                putAColumn(columnA, item);
                //B
                putBColumn(columnB, item);
                //C
                putCColumn(columnC, item);


                // Time, value and alarm columns are added in this order, which the Excel export's
                // groups of three rely on.
                datas.Add(columnA);
                datas.Add(columnB);
                datas.Add(columnC);
            }
            // The result is empty only when Items is empty.
            return datas;
        }
        #endregion
    }
}
