/*
 * Round-trips workbooks through ExcelUtil07. Sheets are built from DataTables or directly with
 * NPOI, written to a file or stream, loaded back with FromStream, and read with GetDataTable,
 * GetDataSet and ReadCell. Cells flattens a table into its column names followed by each row's
 * values, row by row, so a whole sheet is compared with one array. As the expected arrays show,
 * the first argument of the read calls is the row to start from and the second says whether that
 * row supplies the column names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CommUtility.Utils.OfficeUtils;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace CommUtility.Tests
{
    public class ExcelUtil07Tests
    {
        private static DataTable People()
        {
            // The columns are added without a type, so they hold strings, and the ages 31 and 7
            // come back as "31" and "7", matching PeopleCells.
            DataTable dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Columns.Add("Age");
            dt.Rows.Add("Ann", 31);
            dt.Rows.Add("Bo", 7);
            return dt;
        }

        private static string[] Cells(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)
                .Concat(table.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray.Select(v => v.ToString())))
                .ToArray();
        }

        private static readonly string[] PeopleCells = { "Name", "Age", "Ann", "31", "Bo", "7" };

        private static ExcelUtil07 Load(byte[] bytes)
        {
            ExcelUtil07 excel = new ExcelUtil07();
            // FromStream returns false on unreadable input, as the last test shows, so this assert
            // stops a bad load here instead of in a later read.
            Assert.True(excel.FromStream(new MemoryStream(bytes)));
            return excel;
        }

        [Fact]
        public void NewWorkbookIsWrittenAndReadBack()
        {
            ExcelUtil07 excel = new ExcelUtil07("Acme", "People");
            // The third argument puts a title row above the header. Reading this sheet from row 0
            // therefore yields a table headed by the title, while starting at row 1 yields the
            // plain People table.
            excel.AddSheet(People(), "Titled", "人员");
            excel.AddSheet(People(), "Plain");
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            Assert.True(excel.Save(path));
            byte[] saved = File.ReadAllBytes(path);
            File.Delete(path);

            // The bytes of the saved file and the WriteToStream output must both load to the same
            // content.
            foreach (byte[] bytes in new[] { saved, excel.WriteToStream().ToArray() })
            {
                ExcelUtil07 loaded = Load(bytes);
                Assert.Equal(PeopleCells, Cells(loaded.GetDataTable(1, true, "Titled")));
                Assert.Equal(PeopleCells, Cells(loaded.GetDataTable(0, true, 1)));
                DataSet ds = loaded.GetDataSet(0, true);
                Assert.Equal(2, ds.Tables.Count);
                // Read from row 0 with a header, the titled sheet's title row becomes the header
                // and gives one column, so only the Name column's values follow it.
                Assert.Equal(new[] { "人员", "Name", "Ann", "Bo" }, Cells(ds.Tables[0]));
                Assert.Equal(PeopleCells, Cells(ds.Tables[1]));
            }
            var props = new XSSFWorkbook(new MemoryStream(saved)).GetProperties();
            Assert.Equal("Acme", props.ExtendedProperties.GetUnderlyingProperties().Company);
            Assert.Equal("People", props.CoreProperties.Title);
        }

        [Fact]
        public void LoadedWorkbookIsEdited()
        {
            ExcelUtil07 made = new ExcelUtil07();
            made.AddSheet(People(), "People");
            ExcelUtil07 excel = Load(made.WriteToStream().ToArray());

            Assert.Equal("Ann", excel.ReadCell(0, 1, 0));
            excel.WriteCell(0, 1, 0, "Anna");
            excel.AddRow(0, 3, new List<string> { "Cy", "40" });
            // The cell in column 1 is added before the one in column 0 of the same new row, yet
            // the read gives "Dee" then "9". Cells are placed by column index, and the second
            // AddCell reuses row 4.
            excel.AddCell(0, 4, 1, "9");
            excel.AddCell(0, 4, 0, "Dee");

            Assert.Equal("Anna", excel.ReadCell(0, 1, 0));
            Assert.Equal(new[] { "Name", "Age", "Anna", "31", "Bo", "7", "Cy", "40", "Dee", "9" },
                Cells(excel.GetDataTable(0, true, 0)));
        }

        [Fact]
        public void HeaderIsReadFromTheSheetsFirstRowAndCellsKeepTheirColumns()
        {
            XSSFWorkbook book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("Offset");
            IRow head = sheet.CreateRow(2);
            head.CreateCell(1).SetCellValue("Name");
            head.CreateCell(3).SetCellValue("Age");
            IRow row = sheet.CreateRow(3);
            row.CreateCell(1).SetCellValue("Ann");
            row.CreateCell(2).SetCellValue("x");
            row.CreateCell(3).SetCellValue("31");
            MemoryStream ms = new MemoryStream();
            book.Write(ms);
            ExcelUtil07 excel = Load(ms.ToArray());

            // The header starts at column 1, so the empty column 0 is left out, and the gap at
            // column 2 has no header text and is named Column1. Reading begins at the sheet's
            // first row, row 2, although 0 is passed.
            Assert.Equal(new[] { "Name", "Column1", "Age", "Ann", "x", "31" }, Cells(excel.GetDataTable(0, true, "Offset")));
            // Without a header, the columns are named by index and the header row becomes data,
            // with "" for the empty cell.
            Assert.Equal(new[] { "0", "1", "2", "Name", "", "Age", "Ann", "x", "31" }, Cells(excel.GetDataTable(0, false, 0)));
            Assert.Null(excel.GetDataTable(0, true, "Missing"));
            Assert.False(new ExcelUtil07().FromStream(new MemoryStream(new byte[] { 1, 2, 3, 4 })));
        }
    }
}
