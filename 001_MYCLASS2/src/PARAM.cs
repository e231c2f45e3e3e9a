using System;
using System.Data;

namespace MY_CLASS2.HDD
{
    /// <summary>
    /// Named parameters with defaults, which LOAD replaces with the values of a CSV file
    /// (NAME;VALUE, semicolon-separated).
    /// </summary>
    public class PARAM_class
    {
        string FILE;
        DataTable TABLE = new DataTable();

        public PARAM_class(string file)
        {
            FILE = file;
            DATATABLE.ADD_COLUMN_TO_TABLE(TABLE, "NAME", typeof(string));
            DATATABLE.ADD_COLUMN_TO_TABLE(TABLE, "TYPE", typeof(PlcTypeCode));
            DATATABLE.ADD_COLUMN_TO_TABLE(TABLE, "VALUE", typeof(object));
        }

        /// <summary>
        /// Adding a name again replaces its type and default.
        /// </summary>
        public void ADD(string NAME, PlcTypeCode TYPE, object VALUE)
        {
            try
            {
                int ROW = DATATABLE.FIND_INDEX(TABLE, "NAME", NAME);
                if (ROW < 0) { ROW = TABLE.Rows.Count; }
                DATATABLE.SET_VALUE(TABLE, ROW, 0, NAME);
                DATATABLE.SET_VALUE(TABLE, ROW, 1, TYPE);
                DATATABLE.SET_VALUE(TABLE, ROW, 2, VALUE);
            }
            catch (Exception EX) { ERROR.ERR(EX); }
        }

        /// <summary>
        /// A missing file keeps every default; a name the file does not hold keeps its own.
        /// </summary>
        public void LOAD()
        {
            try
            {
                DataTable FILE_TABLE = CSV.LOAD(FILE);
                if (FILE_TABLE == null) { return; }
                for (int i = 0; i < TABLE.Rows.Count; i++)
                {
                    int ROW = DATATABLE.FIND_INDEX(FILE_TABLE, "NAME", TABLE.Rows[i]["NAME"]);
                    if (ROW < 0) { continue; }
                    object VALUE = DATATABLE.GET_VALUE(FILE_TABLE, ROW, "VALUE");
                    DATATABLE.SET_VALUE(TABLE, i, 2, CONVERT.TO_TYPE(VALUE, (PlcTypeCode)TABLE.Rows[i]["TYPE"]));
                }
            }
            catch (Exception EX) { ERROR.ERR(EX); }
        }

        /// <summary>
        /// Returns null for a name never added.
        /// </summary>
        public object GET(string NAME)
        {
            int ROW = DATATABLE.FIND_INDEX(TABLE, "NAME", NAME);
            if (ROW < 0) { return null; }
            return DATATABLE.GET_VALUE(TABLE, ROW, "VALUE");
        }
    }
}
