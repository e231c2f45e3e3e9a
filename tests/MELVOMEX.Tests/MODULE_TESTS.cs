using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MY_CLASS2;
using MY_CLASS2.MODBUS;
using MY_PLC_NET2;
using Xunit;

namespace MELVOMEX.Tests
{
    /// <summary>
    /// MODBUS_MODULE_CODE against the controller stand-in, set up as FORM_PLC sets it up.
    /// </summary>
    [Collection("DEVICE")]
    public class MODULE_TESTS
    {
        readonly DEVICE DEVICE;
        public MODULE_TESTS(DEVICE device) { DEVICE = device; }

        static MODBUS_MODULE_CODE START_MODULE()
        {
            MODBUS_MODULE_CODE MODULE = new MODBUS_MODULE_CODE();
            // START replaces this address from MODBUS5_PARAM.CSV, as the first test checks by
            // expecting 127.0.0.1.
            MODULE.IP_Address = "192.168.1.9";
            MODULE.TRY_TO_CONNECT_Interval = 100;
            MODULE.RUN_REQUEST_Interval = 20;
            MODULE.INPUT_REGISTER_COUNT = 100;
            MODULE.DISCRETEI_NPUTS_COUNT = 100;
            // On each event_READ_PLC, reads 55 input registers and 50 discrete inputs from address
            // 0, which covers the preset register 54 and input 37 waited on below.
            MODULE.event_READ_PLC += (s, e) => { MODULE.READ_IR(0, 55); MODULE.READ_DI(0, 50); };
            MODULE.ENABLE = true;
            MODULE.START();
            // Ready means connected, with register 54 reading its preset 60 and input 37 on; the
            // failure text carries the module's messages and errors.
            Assert.True(DEVICE.WAIT(() => MODULE.STATUS == PLC_PARENT_CODE.STATUS_ENUM.CONNECTED
                && MODULE.INPUT_REGISTERS[54] == 60 && MODULE.DISCRETE_INPUTS[37]), MODULE.MESSAGES + MODULE.ALL_ERR_MESSAGES);
            return MODULE;
        }

        [Fact]
        public void MODULE_CONNECTS_FROM_PARAM_FILE_AND_POLLS_THE_DEVICE()
        {
            MODBUS_MODULE_CODE MODULE = START_MODULE();
            Assert.Equal("127.0.0.1", MODULE.IP_Address);
            Assert.Equal(DEVICE.PORT, MODULE.PORT);
            // Registers 2 and 6 hold the presets 5 and 21; the others stay 0.
            Assert.Equal(new ushort[] { 0, 0, 5, 0, 0, 0, 21 }, MODULE.INPUT_REGISTERS[..7]);
            Assert.Equal(7, MODULE.INPUT_REGISTERS[18]);
            // Inputs 0 and 13 are preset on, and input 14 is not.
            Assert.True(MODULE.DISCRETE_INPUTS[0] && MODULE.DISCRETE_INPUTS[13] && !MODULE.DISCRETE_INPUTS[14]);
            Assert.True(MODULE.RESPONSE_TIME > TimeSpan.Zero);

            // DISCONNECT sets the status straight away and closes the master's link.
            MODULE.DISCONNECT();
            Assert.Equal(PLC_PARENT_CODE.STATUS_ENUM.DISCONNECTED, MODULE.STATUS);
            Assert.False(MODULE.Master.CONNECTED);
        }

        [Fact]
        public void WRITES_CHANGE_THE_DEVICE_AND_READ_BACK()
        {
            MODBUS_MODULE_CODE MODULE = START_MODULE();
            // SAVE_REQUEST takes function, address, count and value: register 5 gets 0x1234 and
            // coil 3 is switched on.
            MODULE.SAVE_REQUEST(ModbusFunctionCode.WriteSingleRegister, 5, 1, 0x1234);
            MODULE.SAVE_REQUEST(ModbusFunctionCode.WriteSingleCoil, 3, 1, 1);
            // Pushed directly with DATAS, this writes 7, 8 and 65535 to registers 10 to 12.
            MODULE.WRITE_REQUEST.PUSH(new MODBUS_REQUEST_CLASS { FUNCTION = ModbusFunctionCode.WriteMultipleRegister, ADDRESS = 10, DATAS = new ushort[] { 7, 8, 65535 } });
            // 0x0205 has bits 0, 2 and 9 set, so of coils 20 to 29 only 20, 22 and 29 turn on,
            // lowest bit first.
            MODULE.WRITE_REQUEST.PUSH(new MODBUS_REQUEST_CLASS { FUNCTION = ModbusFunctionCode.WriteMultipleCoil, ADDRESS = 20, COUNT = 10, DATAS = new ushort[] { 0x0205 } });
            MODULE.SAVE_REQUEST(ModbusFunctionCode.WriteMultipleRegister, 30, 1, 4321);
            // 5 is binary 101, so coils 40 and 42 turn on and 41 stays off.
            MODULE.SAVE_REQUEST(ModbusFunctionCode.WriteMultipleCoil, 40, 3, 5);
            // The writes are done once the queue is empty and the port is not busy.
            Assert.True(DEVICE.WAIT(() => MODULE.WRITE_REQUEST.POINTER <= 0 && !MODULE.PORT_BUSY));

            // The reads are queued again on every poll, so a poll that comes before the replies
            // simply tries again; registers 0 to 30 and coils 0 to 42 cover every written address.
            Assert.True(DEVICE.WAIT(() =>
            {
                MODULE.SAVE_REQUEST(ModbusFunctionCode.ReadHoldingRegister, 0, 31, 0);
                MODULE.SAVE_REQUEST(ModbusFunctionCode.ReadCoils, 0, 43, 0);
                return MODULE.HOLD_REGISTERS != null && MODULE.COILS != null && MODULE.HOLD_REGISTERS[5] == 0x1234
                    && MODULE.HOLD_REGISTERS[12] == 65535 && MODULE.HOLD_REGISTERS[30] == 4321 && MODULE.COILS[3] && MODULE.COILS[29] && MODULE.COILS[42];
            }), MODULE.ALL_ERR_MESSAGES);
            Assert.Equal(new ushort[] { 7, 8 }, MODULE.HOLD_REGISTERS[10..12]);
            // Coils 2 and 3, then 19 to 29: only 3, 20, 22 and 29 are on.
            Assert.Equal(new[] { false, true, false, true, false, true, false, false, false, false, false, false, true },
                MODULE.COILS[2..4].Concat(MODULE.COILS[19..30]));
            Assert.True(MODULE.COILS[40] && !MODULE.COILS[41]);
            // None of the writes or reads drew an exception.
            Assert.Equal(0, MODULE.EXCEPTION_ALL_COUNT);
            MODULE.DISCONNECT();
        }

        [Fact]
        public void A_READ_PAST_THE_DEVICE_RANGE_IS_THE_DEVICE_EXCEPTION()
        {
            MODBUS_MODULE_CODE MODULE = START_MODULE();
            // Reading 10 registers from 95 reaches 104; the expected reply is one exception code
            // and no connection fault, with the link still up.
            MODULE.SAVE_REQUEST(ModbusFunctionCode.ReadInputRegister, 95, 10, 0);
            Assert.True(DEVICE.WAIT(() => MODULE.EXCEPTION_CODE_COUNT == 1));
            Assert.Contains("Illegal data adress!", MODULE.ALL_ERR_MESSAGES);
            Assert.Equal(0, MODULE.EXCEPTION_CONNECTION_COUNT);
            Assert.Equal(PLC_PARENT_CODE.STATUS_ENUM.CONNECTED, MODULE.STATUS);
            MODULE.DISCONNECT();
        }

        [Fact]
        public void A_FAULT_MESSAGE_DOES_NOT_STOP_THE_REPLIES_AFTER_IT()
        {
            // A device whose first reply has a byte count that does not fit; every later read of
            // input registers is answered with 9s. It serves one link at a time; a link the
            // module drops ends with a reset.
            TcpListener LISTENER = new TcpListener(IPAddress.Loopback, 0);
            LISTENER.Start();
            Task.Run(() =>
            {
                for (int N = 0; ; )
                {
                    using Socket S = LISTENER.AcceptSocket();
                    byte[] REQUEST = new byte[12];
                    try
                    {
                        // A short or zero-length read ends this link, and the outer loop accepts
                        // the next one.
                        while (S.Receive(REQUEST) == 12)
                        {
                            // The reply is 9 + 2 × count bytes, count being the low byte of the
                            // request's count; for READ_IR(0, 3) that is 15 bytes.
                            byte[] REPLY = new byte[9 + 2 * REQUEST[11]];
                            // Copies transaction, protocol, length, unit and function; the length
                            // field is then set to the bytes after it, 15 - 6 = 9.
                            Array.Copy(REQUEST, REPLY, 8);
                            REPLY[5] = (byte)(REPLY.Length - 6);
                            // The byte count is 2 × count, plus one on the very first reply only,
                            // since N counts across links; for 3 registers that is 7 first, then
                            // 6.
                            REPLY[8] = (byte)(2 * REQUEST[11] + (N++ == 0 ? 1 : 0));
                            // Each register's low byte is 9 and its high byte 0, so each reads as
                            // 9.
                            for (int i = 10; i < REPLY.Length; i += 2) { REPLY[i] = 9; }
                            S.Send(REPLY);
                        }
                    }
                    catch (SocketException) { }
                }
            });
            MODBUS_MODULE_CODE MODULE = new MODBUS_MODULE_CODE();
            MODULE.RUN_REQUEST_Interval = 20;
            MODULE.INPUT_REGISTER_COUNT = 10;
            MODULE.event_READ_PLC += (s, e) => MODULE.READ_IR(0, 3);
            MODULE.START();
            // Waits until PORT holds the param file's value before replacing it with this
            // listener's port.
            Assert.True(DEVICE.WAIT(() => MODULE.PORT == DEVICE.PORT));
            MODULE.PORT = (ushort)((IPEndPoint)LISTENER.LocalEndpoint).Port;
            MODULE.ENABLE = true;
            // The first reply is bad and yields a fault message; register 2 can read 9 only after
            // a later good reply.
            MODULE.TRY_TO_CONNECT();
            Assert.True(DEVICE.WAIT(() => MODULE.INPUT_REGISTERS[2] == 9), MODULE.MESSAGES + MODULE.ALL_ERR_MESSAGES);
            Assert.Contains("FAULT MESSAGE:BAD REPLY", MODULE.ALL_ERR_MESSAGES);
            MODULE.DISCONNECT();
            LISTENER.Stop();
        }

        [Fact]
        public void TEST_PORT_WAITS_THE_TIMEOUT_IN_MILLISECONDS()
        {
            // With the listen queue full the connect is answered only when it is sent again,
            // about a second later.
            Socket LISTENER = new Socket(SocketType.Stream, ProtocolType.Tcp);
            LISTENER.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            // Backlog 0, so one pending connection fills the queue.
            LISTENER.Listen(0);
            int PORT = ((IPEndPoint)LISTENER.LocalEndPoint).Port;
            // This client takes the only queue slot, and the 200 ms sleep lets it land first.
            _ = new TcpClient().ConnectAsync("127.0.0.1", PORT);
            Thread.Sleep(200);
            // After 300 ms both queued connects are accepted: the client's, then the module's
            // resent one.
            Task ACCEPT = Task.Run(() => { Thread.Sleep(300); LISTENER.Accept(); LISTENER.Accept(); });
            MODBUS_MODULE_CODE MODULE = new MODBUS_MODULE_CODE();
            // The 3000 must be taken as milliseconds to outlast the resend about a second later.
            Assert.True(MODULE.Test_PORT("127.0.0.1", PORT, 3000), MODULE.MESSAGES);
            ACCEPT.Wait();
            LISTENER.Close();
            // With the listener closed, the port is not found open within 1000 ms.
            Assert.False(MODULE.Test_PORT("127.0.0.1", PORT, 1000));
        }
    }
}
