using System;
using System.Net.Sockets;
using System.Threading;

namespace MY_CLASS2.MODBUS
{
    /// <summary>
    /// One queued Modbus request: function, start address, count, and the value (DATA) or values
    /// (DATAS) to write.
    /// </summary>
    public class MODBUS_REQUEST_CLASS
    {
        public ModbusFunctionCode FUNCTION;
        public ushort ADDRESS;
        public ushort COUNT;
        public ushort DATA;
        public ushort[] DATAS;
        public int REQUEST_NUMBER;
    }

    /// <summary>
    /// Modbus TCP client over one socket. Requests go out at once; replies are read in the
    /// background and raised as OnResponseData, OnException or ON_FAULT_MESSAGE as they come.
    /// </summary>
    public class ModbusMasterClass
    {
        public delegate void ResponseData(ushort id, byte unit, byte function, byte[] data);
        public delegate void ExceptionData(ushort id, byte unit, byte function, byte exception);
        public delegate void EROR_Message_DELEGATE(string MESSAGE);
        public event ResponseData OnResponseData;
        public event ExceptionData OnException;
        public event EROR_Message_DELEGATE ON_FAULT_MESSAGE;

        // Exception codes of this side: a request sent while not connected, and a send or
        // receive that fails.
        const byte EXCEPTION_NOT_CONNECTED = 253;
        const byte EXCEPTION_CONNECTION_LOST = 254;

        Socket SOCKET;
        readonly object SEND_LOCK = new object();

        public bool CONNECTED { get { Socket S = SOCKET; return S != null && S.Connected; } }

        /// <summary>
        /// BACKGROUND makes the reply reader a background thread, so it never keeps the program
        /// alive.
        /// </summary>
        public void Connect(string IP, ushort PORT, bool BACKGROUND)
        {
            try
            {
                Disconnect();
                Socket S = new Socket(SocketType.Stream, ProtocolType.Tcp);
                S.NoDelay = true;
                S.Connect(IP, PORT);
                // Of two connects that overlap, the later one keeps its link and closes the other.
                Interlocked.Exchange(ref SOCKET, S)?.Close();
                new Thread(() => RECEIVE(S)) { IsBackground = BACKGROUND }.Start();
            }
            catch (Exception EX) { ERROR.ERR(EX); }
        }

        public void Disconnect()
        {
            try
            {
                Socket S = SOCKET;
                SOCKET = null;
                if (S != null) { S.Close(); }
            }
            catch (Exception EX) { ERROR.ERR(EX); }
        }

        public void ReadCoils(ushort id, byte unit, ushort address, ushort count)
        { SEND(id, unit, ModbusFunctionCode.ReadCoils, address, WORD(count)); }
        public void ReadDiscreteInputs(ushort id, byte unit, ushort address, ushort count)
        { SEND(id, unit, ModbusFunctionCode.ReadDiscreteInputs, address, WORD(count)); }
        public void ReadHoldingRegister(ushort id, byte unit, ushort address, ushort count)
        { SEND(id, unit, ModbusFunctionCode.ReadHoldingRegister, address, WORD(count)); }
        public void ReadInputRegister(ushort id, byte unit, ushort address, ushort count)
        { SEND(id, unit, ModbusFunctionCode.ReadInputRegister, address, WORD(count)); }

        /// <summary>
        /// A set coil is sent as 0xFF00, a clear one as 0x0000.
        /// </summary>
        public void WriteSingleCoils(ushort id, byte unit, ushort address, bool value)
        { SEND(id, unit, ModbusFunctionCode.WriteSingleCoil, address, new byte[] { (byte)(value ? 0xFF : 0), 0 }); }

        /// <summary>
        /// value holds the register's two bytes, high byte first.
        /// </summary>
        public void WriteSingleRegister(ushort id, byte unit, ushort address, byte[] value)
        { SEND(id, unit, ModbusFunctionCode.WriteSingleRegister, address, value); }

        /// <summary>
        /// values holds the coils packed 8 a byte, lowest address in the lowest bit.
        /// </summary>
        public void WriteMultipleCoils(ushort id, byte unit, ushort address, ushort count, byte[] values)
        { SEND(id, unit, ModbusFunctionCode.WriteMultipleCoil, address, WRITE_DATA(count, values)); }

        /// <summary>
        /// values holds two bytes a register, high byte first.
        /// </summary>
        public void WriteMultipleRegister(ushort id, byte unit, ushort address, byte[] values)
        { SEND(id, unit, ModbusFunctionCode.WriteMultipleRegister, address, WRITE_DATA((ushort)(values.Length / 2), values)); }

        static byte[] WORD(ushort value) { return new byte[] { (byte)(value >> 8), (byte)value }; }

        // Count, byte count, then the values.
        static byte[] WRITE_DATA(ushort count, byte[] values)
        {
            byte[] DATA = new byte[3 + values.Length];
            WORD(count).CopyTo(DATA, 0);
            DATA[2] = (byte)values.Length;
            values.CopyTo(DATA, 3);
            return DATA;
        }

        /// <summary>
        /// Frame: transaction id, protocol 0, length of what follows, unit, function, address,
        /// then DATA.
        /// </summary>
        void SEND(ushort id, byte unit, ModbusFunctionCode function, ushort address, byte[] DATA)
        {
            Socket S = SOCKET;
            if (S == null || !S.Connected) { OnException?.Invoke(id, unit, (byte)function, EXCEPTION_NOT_CONNECTED); return; }
            byte[] FRAME = new byte[10 + DATA.Length];
            WORD(id).CopyTo(FRAME, 0);
            WORD((ushort)(4 + DATA.Length)).CopyTo(FRAME, 4);
            FRAME[6] = unit;
            FRAME[7] = (byte)function;
            WORD(address).CopyTo(FRAME, 8);
            DATA.CopyTo(FRAME, 10);
            try
            {
                lock (SEND_LOCK) { S.Send(FRAME); }
            }
            catch (Exception)
            {
                LOST(S);
                OnException?.Invoke(id, unit, (byte)function, EXCEPTION_CONNECTION_LOST);
            }
        }

        /// <summary>
        /// Reads replies until the link closes. A link closed by the device only ends the
        /// connection; a failed receive on a link still in use raises connection lost.
        /// </summary>
        void RECEIVE(Socket S)
        {
            byte[] HEADER = new byte[7];
            try
            {
                while (READ(S, HEADER, 7))
                {
                    ushort ID = (ushort)(HEADER[0] << 8 | HEADER[1]);
                    int LENGTH = HEADER[4] << 8 | HEADER[5];
                    if (HEADER[2] != 0 || HEADER[3] != 0 || LENGTH < 2 || LENGTH > 254)
                    {
                        ON_FAULT_MESSAGE?.Invoke("BAD HEADER: " + BitConverter.ToString(HEADER));
                        LOST(S);
                        return;
                    }
                    byte[] PDU = new byte[LENGTH - 1];
                    if (!READ(S, PDU, PDU.Length)) { break; }
                    ANSWER(ID, HEADER[6], PDU);
                }
                LOST(S);
            }
            catch (Exception)
            {
                if (S != SOCKET) { return; }
                LOST(S);
                OnException?.Invoke(0, 0, 0, EXCEPTION_CONNECTION_LOST);
            }
        }

        /// <summary>
        /// For a read, the data after the byte count; for a write, the two bytes the device
        /// echoes after the address.
        /// </summary>
        void ANSWER(ushort ID, byte UNIT, byte[] PDU)
        {
            byte FUNCTION = PDU[0];
            if ((FUNCTION & 0x80) != 0)
            {
                if (PDU.Length != 2) { ON_FAULT_MESSAGE?.Invoke("BAD EXCEPTION REPLY: " + BitConverter.ToString(PDU)); return; }
                OnException?.Invoke(ID, UNIT, (byte)(FUNCTION & 0x7F), PDU[1]);
                return;
            }
            switch ((ModbusFunctionCode)FUNCTION)
            {
                case ModbusFunctionCode.ReadCoils:
                case ModbusFunctionCode.ReadDiscreteInputs:
                case ModbusFunctionCode.ReadHoldingRegister:
                case ModbusFunctionCode.ReadInputRegister:
                    if (PDU.Length < 2 || PDU[1] != PDU.Length - 2) { break; }
                    OnResponseData?.Invoke(ID, UNIT, FUNCTION, PDU[2..]);
                    return;
                case ModbusFunctionCode.WriteSingleCoil:
                case ModbusFunctionCode.WriteSingleRegister:
                case ModbusFunctionCode.WriteMultipleCoil:
                case ModbusFunctionCode.WriteMultipleRegister:
                    if (PDU.Length != 5) { break; }
                    OnResponseData?.Invoke(ID, UNIT, FUNCTION, PDU[3..]);
                    return;
            }
            ON_FAULT_MESSAGE?.Invoke("BAD REPLY: " + BitConverter.ToString(PDU));
        }

        static bool READ(Socket S, byte[] BUFFER, int COUNT)
        {
            int DONE = 0;
            while (DONE < COUNT)
            {
                int N = S.Receive(BUFFER, DONE, COUNT - DONE, SocketFlags.None);
                if (N <= 0) { return false; }
                DONE += N;
            }
            return true;
        }

        // Closes the socket of a link that ended, unless Disconnect already let it go.
        void LOST(Socket S)
        {
            Interlocked.CompareExchange(ref SOCKET, null, S);
            S.Close();
        }
    }
}
