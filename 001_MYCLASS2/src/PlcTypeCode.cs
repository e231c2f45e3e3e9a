namespace MY_CLASS2
{
    /// <summary>
    /// Target types of CONVERT.TO_TYPE. BOOL, STRING, DINT and USINT are the PLC names of Boolean,
    /// String, Int32 and Byte, with the same values.
    /// </summary>
    public enum PlcTypeCode
    {
        Empty, DBNull, Boolean, Char, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64,
        Single, Double, Decimal, String, BIT,
        BOOL = Boolean, STRING = String, DINT = Int32, USINT = Byte
    }
}
