/*
 * Converts between Grasshopper data trees and a rectangular range of an .xlsx worksheet, using
 * EPPlus. ExportToExcel replaces any existing file and writes each branch, in tree order, as one
 * column starting at a given cell. ReadExcelWithTable reads a column and row range into one branch
 * per column. It also builds preview geometry: grid lines and a centre point for each cell. The
 * parsing helpers turn user text such as "B3", "A:Z" or "1:99" into 1-based column and row
 * numbers, and ColumnLetterToIndex and IndexToColumnLetter are inverse base-26 conversions.
 * CheckMergedCells runs inside the read before any cell is read, so any merged range overlapping
 * the requested range aborts the read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using OfficeOpenXml;

namespace FentaRix.Library
{
    /// <summary>
    /// Excel读写基础方法库（GH0-1/GH0-2组件）
    /// 适配Grasshopper 1.0.0070+ / Rhino 7+
    /// 升级：已切换为OfficeOpenXml（EPPlus）库，无依赖，轻量高效，适配Windows/Mac，支持.xlsx格式
    /// 角色分工：
    /// - 方法库只做“格式转换+基础对象创建”，无业务校验、无逻辑验证、无错误拼接
    /// - 实用组件只做“用户输入透传+库方法调用”，无重复转换、无自定义校验
    /// 功能范围（严格遵循）：
    /// - 仅支持单个Excel、指定矩形范围（startCol→startRow 至 endCol→endRow），不支持合并单元格、公式计算
    /// - 数据树分支格式：单列范围→单个分支{0}；多列范围→按列分支{0;0}~{0;n}，行对应分支内索引，显式指定GH_Path
    /// </summary>
    public static class ExcelLibrary
    {
        #region 辅助方法声明
        /// <summary>
        /// 解析单元格引用（格式转换：A1→列1行1）
        /// </summary>
        /// <param name="cellRef">单元格引用（如A1、B2、C3）</param>
        /// <returns>列行元组（列号从1开始，行号从1开始）</returns>
        public static (int col, int row) ParseCellReference(string cellRef)
        {
            // Null or empty input yields column 1, row 1 instead of an error, while every other
            // malformed reference throws.
            if (string.IsNullOrEmpty(cellRef))
            {
                // 默认返回A1（即1列、1行）
                return (1, 1);
            }

            // 统一格式：去空格、大写
            cellRef = cellRef.Trim().ToUpper();

            // 从第1位开始匹配：先匹配列部分（字母），再匹配行部分（数字）
            int firstDigitIndex = -1;
            // Finds the first digit, which separates the letter part from the number part; for
            // "AB12" after uppercasing this is index 2.
            for (int i = 0; i < cellRef.Length; i++)
            {
                if (char.IsDigit(cellRef[i]))
                {
                    firstDigitIndex = i;
                    break;
                }
            }

            // A value of -1 means there is no digit at all ("AB") and 0 means there are no letters
            // ("12"), and both are rejected. The upper bound cannot be reached because a found
            // index always points at a character.
            if (firstDigitIndex <= 0 || firstDigitIndex >= cellRef.Length)
            {
                throw new Exception($"单元格引用格式错误: {cellRef}，请使用如 A1 的格式");
            }

            // 提取列部分（字母）和行部分（数字）
            string colPart = cellRef.Substring(0, firstDigitIndex);
            string rowPart = cellRef.Substring(firstDigitIndex);

            // 验证列部分只包含字母
            foreach (char c in colPart)
            {
                if (!char.IsLetter(c))
                {
                    throw new Exception($"单元格引用格式错误: {cellRef}，列部分必须为字母");
                }
            }

            // 验证行部分只包含数字
            foreach (char c in rowPart)
            {
                // Letters after the first digit end up in the row part and fail here, so "A1B2" is
                // rejected.
                if (!char.IsDigit(c))
                {
                    throw new Exception($"单元格引用格式错误: {cellRef}，行部分必须为数字");
                }
            }

            // 转换列字母为列号
            int col = ColumnLetterToIndex(colPart);

            // 转换行部分为行号
            if (!int.TryParse(rowPart, out int row))
            {
                // Every character was already checked to be a digit, so TryParse fails on cases
                // such as a row number beyond int range. A row of 0 passes.
                throw new Exception($"单元格引用格式错误: {cellRef}，行号无效");
            }

            // Example: " ab12 " becomes "AB12", which gives column 28 and row 12.
            return (col, row);
        }

        /// <summary>
        /// 字母转列号（A→1，B→2，… 纯格式转换）
        /// </summary>
        /// <param name="letter">列字母（A、B、C）</param>
        /// <returns>列号（1,2,…）</returns>
        public static int ColumnLetterToIndex(string letter)
        {
            // Treats the letters as a base-26 number whose digits run from 1 to 26 with no zero,
            // so "A" is 1, "Z" is 26 and "AB" is 1*26+2 = 28. Input must already be uppercase; the
            // callers in this class uppercase it first. An empty string gives 0.
            int index = 0;
            for (int i = 0; i < letter.Length; i++)
            {
                index = index * 26 + (letter[i] - 'A' + 1);
            }
            return index;
        }

        /// <summary>
        /// 将列索引（数字）转换为列字母（1→A，2→B，27→AA，与ColumnLetterToIndex相反）
        /// </summary>
        /// <param name="index">列索引（从1开始）</param>
        /// <returns>列字母（如A、B、AA）</returns>
        public static string IndexToColumnLetter(int index)
        {
            // Column numbers are 1-based, so zero and negative values are rejected.
            if (index < 1)
                throw new ArgumentException("列索引必须大于0");

            string letter = string.Empty;
            while (index > 0)
            {
                // Decrementing first shifts the 1..26 digit range onto 0..25, so 26 comes out as
                // "Z" instead of carrying. For 28: 27 % 26 gives 'B', then 27 / 26 = 1 is
                // decremented to 0 and gives 'A', producing "AB".
                index--;
                letter = (char)('A' + index % 26) + letter; // 拼接字母（从后往前）
                index /= 26;
            }
            return letter;
        }

        /// <summary>
        /// 解析列范围（如"A:Z"或"A~Z"）
        /// </summary>
        /// <param name="range">列范围字符串</param>
        /// <returns>起始列和结束列的索引元组（列号）</returns>
        public static (int startCol, int endCol) ParseColumnRange(string range)
        {
            // Null or empty input defaults to columns A through Z, that is 1 to 26.
            if (string.IsNullOrEmpty(range))
            {
                // 默认返回A:Z（1-26列）
                return (1, 26);
            }

            // 支持冒号(:)和波浪号(~)两种分隔符
            string[] parts = range.Split(new char[] { ':', '~' }, StringSplitOptions.RemoveEmptyEntries);
            // RemoveEmptyEntries means "A:" or ":Z" yields one part and "A:B:C" yields three, and
            // each of these falls back to the default instead of throwing. The given order is
            // kept, so "Z:A" returns (26, 1).
            if (parts.Length != 2)
            {
                return (1, 26); // 默认值
            }

            // Each end is trimmed and uppercased before conversion, so " a : c " gives (1, 3).
            int startCol = ColumnLetterToIndex(parts[0].Trim().ToUpper());
            int endCol = ColumnLetterToIndex(parts[1].Trim().ToUpper());

            return (startCol, endCol);
        }

        /// <summary>
        /// 解析行范围（如"1:99"或"1~99"）
        /// </summary>
        /// <param name="range">行范围字符串</param>
        /// <returns>起始行和结束行的索引元组</returns>
        public static (int startRow, int endRow) ParseRowRange(string range)
        {
            // Null or empty input defaults to rows 1 to 99.
            if (string.IsNullOrEmpty(range))
            {
                // 默认返回1:99（前1-99行）
                return (1, 99);
            }

            // 支持冒号(:)和波浪号(~)两种分隔符
            string[] parts = range.Split(new char[] { ':', '~' }, StringSplitOptions.RemoveEmptyEntries);
            // A wrong part count, such as "5" or "1:5:9", falls back to the default instead of
            // throwing.
            if (parts.Length != 2)
            {
                return (1, 99); // 默认值
            }

            // Two parts that are not both integers throw, unlike a wrong part count. The
            // separators may be mixed and order is not enforced, so "99~1" returns (99, 1).
            if (!int.TryParse(parts[0].Trim(), out int startRow) || !int.TryParse(parts[1].Trim(), out int endRow))
            {
                throw new Exception("行范围格式错误，请使用数字格式，如 1:99");
            }

            return (startRow, endRow);
        }
        #endregion

        #region 导出Excel（GH0-1 导出Excel组件）

        /// <summary>
        /// 导出Excel（GH0-1 导出Excel：从startRow行、startCol列开始）
        /// 数据树转换为Excel表格，支持指定路径({0;0};{0;1}...)，1个数据(0,0)对应表格1格，按传入路径顺序排序
        /// 用户输入：tree（数据树）、filePath（文件路径）、startRow（起始行）、startCol（起始列）
        /// 方法库职责：数据树格式转换，覆盖指定路径，父文件夹不存在则创建，文件为XLSX格式
        /// </summary>
        public static void ExportToExcel(GH_Structure<IGH_Goo> data, string filePath, int startCol, int startRow)
        {
            // 覆盖文件
            if (File.Exists(filePath))
            {
                // An existing file is deleted first so the save below writes a fresh workbook. A
                // locked file or a missing permission becomes a readable message instead of the
                // raw I/O exception.
                try
                {
                    File.Delete(filePath);
                }
                catch (IOException)
                {
                    throw new Exception($"无法覆盖文件，文件可能正在被其他程序使用: {filePath}");
                }
                catch (UnauthorizedAccessException)
                {
                    throw new Exception($"没有权限删除文件: {filePath}");
                }
            }

            // 创建Excel包（XLSX，EPPlus无格式限制，创建即XLSX格式）
            using (ExcelPackage package = new ExcelPackage())
            {
                // 创建工作表
                ExcelWorksheet worksheet = package.Workbook.Worksheets.Add("Sheet1");

                // 按路径顺序写入数据（指定GH_Path，1个数据(0,0)对应1格）
                for (int pathIndex = 0; pathIndex < data.PathCount; pathIndex++)
                {
                    // The branch's position, not its GH_Path value, picks the column. The n-th
                    // branch goes to column startCol + n, so branches {0;3} and {5} stored in that
                    // order land in adjacent columns.
                    int colIndex = startCol + pathIndex;
                    List<IGH_Goo> branch = data.Branches[pathIndex];

                    for (int dataIndex = 0; dataIndex < branch.Count; dataIndex++)
                    {
                        // The item index gives the row offset; for example, with startCol 2 and
                        // startRow 3, the second item of the first branch goes to B4. EPPlus cells
                        // are addressed as [row, column], 1-based.
                        int rowIndex = startRow + dataIndex;
                        IGH_Goo item = branch[dataIndex];

                        // 格式转换：IGH_Goo → 字符串
                        string value = string.Empty;
                        // A null item is written as an empty string. Every value, numbers
                        // included, is stored as text.
                        if (item != null)
                        {
                            value = item.ToString();
                            // Strings are written as their raw Value, and other goo types through
                            // ToString.
                            if (item is GH_String gs)
                            {
                                value = gs.Value;
                            }
                        }
                        worksheet.Cells[rowIndex, colIndex].Value = value;
                    }
                }

                // 保存文件（XLSX格式）
                package.SaveAs(new FileInfo(filePath));
            }
        }
        #endregion

        #region 读取Excel（GH0-2 读取Excel组件）

        /// <summary>
        /// Excel读取结果（单表，含网格信息）
        /// </summary>
        public class ExcelReadResult
        {
            /// <summary>数据树（每列一个分支，路径：单列用{0}，多列用{0;0}起始）</summary>
            public GH_Structure<GH_String> Data { get; set; }
            /// <summary>网格线（表格框线，供预览组件绘制）</summary>
            public List<Line> GridLines { get; set; }
            /// <summary>单元格位置标记（点坐标树，每个单元格的中心点位置）</summary>
            public GH_Structure<GH_Point> TextPositions { get; set; }
            /// <summary>单元格文本（字符串树，每个单元格的显示文本）</summary>
            public GH_Structure<GH_String> CellTexts { get; set; }
        }

        /// <summary>
        /// 读取Excel（GH0-2组件专属）
        /// 支持单个.xlsx文件读取，不解析合并单元格，不计算公式，不允许合并单元格
        /// 用户输入：path（文件路径）、sheetIndex（工作表索引）、startCol（起始列）、endCol（结束列）、startRow（起始行）、endRow（结束行）、basePoint（基准点）、cellWidth（单元格宽度）、cellHeight（单元格高度）
        /// 方法库职责：按模式1（固定起始row+col）读取，按网格顺序生成数据树，提取单元格位置标记（含x,y方向参数）
        /// </summary>
        public static ExcelReadResult ReadExcelWithTable(string path, int sheetIndex, int startCol, int endCol, int startRow, int endRow, 
                                                         Point3d basePoint, double cellWidth = 5.0, double cellHeight = 2.0)
        {
            // All four outputs are filled together in the cell loop and returned only after the
            // package has been disposed.
            GH_Structure<GH_String> dataTree = new GH_Structure<GH_String>();
            List<Line> gridLines = new List<Line>();
            GH_Structure<GH_Point> textPositions = new GH_Structure<GH_Point>();
            GH_Structure<GH_String> cellTexts = new GH_Structure<GH_String>();

            // 计算列数和行数
            int colCount = endCol - startCol + 1;
            // The counts are inclusive: columns 2..4 give 3 and rows 1..10 give 10.
            int rowCount = endRow - startRow + 1;

            // 检查文件是否存在
            if (!File.Exists(path))
            {
                throw new Exception($"文件不存在: {path}");
            }

            // 检查文件扩展名，确保支持格式
            string extension = Path.GetExtension(path).ToLower();
            // The check is case-insensitive because the extension is lowercased first, so ".XLSX"
            // is accepted.
            if (extension != ".xlsx")
            {
                throw new Exception($"不支持的文件格式: {extension}。仅支持 .xlsx 格式（Excel 2007+）。如需读取 .xls 文件，请先在 Excel 中另存为 .xlsx 格式");
            }

            // 检查文件大小
            FileInfo fileInfo = new FileInfo(path);
            // A zero-byte file is rejected before EPPlus tries to open it.
            if (fileInfo.Length == 0)
            {
                throw new Exception("文件为空，请检查文件内容");
            }

            // 读取Excel（XLSX，无格式限制）
            try
            {
                // Exceptions thrown in this block pass through unchanged, except an
                // InvalidOperationException or one whose message contains "zip" or "archive";
                // those two are rethrown with a generic message.
                using (ExcelPackage package = new ExcelPackage(fileInfo))
                {
                    // 检查workbook是否有效
                    if (package.Workbook == null)
                    {
                        throw new Exception("无法读取工作簿，文件可能已损坏或格式不正确");
                    }

                    // 检查工作表数量
                    int worksheetCount = package.Workbook.Worksheets.Count;
                    if (worksheetCount == 0)
                    {
                        throw new Exception("Excel文件中没有工作表，请检查文件内容");
                    }

                    if (sheetIndex < 1 || sheetIndex > worksheetCount)
                    {
                        throw new Exception($"工作表索引 {sheetIndex} 超出范围，当前文件共有 {worksheetCount} 个工作表（有效范围: 1-{worksheetCount}）");
                    }

                    // 获取工作表（用户输入从1开始，EPPlus索引从0开始）
                    ExcelWorksheet worksheet = package.Workbook.Worksheets[sheetIndex - 1];
                    if (worksheet == null)
                    {
                        throw new Exception($"无法获取工作表 {sheetIndex}");
                    }

                    // 检查合并单元格
                    CheckMergedCells(worksheet, startCol, endCol, startRow, endRow);

                    // 绘制网格（行线+列线）
                    // 水平线
                    for (int r = 0; r <= rowCount; r++)
                    {
                        // Rows grow downward along negative Y from the base point and columns to
                        // the right along positive X, all at the base point's Z. With 3 columns, 2
                        // rows, width 5, height 2 and base (0,0,0), the horizontals sit at y = 0,
                        // -2 and -4, each 15 long.
                        double y = basePoint.Y - r * cellHeight;
                        Point3d startPt = new Point3d(basePoint.X, y, basePoint.Z);
                        Point3d endPt = new Point3d(basePoint.X + colCount * cellWidth, y, basePoint.Z);
                        gridLines.Add(new Line(startPt, endPt));
                    }

                    // 垂直线
                    for (int c = 0; c <= colCount; c++)
                    {
                        // In that example the verticals sit at x = 0, 5, 10 and 15 and run from y
                        // = 0 to -4. That makes (rowCount+1)+(colCount+1) = 7 lines in total.
                        double x = basePoint.X + c * cellWidth;
                        Point3d startPt = new Point3d(x, basePoint.Y, basePoint.Z);
                        Point3d endPt = new Point3d(x, basePoint.Y - rowCount * cellHeight, basePoint.Z);
                        gridLines.Add(new Line(startPt, endPt));
                    }

                    // 按网格顺序读取数据（每列一个分支）：A1→row0, B1→row1...
                    for (int col = startCol; col <= endCol; col++)
                    {
                        // The branch path is the column's zero-based offset from startCol, so the
                        // first column read is {0} and the next is {1}. Rows are appended within
                        // each branch from top to bottom.
                        GH_Path colPath = new GH_Path(col - startCol);

                        for (int row = startRow; row <= endRow; row++)
                        {
                            // Reads the value stored in the cell, since no calculation is
                            // requested here. An empty cell becomes "" and other values are
                            // converted with their own ToString.
                            object cellValue = worksheet.Cells[row, col].Value;
                            string value = cellValue == null ? string.Empty : cellValue.ToString();

                            // 计算该单元格的中心点（便于预览组件显示文本，避免乱码）
                            int colIndex = col - startCol;
                            int rowIndex = row - startRow;
                            // Centre of the cell: with width 5 and height 2, the cell at column
                            // offset 1 and row offset 0 centres at base.X + 7.5, base.Y - 1.
                            double x = basePoint.X + colIndex * cellWidth + cellWidth / 2;
                            double y = basePoint.Y - rowIndex * cellHeight - cellHeight / 2;
                            Point3d textPos = new Point3d(x, y, basePoint.Z);
                            
                            // 1. 构建数据树（每列一个分支，内含选定行数据）
                            dataTree.Append(new GH_String(value), colPath);
                            // 2. 存储文本位置（点树，每个单元格的中心点）
                            textPositions.Append(new GH_Point(textPos), colPath);
                            // 3. 存储单元格文本（字符串树）
                            cellTexts.Append(new GH_String(value), colPath);
                        }
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // OfficeOpenXml 可能抛出的异常
                throw new Exception($"文件读取错误: {ex.Message}。请确保文件未被其他程序占用且格式正确");
            }
            catch (Exception ex) when (ex.Message.Contains("zip") || ex.Message.Contains("archive"))
            {
                throw new Exception($"文件格式错误或已损坏，请确保这是一个有效的Excel文件");
            }

            return new ExcelReadResult
            {
                Data = dataTree,
                GridLines = gridLines,
                TextPositions = textPositions,
                CellTexts = cellTexts
            };
        }

        /// <summary>
        /// 检查读取范围内是否有合并单元格，有则抛异常（强制要求不允许合并单元格）
        /// </summary>
        public static void CheckMergedCells(ExcelWorksheet worksheet, int startCol, int endCol, int startRow, int endRow)
        {
            // With no merged ranges on the sheet there is nothing to compare.
            if (worksheet.MergedCells == null || worksheet.MergedCells.Count == 0)
            {
                return;
            }

            // EPPlus的MergedCells.List是IList<string>，字符串格式如"A1:B2"
            foreach (var mergedCell in worksheet.MergedCells)
            {
                // EPPlus中，MergedCells是IList<string>，需要通过worksheet.Cells[mergedCell]获取范围
                ExcelRange mergedRange = worksheet.Cells[mergedCell];
                // Resolving the address string through Cells gives numeric 1-based bounds for the
                // overlap test.
                int mergedStartRow = mergedRange.Start.Row;
                int mergedEndRow = mergedRange.End.Row;
                int mergedStartCol = mergedRange.Start.Column;
                int mergedEndCol = mergedRange.End.Column;

                // 检查合并单元格是否与读取范围有重叠
                bool hasOverlap = mergedEndRow >= startRow && mergedStartRow <= endRow &&
                                  mergedEndCol >= startCol && mergedStartCol <= endCol;

                // Two rectangles overlap when both their row intervals and their column intervals
                // intersect, edges included. For example, merged B2:C3 against a read of A1:B1
                // passes because row 2 lies after row 1. The first overlapping merge throws.
                if (hasOverlap)
                {
                    throw new Exception("读取范围内有合并单元格，请分解合并单元格后再次尝试");
                }
            }
        }
        #endregion
    }
}
