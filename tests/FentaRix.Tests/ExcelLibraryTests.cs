/*
 * Tests the Excel helpers: cell references and column or row ranges parse to 1-based numbers, an
 * exported tree reads back as text branches with grid lines and cell centres, and reading refuses
 * merged cells, missing files and other formats. Each test gets its own temporary folder, which
 * Dispose removes afterwards.
 */
using System;
using System.IO;
using System.Linq;
using FentaRix.Library;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using OfficeOpenXml;
using Rhino.Geometry;
using Xunit;

namespace FentaRix.Tests
{
    public class ExcelLibraryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test writes into a fresh folder and
        /// never sees another test's files.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("fentarix-").FullName;

        public void Dispose()
        {
            // Recursive delete, so files the test saved inside the folder do not block the
            // removal.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CellReferencesAndRangesParse()
        {
            Assert.Equal((2, 12), ExcelLibrary.ParseCellReference("b12"));
            // Assert.Throws matches the exact type, so the parser must throw a plain Exception
            // here, not a subclass.
            Assert.Throws<Exception>(() => ExcelLibrary.ParseCellReference("12B"));
            // Columns are 1-based: A is 1 and Z is 26, so 27 wraps to AA.
            Assert.Equal("AA", ExcelLibrary.IndexToColumnLetter(27));
            Assert.Equal(27, ExcelLibrary.ColumnLetterToIndex("AA"));
            // Column ranges use '~' and ignore case: B is 2 and ab reads as AB, 28.
            Assert.Equal((2, 28), ExcelLibrary.ParseColumnRange("B~ab"));
            Assert.Equal((3, 40), ExcelLibrary.ParseRowRange("3:40"));
            Assert.Throws<Exception>(() => ExcelLibrary.ParseRowRange("a:b"));
        }

        [Fact]
        public void ExportThenReadGivesBranchesGridAndCellCentres()
        {
            var tree = new GH_Structure<IGH_Goo>();
            tree.AppendRange(new IGH_Goo[] { new GH_String("x"), new GH_Number(1.5) }, new GH_Path(0, 0));
            tree.AppendRange(new IGH_Goo[] { new GH_String("y"), new GH_Integer(7) }, new GH_Path(0, 1));
            string file = Path.Combine(folder, "out.xlsx");

            ExcelLibrary.ExportToExcel(tree, file, 2, 3);
            var read = ExcelLibrary.ReadExcelWithTable(file, 1, 2, 3, 3, 4, new Point3d(10, 20, 0), 5, 2);

            // Numbers come back as text, and the paths are renumbered to one index, {0} and {1},
            // not the exported {0;0} and {0;1}.
            Assert.Equal(2, read.Data.PathCount);
            Assert.Equal(new[] { "x", "1.5" }, read.Data.Branches[0].Select(s => s.Value));
            Assert.Equal(new[] { "y", "7" }, read.Data.Branches[1].Select(s => s.Value));
            Assert.Equal("{1}", read.Data.Paths[1].ToString());
            Assert.Equal(3 + 3, read.GridLines.Count);
            Assert.Equal(new Point3d(10, 16, 0), read.GridLines[2].ToNurbsCurve().PointAtStart);
            Assert.Equal(new Point3d(17.5, 17, 0), read.TextPositions.Branches[1][1].Value);
            Assert.Equal("7", read.CellTexts.Branches[1][1].Value);
        }

        [Fact]
        public void ReadRefusesMergedCellsMissingFilesAndOtherFormats()
        {
            string merged = Path.Combine(folder, "merged.xlsx");
            using (var package = new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add("Sheet1");
                sheet.Cells["A1"].Value = "a";
                // The merged pair lies inside the three-by-three read below but outside the
                // single-cell read of A1, which must still succeed.
                sheet.Cells["B2:C2"].Merge = true;
                package.SaveAs(new FileInfo(merged));
            }
            string text = Path.Combine(folder, "data.csv");
            File.WriteAllText(text, "a,b");

            var mergedError = Assert.Throws<Exception>(() => ExcelLibrary.ReadExcelWithTable(merged, 1, 1, 3, 1, 3, Point3d.Origin));
            Assert.Contains("合并单元格", mergedError.Message);
            Assert.Equal("a", ExcelLibrary.ReadExcelWithTable(merged, 1, 1, 1, 1, 1, Point3d.Origin).Data.Branches[0][0].Value);
            Assert.Contains("文件不存在", Assert.Throws<Exception>(() => ExcelLibrary.ReadExcelWithTable(Path.Combine(folder, "none.xlsx"), 1, 1, 1, 1, 1, Point3d.Origin)).Message);
            Assert.Contains(".csv", Assert.Throws<Exception>(() => ExcelLibrary.ReadExcelWithTable(text, 1, 1, 1, 1, 1, Point3d.Origin)).Message);
        }
    }
}
