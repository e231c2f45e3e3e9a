/*
 * Holds the shared state of one PLC link: connection settings, enable and run flags, timers, and
 * two newest-first text logs that raise an event on each entry. Construction wires a one-second
 * first-run timer and marks the object loaded. START arms that timer, and its single tick marks
 * the object started, attaches the alarm and port-busy handlers and loads settings from a
 * parameter file. CONNECTED asks a caller-supplied delegate for the link state, but only once the
 * object is enabled, loaded and started, and SET_STATUS folds these flags into one STATUS value.
 * Timer handlers run on thread-pool threads, so flags such as STARTED and PORT_BUSY change outside
 * the caller's thread.
 */
using System;
using System.Threading;
using System.Data;
using System.Collections.Generic;
using MY_CLASS2;
using System.Runtime.CompilerServices;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;
using System.Globalization;
using MY_CLASS2.HDD;

namespace MY_PLC_NET2
{
    public class PLC_PARENT_CODE
    {

        /// <summary>
        /// Set only by the first-run timer tick, not by START, so it stays false for about one
        /// second after START.
        /// </summary>
        public bool STARTED = false;
        /// <summary>
        /// Set by the constructor; ENABLE's setter skips its stop, disconnect and status work while
        /// this is false.
        /// </summary>
        public bool LOADED = false;
        private bool _RUN;
        private bool _PAUSE;
        public DELEGATE_GET_CONNECTED DEL_GET_CONNECTED;
        private bool _CONNECTED = false;
        private EventHandler EVENT_CONNECTED;
        private EventHandler EVENT_DISCONNECTED;

        public bool SEND_RECIVE = false;
        public DateTime SEND_TIME;
        public DateTime RECIVE_TIME;
        public TimeSpan RESPONSE_TIME;

        /// <summary>
        /// Cleared, and PORT_IS_LONG_BUSY_COUNT incremented, by the port-busy timer once it is
        /// enabled and BUSY_TIMEOUT milliseconds pass.
        /// </summary>
        public bool PORT_BUSY = false;
        public int PORT_IS_LONG_BUSY_COUNT = 0;

        private bool _ENABLE = false;

        public PARAM_class PARAM;
        private bool _ALARM;
        /// <summary>
        /// The first-run timer fires once: its handler stops it on the first tick.
        /// </summary>
        protected System.Timers.Timer timerFIRSTTIME = new System.Timers.Timer();
        protected System.Timers.Timer timer_TRY_TO_CONNECT = new System.Timers.Timer();
        protected System.Timers.Timer timer_RUN_REQUEST = new System.Timers.Timer();
        protected System.Timers.Timer timerPORT_IS_LONG_BUSY = new System.Timers.Timer();
        protected System.Timers.Timer timerALARM_SOUND = new System.Timers.Timer();

        public PING_AT_NEW_TASK_CLASS PING = new PING_AT_NEW_TASK_CLASS();
        public DataSet PLC_DATASET = new DataSet("PLC_DATASET");

        /// <summary>
        /// Newest entry first, trimmed to 9500 characters whenever it grows past 10000, before the
        /// next entry is prepended.
        /// </summary>
        public string MESSAGES = "";
        public string ALL_ERR_MESSAGES = "";


        public PLC_PARENT_CODE()
        {
            // Passes 0 as sender; the load method ignores both arguments, so LOADED is true as
            // soon as the object exists.
            PLC_PARENT_CODE_LOAD(0, new EventArgs());
        }
        public void PLC_PARENT_CODE_LOAD(object sender, EventArgs e)
        {

            if (timerFIRSTTIME != null)
            {
                // Each call adds another Elapsed subscription, so the first-run work would run
                // once per call on the same tick.
                timerFIRSTTIME.Interval = 1000;
                timerFIRSTTIME.Elapsed += TimerFIRSTTIME_Tick;
            }
            LOADED = true;
        }
        /// <summary>
        ///  FUNC READ_PLC START
        /// </summary>
        public void START()
        {
            // A second START does nothing: the first one has attached the handlers and loaded the
            // settings.
            if (STARTED) return;
            // The settings load happens only when the timer elapses, one second later, not during
            // START.
            timerFIRSTTIME.Start();
            MSG("START");
        }


        private void TimerFIRSTTIME_Tick(object sender, EventArgs e)
        {
            try
            {
                // STARTED is set first, so a later START returns early even if the steps below
                // throw.
                STARTED = true;
                timerFIRSTTIME.Stop();

                if (RUN_REQUEST_Interval == 0) RUN_REQUEST_Interval = 500;
                // Unlike the property setter, which gives the timer value + 1, this copies the
                // interval unchanged, e.g. 500 ms rather than 501.
                timer_RUN_REQUEST.Interval = RUN_REQUEST_Interval;

                // PARAM_LOAD runs right after and replaces this 5000 ms with the Alarm_Interval
                // setting.
                timerALARM_SOUND.Interval = 5000;
                timerALARM_SOUND.Elapsed += TimerALARM_SOUND_Tick;

                // The alarm and port-busy handlers are attached here, not in the constructor, so
                // those timers have no effect before the first tick.
                timerPORT_IS_LONG_BUSY.Interval = BUSY_TIMEOUT;
                timerPORT_IS_LONG_BUSY.Elapsed += timerPORT_IS_LONG_BUSY_Tick;

                PARAM_LOAD();
            }
            catch (Exception ex)
            {
                // Any failure, including one in PARAM_LOAD, is only logged; STARTED stays true and
                // the first-run timer stays stopped, so the load is not retried.
                MSG(ex.Message);
            }
        }
        public void STOP_READ_FROM_PLC(object sender, EventArgs e)
        {
            MSG("STOP READING FROM PLC");
            // Only disables the two timers; unlike DISCONNECT it raises no disconnect command and
            // does not recompute STATUS.
            timer_TRY_TO_CONNECT.Enabled = false;
            timer_RUN_REQUEST.Enabled = false;
        }

        public void RUN_Event_READ_PLC()
        {
            // Raised with a null sender.
            if (event_READ_PLC != null) event_READ_PLC(null, new EventArgs());
        }

        public event EventHandler event_READ_PLC;

        public bool RUN
        {
            get
            {
                return _RUN;
            }
            set
            {
                // Each assignment recomputes STATUS at once.
                _RUN = value;
                SET_STATUS();
            }
        }
        public bool PAUSE
        {
            get
            {
                return _PAUSE;
            }
        }
        public enum STATUS_ENUM
        {
            DISABLED,
            ENABLED,
            CONNECTING,
            CONNECTED,
            DISCONNECTED,
            RUN,
            STOP,
            PAUSE,
        }

        public STATUS_ENUM STATUS { get; set; }
        /// <summary>
        /// STATUS is chosen by priority: DISABLED when not enabled; otherwise CONNECTED or
        /// DISCONNECTED from the delegate, upgraded to RUN or PAUSE when RUN is set; an enabled
        /// connect timer then overrides all enabled cases. Example: enabled, connected, RUN true
        /// and connect timer on gives CONNECTING.
        /// </summary>
        public void SET_STATUS()
        {
            try
            {

                if (ENABLE)
                {
                    // Reading CONNECTED calls the connection delegate each time.
                    if (CONNECTED)
                    {
                        STATUS = STATUS_ENUM.CONNECTED;
                        if (RUN)
                        {
                            if (PAUSE)
                            {
                                STATUS = STATUS_ENUM.PAUSE;
                            }
                            else
                            {
                                STATUS = STATUS_ENUM.RUN;
                            }
                        }
                    }
                    else
                    {
                        STATUS = STATUS_ENUM.DISCONNECTED;
                    }

                    if (timer_TRY_TO_CONNECT.Enabled)
                        STATUS = STATUS_ENUM.CONNECTING;
                }
                else
                {
                    STATUS = STATUS_ENUM.DISABLED;
                }

                if (LOADED == false) { return; }

            }
            catch (Exception ex)
            {

                MSG(ex.Message);
            }
        }

        public event EventHandler EVENT_MESSAGE;

        public void MSG(object msg)
        {
            // Null messages are dropped, with no log entry and no event.
            if (msg == null) return;

            if (MESSAGES == null) MESSAGES = "";
            if (MESSAGES.Length > 10000)
            {
                // Remove(9500) keeps the first 9500 characters, which are the newest entries; e.g.
                // a 10200-character log is cut to 9500 and the new line then prepended.
                MESSAGES = MESSAGES.Remove(9500);
            }

            String LL = Now() + ":" + msg + "\r\n" + MESSAGES;
            MESSAGES = LL;
            // Subscribers get the raw message as sender, without the timestamp.
            EVENT_MESSAGE?.Invoke(msg, EventArgs.Empty);
        }
        public void MSG_DEBUG(object msg)
        {
        }

        public event EventHandler EVENT_ERROR;

        /// <summary>
        /// Builds one line from the error, appends the calling member, file and line filled in by
        /// the caller-info attributes, prepends it with a timestamp to ALL_ERR_MESSAGES and raises
        /// EVENT_ERROR with that line as sender.
        /// </summary>
        public void ERR(object ERROR, [CallerFilePath]string callingFilePath = "", [CallerMemberName]string callingMethod = "", [CallerLineNumber]int callingFileLineNumber = 0)
        {
            if (ERROR == null) return;

            string _str = "";
            // The exact-type test matches only a plain Exception; derived exception types go
            // through the array check or TO_STRING instead.
            if (ERROR.GetType() == typeof(Exception))
            {
                _str += ((Exception)ERROR).Message;
            }
            else
            {
                if (MY_CLASS2.ARRAY.IS_ARRAY(ERROR))
                {
                    // The cast requires an object[]; every element is followed by " , ", so three
                    // items end with a trailing separator.
                    object[] _O = (object[])ERROR;

                    for (int i = 0; i < _O.Length; i++)
                    {
                        _str += _O[i].TO_STRING() + " , ";
                    }

                }
                else _str += ERROR.TO_STRING();
            }
            _str += "| FUN=" + callingMethod + "| FILE=" + callingFilePath + "| LINE=" + callingFileLineNumber.ToString();
            if (ALL_ERR_MESSAGES == null) ALL_ERR_MESSAGES = "";
            // Same cap as MSG: over 10000 characters the log is cut to its newest 9500 before
            // prepending.
            if (ALL_ERR_MESSAGES.Length > 10000)
            {
                ALL_ERR_MESSAGES = ALL_ERR_MESSAGES.Remove(9500);
            }

            ALL_ERR_MESSAGES = Now() + ":" + _str + "\r\n" + ALL_ERR_MESSAGES;
            EVENT_ERROR?.Invoke(_str, EventArgs.Empty);
        }


        /// <summary>
        /// Formats local time in the Persian calendar as year/month/day_hour:minute:second with no
        /// zero padding, so single-digit fields print as one digit.
        /// </summary>
        public static string Now()
        {
            DateTime dt = DateTime.Now;
            var pc = new PersianCalendar();
            return string.Format("{0}/{1}/{2}_{3}:{4}:{5}", pc.GetYear(dt), pc.GetMonth(dt), pc.GetDayOfMonth(dt), pc.GetHour(dt), pc.GetMinute(dt), pc.GetSecond(dt));
        }

        public delegate bool DELEGATE_GET_CONNECTED();
        [System.ComponentModel.Category("CONNECTION")]
        public bool CONNECTED
        {
            get
            {
                // An object that is disabled, not loaded or not yet started reports false without
                // calling the delegate.
                if (!ENABLE || !LOADED || !STARTED)
                {
                    _CONNECTED = false;
                    return _CONNECTED;
                }
                if (DEL_GET_CONNECTED != null)
                {
                    // With no delegate assigned, the link always reads as disconnected.
                    _CONNECTED = DEL_GET_CONNECTED();
                }
                else _CONNECTED = false;
                return _CONNECTED;
            }
        }

        private int _TRY_TO_CONNECT_Interval = 2000;
        [System.ComponentModel.Category("CONNECTION")]
        public int TRY_TO_CONNECT_Interval
        {
            set
            {
                // Values below 20 are raised to 20 and the timer gets one more millisecond, e.g. 5
                // becomes 20 and a 21 ms timer.
                if (value < 20) value = 20;
                _TRY_TO_CONNECT_Interval = value;
                if (timer_TRY_TO_CONNECT != null) timer_TRY_TO_CONNECT.Interval = value + 1;
            }
        }
        /// <summary>
        /// Requires ENABLE; the enabled connect timer is what SET_STATUS reports as CONNECTING, but
        /// STATUS is not recomputed here.
        /// </summary>
        public void TRY_TO_CONNECT()
        {
            if (!ENABLE) { MSG("NOT ENABLED"); return; }

            if (!timer_TRY_TO_CONNECT.Enabled)
            {
                timer_TRY_TO_CONNECT.Enabled = true;
            }
            MSG("TRY TO Connect");
        }

        public event EventHandler EVENT_CONNECT_COMMAND;

        public event EventHandler EVENT_DISCONNECT_COMMAND;

        /// <summary>
        /// The connected event is raised with a null sender, the disconnected one below with this
        /// object.
        /// </summary>
        public void RUN_EVENT_CONNECTED()
        {
            if (EVENT_CONNECTED != null) EVENT_CONNECTED(null, new EventArgs());
        }
        public  void RUN_EVENT_DISCONNECTED()
        {
            if (EVENT_DISCONNECTED != null) EVENT_DISCONNECTED(this, new EventArgs());
        }
        public void DISCONNECT()
        {

            // Both timers are disabled before the disconnect command is raised, so the final
            // SET_STATUS no longer reports CONNECTING.
            timer_TRY_TO_CONNECT.Enabled = false;
            timer_RUN_REQUEST.Enabled = false;

            MSG("DisConnecting");
            if (EVENT_DISCONNECT_COMMAND != null)
                EVENT_DISCONNECT_COMMAND(this, new EventArgs());
            SET_STATUS();

        }




        private string _IP_Address = "127.0.0.1";
        [System.ComponentModel.Category("CONNECTION")]
        public string IP_Address
        {
            get
            {
                return _IP_Address;
            }
            set
            {
                // A null value is ignored and the previous address kept.
                if (value != null)
                    _IP_Address = value;
            }
        }

        private UInt16 _PORT = 502;
        [System.ComponentModel.Category("CONNECTION")]
        public UInt16 PORT
        {
            get
            {
                return _PORT;
            }
            set
            {
                _PORT = value;
            }
        }

        private int _RUN_REQUEST_Interval = 500;
        [System.ComponentModel.Category("CONNECTION")]
        public int RUN_REQUEST_Interval
        {
            get
            {
                return _RUN_REQUEST_Interval;
            }
            set
            {
                // Same clamping as TRY_TO_CONNECT_Interval: values below 20 become 20 and the
                // timer runs at value + 1 ms.
                if (value < 20) value = 20;
                _RUN_REQUEST_Interval = value;
                if (timer_RUN_REQUEST != null) timer_RUN_REQUEST.Interval = value + 1;
            }
        }

        [System.ComponentModel.Category("CONNECTION")]
        public CONNECTION.TYPE CONNECTION_TYPE { get; set; }
        byte slaveID = 1;
        [System.ComponentModel.Category("CONNECTION")]

        public byte SlaveID
        {
            set
            {
                slaveID = value;
            }
        }
        int baudRate = 9600;
        [System.ComponentModel.Category("CONNECTION")]

        public int Baudrate
        {
            set
            {
                baudRate = value;
            }
        }
        /// <summary>
        /// Pings IP_Address with a 10-second timeout and returns true only for a Success status; a
        /// null reply, any other status or an exception is logged and gives false.
        /// </summary>
        public bool PingPlc()
        {

            try
            {
                using Ping pingSender = new Ping();
                PingReply reply = pingSender.Send(IP_Address, 10000);
                string ss = "";
                if (reply != null) ss = reply.Status.ToString();
                if (ss == String.Empty)
                {
                    MSG("PING NOT OK NULL STATUS:" + IP_Address);
                    return false;
                }
                if (ss == "Success")
                {
                    MSG("PING OK: " + IP_Address);
                    return true;
                }
                else
                {
                    MSG("PING NOT OK:" + IP_Address);
                    MSG(ss);
                    return false;
                }
            }
            catch (Exception ex)
            {
                MSG(ex.ToString());
                return false;
            }
        }

        public bool[] SLAVES_STATUS = new bool[255];
        public bool Test_PORT(string IP, int PORT, int TIMEOUT)
        {
            Socket SOCKET_TEST = null; ;

            try
            {
                // TIMEOUT is in milliseconds.
                TimeSpan waitTime = TimeSpan.FromMilliseconds(TIMEOUT);
                // IPAddress.Parse needs a literal address; a host name throws, and the catch turns
                // that into false.
                SOCKET_TEST = new Socket(IPAddress.Parse(IP).AddressFamily,
                                        SocketType.Stream, ProtocolType.Tcp);

                IAsyncResult result = SOCKET_TEST.BeginConnect(IP, PORT, null, null);

                // The wait also ends when the connect fails quickly; EndConnect then throws and
                // the catch returns false, so true means the connect completed within TIMEOUT.
                if (result.AsyncWaitHandle.WaitOne(waitTime, true))
                {
                    SOCKET_TEST.EndConnect(result);
                    // Disconnect(false) ends the test connection; the finally block still closes
                    // the socket on every path.
                    SOCKET_TEST.Disconnect(false);
                    MSG("PORT IS OPEN: " + IP + ":" + PORT);
                    return true;
                }
                else
                {
                    SOCKET_TEST.Close();
                    MSG("CANNOT OPEN PORT: " + IP + ":" + PORT);
                    return false;
                }
            }
            catch (Exception ex)
            {
                MSG(ex.ToString());
                return false;
            }
            finally { if (SOCKET_TEST != null) SOCKET_TEST.Close(); }
        }


        int busy_timeout = 1000;
        [System.ComponentModel.Category("CONNECTION")]
        public int BUSY_TIMEOUT
        {
            get
            {
                return busy_timeout;
            }
            set
            {
                busy_timeout = value;
                // System.Timers.Timer rejects an interval of zero or less, so such a value throws
                // here.
                timerPORT_IS_LONG_BUSY.Interval = value;
            }
        }
        /// <summary>
        /// Watchdog for a stuck port: when BUSY_TIMEOUT passes it stops itself, forces PORT_BUSY
        /// back to false and logs the running count through ERR into ALL_ERR_MESSAGES.
        /// </summary>
        void timerPORT_IS_LONG_BUSY_Tick(object sender, EventArgs e)
        {
            timerPORT_IS_LONG_BUSY.Enabled = false;
            PORT_BUSY = false;
            PORT_IS_LONG_BUSY_COUNT++;
            ERR("PORT_IS_LONG_BUSY_COUNT=" + PORT_IS_LONG_BUSY_COUNT.ToString());

        }


        public MY_CLASS2.ARRAY.FIFO_BUFFER READ_REQUEST = new MY_CLASS2.ARRAY.FIFO_BUFFER(20);
        public MY_CLASS2.ARRAY.FIFO_BUFFER WRITE_REQUEST = new MY_CLASS2.ARRAY.FIFO_BUFFER(10);







        public bool ENABLE
        {
            get
            {
                return _ENABLE;
            }
            set
            {
                _ENABLE = value;
                if (LOADED == false) return;
                // Turning off stops both timers and raises the disconnect command; turning on only
                // recomputes STATUS and does not start connecting.
                if (!ENABLE)
                {
                    STOP_READ_FROM_PLC(null, new EventArgs());
                    DISCONNECT();
                }
                SET_STATUS();
            }
        }


        private void PARAM_LOAD()
        {
            // Entries are registered with defaults before LOAD and read back after it; the file
            // name is fixed.
            PARAM = new PARAM_class("MODBUS5_PARAM.CSV");
            PARAM.ADD("ENABLE", PlcTypeCode.BOOL, false);
            PARAM.ADD("ALARM_SOUND_enabled", PlcTypeCode.BOOL, false);
            PARAM.ADD("ALARM_SOUND", PlcTypeCode.STRING, " ");
            PARAM.ADD("Alarm_Interval", PlcTypeCode.DINT, 10);
            PARAM.ADD("INFO", PlcTypeCode.STRING, "HELLO");
            PARAM.ADD("IP_Address", PlcTypeCode.STRING, "127.0.0.1");
            PARAM.ADD("PORT", PlcTypeCode.DINT, (UInt16)502);
            PARAM.ADD("SerialPort_NAME", PlcTypeCode.STRING, "COM2");
            PARAM.ADD("SlaveID", PlcTypeCode.USINT, 1);
            PARAM.ADD("Baudrate", PlcTypeCode.DINT, 9600);

            // The current CONNECTION_TYPE serves as this entry's default and is parsed back with
            // CONNECTION.GET_TYPE after loading.
            PARAM.ADD("CONNECTION_TYPE", PlcTypeCode.STRING, CONNECTION_TYPE.ToString());
            PARAM.LOAD();
            // Alarm_Interval is in seconds: the default 10 gives a 10001 ms alarm timer.
            timerALARM_SOUND.Interval = PARAM.GET("Alarm_Interval").TO_Int32() * 1000 + 1;
            IP_Address = PARAM.GET("IP_Address").TO_STRING();
            PORT = PARAM.GET("PORT").TO_UInt16();
            SlaveID = PARAM.GET("SlaveID").TO_BYTE();
            Baudrate = PARAM.GET("Baudrate").TO_Int32();
            var x = PARAM.GET("Parity").TO_STRING();
            var y = PARAM.GET("StopBits").TO_STRING();
            var TP = PARAM.GET("CONNECTION_TYPE").TO_STRING();
            CONNECTION_TYPE = CONNECTION.GET_TYPE(TP);

        }

        public bool ALARM { set { _ALARM = value; } }
        private void TimerALARM_SOUND_Tick(object sender, EventArgs e)
        {

            try
            {
                // With no parameters loaded, the alarm sound counts as enabled.
                Boolean ALARMSOUNDenabled = true;
                // The error event is raised only while the alarm sound is enabled and the alarm is
                // on.
                if (PARAM != null) ALARMSOUNDenabled = PARAM.GET("ALARM_SOUND_enabled").TO_BOOL();
                string SOUND = "SSSS";
                // The alarm reuses EVENT_ERROR, passing the fixed string as sender in place of an
                // error line.
                if (ALARMSOUNDenabled && _ALARM) EVENT_ERROR?.Invoke(SOUND, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MSG(ex.Message); MSG(": Timer alarm sound tik");
            }
        }



    }


}
