/*
 * Reads a semicolon-separated text file into a DataTable whose columns, all typed string, come
 * from the first line. The rest of the file is split into one flat list of cells and rebuilt into
 * rows by counting columns. Each cell is stored through DATATABLE.SET_VALUE, which adds rows as
 * needed. A missing file or empty path gives null, and a failure is logged through ERROR.ERR and
 * returns whatever the table held so far.
 */
using System;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace MY_CLASS2
{
    public static class CSV
    {

        public static DataTable LOAD(string filePath)
        {
            DataTable dataTable = new DataTable();
            try
            {
                if (string.IsNullOrEmpty(filePath)) { return null; }
                if (!File.Exists(filePath)) { return null; }
                using (StreamReader sr = new StreamReader(filePath))
                {
                    // An empty file makes ReadLine return null, so Split throws and the catch
                    // returns the table with no columns.
                    string[] firstRow = sr.ReadLine().Split(new string[] { ";", "\r\n" },
                        StringSplitOptions.None);

                    foreach (string columnHeader in firstRow)
                    {
                        dataTable.Columns.Add(columnHeader, typeof(string));
                    }
                    string bigString = sr.ReadToEnd();
                    if (bigString == null) { return dataTable; }
                    if (bigString.Length <= 0) { return dataTable; }
                    string[] data = bigString.Split(new string[] { ";", "\r\n", "\n" }, StringSplitOptions.None);
                    if (data.Length == 0) { return dataTable; }

                    // Integer division drops an incomplete last row. For header "a;b" and body
                    // "1;2\r\n3;4\r\n", the split gives 1, 2, 3, 4 and a trailing empty cell, so 5
                    // / 2 makes 2 rows.
                    int rows = data.Length / dataTable.Columns.Count;

                    for (int i = 0; i < rows; i++)
                    {
                        for (int L = 0; L < dataTable.Columns.Count; L++)
                        {
                            string cell = data[i * dataTable.Columns.Count + L];
                            DATATABLE.SET_VALUE(dataTable, i, L, cell);
                        }
                    }
                    return dataTable;
                }

            }
            catch (Exception EX) { ERROR.ERR(EX); }
            return dataTable;
        }
    }

}
