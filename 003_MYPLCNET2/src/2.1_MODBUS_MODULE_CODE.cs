/*
 * Runs a Modbus TCP master from timer ticks. A first-time tick wires up the handlers and starts
 * connecting. The connect timer pings the device, tests the port and opens the master, then hands
 * over to the request timer once connected. Callers queue reads and writes through SAVE_REQUEST
 * into separate write and read FIFO buffers, and each request tick passes them to RUN_REQUEST.
 * RUN_REQUEST records the in-flight function, address and count in shared fields and sets
 * PORT_BUSY. The master's response callback clears PORT_BUSY, checks the reply against those
 * shared fields, copies data into address-indexed arrays and raises a data event, while the fault
 * and exception callbacks keep counters that can force a reconnect.
 */
using System;
using MY_CLASS2 ;
using MY_CLASS2.MODBUS ;
using static MY_CLASS2.ARRAY;
 
using System.Data ;
namespace MY_PLC_NET2
{
    public class MODBUS_MODULE_CODE : PLC_PARENT_CODE
    {
        /// <summary>
        /// Guards PLC_INITIAL so that its handlers are attached only once; attaching them twice
        /// would make every timer tick and every response run twice.
        /// </summary>
        private bool INITIALED = false ;
       

        /// <summary>
        /// Its CONNECTED state is what the base class sees, through MODULE_GET_CONNECTED, and its
        /// three callbacks drive the whole response side.
        /// </summary>
        public ModbusMasterClass Master = new ModbusMasterClass();

        /// <summary>
        /// Local images of the four Modbus tables, indexed by Modbus address. The SAVE_ methods
        /// create them on the first reply and grow them to start + count + 1, so they can end up
        /// longer than any configured count.
        /// </summary>
        public ushort[] HOLD_REGISTERS = null;
        public ushort[] INPUT_REGISTERS = null;
        public bool[] COILS = null;
        public bool[] DISCRETE_INPUTS = null;
        /// <summary>
        /// These describe the single request in flight. RUN_REQUEST sets them when it sends, and
        /// the response handler reads them to decide where the reply's data goes. They must
        /// therefore stay unchanged between a send and its reply.
        /// </summary>
        public ushort REQUEST_ADDRESS = 0;
        public ushort REQUEST_COUNT = 0;
        ModbusFunctionCode REQUEST_FUNCTION;
        public UInt16 REQUEST_DATA; 

        /// <summary>
        /// Invoked at the end of every handled response with the reply, the in-flight request
        /// address and the count. If it is null, nothing is raised.
        /// </summary>
        private EVENT_handler_DATA_RECIVED EVENT_DATA_RECIVED;

        /// <summary>
        /// Counts fault messages since the last reply whose function and length both matched. A
        /// value above 2 when a reply is checked forces a reconnect. Data from a reply is only
        /// stored while this count is zero.
        /// </summary>
        public int FAULT_MESSAGE_COUNT = 0;
        public int EXCEPTION_ALL_COUNT = 0;
        /// <summary>
        /// The function error count resets on any reply with the right function. The length error
        /// count is reset only by the forced reconnect. When the two add up to more than 4, the
        /// connection is rebuilt.
        /// </summary>
        public int RESPONSE_FUNCTION_ERR_COUNT = 0;
        public int RESPONSE_FUNCTION_OK_COUNT = 0;
        public int RESPONSE_LEN_OK_COUNT = 0;
        public int RESPONSE_LEN_ERR_COUNT = 0;

        /// <summary>
        /// Filled by MBmaster_OnException by category. These counters only ever grow; the
        /// connection codes 10, 253 and 254 also disconnect.
        /// </summary>
        public int EXCEPTION_CONNECTION_COUNT = 0;
        public int EXCEPTION_CODE_COUNT = 0;
        public int EXCEPTION_SLAVE_DEVICE_COUNT = 0;

        private int _HOLD_REGISTER_COUNT = 1;
        private int _INPUT_REGISTER_COUNT  = 1;
        /// <summary>
        /// Write-only. A positive value replaces INPUT_REGISTERS with a new zeroed array of that
        /// size, discarding stored values; zero or a negative value is ignored.
        /// </summary>
        [System.ComponentModel.Category("MEM ARAEA")]
        [System.ComponentModel.Description("INPUT_REGISTERS TABLE='IR'")]
        public int INPUT_REGISTER_COUNT { set { if (value > 0) { _INPUT_REGISTER_COUNT = value; INPUT_REGISTERS = new ushort[value]; } } }
        private int _COILS_COUNT  = 1; 
        private int _DISCRETEINPUTS_COUNT  = 1;
        /// <summary>
        /// Same rule as the input register count: a positive value replaces DISCRETE_INPUTS with a
        /// fresh array, and other values are ignored.
        /// </summary>
        [System.ComponentModel.Category("MEM ARAEA")]
        [System.ComponentModel.Description("DISCRETE_INPUTS TABLE='DI'")]
        public int DISCRETEI_NPUTS_COUNT { set { if (value > 0) { _DISCRETEINPUTS_COUNT = value;  DISCRETE_INPUTS = new bool[value]; } } }


 
 
        public System.Data.DataTable Read_table = new System.Data.DataTable() ;
        public System.Data.DataTable Write_table = new System.Data.DataTable() ;



        /// <summary>
        /// Event wiring starts here, but only the first-time timer is hooked up. Everything else
        /// waits for that timer's first tick.
        /// </summary>
        public MODBUS_MODULE_CODE()
        {
            MODBUS_MODULE_CODE_LOAD();
        }
        public void MODBUS_MODULE_CODE_LOAD()
        {
            // If the base class has not created timerFIRSTTIME by now, nothing gets wired, and
            // PLC_INITIAL and connecting never start from this path.
            if (timerFIRSTTIME != null)
            {
                timerFIRSTTIME.Elapsed += new System.Timers.ElapsedEventHandler(this.TimerFIRSTTIME_Tick);


            }
        }
         



        /// <summary>
        /// PLC_INITIAL must run before TRY_TO_CONNECT, because the connect timer's Elapsed handler
        /// is attached inside PLC_INITIAL. While ENABLE is false, initialisation still happens but
        /// no connection is attempted.
        /// </summary>
        private void TimerFIRSTTIME_Tick(object sender, EventArgs e)
        {
            try
            {

                PLC_INITIAL() ;
                
                if ( ENABLE )  TRY_TO_CONNECT();

            }
            catch (Exception X) { ERR(X.Message) ; } 
        }














        /// <summary>
        /// Connect-timer state machine. While connected, it swaps over to the request timer; while
        /// disconnected, it stops polling and tries to open the master.
        /// </summary>
        private void Timer_TRY_TO_CONNECT_Tick(object sender, EventArgs e)
        {
            try
            {

                SET_STATUS();
                
                // Nothing happens until the base class reports LOADED or STARTED.
                if (  !LOADED && !STARTED ) return;

                // Disabling the module stops this timer. Polling then stops too, because the
                // request tick returns early when disabled.
                if (!ENABLE)
                {

                  
                    timer_TRY_TO_CONNECT.Enabled = false;
                    return;
                }
                
                 
                                       

                // Stopping this timer before starting the request timer means only one of the two
                // is active once a connection is seen.
                if (CONNECTED)
                {


                    timer_TRY_TO_CONNECT.Enabled = false;
                    timer_RUN_REQUEST.Enabled = true;
                    RUN_EVENT_CONNECTED();
                   



                    MSG("CONNECTED");
                }
                else
                {
                    // The disconnected event is raised and RUN is cleared on every tick spent
                    // here, not just once per loss.
                    RUN_EVENT_DISCONNECTED();
                    timer_RUN_REQUEST.Enabled = false;
                    RUN = false;

                
                    MSG("Connecting");

                    // The connect call is made only when both the ping and the port test pass. Its
                    // result is not checked here; the next tick sees it through CONNECTED.
                    if (PingPlc())
                    {
                         if (Test_PORT(IP_Address, PORT, 1000) ) 
                            {
                                MSG("PORT:" + PORT.ToString() + " IS OPEN");

                                this.Master.Connect(IP_Address, PORT, true);
                                 
 
                            }
                            else
                            {
                                MSG("PORT:" + PORT.ToString() + " NOT OPEN");
                            }
                    }

                }
            }
            catch (Exception X) { ERR(X.Message); }
        }

        

        /// <summary>
        /// Polling tick. It tries a queued write first and then a queued read, but RUN_REQUEST
        /// returns without popping while PORT_BUSY is set. A sent write therefore makes the
        /// following read call in the same tick do nothing.
        /// </summary>
        public void Timer_RUN_REQUEST_Tick(object sender, System.EventArgs e)
        {
            SET_STATUS();

            if (!ENABLE) return;


            if (CONNECTED)
            {
                
                // SEND_RECIVE records which queue was served last. It is set whether or not
                // RUN_REQUEST actually sent anything.
                if (WRITE_REQUEST.POINTER > 0)
                {
                    RUN_REQUEST(WRITE_REQUEST);
                    SEND_RECIVE = true;
                }

                if (READ_REQUEST.POINTER > 0)
                {
                    RUN_REQUEST(  READ_REQUEST);
                    SEND_RECIVE = false;
                }
                else
                { 
                    // With the read queue empty, the tick raises the read-PLC event instead, so an
                    // empty queue is what triggers that event.
                    RUN_Event_READ_PLC() ;
                }

            }
            else
            {
                // When the link is lost, control goes back to the connect timer, which restarts
                // only if the module is still enabled.
                timer_RUN_REQUEST.Enabled = false;
                if (ENABLE) timer_TRY_TO_CONNECT.Enabled = true;
            }

        }

        /// <summary>
        /// Connects the base-class hooks, the master callbacks and both timer handlers. The flag is
        /// set last, so a failure partway through lets a later call try again, but any handlers
        /// already attached would then be attached a second time.
        /// </summary>
        private void PLC_INITIAL()
        {
            try
            {
                if (INITIALED) return;

                // Gives the base class MODULE_GET_CONNECTED as its way to ask whether the link is
                // up.
                this.DEL_GET_CONNECTED = new DELEGATE_GET_CONNECTED(MODULE_GET_CONNECTED);

                this.EVENT_CONNECT_COMMAND += new EventHandler(MODBUS_MODULE_CODE_EVENT_CONNECT_COMMAND);

                this.EVENT_DISCONNECT_COMMAND += new EventHandler(MODBUS_MODULE_CODE_EVENT_DISCONNECT_COMMAND);

                Master.OnResponseData += new ModbusMasterClass.ResponseData(this.MBmaster_OnResponseData);
                Master.OnException += new ModbusMasterClass.ExceptionData(this.MBmaster_OnException);
                Master.ON_FAULT_MESSAGE += new ModbusMasterClass.EROR_Message_DELEGATE(this.MBmaster_On_FAULT_Message);

                this.timer_TRY_TO_CONNECT.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer_TRY_TO_CONNECT_Tick);
                this.timer_RUN_REQUEST.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer_RUN_REQUEST_Tick);


                INITIALED = true  ;

             
            }
            catch (SystemException X) { ERR(X.Message); }
             
        }



        /// <summary>
        /// Requests are dropped silently unless both the module and the master report a connection.
        /// Reads go to READ_REQUEST and writes to WRITE_REQUEST; any other function is discarded.
        /// For example, READ_IR(100, 10) queues ReadInputRegister with address 100, count 10 and
        /// data 0.
        /// </summary>
        public void SAVE_REQUEST( ModbusFunctionCode FUNCTION, ushort address, ushort count,  UInt16 data)
        {
            if (!CONNECTED) return;
            if (!Master.CONNECTED) return;

           MODBUS_REQUEST_CLASS  _REQUSET = new MODBUS_REQUEST_CLASS() ; 
            _REQUSET.FUNCTION = FUNCTION ; 
            _REQUSET.ADDRESS = address  ; 
            _REQUSET.COUNT = count ; 
            _REQUSET.DATA =  data   ; 
            // The multiple writes send DATAS: one register, or up to 16 coils as the bits of data.
            _REQUSET.DATAS = new UInt16[] { data };
            _REQUSET.REQUEST_NUMBER += 1 ;


            switch (FUNCTION)
            {

                case ModbusFunctionCode.ReadCoils:
                    READ_REQUEST.PUSH(_REQUSET);
                    break;
                case ModbusFunctionCode.ReadDiscreteInputs:
                    READ_REQUEST.PUSH(_REQUSET);
                    break;
                case ModbusFunctionCode.ReadInputRegister:
                    READ_REQUEST.PUSH(_REQUSET);
                    break;
                case ModbusFunctionCode.ReadHoldingRegister:
                    READ_REQUEST.PUSH(_REQUSET);
                    break;
                case ModbusFunctionCode.WriteSingleRegister:
                    WRITE_REQUEST.PUSH(_REQUSET);
                    break;
                case ModbusFunctionCode.WriteSingleCoil:
                    WRITE_REQUEST.PUSH(_REQUSET);
                    break;
                case ModbusFunctionCode.WriteMultipleRegister:
                    WRITE_REQUEST.PUSH(_REQUSET);
                    break;
                case ModbusFunctionCode.WriteMultipleCoil:
                    WRITE_REQUEST.PUSH(_REQUSET);
                    break;
                default:
                    break;
            }




        }
        /// <summary>
        /// Pops one request and copies it into the shared in-flight fields. A null entry, or an
        /// entry of another type, is dropped after being removed from the buffer.
        /// </summary>
        public void RUN_REQUEST( FIFO_BUFFER  _REQUEST )
        {
            if (PORT_BUSY) return;

            try
            {
                object _A = _REQUEST.POP();

                if (_A == null) return;

                if (_A.GetType() != typeof(MODBUS_REQUEST_CLASS)) return;

                MODBUS_REQUEST_CLASS _MDOBUS_REQUEST = (MODBUS_REQUEST_CLASS)_A;


                this.REQUEST_FUNCTION = _MDOBUS_REQUEST.FUNCTION;
                this.REQUEST_ADDRESS = _MDOBUS_REQUEST.ADDRESS;
                this.REQUEST_COUNT = _MDOBUS_REQUEST.COUNT;
                this.REQUEST_DATA = _MDOBUS_REQUEST.DATA;
                // SEND_TIME is what RESPONSE_TIME is measured from in the response handler.
                this.SEND_TIME = DateTime.Now;

                // PORT_BUSY and the long-busy timer are set before the master call, so a reply
                // that arrives quickly can still clear them.
                this.PORT_BUSY = true;
                timerPORT_IS_LONG_BUSY.Enabled = true;



                switch (this.REQUEST_FUNCTION)
                {
                    case ModbusFunctionCode.ReadHoldingRegister:
                        // All reads use transaction id 1 and unit 1; a reply is matched through
                        // the shared fields, not through the id.
                        Master.ReadHoldingRegister(1, 1, this.REQUEST_ADDRESS, this.REQUEST_COUNT);
                        MSG_DEBUG("R.P:" + READ_REQUEST.POINTER.ToString() + " | ReadHoldReg2(" + this.REQUEST_ADDRESS.ToString() + " , " + this.REQUEST_COUNT.ToString());
                        break;

                    case ModbusFunctionCode.ReadCoils:
                        Master.ReadCoils(1, 1, this.REQUEST_ADDRESS, this.REQUEST_COUNT);
                        MSG_DEBUG("R.P:" + READ_REQUEST.POINTER.ToString() + " | ReadCoils(" + this.REQUEST_ADDRESS.ToString() + " , " + this.REQUEST_COUNT.ToString());
                        break;
                    case ModbusFunctionCode.ReadInputRegister:
                        Master.ReadInputRegister(1, 1, this.REQUEST_ADDRESS, this.REQUEST_COUNT);
                        MSG_DEBUG("R.P:" + READ_REQUEST.POINTER.ToString() + " | ReadInputRegister(" + this.REQUEST_ADDRESS.ToString() + " , " + this.REQUEST_COUNT.ToString());
                        break;
                    case ModbusFunctionCode.ReadDiscreteInputs:
                        Master.ReadDiscreteInputs(1, 1, this.REQUEST_ADDRESS, this.REQUEST_COUNT);
                        MSG_DEBUG("R.P:" + READ_REQUEST.POINTER.ToString() + " | ReadDiscreteInputs(" + this.REQUEST_ADDRESS.ToString() + " , " + this.REQUEST_COUNT.ToString());
                        break;
                    case ModbusFunctionCode.WriteSingleRegister:
                        WriteSingleReg2(this.REQUEST_ADDRESS, REQUEST_DATA );
                        break;

                    case ModbusFunctionCode.WriteMultipleRegister:
                        WriteMultipleReg2(this.REQUEST_ADDRESS, _MDOBUS_REQUEST.DATAS);
                        break;

                    case ModbusFunctionCode.WriteSingleCoil:
                        WriteSingleCOIL(this.REQUEST_ADDRESS, this.REQUEST_DATA);
                        break;
                    case ModbusFunctionCode.WriteMultipleCoil:
                        WriteMultipleCOIL(this.REQUEST_ADDRESS, _MDOBUS_REQUEST.COUNT, _MDOBUS_REQUEST.DATAS);
                        break;

                    default:
                        // An unknown function sends nothing, so the busy flag is released at once.
                        this.PORT_BUSY = false;
                        break;

                }

             


            } catch (Exception X) { MSG("RUN_REQUEST()  |" + X.Message); }

        }


        /// <summary>
        /// Modbus sends registers high byte first. BitConverter uses host order, so on a
        /// little-endian host 0x1234 gives {0x34, 0x12}, which is swapped to {0x12, 0x34}.
        /// </summary>
        void WriteSingleReg2(ushort Address, ushort data)
        {
            try
            {
                MSG_DEBUG("W.P:" + WRITE_REQUEST.POINTER.ToString() + " | WriteSingleRegister(" + this.REQUEST_ADDRESS.ToString() + " , " + this.REQUEST_COUNT.ToString());
                byte[] word = BitConverter.GetBytes(data);
                var w = new byte[2];
                w[0] = word[1];
                w[1] = word[0];
                Master.WriteSingleRegister(1, 1, Address, w);

            }
            catch (Exception X) { ERR( "MODBUS_MODULE_CODE.WriteSingleReg2() |" + X.Message); };

        }

        /// <summary>
        /// CONVERT.TO_BOOL turns the queued value into the coil state. There is no local try, so an
        /// exception reaches RUN_REQUEST's catch, which reports it through MSG.
        /// </summary>
        void WriteSingleCOIL(ushort Address, ushort udata)
        {
            bool bdata = CONVERT.TO_BOOL(udata);
            MSG_DEBUG("W.P:" + WRITE_REQUEST.POINTER.ToString() + " | WriteSingleCOIL(" + Address.ToString() + " , " + bdata.ToString());
            Master.WriteSingleCoils(1, 1, Address, bdata);
        }

        /// <summary>
        /// ARRAY.TO_BYTE turns the queued words into bytes, and only the first
        /// BIT.BYTES_COUNT(count) bytes are sent. If the words give fewer bytes than that, nothing
        /// is sent. A request from SAVE_REQUEST holds one word, so it supplies two bytes.
        /// </summary>
        void WriteMultipleCOIL(ushort Address, ushort count, ushort []data  )
        {
            try
            {
                if (data== null) return;
                byte[] bufferByte = ARRAY.TO_BYTE(data);
                byte[] bufferUshort = new byte[ BIT.BYTES_COUNT(count)];

                if (bufferUshort.Length > bufferByte.Length) return;

                for (int i = 0; i < bufferUshort.Length; i++)
                {
                    bufferUshort[i] = bufferByte[i];
                }
                Master.WriteMultipleCoils(1, 1, Address, count, bufferUshort);
                MSG_DEBUG("W.P:" + WRITE_REQUEST.POINTER.ToString() + " | WriteMultipleCOIL(" + Address.ToString() + " , " + data.ToString());
            }
            catch (Exception X) { ERR("MODBUS_MODULE_CODE.WriteMultipleCOIL() |" + X.Message); };

        }
        /// <summary>
        /// Packs each register high byte first; for example, {0x0102, 0x0A0B} becomes {0x01, 0x02,
        /// 0x0A, 0x0B}. More than 125 registers are not sent.
        /// </summary>
        void WriteMultipleReg2(ushort StartAddress, ushort[] write_data)
        {
            if (write_data == null) return;
            MSG_DEBUG("W.P:" + WRITE_REQUEST.POINTER.ToString() + " | WriteMultipleReg2(" + StartAddress.ToString() + " , " + write_data.ToString());
            int len = write_data.Length;
            byte[] arraybyte = new byte[len * 2];
            byte[] word = new byte[2];
            if (len > 125) { return; };
            for (int i = 0; i < len; i++)
            {
                word = BitConverter.GetBytes(write_data[i]);
                arraybyte[2 * i] = word[1];
                arraybyte[2 * i + 1] = word[0];
            }
            Master.WriteMultipleRegister(8, 1, StartAddress, arraybyte);
        }

        /// <summary>
        /// Queues a discrete-input read of COUNT bits from START_ADDRESS. It is dropped unless the
        /// module is connected.
        /// </summary>
        public void READ_DI(ushort START_ADDRESS, ushort COUNT)
        {
           SAVE_REQUEST(MY_CLASS2.ModbusFunctionCode.ReadDiscreteInputs, START_ADDRESS, COUNT, 0);
        }

        /// <summary>
        /// Queues an input-register read of COUNT words, under the same connection rule as READ_DI.
        /// </summary>
        public void READ_IR(ushort START_ADDRESS, ushort COUNT)
        {
            SAVE_REQUEST(MY_CLASS2.ModbusFunctionCode.ReadInputRegister , START_ADDRESS, COUNT, 0);
        }



        /// <summary>
        /// Handles every reply from the master. The busy state is released first, so the next tick
        /// can send even if later processing throws. The reply is checked before any data is
        /// stored, so a matching reply can clear the fault count in time for its own data to be
        /// kept. The data event is raised even when the data is not stored.
        /// </summary>
        private void MBmaster_OnResponseData(ushort RECIVED_ID, byte RECIVED_UNIT, byte RECIVED_FUNCTION, byte[] RECIVED_VALUES)
        {
            try
            {
                this.PORT_BUSY = false;

            
                timerPORT_IS_LONG_BUSY.Enabled = false;

                this.RECIVE_TIME = DateTime.Now;
                // Round-trip time of the request in flight, measured from the SEND_TIME set in
                // RUN_REQUEST.
                this.RESPONSE_TIME = this.RECIVE_TIME.Subtract(this.SEND_TIME);


                MSG_DEBUG("T:"+ RESPONSE_TIME.ToString() + "\t F="+ RECIVED_FUNCTION.ToString()) ;
                CHECK_REQUSET_WITH_RESPONSE(RECIVED_ID, RECIVED_UNIT, RECIVED_FUNCTION, RECIVED_VALUES);


                // Data is stored only while no fault message has been counted. That counter is
                // reset by a reply that matches its request, or when repeated errors force a
                // reconnect.
                if (FAULT_MESSAGE_COUNT == 0)
                {
                    switch ((ModbusFunctionCode)RECIVED_FUNCTION)
                    {
                        case ModbusFunctionCode.WriteSingleCoil:
                             break;



                        case ModbusFunctionCode.WriteMultipleCoil:
                             break;

                        case ModbusFunctionCode.WriteMultipleRegister:
                             break;

                        case ModbusFunctionCode.ReadCoils:
                            // Destinations come from the stored REQUEST_ADDRESS, not from the
                            // reply, so a reply that arrives after another request has been sent
                            // lands at that request's address.
                            SAVE_Coils(REQUEST_ADDRESS, RECIVED_VALUES) ;

                            break;

                        case ModbusFunctionCode.ReadDiscreteInputs:
                            SAVE_DiscreteInputs(REQUEST_ADDRESS, RECIVED_VALUES) ;

                            break;

                        case ModbusFunctionCode.ReadHoldingRegister:

                             SAVE_HOLD_REGISTERS(REQUEST_ADDRESS, RECIVED_VALUES);

                            // For example, a request for 10 holding registers expects 20 bytes.
                            // The data is stored before this check, so a short reply is still
                            // written and only logged.
                            if (RECIVED_VALUES.Length != this.REQUEST_COUNT * 2)
                            {
                              
                                ERR("Read Count Error:" + REQUEST_COUNT.ToString() + "," + RECIVED_VALUES.Length.ToString());
                            }

                            break;
                        case ModbusFunctionCode.ReadInputRegister:
                              SAVE_INPUT_REGISTER(REQUEST_ADDRESS, RECIVED_VALUES);
                             break;
                        case ModbusFunctionCode.WriteSingleRegister:
                            UInt16 _goc_reciver = BitConverter.ToUInt16(new[] { RECIVED_VALUES[1], RECIVED_VALUES[0] }, 0);
                            break;
                    }
                }

                if (EVENT_DATA_RECIVED != null) EVENT_DATA_RECIVED(RECIVED_ID, RECIVED_UNIT, RECIVED_FUNCTION, RECIVED_VALUES , REQUEST_ADDRESS,REQUEST_COUNT);
            }
            catch (Exception X) { ERR(X.Message); } 
        }


        /// <summary>
        /// A fault message also frees the port, so polling goes on. The fault count keeps blocking
        /// data storage until a fully matching reply arrives.
        /// </summary>
        private void MBmaster_On_FAULT_Message(string _msg)
        {
            this.PORT_BUSY = false;
            FAULT_MESSAGE_COUNT += 1;
            ERR("FAULT MESSAGE:" + _msg);
            ERR("RESPONSE_FAULT=" + FAULT_MESSAGE_COUNT.ToString());
            ALARM = true;
        }

        /// <summary>
        /// Maps the exception code to a text and a counter. Codes 6 to 9 and unlisted codes are
        /// counted only in EXCEPTION_ALL_COUNT. The three connection codes also disconnect, after
        /// which the request tick hands back to the connect timer.
        /// </summary>
        private void MBmaster_OnException(ushort id, byte unit, byte function, byte exception)
        {
            this.PORT_BUSY = false;



            string exceptionMessage = "Modbus says error: ";
            switch (exception)
            {
                case 1:
                    exceptionMessage += "Illegal function!";
                    EXCEPTION_CODE_COUNT += 1;
                    break;
                case 2:
                    exceptionMessage += "Illegal data adress!";
                    EXCEPTION_CODE_COUNT += 1;
                    break;
                case 3:
                    exceptionMessage += "Illegal data value!" ;
                    EXCEPTION_CODE_COUNT += 1;
                    break;
                case 5:
                    exceptionMessage += "Acknoledge!" ;
                    EXCEPTION_CODE_COUNT += 1;
                    break;
                case 4:
                    exceptionMessage += "Slave device failure!";
                    EXCEPTION_SLAVE_DEVICE_COUNT += 1;
                    break;
                case 255:
                    exceptionMessage += "Slave timed out!";
                    EXCEPTION_SLAVE_DEVICE_COUNT += 1;
                    break;
                case 10:
                    exceptionMessage += "Gateway path unavailbale!";
                    EXCEPTION_CONNECTION_COUNT += 1;
                    this.DISCONNECT();
                    break;
                case 254:
                    exceptionMessage += "Connection is lost!";
                    EXCEPTION_CONNECTION_COUNT += 1;
                    this.DISCONNECT();
                    break;
                case 253:
                    exceptionMessage += "Not connected!";
                    EXCEPTION_CONNECTION_COUNT += 1;
                    this.DISCONNECT();
                    break;
                case 6:
                    break;
                case 7:
                    break;
                case 8:
                    break;
                case 9:
                    break;
                default:
                    break;
            }


            EXCEPTION_ALL_COUNT += 1;

            ERR(exceptionMessage);
            ERR("ERROCOUNT=" + EXCEPTION_ALL_COUNT.ToString());
            ERR("RESPONSE_FAULT=" + FAULT_MESSAGE_COUNT.ToString());

            // This only raises the alarm; nothing in this handler clears it.
            if (FAULT_MESSAGE_COUNT > 0) ALARM = true;

        }
        /// <summary>
        /// Scores a reply against the in-flight request on two points, function code and length,
        /// then decides whether the connection needs rebuilding.
        /// </summary>
        void CHECK_REQUSET_WITH_RESPONSE(ushort RECIVED_ID, byte RECIVED_UNIT, byte _RECIVED_FUNCTION, byte[] RECIVED_VALUES)
        {


            // The request's enum value is turned into a byte so it can be compared directly with
            // the function byte the master reported.
            byte _FUNCTION = CONVERT.TO_BYTE((int)REQUEST_FUNCTION);
            ModbusFunctionCode     RECIVED_FUNCTION = (ModbusFunctionCode)_RECIVED_FUNCTION;
                     

            if (_FUNCTION == _RECIVED_FUNCTION)
            {
                RESPONSE_FUNCTION_OK_COUNT += 1;
                RESPONSE_FUNCTION_ERR_COUNT = 0;
            }
            else
            {
                MSG_DEBUG( "REQUEST_FUNCTION!= RESPONSE function)  " + REQUEST_FUNCTION.ToString() + "  " + RECIVED_FUNCTION.ToString() + "RESPONSE_FUNCTION_ERR=" + RESPONSE_FUNCTION_ERR_COUNT.ToString());

                RESPONSE_FUNCTION_ERR_COUNT += 1;
            }

            #region "COUNT-> LEN COMPARE"

            if (RECIVED_FUNCTION == ModbusFunctionCode.ReadCoils || RECIVED_FUNCTION == ModbusFunctionCode.ReadDiscreteInputs)
            {
                // For bit reads, BIT.COUNT_IS_MATCH judges the reply's byte count against the
                // requested bit count.
                if (BIT.COUNT_IS_MATCH( RECIVED_VALUES.Length, this.REQUEST_COUNT))
                {
                    RESPONSE_LEN_OK_COUNT += 1;
                }
                else
                {
                    MSG_DEBUG( "REQUEST_COUNT!= RESPONSE COUNT)  " + this.REQUEST_COUNT.ToString() + "  " + (RECIVED_VALUES.Length / 2).ToString() + "RESPONSE_COUNT_ERR=" + RESPONSE_LEN_ERR_COUNT.ToString());
                    RESPONSE_LEN_ERR_COUNT += 1;
                }
            }
            else if (RECIVED_FUNCTION == ModbusFunctionCode.ReadInputRegister || RECIVED_FUNCTION == ModbusFunctionCode.ReadHoldingRegister)
            {
                // Because of integer division, 10 registers match both 20 and 21 bytes.
                if (this.REQUEST_COUNT == RECIVED_VALUES.Length / 2)
                {
                    RESPONSE_LEN_OK_COUNT += 1;
                }
                else
                {
                    MSG_DEBUG("REQUEST_COUNT!= RESPONSE COUNT)  " + this.REQUEST_COUNT.ToString() + "  " + (RECIVED_VALUES.Length / 2).ToString() + "RESPONSE_COUNT_ERR=" + RESPONSE_LEN_ERR_COUNT.ToString());
                    RESPONSE_LEN_ERR_COUNT += 1;
                }
            }
            #endregion


















            #region "CHECK COMINATION"


            if (RECIVED_FUNCTION == ModbusFunctionCode.ReadCoils || RECIVED_FUNCTION == ModbusFunctionCode.ReadDiscreteInputs)
            {

                // The fault count and the alarm are cleared only when the function and the length
                // both match.
                if (_FUNCTION == _RECIVED_FUNCTION && BIT.COUNT_IS_MATCH(RECIVED_VALUES.Length, this.REQUEST_COUNT))
                {
                  
                    FAULT_MESSAGE_COUNT = 0;
                    ALARM = false;
                }
            }
            else
            {

                // Every function other than the bit reads, writes included, is judged by the
                // register rule of count equal to byte length divided by 2.
                if (_FUNCTION == _RECIVED_FUNCTION && this.REQUEST_COUNT == RECIVED_VALUES.Length / 2)
                {
                 
                    FAULT_MESSAGE_COUNT = 0;

                    ALARM = false;
                }

            }

            #endregion



            // The reconnect happens only while connected. The counters are reset between
            // DISCONNECT and TRY_TO_CONNECT, so the new connection starts with a clean score.
            if (FAULT_MESSAGE_COUNT > 2 || RESPONSE_LEN_ERR_COUNT + RESPONSE_FUNCTION_ERR_COUNT > 4)
            {
                ALARM = true;
                if (CONNECTED)
                {



                    this.DISCONNECT();
                    this.FAULT_MESSAGE_COUNT = 0;
                    this.RESPONSE_LEN_ERR_COUNT = 0;
                    this.RESPONSE_FUNCTION_ERR_COUNT = 0;
                    TRY_TO_CONNECT();

                }
            }


        }



        /// <summary>
        /// Stores big-endian byte pairs as words, indexed by address. For example, start 100 with
        /// bytes {0x01, 0x02, 0x03, 0x04} gives 2 words, the array grows to 103, [100] becomes
        /// 0x0102 and [101] becomes 0x0304. An odd trailing byte is ignored.
        /// </summary>
        void SAVE_HOLD_REGISTERS(ushort START_ADDRESS, byte[] values)
        {
            try
            {
                if (values == null) return;


                if (values.Length < 1) return;

                int words_count = values.Length / 2;

                // A newly created array holds only words + 1 entries. With a nonzero start
                // address, the resize below then grows it to start + words + 1.
                if (HOLD_REGISTERS == null) HOLD_REGISTERS = new UInt16[words_count + 1];
                if (HOLD_REGISTERS == null) return;



                if (HOLD_REGISTERS.Length < START_ADDRESS + words_count)
                {
                    System.Array.Resize(ref HOLD_REGISTERS, START_ADDRESS + words_count + 1);
                }

                if (HOLD_REGISTERS.Length < START_ADDRESS + words_count) return;


                byte[] xx = new byte[2];



                for (UInt16 i = 0; i < words_count; i++)
                {
                    xx[1] = values[i * 2];
                    xx[0] = values[i * 2 + 1] ;

                    

                    HOLD_REGISTERS[START_ADDRESS + i] = BitConverter.ToUInt16(xx, 0);
                }

            }
            catch (Exception X) {ERR(X);  }  
        }

        /// <summary>
        /// Same layout and growth rules as SAVE_HOLD_REGISTERS, but with no local catch, so an
        /// exception reaches the response handler's catch.
        /// </summary>
        void SAVE_INPUT_REGISTER(ushort START_ADDRESS, byte[] values)
        {
            if (values == null) return;


            if (values.Length < 1) return;

            int words_count = values.Length / 2;

            if (INPUT_REGISTERS == null) INPUT_REGISTERS = new UInt16[words_count + 1];
            if (INPUT_REGISTERS == null) return;



            if (INPUT_REGISTERS.Length < START_ADDRESS + words_count)
            {
                System.Array.Resize(ref INPUT_REGISTERS, START_ADDRESS + words_count + 1);
            }

            if (INPUT_REGISTERS.Length < START_ADDRESS + words_count) return;


            byte[] xx = new byte[2];



            for (UInt16 i = 0; i < words_count; i++)
            {
                xx[1] = values[i * 2];
                xx[0] = values[i * 2 + 1];
                INPUT_REGISTERS[START_ADDRESS + i] = BitConverter.ToUInt16(xx, 0);
            }


        }

        /// <summary>
        /// The bit count comes from REQUEST_COUNT, not from the reply. If ARRAY.TO_BOOL yields
        /// fewer bools than were requested, nothing is stored.
        /// </summary>
        void SAVE_Coils(ushort START_ADDRESS, byte[] values)
        {

            try
            {
                if (values == null) return;


                if (values.Length < 1) return;

                int bit_count = REQUEST_COUNT;

                bool[] buffers = ARRAY.TO_BOOL(values);

                if (buffers == null) return;
                if (buffers.Length < bit_count) return;



                if (COILS == null) COILS = new bool[bit_count + 1];
                if (COILS == null) return;




                // Because the test uses >=, the array is kept at least start + count + 1 long; for
                // example, start 0 with count 10 needs length 11.
                if (START_ADDRESS + bit_count >= COILS.Length)
                {
                    Array.Resize(ref COILS, START_ADDRESS + bit_count + 1);
                }

                if (START_ADDRESS + bit_count >= COILS.Length) return;

                for (UInt16 i = 0; i < bit_count; i++)
                {
                    COILS[START_ADDRESS + i] = buffers[i];
                }



            }
            catch (Exception X) { ERR(X); }

        }

        /// <summary>
        /// Same rules as SAVE_Coils, applied to DISCRETE_INPUTS.
        /// </summary>
        void SAVE_DiscreteInputs(ushort START_ADDRESS, byte[] values)
        {


            try
            {
                if (values == null) return;


                if (values.Length < 1) return;


                int bit_count = REQUEST_COUNT;

                bool[] buffers = ARRAY.TO_BOOL(values);

                if (buffers == null) return;
                if (buffers.Length < bit_count) return;



                if (DISCRETE_INPUTS == null) DISCRETE_INPUTS = new bool[bit_count + 1];
                if (DISCRETE_INPUTS == null) return;




                if (START_ADDRESS + bit_count >= DISCRETE_INPUTS.Length)
                {
                    Array.Resize(ref DISCRETE_INPUTS, START_ADDRESS + bit_count + 1);
                }

                if (START_ADDRESS + bit_count >= DISCRETE_INPUTS.Length) return;

                for (UInt16 i = 0; i < bit_count; i++)
                {
                    DISCRETE_INPUTS[START_ADDRESS + i] = buffers[i];
                }



            }
            catch (Exception X) { ERR(X); }
        }


        /// <summary>
        /// Reports false when there is no master, and otherwise reports the master's own connection
        /// flag.
        /// </summary>
        private   bool MODULE_GET_CONNECTED() 
        {
            if (Master == null) return false ;

            return Master.CONNECTED;
        }

        private void MODBUS_MODULE_CODE_EVENT_DISCONNECT_COMMAND(object sender, EventArgs e)
        {
            if (Master != null) Master.Disconnect();
        }

        /// <summary>
        /// Uses the same address, port and final argument as the connect-timer path.
        /// </summary>
        private void MODBUS_MODULE_CODE_EVENT_CONNECT_COMMAND(object sender, EventArgs e)
        {
            if (Master != null) Master.Connect(IP_Address, PORT, true); 
         }

        /// <summary>
        /// Subscribers get the raw reply bytes together with the address and count of the request
        /// that was in flight when the reply was handled.
        /// </summary>
        public delegate void EVENT_handler_DATA_RECIVED(ushort RECIVED_ID, byte RECIVED_UNIT, byte RECIVED_FUNCTION, byte[] RECIVED_VALUES, ushort REQUEST_ADDRESS, ushort REQUEST_len);

    }


}
