using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
namespace CommUtility.Utils.OfficeUtils
{
    /// <summary>
    /// Wraps one .xlsx workbook. The constructor creates an empty one; FromStream replaces it with
    /// the workbook that it loads.
    /// </summary>
    public class ExcelUtil07
    {
        private XSSFWorkbook xssfworkbook;

        ///<summary>
        ///创建内存流
        ///</summary>
        ///<returns></returns>
        public MemoryStream WriteToStream()
        {
            // The caller owns and disposes the returned stream.
            MemoryStream ms = new MemoryStream();
            xssfworkbook.Write(ms);
            return ms;
        }

        ///<summary>
        ///从内存流中读取Excel
        ///</summary>
        ///<param name="stream"></param>
        ///<returns></returns>
        public bool FromStream(System.IO.Stream stream)
        {
            // Any parse error is swallowed and returns false. The previously loaded workbook, if
            // any, stays in place.
            try
            {
                xssfworkbook = new XSSFWorkbook(stream);
                return true;
            }
            catch
            {
                return false;
            }
        }

        ///<summary>
        ///关闭流
        ///</summary>
        public void Close()
        {
            xssfworkbook.Clear();
        }

        ///<summary>
        ///将Excel导成Dataset
        ///</summary>
        ///<returns></returns>
        public System.Data.DataSet GetDataSet(int firstRowIdx, bool needHead)
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            // Adds one table per sheet in sheet order, each read with the same firstRowIdx and
            // needHead.
            for (int i = 0; i < xssfworkbook.NumberOfSheets; i++)
            {
                ds.Tables.Add(GetDataTable(firstRowIdx, needHead, i));
            }
            return ds;
        }

        ///<summary>
        ///将Excel中指定的sheet导成为DataTable
        ///</summary>
        ///<returns></returns>
        public System.Data.DataTable GetDataTable(int firstRowIdx, bool needHead, string sheetName)
        {
            // The name match is exact and case-sensitive. Returns null when no sheet matches.
            for (int i = 0; i < xssfworkbook.NumberOfSheets; i++)
            {
                if (xssfworkbook.GetSheetName(i) == sheetName)
                {
                    return GetDataTable(firstRowIdx, needHead, i);
                }
            }
            return null;
        }

        ///<summary>
        ///读取指定单元格内容
        ///</summary>
        ///<param name="sheetIdx"></param>
        ///<param name="rowNum"></param>
        ///<param name="columnNum"></param>
        ///<returns></returns>
        public string ReadCell(int sheetIdx, int rowNum, int columnNum)
        {
            ISheet sheet = xssfworkbook.GetSheetAt(sheetIdx);
            // A missing row or cell throws NullReferenceException. Nothing is created on read.
            return sheet.GetRow(rowNum).GetCell(columnNum).ToString();
        }

        ///<summary>
        ///写指定单元格内容
        ///</summary>
        ///<param name="sheetIdx"></param>
        ///<param name="rowNum"></param>
        ///<param name="columnNum"></param>
        ///<param name="value"></param>
        public void WriteCell(int sheetIdx, int rowNum, int columnNum,string value )
        {
            // Only overwrites a cell that already exists. A missing row or cell throws.
            var c=xssfworkbook.GetSheetAt(sheetIdx).GetRow(rowNum).GetCell(columnNum);
            c.SetCellValue(value);
        }

        ///<summary>
        ///添加一行
        ///</summary>
        ///<param name="sheetIdx"></param>
        ///<param name="rowNum"></param>
        ///<param name="values"></param>
        public void AddRow(int sheetIdx, int rowNum,List<string> values)
        {
            IRow row = null;
            // CreateRow replaces any row already at rowNum, so its old cells are lost. Values
            // start at column 0.
            row=xssfworkbook.GetSheetAt(sheetIdx).CreateRow(rowNum); 
            for (int i = 0; i < values.Count; i++)
            {
                row.CreateCell(i).SetCellValue(values[i]);
            }

        }

        public void AddCell(int sheetIdx,int rowNum,int columnNum,string value)
        {
            // An existing row is kept with its other cells; a missing one is created.
            var sheet=xssfworkbook.GetSheetAt(sheetIdx);
            var r=sheet.GetRow(rowNum) ?? sheet.CreateRow(rowNum);
            r.CreateCell(columnNum).SetCellValue(value);
        }

        ///<summary>
        ///将Excel中指定的sheet导成为DataTable
        ///</summary>
        ///<returns></returns>
        public System.Data.DataTable GetDataTable(int firstRowIdx, bool needHead, int sheetIdx)
        {
            ISheet sheet = xssfworkbook.GetSheetAt(sheetIdx);
            System.Data.DataTable table = new System.Data.DataTable();
            //先确定表头列
            IRow headerRow = sheet.GetRow(sheet.FirstRowNum + firstRowIdx);
            // The header row is taken from row firstRowIdx counted from the sheet's first row, and
            // it fixes the column count. If that row is missing, this line throws.
            int cellCount = headerRow.LastCellNum;

            // Header cells must hold strings because StringCellValue is read. Duplicate header
            // texts make Columns.Add throw DuplicateNameException.
            if (needHead)
            {
                //获取第一行作为列名 
                for (int j = headerRow.FirstCellNum; j < cellCount; j++)
                {
                    if (headerRow.GetCell(j) == null)
                    {
                        // A missing header cell gets a default name, as a blank one does, so each
                        // column stays in line with its cells.
                        table.Columns.Add(new DataColumn());
                        continue;
                    }
                    DataColumn column = new DataColumn(headerRow.GetCell(j).StringCellValue);
                    table.Columns.Add(column);
                }
            }
            else
            {
                //表头由系统自己命名"0","1","2"...
                for (int j = headerRow.FirstCellNum; j < cellCount; j++)
                {
                    // Names count from FirstCellNum. With FirstCellNum 2, the columns are named
                    // "0", "1" and so on.
                    DataColumn column = new DataColumn((j - headerRow.FirstCellNum).ToString());
                    table.Columns.Add(column);
                }
            }

            //标题行+firstRowIdx偏移开始，计算是否需要包含标题行需要移动一行
            for (int i = sheet.FirstRowNum + firstRowIdx + (needHead ? 1 : 0); i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                // Missing rows are skipped rather than added as blank rows.
                if (row == null) { continue; }
                DataRow dataRow = table.NewRow();
                if (row != null)
                {
                    // Cell j goes to column j - FirstCellNum of the header row; cells outside the
                    // header's columns are left out.
                    for (int j = Math.Max(row.FirstCellNum, headerRow.FirstCellNum); j < cellCount; j++)
                    {
                        if (row.GetCell(j) != null)
                        {
                            // Values are stored as the cell's ToString text. Empty cells stay
                            // DBNull.
                            dataRow[j - headerRow.FirstCellNum] = row.GetCell(j).ToString();
                        }
                    }
                    table.Rows.Add(dataRow);
                }
            }

            return table;
        }

        public ExcelUtil07(string company = "", string fileName = "")
        {
            xssfworkbook = new XSSFWorkbook();
            xssfworkbook.GetProperties().ExtendedProperties.GetUnderlyingProperties().Company = company;
            xssfworkbook.GetProperties().CoreProperties.Title = fileName;
        }

        ///<summary>
        ///生成自定义excel表
        ///</summary>
        ///<param name="dt"></param>
        ///<param name="sheetName"></param>
        public void AddSheet(System.Data.DataTable dt, string sheetName)
        {
            AddSheet(dt, sheetName, "");
        }

        /// <summary>
        /// An empty title puts the header at row 0. Otherwise the title takes row 0 and everything
        /// below shifts down one row.
        /// </summary>
        public void AddSheet(System.Data.DataTable dt, string sheetName, string title)
        {
            ISheet sheet = null;
            IRow row = null;
            IFont font = null;
            sheet = xssfworkbook.CreateSheet(sheetName);//创建工作表
            int startIndex = 0;
            if (title != "")
            {
                startIndex++;
                //标题行黑体，18号，居中，合并列
                row = sheet.CreateRow(0);
                ICell tcell = row.CreateCell(0);
                tcell.SetCellValue(title);
                ICellStyle tcs = xssfworkbook.CreateCellStyle();
                tcs.Alignment = HorizontalAlignment.Center;
                font = xssfworkbook.CreateFont();
                font.FontHeight = 225;
                font.Boldweight = (Int16)FontBoldWeight.Bold;
                font.FontName = "宋体、黑体";
                tcs.SetFont(font);
                tcell.CellStyle = tcs;
                // The merge runs from column 0 to the last data column, so the title spans the
                // whole table.
                int end = dt.Columns.Count - 1;
                sheet.AddMergedRegion(new CellRangeAddress(0, 0, 0, end));
            }

            //转化时间列格式 
            ICellStyle cellStyle = xssfworkbook.CreateCellStyle();                                       //定义datatime格式数据格式                    
            IDataFormat format = xssfworkbook.CreateDataFormat();
            cellStyle.DataFormat = format.GetFormat("yyyy-mm-dd");

            //为第一行设置样式 
            font = xssfworkbook.CreateFont();
            font.FontName = "宋体";
            font.Color = IndexedColors.Black.Index;
            font.Boldweight = (Int16)FontBoldWeight.Bold;
            ICellStyle tableStyle = xssfworkbook.CreateCellStyle();
            tableStyle.SetFont(font);

            // The header row sits directly after the title, and data rows start at the next index.
            row = sheet.CreateRow(startIndex);
            startIndex++;
            //写入DataTable的列名 
            for (int j = 0; j < dt.Columns.Count; j++)
            {
                ICell cell = row.CreateCell(j);
                cell.CellStyle = tableStyle;
                cell.SetCellValue(dt.Columns[j].ColumnName);

            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                row = sheet.CreateRow(i + startIndex);

                for (int j = 0; j < dt.Columns.Count; j++)      //写入该行所有列 
                {
                    // Every value is written as text, so numbers and dates become strings and
                    // DBNull becomes an empty string.
                    row.CreateCell(j).SetCellValue(dt.Rows[i][j].ToString());
                }
            }

        }

        ///<summary>
        ///保存Excel到指定路径
        ///</summary>
        ///<param name="path"></param>
        ///<returns></returns>
        public bool Save(string path)
        {
            FileStream fs = null;
            try
            {
                // FileMode.Create overwrites an existing file. Any failure returns false with no
                // detail, and closes the file if it was opened.
                fs = new FileStream(path, FileMode.Create);
                xssfworkbook.Write(fs);
                fs.Close();
            }
            catch
            {
                if (fs != null) { fs.Close(); }
                return false;
            }
            return true;
        }

    }
}
