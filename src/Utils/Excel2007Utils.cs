/*
 * Each method opens the file read-only while allowing others to read it, wraps it in an OpenXML
 * reader, and walks the sheets with a do/while over NextResult. GetVaildSheetName only collects
 * sheet names, while TranslateToTable reads the rows of one sheet. Each call opens the file anew,
 * so nothing is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ExcelDataReader;

namespace SN.Utils
{
    /// <summary>
    /// Reads .xlsx workbooks through ExcelDataReader.
    /// </summary>
    public static class Excel2007Utils
    {
        /// <summary>
        /// The workbook's sheets whose names are among sheetNames, in workbook order.
        /// </summary>
        public static List<string> GetVaildSheetName(string path, string[] sheetNames)
        {
            List<string> list = new List<string>();
            using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateOpenXmlReader(fs))
            {
                // The reader starts on the first sheet, so a plain while over NextResult would
                // skip that sheet.
                do
                {
                    // Names match exactly, case included, and each sheet is added at most once.
                    if (sheetNames.Contains(reader.Name)) list.Add(reader.Name);
                } while (reader.NextResult());
            }
            return list;
        }

        /// <summary>
        /// The sheet as a table: its first row gives the column names, the rows after it the data
        /// (empty cells as DBNull).
        /// </summary>
        public static DataTable TranslateToTable(string path, string sheet)
        {
            DataTable dt = new DataTable(sheet);
            using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateOpenXmlReader(fs))
            {
                do
                {
                    // If no sheet has this name, the table comes back with no columns and no rows.
                    if (reader.Name != sheet) continue;
                    while (reader.Read())
                    {
                        // No columns yet means this is the first row read, so its cells become the
                        // column names.
                        if (dt.Columns.Count == 0)
                        {
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                dt.Columns.Add(Convert.ToString(reader.GetValue(i)), typeof(object));
                            }
                            continue;
                        }
                        DataRow dr = dt.NewRow();
                        // The row's width follows the header, so cells beyond the header's count
                        // are not read.
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            dr[i] = reader.GetValue(i) ?? DBNull.Value;
                        }
                        dt.Rows.Add(dr);
                    }
                    // Later sheets are not read once the named one is done.
                    break;
                } while (reader.NextResult());
            }
            return dt;
        }
    }
}
