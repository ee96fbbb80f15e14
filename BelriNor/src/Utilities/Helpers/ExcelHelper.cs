/*
 * Edits cells and rows of an OpenXML spreadsheet in place, working directly on the
 * DocumentFormat.OpenXml element tree. GetCellInWorksheet finds or creates a cell from a column
 * name and row number, taking rows from a map the caller supplies and appending any new row to the
 * sheet data. DeleteCell finds a cell through the private lookup GetSpreadsheetCell and removes it
 * if there is one. DeleteRow removes one row and moves a block of following rows up by one,
 * rewriting their cell references. ToColumnName turns a 1-based column number into letters, and
 * SetCellFormula puts a formula on a cell.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Collections.Generic;
using System.Linq;

namespace BelriNor.Utilities.Helpers
{
    /// <summary>
    /// エクセルヘルパークラス
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>
        /// マスターワークシートからセル取得(セルが存在しなかった場合、新規追加する)
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="rowIndex">行インデックス</param>
        /// <param name="existsRowsElements">すでに存在してる行の一覧</param>
        /// <param name="sheetData">シートデータ</param>
        /// <returns>セル</returns>
        public static Cell GetCellInWorksheet(string columnName, uint rowIndex, Dictionary<UInt32Value, Row> existsRowsElements, SheetData sheetData)
        {
            // The row is taken from the caller's map when the map has it; otherwise a new row is
            // created and appended to the end of sheetData, and the map is not updated, so a
            // caller that reuses the map must add the row itself.
            Row row = null;

            // 行を取得する
            if (existsRowsElements.ContainsKey(rowIndex))
            {
                row = existsRowsElements[rowIndex];
            }
            else
            {
                row = new Row() { RowIndex = rowIndex };
                sheetData.Append(row);
            }

            string cellReference = $"{columnName}{rowIndex}";

            // セルを取得する
            if (row.Elements<Cell>().Where(c => c.CellReference.Value == $"{columnName}{rowIndex}").Count() > 0)
            {
                return row.Elements<Cell>().Where(c => c.CellReference.Value == cellReference).First();
            }

            // セルが見つからないとき新規で作る
            Cell refCell = null;
            // refCell becomes the first existing cell that should follow the new one. For example,
            // adding C3 to a row holding A3, D3 and AA3 stops at D3, which has the same length and
            // sorts after C3, so C3 goes between A3 and D3.
            foreach (Cell cell in row.Elements<Cell>())
            {
                // Cells must stay in column order; within one row a longer reference has a longer
                // column name, so length is compared first, then the case-insensitive string.
                if (cell.CellReference.Value.Length > cellReference.Length
                    || (cell.CellReference.Value.Length == cellReference.Length
                        && string.Compare(cell.CellReference.Value, cellReference, true) > 0))
                {
                    refCell = cell;
                    break;
                }
            }

            // The new cell carries only its reference, with no value, type or formula.
            Cell newCell = new Cell() { CellReference = cellReference };
            // When no later cell was found, refCell is still null and the OpenXML SDK adds the new
            // cell at the end of the row.
            row.InsertBefore(newCell, refCell);

            return newCell;
        }

        /// <summary>
        /// セルの削除
        /// </summary>
        /// <param name="worksheet">ワークシート</param>
        /// <param name="columnName">列名</param>
        /// <param name="rowIndex">行インデックス</param>
        public static void DeleteCell(Worksheet worksheet, string columnName, uint rowIndex)
        {
            // The lookup ignores case, and a missing row or cell leaves the worksheet unchanged.
            Cell cell = GetSpreadsheetCell(worksheet, columnName, rowIndex);

            if (cell != null)
            {
                cell.Remove();
            }
        }

        /// <summary>
        /// 行の削除
        /// </summary>
        /// <param name="wsheetPart">ワークシート</param>
        /// <param name="deleteRowIndex">削除行インデックス</param>
        /// <param name="moveRowNum">移動行数</param>
        /// <param name="startMoveColumnIndex">移動開始列インデックス</param>
        public static void DeleteRow(WorksheetPart wsheetPart, uint deleteRowIndex, uint moveRowNum, uint startMoveColumnIndex)
        {
            // If no row has deleteRowIndex, the method returns without removing or moving
            // anything.
            Row deleteRow = wsheetPart.Worksheet.Descendants<Row>().Where(r => r.RowIndex == deleteRowIndex).Count() == 0
                ? default
                : wsheetPart.Worksheet.Descendants<Row>().Where(r => r.RowIndex == deleteRowIndex).First();

            if (deleteRow == default)
            {
                return;
            }

            deleteRow.Remove();

            // Rows numbered deleteRowIndex + 1 through deleteRowIndex + moveRowNum move up by one.
            // For example, deleting row 5 with moveRowNum 3 finds nothing at i = 5, then renumbers
            // rows 6, 7 and 8 to 5, 6 and 7, and leaves row 9 and later rows as they are.
            uint fromRowNum = deleteRowIndex;
            uint toRowNum = deleteRowIndex + moveRowNum;

            for (uint i = fromRowNum; i <= toRowNum; i++)
            {
                // Row i is looked up again on each pass; the row renumbered on the previous pass
                // now has i - 2, so it does not match.
                Row refRow = wsheetPart.Worksheet.Descendants<Row>().Where(r => r.RowIndex == i).Count() == 0
                    ? default
                    : wsheetPart.Worksheet.Descendants<Row>().Where(r => r.RowIndex == i).First();

                if (refRow != default)
                {
                    refRow.RowIndex.Value = refRow.RowIndex.Value - 1;

                    // colNum holds i - 1, the row's new number, and it is written into each cell
                    // reference below.
                    uint colNum = i - 1;

                    foreach (Cell cell in refRow.Elements<Cell>())
                    {
                        // Cells keep their old column and take the new row number. For example,
                        // D6 on new row 5 gives D5.
                        string oldColumnName = new string(cell.CellReference.Value.TakeWhile(char.IsLetter).ToArray());
                        cell.CellReference = oldColumnName + colNum;
                    }
                }
            }
        }

        public static void SetCellFormula(string formula, Cell cell)
        {
            // Assigning CellFormula replaces any formula the cell already has and leaves its
            // cached value untouched.
            cell.CellFormula = new CellFormula(formula);
        }

        /// <summary>
        /// 数字を列名の文字列に変換する(1～は3文字まで)
        /// </summary>
        /// <param name="columnIndex">列インデックス</param>
        /// <returns>列名</returns>
        public static string ToColumnName(uint columnIndex)
        {
            var alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            var stockColumn = string.Empty;

            // Each pass takes the last letter from (columnIndex - 1) % 26 and moves on to
            // (columnIndex - 1) / 26. For example, 28 gives index 1, "B", then 27 / 26 = 1 gives
            // index 0, "A", so the result is "AB"; 0 gives no letters.
            for (; columnIndex > 0; columnIndex = (columnIndex - 1) / 26)
            {
                var tmp = (int)((columnIndex - 1) % 26);
                stockColumn = alphabet.Substring(tmp, 1) + stockColumn;
            }

            return stockColumn;
        }

        /// <summary>
        /// マスター用セルの取得
        /// </summary>
        /// <param name="worksheet">ワークシート</param>
        /// <param name="columnName">列名</param>
        /// <param name="rowIndex">行インデックス</param>
        /// <returns>セル</returns>
        private static Cell GetSpreadsheetCell(Worksheet worksheet, string columnName, uint rowIndex)
        {
            // Only direct Row children of the first SheetData are searched, and a missing row
            // gives null.
            var rows = worksheet.GetFirstChild<SheetData>().Elements<Row>().Where(r => r.RowIndex == rowIndex);
            if (rows.Count() == 0)
            {
                return null;
            }

            // Unlike GetCellInWorksheet, this comparison ignores case, so "b3" matches a cell
            // referenced as "B3".
            var cells = rows.First().Elements<Cell>().Where(c => string.Compare(c.CellReference.Value, $"{columnName}{rowIndex}", true) == 0);

            if (cells.Count() == 0)
            {
                return null;
            }

            return cells.First();
        }
    }
}
