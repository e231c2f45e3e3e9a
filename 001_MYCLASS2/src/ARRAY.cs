/*
 * Converts values to byte and bit arrays, and keeps a small fixed-size queue of objects.
 * TO_BYTE(object) turns a scalar into its BitConverter bytes in the machine's byte order.
 * CONVERT.TO_BYTE_ARRAY hands every conversion to it. TO_BOOL spreads bytes into bits, and
 * TO_BYTE(UInt16[]) packs words into bytes. On null or empty input these conversions give a
 * one-element array, not null. FIFO_BUFFER is a separate queue whose items shift down one slot on
 * each pop or overflowing push, and it reports failures through ERROR.ERR.
 */
using System;

namespace MY_CLASS2
{
    public static class ARRAY
    {

        /// <summary>
        /// Null counts as not an array; otherwise the runtime type decides, so a boxed array of any
        /// element type gives true.
        /// </summary>
        public static bool IS_ARRAY(object ARRAY)
        {
            if (ARRAY == null) { return false; }
            Type type = ARRAY.GetType();
            bool IS_ARRAY = type.IsArray;
            return IS_ARRAY;
        }

        #region "BOOL ARRAY"
        /// <summary>
        /// Bits are spread least significant first: bit j of byte i lands at index i*8+j, so {0x05}
        /// gives true, false, true and then five false values. Null or empty input gives a single
        /// false element, not an empty array.
        /// </summary>
        public static bool[] TO_BOOL(byte[] byteArray)
        {
            if (byteArray == null) { bool[] EMPTY = new bool[1]; return EMPTY; }
            if (byteArray.Length < 1) { bool[] EMPTY = new bool[1]; return EMPTY; }
            bool[] boolArray = new bool[byteArray.Length * 8];

            for (int i = 0; i < byteArray.Length; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    boolArray[i * 8 + j] = (byteArray[i] & (1 << j)) != 0;
                }
            }
            return boolArray;
        }
        #endregion

        #region "BYTE ARRAY"
        /// <summary>
        /// Returns the value's BitConverter bytes in the machine's byte order, with the width set
        /// by the branch taken. A bool gives 1 byte, byte and sbyte are widened to short and give
        /// 2, char gives 2, float 4 and double 8. Null, unlisted types and any exception give the
        /// single byte 0.
        /// </summary>
        public static byte[] TO_BYTE(object value)
        {
            byte[] ZERO = new byte[1];
            ZERO[0] = 0;
            try
            {
                if (value == null) { return ZERO; }
                byte[] Data;
                Type type = value.GetType();
                if (type == typeof(bool))
                {
                    bool val = (bool)value;
                    Data = new byte[1];
                    if (val) { Data[0] = 1; }
                    else { Data[0] = 0; }
                    return Data;
                }
                else if (type == typeof(byte))
                {
                    Data = BitConverter.GetBytes((short)((byte)value));
                    return Data;
                }
                else if (type == typeof(sbyte)) { Data = BitConverter.GetBytes((short)((sbyte)value)); }
                else if (type == typeof(char)) { Data = BitConverter.GetBytes((char)value); }
                else if (type == typeof(UInt16)) { Data = BitConverter.GetBytes((UInt16)value); }
                else if (type == typeof(Int16)) { Data = BitConverter.GetBytes((Int16)value); }
                else if (type == typeof(UInt32)) { Data = BitConverter.GetBytes((UInt32)value); }
                else if (type == typeof(Int32)) { Data = BitConverter.GetBytes((Int32)value); }
                else if (type == typeof(UInt64)) { Data = BitConverter.GetBytes((UInt64)value); }
                else if (type == typeof(Int64)) { Data = BitConverter.GetBytes((Int64)value); }

                else if (type == typeof(float)) { Data = BitConverter.GetBytes((float)value); }
                else if (type == typeof(double)) { Data = BitConverter.GetBytes((double)value); }
                else if (type == typeof(String))
                {
                    // Only these three spellings of true and false are recognised. Any other text
                    // is read as a number by CONVERT.TO_Double, which yields 0 when parsing fails,
                    // and is stored as 8 double bytes.
                    if (value.ToString() == "TRUE" || value.ToString() == "True" || value.ToString() == "true") { Data = new byte[] { 1 }; }
                    else if (value.ToString() == "FALSE" || value.ToString() == "False" || value.ToString() == "false") { Data = ZERO; }
                    else { Data = BitConverter.GetBytes((double)(CONVERT.TO_Double(value))); }
                }
                else { Data = ZERO; }
                return Data;
            }
            catch { return ZERO; }
        }
        /// <summary>
        /// Writes each value's two bytes side by side, so {0x1234} gives {0x34, 0x12} on a
        /// little-endian machine. Null or empty input gives the single byte 0.
        /// </summary>
        public static byte[] TO_BYTE(UInt16[] ushortArray)
        {
            if (ushortArray == null) { byte[] EMPTY = new byte[1]; return EMPTY; }
            if (ushortArray.Length < 1) { byte[] EMPTY = new byte[1]; return EMPTY; }
            byte[] byteArray = new byte[ushortArray.Length * 2];

            try
            {
                for (int i = 0; i < ushortArray.Length; i++)
                {
                    byte[] bytes = BitConverter.GetBytes(ushortArray[i]);
                    byteArray[i * 2] = bytes[0];
                    byteArray[i * 2 + 1] = bytes[1];
                }
                return byteArray;
            }
            catch { return byteArray; }
        }
        #endregion "BYTE ARRAY END"

        #region "FIFO BUFFER ARRAY"
        /// <summary>
        /// Shift-based queue of objects. POINTER is public and is the next write slot, so it counts
        /// the items; a pop on an empty buffer makes it -1, and a push at -1 writes slot 0.
        /// </summary>
        public class FIFO_BUFFER
        {
            /// <summary>
            /// Fixed storage in which slot 0 holds the oldest item, the one POP returns.
            /// </summary>
            object[] buffer;
            public int POINTER;
            /// <summary>
            /// Index of the last slot; POINTER above it means the buffer is full.
            /// </summary>
            int buffer_end;
            public FIFO_BUFFER(int capacity)
            {
                // Capacity is clamped to 1..1000, so 0 or a negative value gives one slot and 5000
                // gives 1000.
                if (capacity <= 0) { capacity = 1; }
                if (capacity > 1000) { capacity = 1000; }
                buffer = new object[capacity];
                if (!(buffer == null)) { buffer_end = buffer.Length - 1; }
            }
            public void PUSH(object item)
            {
                try
                {
                    // Null items are dropped without a message, so null is never queued.
                    if (item == null) { return; }
                    if (buffer == null) { return; }
                    if (POINTER < 0)
                    {
                        POINTER = 1;
                        buffer[0] = item;
                        return;
                    }
                    else if (POINTER <= buffer_end)
                    {
                        buffer[POINTER] = item;
                        POINTER++;
                        return;
                    }
                    else if (POINTER > buffer_end)
                    {
                        // When full, shifting down discards the oldest item and the new one goes
                        // in the last slot. With capacity 3 holding A, B, C, pushing D leaves B,
                        // C, D and POINTER stays 3.
                        MOVE_UP_ITEMS();
                        POINTER = buffer_end + 1;
                        buffer[buffer_end] = item;
                        return;
                    }
                }
                catch (Exception EX) { ERROR.ERR(EX); }
            }

            public object POP()
            {
                try
                {
                    if (buffer == null) { return null; }
                    // The front item is read before shifting, because MOVE_UP_ITEMS overwrites
                    // slot 0.
                    object returnVal = buffer[0];
                    if (POINTER > 0)
                    {
                        POINTER--;
                        MOVE_UP_ITEMS();
                        return returnVal;
                    }
                    else if (POINTER == 0)
                    {
                        // At zero, slot 0 is returned without a shift and POINTER drops to -1,
                        // which PUSH then treats like an empty buffer.
                        POINTER--;
                        return returnVal;
                    }
                    else if (POINTER < 0)
                    {
                        POINTER = -1;
                        return null;
                    }
                    return null;
                }
                catch (Exception EX) { ERROR.ERR(EX); return null; }
            }
            /// <summary>
            /// Moves every slot down by one and empties the last slot.
            /// </summary>
            void MOVE_UP_ITEMS()
            {
                try
                {
                    if (buffer == null) { return; }
                    if (buffer.Length < 1) { return; }
                    for (int i = 1; i < buffer.Length; i++)
                    {
                        buffer[i - 1] = buffer[i];
                    }
                    buffer[buffer.Length - 1] = null;
                }
                catch (Exception EX) { ERROR.ERR(EX.Message); }
            }
        }
        #endregion
    }
}
