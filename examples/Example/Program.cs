using System;
using System.Data;
using System.IO;
using CommUtility.Utils.OfficeUtils;
using NPOI.XSSF.UserModel;

namespace Example
{
    /// <summary>
    /// Prints every sheet of an .xlsx: the sheet's name, then each row's values.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Example.exe some.xlsx");
                return 2;
            }
            byte[] bytes = File.ReadAllBytes(args[0]);
            ExcelUtil07 excel = new ExcelUtil07();
            if (!excel.FromStream(new MemoryStream(bytes)))
            {
                Console.Error.WriteLine("not an .xlsx workbook: " + args[0]);
                return 1;
            }
            // GetDataSet leaves the tables unnamed and keeps the sheet order, so the names come
            // from the workbook itself.
            XSSFWorkbook names = new XSSFWorkbook(new MemoryStream(bytes));
            DataTableCollection tables = excel.GetDataSet(0, true).Tables;
            for (int i = 0; i < tables.Count; i++)
            {
                DataTable table = tables[i];
                Console.WriteLine(names.GetSheetName(i));
                foreach (DataRow row in table.Rows)
                {
                    Console.WriteLine(string.Join("\t", row.ItemArray));
                }
            }
            return 0;
        }
    }
}
