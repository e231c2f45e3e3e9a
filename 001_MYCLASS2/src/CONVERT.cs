/*
 * Converts loosely typed values into fixed numeric, text and character types, mostly by parsing
 * the value's ToString text with the current culture. TO_TYPE picks a converter by PlcTypeCode.
 * The byte-sized converters go through TO_Int64 and ARRAY.TO_BYTE and keep the first byte, while
 * the 16- and 32-bit ones round a parsed double. Null and bool input take their own path in each
 * converter, and text that does not parse gives 0 instead of an error.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Sockets;

namespace MY_CLASS2
{
    public static class CONVERT
    {
        /// <summary>
        /// Null data gives the type's zero for value types and "" for String. Empty and DBNull give
        /// null, unlisted codes return the data unchanged, and an exception gives null. BIT shares
        /// the UInt32 conversion.
        /// </summary>
        public static object TO_TYPE(object DATA, PlcTypeCode OUTPUT_TYPE)
        {
            try
            {
                switch (OUTPUT_TYPE)
                {
                    case PlcTypeCode.Boolean: bool _BOOL = false; if (DATA != null) { _BOOL = TO_BOOL(DATA); } return _BOOL; 
                    case PlcTypeCode.Byte: byte _Byte = 0; if (DATA != null) { _Byte = TO_BYTE(DATA); } return _Byte; 
                    case PlcTypeCode.Int16: Int16 _Int16 = 0; if (DATA != null) { _Int16 = TO_Int16(DATA); } return _Int16; 
                    case PlcTypeCode.UInt16: UInt16 _UInt16 = 0; if (DATA != null) { _UInt16 = TO_UInt16(DATA); } return _UInt16; 
                    case PlcTypeCode.Int32: Int32 _Int32 = 0; if (DATA != null) { _Int32 = TO_Int32(DATA); } return _Int32; 
                    case PlcTypeCode.UInt32: case PlcTypeCode.BIT: UInt32 _UInt32 = 0; if (DATA != null) { _UInt32 = TO_UInt32(DATA); } return _UInt32; 
                    case PlcTypeCode.Int64: Int64 _Int64 = 0; if (DATA != null) { _Int64 = TO_Int64(DATA); } return _Int64; 
                    case PlcTypeCode.UInt64: UInt64 _UInt64 = 0; if (DATA != null) { _UInt64 = TO_UInt64(DATA); } return _UInt64; 
                    case PlcTypeCode.Single: float _float = 0; if (DATA != null) { _float = TO_float(DATA); } return _float; 
                    case PlcTypeCode.Double: double _Double = 0; if (DATA != null) { _Double = TO_Double(DATA); } return _Double;
                    case PlcTypeCode.Char: char _Char = '\0'; if (DATA != null) { _Char = TO_CHAR(DATA); } return _Char; 
                    case PlcTypeCode.SByte: sbyte _SByte = 0; if (DATA != null) { _SByte = TO_SBYTE(DATA); } return _SByte; 
                    case PlcTypeCode.String: return TO_STRING(DATA); 
                    case PlcTypeCode.Decimal: decimal _Decimal = 0; if (DATA != null) 
                        { _Decimal = TO_Decimal(DATA); } return _Decimal;
                    case PlcTypeCode.Empty: case PlcTypeCode.DBNull: return null; 
                                    default: return DATA;
                }
            }
            catch { return null; }
        }
        /// <summary>
        /// bool.TryParse accepts "true" in any case; anything else falls to TO_BYTE. So "1" and 1
        /// give true, and so does 257, because only its low byte, 1, is compared.
        /// </summary>
        public static bool TO_BOOL(this object value)
        {
            if (value == null) { return false; }
            bool returnVal = false;
            bool.TryParse(value.ToString(), out returnVal);
            if (returnVal) { return returnVal; }
            if (TO_BYTE(value) == 1) { return true; }
            return false;
        }
        /// <summary>
        /// Takes only the first byte of the value's byte form, so 0x141 gives 0x41 on a
        /// little-endian machine. A one-letter text gives that letter.
        /// </summary>
        public static char TO_CHAR(object value)
        {
            if (value == null) { return '\0'; }
            if (value.GetType() == typeof(bool))
            {
                if ((bool)value) { return (char)1; }
                return '\0';
            }
            if (value.GetType() == typeof(string) && value.ToString().Length == 1) { return value.ToString()[0]; }
            byte[] _B = TO_BYTE_ARRAY(value);
            return (char)_B[0];
        }
        public static sbyte TO_SBYTE(object value)
        {
            if (value == null) { return (sbyte)0; }
            if (value.GetType() == typeof(bool))
            {
                if ((bool)value) { return (sbyte)1; }
                return (sbyte)0;
            }
            // Same path as TO_BYTE, with the low byte reinterpreted as signed.
            byte[] _B = TO_BYTE_ARRAY(TO_Int64(value));
            return (sbyte)_B[0];
        }
        /// <summary>
        /// Goes through TO_Int64 and keeps the first of its eight bytes, so 300 (0x12C) gives 0x2C
        /// on a little-endian machine. Text with a decimal point, such as "2.5", fails that parse
        /// and gives 0.
        /// </summary>
        public static byte TO_BYTE(this object value)
        {
            if (value == null) { return 0; }
            if (value.GetType() == typeof(bool))
            {
                if ((bool)value) { return 1; }
                return 0;
            }
            byte[] _B = TO_BYTE_ARRAY(TO_Int64(value));
            return (byte)_B[0];
        }
        public static Int16 TO_Int16(object value)
        {
            if (value == null) { return (Int16)0; }
            if (value.GetType() == typeof(bool))
            {
                if ((bool)value) { return (Int16)1; }
                return (Int16)0;
            }
            // Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. The rounded text
            // is then parsed, and a value outside Int16, such as 40000, fails the parse and gives
            // 0.
            double returnVal = Math.Round(TO_Double(value));
            Int16 result = 0;
            Int16.TryParse(returnVal.ToString(), out result);
            return result;
        }
        public static UInt16 TO_UInt16(this object value)
        {
            if (value == null) { return (UInt16)0; }
            if (value.GetType() == typeof(bool))
            {
                if ((bool)value) { return (UInt16)1; }
                return (UInt16)0;
            }
            // Same rounding as TO_Int16; negative values and values above 65535 give 0.
            double returnVal = Math.Round(TO_Double(value));
            UInt16 result = 0;
            UInt16.TryParse(returnVal.ToString(), out result);
            return result;
        }
        public static Int32 TO_Int32(this object value)
        {
            if (value == null) { return 0; }
            if (value.GetType() == typeof(bool))
            {
                if ((bool)value) { return 1; }
                return 0;
            }
            // Same round-then-parse path; values beyond the Int32 range give 0.
            double returnVal = Math.Round(TO_Double(value));
            Int32 result = 0;
            Int32.TryParse(returnVal.ToString(), out result);
            return result;
        }
        public static UInt32 TO_UInt32(object value)
        {
            if (value == null) { return 0; }
            if (value.GetType() == typeof(bool))
            {
                if ((bool)value) { return 1; }
                return 0;
            }
            // Same round-then-parse path; negative values give 0.
            double returnVal = Math.Round(TO_Double(value));
            UInt32 result = 0;
            UInt32.TryParse(returnVal.ToString(), out result);
            return result;
        }
        public static Int64 TO_Int64(object value)
        {
            if (value == null) { return 0; }
            if (value.GetType() == typeof(bool))
            {
                if ((bool)value) { return 1; }
                return 0;
            }
            // Parses the text directly without rounding, so "2.5" or 2.5 gives 0 rather than 2 or
            // 3.
            Int64 result = 0;
            Int64.TryParse(value.ToString(), out result);
            return result;
        }
        public static UInt64 TO_UInt64(object value)
        {
            if (value == null) { return 0; }
            if (value.GetType() == typeof(bool))
            {
                if ((bool)value) { return 1; }
                return 0;
            }
            // Same as TO_Int64; negative numbers fail the parse and give 0.
            UInt64 result = 0;
            UInt64.TryParse(value.ToString(), out result);
            return result;
        }
        public static float TO_float(object value)
        {
            if (value == null) { return 0; }
            if (value.GetType() == typeof(bool))
            {
                if ((bool)value) { return 1; }
                return 0;
            }
            float result = 0;
            // Parsed with the current culture; text that does not parse gives 0.
            float.TryParse(value.ToString(), out result);
            return result;
        }
        public static double TO_Double(object value)
        {
            if (value == null) { return 0; }
            if (value.GetType() == typeof(bool))
            {
                if ((bool)value) { return 1; }
                return 0;
            }
            double returnVal = 0;
            // TO_Int16 through TO_UInt32 round this value, so a culture whose decimal separator
            // differs from the text's changes what they all return.
            double.TryParse(value.ToString(), out returnVal);
            return returnVal;
        }
        public static Decimal TO_Decimal(object value)
        {
            if (value == null) { return 0; }
            if (value.GetType() == typeof(bool))
            {
                if ((bool)value) { return 1; }
                return 0;
            }
            Decimal returnVal = 0;
            // Decimal parsing keeps exact decimal digits; a failed parse gives 0.
            Decimal.TryParse(value.ToString(), out returnVal);
            return returnVal;
        }




        public static string TO_STRING(this object value)
        {
            try
            {
                if (value == null) { return ""; }
                // Arrays are joined by spaces, so new int[] {1, 2, 3} gives "1 2 3". Null and any
                // exception give an empty string.
                if (value.GetType().IsArray) { return string.Join(" ", ((Array)value).Cast<object>()); }
                return value.ToString();
            }
            catch { return ""; }
        }
        /// <summary>
        /// Hands off to ARRAY.TO_BYTE(object), whose widths and byte order decide what TO_CHAR,
        /// TO_SBYTE and TO_BYTE read.
        /// </summary>
        public static byte[] TO_BYTE_ARRAY(object value) { return ARRAY.TO_BYTE(value); }


    }
}
