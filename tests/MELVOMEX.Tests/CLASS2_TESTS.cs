/*
 * Checks the MY_CLASS2 helpers directly, without the app: parameter loading, type conversion, the
 * FIFO buffer, CSV loading with DataTable lookups, the message and error logs, and the Modbus
 * master's events over a loopback socket. Each test builds its own data in temp files or local
 * objects. The log test sets static hooks and puts them back to null at the end. The master test
 * plays the device side of the socket itself, so the expected request bytes and the replies are
 * written out in full.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MY_CLASS2;
using MY_CLASS2.HDD;
using MY_CLASS2.MODBUS;
using Xunit;

namespace MELVOMEX.Tests
{
    /// <summary>
    /// The MY_CLASS2 rules the module and the pages rest on.
    /// </summary>
    public class CLASS2_TESTS
    {
        [Fact]
        public void PARAM_FILE_VALUES_REPLACE_DEFAULTS_AND_A_MISSING_FILE_KEEPS_THEM()
        {
            string FILE = Path.GetTempFileName();
            // A header row NAME;VALUE, then one name and value per line, ended with CRLF.
            File.WriteAllText(FILE, "NAME;VALUE\r\nPORT;1502\r\nENABLE;true\r\nIP_Address;127.0.0.2\r\n");
            // Runs the same setup once with the file and once with a name that does not exist.
            foreach (string NAME in new[] { FILE, FILE + ".missing" })
            {
                PARAM_class PARAM = new PARAM_class(NAME);
                PARAM.ADD("PORT", PlcTypeCode.DINT, (UInt16)502);
                PARAM.ADD("ENABLE", PlcTypeCode.BOOL, false);
                PARAM.ADD("IP_Address", PlcTypeCode.STRING, "127.0.0.1");
                PARAM.ADD("SlaveID", PlcTypeCode.USINT, 1);
                PARAM.LOAD();
                bool LOADED = NAME == FILE;
                // A loaded PORT comes back as the int 1502 for DINT, while the unloaded default
                // stays the UInt16 502 it was added as; Assert.Equal on object compares the type
                // too.
                Assert.Equal(LOADED ? 1502 : (object)(UInt16)502, PARAM.GET("PORT"));
                Assert.Equal(LOADED, PARAM.GET("ENABLE"));
                Assert.Equal(LOADED ? "127.0.0.2" : "127.0.0.1", PARAM.GET("IP_Address"));
                // SlaveID is not in the file, so it keeps 1 either way; a name never added gives
                // null.
                Assert.Equal(1, PARAM.GET("SlaveID"));
                Assert.Null(PARAM.GET("Parity"));
            }
            File.Delete(FILE);
        }

        [Fact]
        public void CONVERT_EDGES()
        {
            // The PlcTypeCode picks the .NET type of the result: DINT gives int, USINT byte and
            // BIT UInt32. A null input gives "" for STRING and false for BOOL, and Empty gives
            // null.
            Assert.Equal(12, CONVERT.TO_TYPE("12", PlcTypeCode.DINT));
            Assert.Equal((byte)7, CONVERT.TO_TYPE("7", PlcTypeCode.USINT));
            Assert.Equal("", CONVERT.TO_TYPE(null, PlcTypeCode.STRING));
            Assert.Equal(false, CONVERT.TO_TYPE(null, PlcTypeCode.BOOL));
            Assert.Equal((UInt32)3, CONVERT.TO_TYPE("3", PlcTypeCode.BIT));
            Assert.Null(CONVERT.TO_TYPE("x", PlcTypeCode.Empty));
            Assert.Equal((sbyte)-5, CONVERT.TO_TYPE("-5", PlcTypeCode.SByte));
            // A double converts too: 7.0 becomes the sbyte 7.
            Assert.Equal((sbyte)7, CONVERT.TO_TYPE(7.0, PlcTypeCode.SByte));
            Assert.Equal('A', CONVERT.TO_TYPE("A", PlcTypeCode.Char));

            // Out-of-range or unparsable text gives 0: 70000 exceeds UInt16, and "abc" is no
            // Int32.
            Assert.Equal((UInt16)0, "70000".TO_UInt16());
            // "2.5" must read as 2, since 2 + 3 - 2 = 3.
            Assert.Equal((UInt16)3, "2.5".TO_UInt16() + "3".TO_UInt16() - 2);
            // 300 becomes 44, which is 300 - 256, the low byte.
            Assert.Equal((byte)44, ((object)300).TO_BYTE());
            Assert.Equal(0, "abc".TO_Int32());
            // Of these, only "True" and "1" count as true; "2" and null are false.
            Assert.True("True".TO_BOOL() && "1".TO_BOOL() && !"2".TO_BOOL() && !((object)null).TO_BOOL());
            // An array is written with its items separated by single spaces.
            Assert.Equal("1 2", new[] { 1, 2 }.TO_STRING());
            Assert.Equal("", ((object)null).TO_STRING());
        }

        [Fact]
        public void FIFO_KEEPS_ORDER_AND_DROPS_THE_OLDEST_WHEN_FULL()
        {
            // Capacity 4; POINTER counts the items held.
            ARRAY.FIFO_BUFFER FIFO = new ARRAY.FIFO_BUFFER(4);
            foreach (string ITEM in new[] { "a", "b", "c", "d" }) { FIFO.PUSH(ITEM); }
            // Pushing null into the full buffer changes nothing: the count stays 4 and "a" is
            // still the first out.
            FIFO.PUSH(null);
            Assert.Equal(4, FIFO.POINTER);
            Assert.Equal("a", FIFO.POP());
            Assert.Equal("b", FIFO.POP());
            // Three pushes into two free slots drop the oldest item, "c", which leaves d, e, f and
            // g; a POP on the empty buffer returns null.
            foreach (string ITEM in new[] { "e", "f", "g" }) { FIFO.PUSH(ITEM); }
            Assert.Equal(new object[] { "d", "e", "f", "g", null }, Enumerable.Range(0, 5).Select(i => FIFO.POP()));
            // After being emptied, the buffer still hands items back in push order.
            FIFO.PUSH("h");
            FIFO.PUSH("i");
            Assert.Equal("h", FIFO.POP());
            Assert.Equal("i", FIFO.POP());
        }

        [Fact]
        public void CSV_LOAD_CUTS_CELLS_INTO_ROWS_AND_DATATABLE_FINDS_THEM()
        {
            string FILE = Path.GetTempFileName();
            DataTable TABLE = null;
            foreach (string END in new[] { "\n", "\r\n" })
            {
                // The same data with LF and with CRLF line ends; the first line becomes the column
                // names.
                File.WriteAllText(FILE, "A;B;C" + END + "1;2;3" + END + "4;5;6" + END + "7");
                TABLE = CSV.LOAD(FILE);
                // Three data lines give only two rows, because the single-cell last line "7" is
                // not kept.
                Assert.Equal(2, TABLE.Rows.Count);
                // Row index 1 is the second data row, so column A holds "4".
                Assert.Equal("4", DATATABLE.GET_VALUE(TABLE, 1, "A"));
            }
            File.Delete(FILE);
            // Cells hold strings, so a search for the int 5 finds nothing while "5" finds row 1.
            Assert.Equal(1, DATATABLE.FIND_INDEX(TABLE, "B", "5"));
            Assert.Equal(-1, DATATABLE.FIND_INDEX(TABLE, "B", 5));
            Assert.Equal(-1, DATATABLE.FIND_INDEX(TABLE, "B", "9"));
            Assert.Equal("6", DATATABLE.GET_VALUE(TABLE, 1, "C"));
            // An unknown column or a row past the end gives null, and so does loading the deleted
            // file.
            Assert.Null(DATATABLE.GET_VALUE(TABLE, 1, "D"));
            Assert.Null(DATATABLE.GET_VALUE(TABLE, 2, "C"));
            Assert.Null(CSV.LOAD(FILE));
        }

        [Fact]
        public void ERROR_AND_MSG_LOGS_ARE_NEWEST_FIRST_AND_CUT()
        {
            string ENTRY = null, LOG = null;
            // The hooks receive each new entry; ERROR's hook gets it as an object, cast here to
            // string.
            ERROR.ERROR_FUNCTION_AT_YOUR_PROJECT = E => ENTRY = (string)E;
            MSG.MESSAGE_FUNCTION_AT_YOUR_PROJECT = M => LOG = M;
            ERROR.ERR(new Exception("first"));
            ERROR.ERR(new object[] { "A", 1 });
            // Each array item is followed by " , ", and the entry then goes on with "| FUN=".
            Assert.StartsWith("A , 1 , | FUN=", ENTRY);
            // The newer entry comes first in the whole log.
            Assert.True(ERROR.ERRORS.IndexOf("A , 1") < ERROR.ERRORS.IndexOf("first"));
            MSG.MSg("one");
            MSG.MSg("two");
            // The hook gets the whole log, newest first, not just the new message.
            Assert.Equal(MSG.MESSAGE, LOG);
            Assert.True(LOG.IndexOf("two") < LOG.IndexOf("one"));
            // 100 entries of 10 characters each make 1000 characters before any separator, so the
            // bounds below hold only if the logs are kept to a limited length.
            for (int i = 0; i < 100; i++) { MSG.MSg("0123456789"); ERROR.ERR("0123456789"); }
            Assert.True(MSG.MESSAGE.Length < 1100 && ERROR.ERRORS.Length < 1200);
            // The hooks are static, so they are cleared to stop later logging from writing into
            // this test's locals.
            ERROR.ERROR_FUNCTION_AT_YOUR_PROJECT = null;
            MSG.MESSAGE_FUNCTION_AT_YOUR_PROJECT = null;
        }

        [Fact]
        public void MASTER_RAISES_EXCEPTIONS_FAULTS_AND_A_CLOSED_LINK()
        {
            ModbusMasterClass MASTER = new ModbusMasterClass();
            byte CODE = 0, FUNCTION = 0;
            string FAULT = null;
            MASTER.OnException += (ID, UNIT, F, E) => { FUNCTION = F; CODE = E; };
            MASTER.ON_FAULT_MESSAGE += M => FAULT = M;
            // With no connection, a read reports exception code 253 through OnException.
            MASTER.ReadCoils(1, 1, 0, 8);
            Assert.Equal(253, CODE);

            // Port 0 lets the system choose a free port; the listener stops once its single socket
            // is accepted.
            TcpListener LISTENER = new TcpListener(IPAddress.Loopback, 0);
            LISTENER.Start();
            MASTER.Connect("127.0.0.1", (ushort)((IPEndPoint)LISTENER.LocalEndpoint).Port, true);
            Socket DEVICE_SIDE = LISTENER.AcceptSocket();
            LISTENER.Stop();
            Assert.True(MASTER.CONNECTED);
            // Expected frame: transaction 7 as 0,7; protocol 0; length 6; unit 1; function 4;
            // start 0x0102 as 1,2; count 3 as 0,3. Every field is big-endian.
            MASTER.ReadInputRegister(7, 1, 0x0102, 3);
            byte[] REQUEST = new byte[12];
            DEVICE_SIDE.Receive(REQUEST);
            Assert.Equal(new byte[] { 0, 7, 0, 0, 0, 6, 1, 4, 1, 2, 0, 3 }, REQUEST);
            // Function 0x84 is 4 with the high bit set and carries exception code 2, so
            // OnException gets function 4 and code 2.
            DEVICE_SIDE.Send(new byte[] { 0, 7, 0, 0, 0, 3, 1, 0x84, 2 });
            Assert.True(DEVICE.WAIT(() => CODE == 2) && FUNCTION == 4);
            // Length 4 leaves room for only one data byte while the byte count says 5, so the
            // master reports a fault message.
            DEVICE_SIDE.Send(new byte[] { 0, 7, 0, 0, 0, 4, 1, 4, 5, 0 });
            Assert.True(DEVICE.WAIT(() => FAULT != null));
            DEVICE_SIDE.Close();
            // Closing the device side must clear CONNECTED, and CODE is still 2 afterwards.
            Assert.True(DEVICE.WAIT(() => !MASTER.CONNECTED));
            Assert.Equal(2, CODE);
        }
    }
}
