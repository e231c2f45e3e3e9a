/*
 * Helpers that add columns and rows to a DataTable and read or write cells by index or column
 * name. SET_VALUE grows the table with ADD_ROW_TO_TABLE, so a write past the last row succeeds,
 * which lets CSV.LOAD fill rows in order. GET_VALUE and FIND_INDEX return null or -1 instead of
 * throwing. ADD_COLUMN_TO_TABLE, SET_VALUE and GET_VALUE log failures to ERROR.ERR, while
 * FIND_INDEX and ADD_ROW_TO_TABLE swallow them.
 */
using System;
using System.Data;


namespace MY_CLASS2
{
    public static class DATATABLE
    {
        #region "ADD COLUMN"
        /// <summary>
        /// The caption is the column name, and none of the flags are set.
        /// </summary>
        public static void ADD_COLUMN_TO_TABLE(DataTable DT, string ColumnName, Type DATATYPE)
        { ADD_COLUMN_TO_TABLE(DT, ColumnName, ColumnName, DATATYPE, false, false, false); }
        public static void ADD_COLUMN_TO_TABLE(DataTable DT, string ColumnName, string Caption,
            Type DATATYPE, bool AutoIncrement, bool ReadOnly, bool Unique)
        {
            try
            {
                if (DT == null) { return; }
                if (ColumnName == null) { return; }
                if (Caption == null) { return; }
                // An existing column of the same name leaves the table unchanged, so a second call
                // with a different type does not alter it.
                if (DT.Columns.Contains(ColumnName)) { return; }

                DataColumn COL = new DataColumn();

                COL.ColumnName = ColumnName;
                COL.Caption = Caption;
                COL.DataType = DATATYPE;
                COL.AutoIncrement = AutoIncrement;
                COL.ReadOnly = ReadOnly;
                COL.Unique = Unique;

                DT.Columns.Add(COL);
            }
            catch (Exception EX) { ERROR.ERR(EX.ToString()); }
        }
        #endregion
        #region "GET COLUMN NAMES OF A TABLE"
        public static string[] GET_COLUMN_NAMES(DataTable table)
        {
            // Null or column-less tables give null, not an empty array, so callers check for both.
            if (table == null) { return null; }
            if (table.Columns.Count < 1) { return null; }
            string[] _COLUMNAMES = new string[table.Columns.Count];

            for (int i = 0; i < table.Columns.Count; i++)
            {
                _COLUMNAMES[i] = table.Columns[i].ColumnName;
            }
            return _COLUMNAMES;
        }
        #endregion
        #region "GET INDEX ON VALUE"
        public static int FIND_INDEX(DataTable table,string SEARCH_COL_NAME,object SEARCH_VALUE)
        {
            if (table == null) { return -1; }
            if (SEARCH_COL_NAME == null) { return -1; }
            if (SEARCH_VALUE == null) { return -1; }
            if (SEARCH_COL_NAME.Length < 1) { return -1; }

            try
            {
                if (table.Rows.Count <1) { return -1; }
                // Only the first row's value type is checked, so an Int32 column searched with 5L
                // (Int64) gives -1 without scanning. A missing column name throws and gives -1
                // through the catch.
                object SAMPLE= table.Rows[0][SEARCH_COL_NAME];
                if (SAMPLE.GetType() != SEARCH_VALUE.GetType()) { return -1; }

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    object _ROW_VALUE= table.Rows[i][SEARCH_COL_NAME];
                    if(_ROW_VALUE==null) { return -1; }
                    // object == compares references, so boxed equal numbers are matched by the
                    // ToString comparison below; the first matching row wins.
                    if (_ROW_VALUE == SEARCH_VALUE) 
                    {
                        return i;
                    }
                    else if (_ROW_VALUE.ToString() == SEARCH_VALUE.ToString())
                    {
                        return i;
                    }

                }
                return -1;
            }
            catch
            {
                return -1;
            }
        }

        #endregion
        #region "ADD ROW IN TABLE"

        public static void ADD_ROW_TO_TABLE(DataTable T, int SIZE)
        {
            try
            {
                if (T == null) { return; }

                // Zero or negative SIZE adds nothing.
                for (int i = 0; i < SIZE; i++)
                {
                    DataRow newRow = T.NewRow();
                    T.Rows.Add(newRow);
                }
            }
            catch { }
        }
        #endregion

        public static void SET_VALUE(System.Data.DataTable DT, int ROW, int COL, object VALUE)
        {
            try
            {
                if (DT == null) { return; }

                // A column past the end is ignored without logging; negative indexes throw and are
                // logged.
                if (COL >= DT.Columns.Count) { return; }

                // Missing rows are added first: with 2 rows, writing ROW 5 adds 1 + 5 - 2 = 4
                // rows, so indexes 0 to 5 exist.
                if (ROW >= DT.Rows.Count)
                {
                    int ROWS_TO_ADD = 1 + ROW - DT.Rows.Count;
                    ADD_ROW_TO_TABLE(DT, ROWS_TO_ADD);
                }

                // The DataTable converts the value to the column's type; a value it cannot convert
                // is logged and not stored.
                DT.Rows[ROW][COL] = VALUE;
            }
            catch (Exception EX) { ERROR.ERR(EX); }
        }

        public static object GET_VALUE(System.Data.DataTable DT, int ROW, string COL_NAME)
        {
            try
            {
                if (DT == null) { return null; }
                if (ROW >= DT.Rows.Count) { return null; }
                if (COL_NAME == null) { return null; }
                if (COL_NAME == "") { return null; }
                string[] COLS = DATATABLE.GET_COLUMN_NAMES(DT);
                if (COLS == null) { return null; }
                if (COLS.Length == 0) { return null; }

                int ToBeSearched = -1;
                // The name must match a column name exactly, including case, before the row is
                // read.
                for (int i = 0; i < COLS.Length; i++)
                {
                    if (COLS[i] == null) { continue; }
                    if (COLS[i].ToString() == COL_NAME.ToString())
                    { ToBeSearched = i; break; }
                }
                if (ToBeSearched == -1) { return null; }

                return DT.Rows[ROW][COL_NAME];
            }
            catch (Exception EX) { ERROR.ERR(EX.ToString()); return null; }
        }




    }
}
