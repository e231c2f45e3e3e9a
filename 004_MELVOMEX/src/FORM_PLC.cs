/*
 * Owns the PLC connection and its diagnostic page. The constructor creates a PLC_MODBUS1 control
 * and configures its MODULE: sizes, the read handler, routing of messages and errors to MSG and
 * ERROR, then ENABLE and START. On each event_READ_PLC, MODULE_event_READ_PLC requests input
 * registers and discrete inputs, which the pages then read from MODULE's arrays. SHOW loads the
 * FORM_PLC layout and enables a 100 ms timer. Its REFRESH updates the control's values and colours
 * eight labels from discrete inputs 13–16 and 25–28. Text and button handlers write settings
 * straight into MODULE.
 */
using System;

using MY_CLASS2;
using static MY_CLASS2.MSG;
using static MY_CLASS2.ERROR;
using System.Diagnostics;
using static MY_CLASS2.CONVERT;
using Android.App;
using MY_CONTROLS_AND;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Xamarin.Essentials;
using MY_PLC_NET2;
using Android.Text;
using Android.Runtime;


namespace MELVOMEX
{
    public class FORM_PLC
    {
        /// <summary>
        /// Public and replaceable: it is created in the constructor, and SHOW creates it again only
        /// if it has become null.
        /// </summary>
        public PLC_MODBUS1 PLC1;
        public Android.App.Activity activity;
        Button bCONNECT;
        Button bDISCONNECT;
        Button bPING;
        Button bTEST;
        AutoCompleteTextView tIP;
        AutoCompleteTextView tPORT;
        EditText RUN_REQUEST_Interval;
        EditText BUSY_TIMEOUT;
        CheckBox checkENABLED;
        CheckBox SEND_RECIVE;
        CheckBox ALARM;
        LABEL STATUS;
        LABEL RESPONSE_TIME;
        LABEL RESPONSE_FUNCTION_OK_COUNT;
        LABEL RESPONSE_LEN_OK_COUNT;
        LABEL PORT_IS_LONG_BUSY_COUNT;
        LABEL EXCEPTION_ALL_COUNT;
        LABEL EXCEPTION_CONNECTION_COUNT;
        LABEL EXCEPTION_CODE_COUNT;
        LABEL EXCEPTION_SLAVE_DEVICE_COUNT;
        LABEL RESPONSE_FUNCTION_ERR_COUNT;
        LABEL RESPONSE_LEN_ERR_COUNT;
        LABEL FAULT_MESSAGE_COUNT;




        LABEL DI1;
        LABEL DI2;
        LABEL DI3;
        LABEL DI4;
        LABEL DO1;
        LABEL DO2;
        LABEL DO3;
        LABEL DO4;


        public static ushort WRITEC = 0;
        public static ushort SEND_COUNTER = 0;
        public static ushort RECIVE_COUNTER = 0;
  





        public FORM_PLC(Android.App.Activity mainActivity)
        {


            activity = mainActivity;

            // Each instance has its own timer for its REFRESH.
            if (TimerRefreshCONTROLS != null)
            {
                TimerRefreshCONTROLS.Elapsed += new System.Timers.ElapsedEventHandler(REFRESH);
                TimerRefreshCONTROLS.Enabled = false;
                TimerRefreshCONTROLS.Stop();
            }
             // Created after the timer is wired and before PLC1_Init, which goes through PLC1 on
             // every line.
             PLC1 = new MY_CONTROLS_AND.PLC_MODBUS1(activity, Resource.Id.PLC_MODBUS1);

            PLC1_Init();

        }

        /// <summary>
        /// Order matters: Init comes first because every later step uses PLC1.MODULE, and ENABLE
        /// and START come last so the module starts with its sizes and handlers already set. An
        /// exception is reported as text prefixed with "PLC1_Init()" and skips the remaining steps.
        /// </summary>
        private void PLC1_Init()
        {
            try
            {
                PLC1.Init();
                



                // Connection and size settings are assigned before the module is enabled and
                // started.
                PLC1.MODULE.IP_Address = "192.168.1.9";
                PLC1.MODULE.INPUT_REGISTER_COUNT = 100;
                PLC1.MODULE.DISCRETEI_NPUTS_COUNT = 100;
                PLC1.MODULE.event_READ_PLC += MODULE_event_READ_PLC;
                // Module messages and errors go to the same static MSG and ERROR classes whose
                // text FORM_MSG displays.
                PLC1.MODULE.EVENT_MESSAGE += MY_CLASS2.MSG.MSg;
                PLC1.MODULE.EVENT_ERROR += MY_CLASS2.ERROR.ERR;
                PLC1.MODULE.ENABLE = true;
                PLC1.MODULE.START();



            }
            catch (Exception ex) { ERROR.ERR("PLC1_Init()" + ex.Message); }

        }
        /// <summary>
        /// Runs each time the module raises event_READ_PLC and issues READ_IR(0, 55) and then
        /// READ_DI(0, 50). FORM_HOME indexes registers up to 54 and discrete inputs up to 37, and
        /// this form reads inputs 13 to 28.
        /// </summary>
        private void MODULE_event_READ_PLC(object sender, EventArgs e)
        {
            try
            {

                PLC1.MODULE.READ_IR(0, 55);
                PLC1.MODULE.READ_DI(0, 50); 



            }
            catch (Exception ex) { ERROR.ERR(ex); }
        }







        public void SHOW(object sender, EventArgs e)
        {
            SHOW();
        }
        Button BUTTON_THIS;
        Button BUTTON_NEXT_FORM;
        Button BUTTON_PREV_FORM;
        const int ID_BUTTON_THIS = 2131230850;
        const int ID_BUTTON_NEXT_FORM = Resource.Id.BUTTON_MSG;
        const int ID_BUTTON_PREV_FORM = 2131230847;
        /// <summary>
        /// Fires every 100 ms on a thread-pool thread while enabled; REFRESH is its only handler in
        /// this class.
        /// </summary>
        public System.Timers.Timer TimerRefreshCONTROLS = new System.Timers.Timer(100);
        public void SHOW()
        {
            try
            {

                if (activity == null) return;
                activity.SetContentView(Resource.Layout.FORM_PLC);



                BUTTON_THIS = activity.FindViewById<Button>(ID_BUTTON_THIS);
                // Posted to the UI thread; black on orange marks this page's own button as the
                // current page.
                if (BUTTON_THIS != null) activity.RunOnUiThread(() =>
                    {
                        BUTTON_THIS.SetTextColor(Color.Black);
                        BUTTON_THIS.SetBackgroundColor(Color.Orange);
                    });

                BUTTON_NEXT_FORM = activity.FindViewById<Button>(ID_BUTTON_NEXT_FORM);
                if (BUTTON_NEXT_FORM != null) BUTTON_NEXT_FORM.Click += new EventHandler(GOTO_NEXT_FORM_Click);


                BUTTON_PREV_FORM = activity.FindViewById<Button>(ID_BUTTON_PREV_FORM);
                if (BUTTON_PREV_FORM != null) BUTTON_PREV_FORM.Click += new EventHandler(GOTO_PREV_FORM_Click);







                // Runs only if PLC1 has been set to null. This path calls Init and routes messages
                // and errors. Unlike PLC1_Init, it does not set the sizes, subscribe
                // MODULE_event_READ_PLC or call START.
                if (PLC1 == null)
                {
                    PLC1 = new MY_CONTROLS_AND.PLC_MODBUS1(activity, Resource.Id.PLC_MODBUS1);
                    PLC1.Init();

                    PLC1.MODULE.EVENT_MESSAGE += MY_CLASS2.MSG.MSg;
                    PLC1.MODULE.EVENT_ERROR += MY_CLASS2.ERROR.ERR;
                }

                // Called on every SHOW, after SetContentView has installed a new layout.
                PLC1.REFRESH_LAYOUT();

                tPORT = activity.FindViewById<AutoCompleteTextView>(Resource.Id.tPORT);
                // Each edit of the port box is written to MODULE.PORT through
                // TPORT_AfterTextChanged.
                if (tPORT != null) tPORT.AfterTextChanged += TPORT_AfterTextChanged;
                bTEST = activity.FindViewById<Button>(Resource.Id.bTEST);
                if (bTEST != null) bTEST.Click += new EventHandler(BTEST_Click);

      


                // New wrappers are created on every SHOW so they refer to views in the layout that
                // was just loaded.
                DI1 = new LABEL(activity, Resource.Id.TEXT_DI1);
                DI2 = new LABEL(activity, Resource.Id.TEXT_DI2);
                DI3 = new LABEL(activity, Resource.Id.TEXT_DI3);
                DI4 = new LABEL(activity, Resource.Id.TEXT_DI4);

                DO1 = new LABEL(activity, Resource.Id.TEXT_DO1);
                DO2 = new LABEL(activity, Resource.Id.TEXT_DO2);
                DO3 = new LABEL(activity, Resource.Id.TEXT_DO3);
                DO4 = new LABEL(activity, Resource.Id.TEXT_DO4);




                // Starts the timer; there is no direct REFRESH call, so the labels keep their
                // layout colours until the first tick.
                ENTERED = true;

            }
            catch (Exception ex)
            {

                ERROR.ERR(ex);

            }
        }
        void REFRESH(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {

                // An Elapsed event that is already under way when EXIT disables the timer can
                // still arrive; this check makes it return without touching the views.
                if (ENTERED == false) return;
                if (activity == null) return;

                if (PLC1 == null) return;
                if (PLC1.MODULE == null) return;

                // Runs before the discrete-input check, so the control's own values update even
                // when DISCRETE_INPUTS is null.
                PLC1?.REFRESH_VALUE();






                if (PLC1.MODULE.DISCRETE_INPUTS == null) return;



                // All eight bits are read into locals before any label is changed: bits 13 to 16
                // drive DI1 to DI4, and bits 25 to 28 drive DO1 to DO4.
                bool WAIT = PLC1.MODULE.DISCRETE_INPUTS[(int)13];
                bool V_CMD = PLC1.MODULE.DISCRETE_INPUTS[(int)14];
                bool V_CON = PLC1.MODULE.DISCRETE_INPUTS[(int)15];


                bool V_CLOSE = PLC1.MODULE.DISCRETE_INPUTS[(int)16];

                bool DO_NO = PLC1.MODULE.DISCRETE_INPUTS[(int)25];
                bool DO_NC = PLC1.MODULE.DISCRETE_INPUTS[(int)26];
                bool OPEN_I = PLC1.MODULE.DISCRETE_INPUTS[(int)27];
                bool CLOSE_I = PLC1.MODULE.DISCRETE_INPUTS[(int)28];



                // Every label uses the same two-state scheme: a set bit gives black text on
                // yellow, and a clear bit gives white text on black. For example, bit 14 set
                // paints DI2 black on yellow.
                if (DI1 != null) if (WAIT) {
                        DI1.COLOR = Color.Black;
                        DI1.BACK_COLOR = Color.Yellow;
                    }
                    else {
                        DI1.COLOR = Color.White;
                        DI1.BACK_COLOR = Color.Black;
                    }

                if (DI2 != null) if (V_CMD)
                    {
                        DI2.COLOR = Color.Black;
                        DI2.BACK_COLOR = Color.Yellow;
                    }
                    else
                    {
                        DI2.COLOR = Color.White;
                        DI2.BACK_COLOR = Color.Black;
                    }

                if (DI3 != null) if (V_CON)
                    {
                        DI3.COLOR = Color.Black;
                        DI3.BACK_COLOR = Color.Yellow;
                    }
                    else
                    {
                        DI3.COLOR = Color.White;
                        DI3.BACK_COLOR = Color.Black;
                    }

                if (DI4 != null) if (V_CLOSE)
                    {
                        DI4.COLOR = Color.Black;
                        DI4.BACK_COLOR = Color.Yellow;
                    }
                    else
                    {
                        DI4.COLOR = Color.White;
                        DI4.BACK_COLOR = Color.Black;
                    }

                if (DO1 != null) if (DO_NO)
                    {
                        DO1.COLOR = Color.Black;
                        DO1.BACK_COLOR = Color.Yellow;
                    }
                    else
                    {
                        DO1.COLOR = Color.White;
                        DO1.BACK_COLOR = Color.Black;
                    }

                if (DO2 != null) if (DO_NC)
                    {
                        DO2.COLOR = Color.Black;
                        DO2.BACK_COLOR = Color.Yellow;
                    }
                    else
                    {
                        DO2.COLOR = Color.White;
                        DO2.BACK_COLOR = Color.Black;
                    }

                if (DO3 != null) if (OPEN_I)
                    {
                        DO3.COLOR = Color.Black;
                        DO3.BACK_COLOR = Color.Yellow;
                    }
                    else
                    {
                        DO3.COLOR = Color.White;
                        DO3.BACK_COLOR = Color.Black;
                    }

                if (DO4 != null) if (CLOSE_I)
                    {
                        DO4.COLOR = Color.Black;
                        DO4.BACK_COLOR = Color.Yellow;
                    }
                    else
                    {
                        DO4.COLOR = Color.White;
                        DO4.BACK_COLOR = Color.Black;
                    }




            }

            catch (Exception ex)
            {

                // A failure in a tick, such as a DISCRETE_INPUTS array too short for index 28, is
                // reported here and the timer keeps running.
                ERROR.ERR(ex);
            }
        }








        /// <summary>
        /// Passes the module's current address, its port cast to int and its BUSY_TIMEOUT to
        /// Test_PORT; nothing is done when PLC1 or its MODULE is null.
        /// </summary>
        private void BTEST_Click(object sender, EventArgs e)
        {
            try
            {
                if (PLC1 != null) if (PLC1.MODULE != null) PLC1.MODULE.Test_PORT(PLC1.MODULE.IP_Address, (int)PLC1.MODULE.PORT, PLC1.MODULE.BUSY_TIMEOUT);



            }
            catch (Exception ex) { ERROR.ERR(ex); }
        }

        /// <summary>
        /// Only MODULE is null-checked; if PLC1 itself is null, the resulting exception is caught
        /// and sent to ERROR.ERR.
        /// </summary>
        private void BPING_Click(object sender, EventArgs e)
        {
            try
            {
                if (PLC1.MODULE != null)
                {



                    PLC1.MODULE.PingPlc();


                }


            }
            catch (Exception ex) { ERROR.ERR(ex); }
        }

        private void BDISCONNECT_Click(object sender, EventArgs e)
        {
            try
            {

                PLC1.MODULE.DISCONNECT();



            }
            catch (Exception ex) { ERROR.ERR(ex); }
        }

        /// <summary>
        /// If MODULE is missing, Init is called first, and TRY_TO_CONNECT runs only when MODULE
        /// exists afterwards.
        /// </summary>
        private void BCONNECT_Click(object sender, EventArgs e)
        {
            try
            {
                if (PLC1.MODULE == null) PLC1.Init();
                if (PLC1.MODULE != null) PLC1.MODULE.TRY_TO_CONNECT();


            }
            catch (Exception ex) { ERROR.ERR(ex); }
        }
        /// <summary>
        /// Copies the checkbox state into MODULE.ENABLE; returns early while the checkbox field is
        /// unbound.
        /// </summary>
        private void CheckENABLED_CheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            try
            {

                if (checkENABLED == null) return;
                PLC1.MODULE.ENABLE = checkENABLED.Checked;







            }
            catch (Exception ex) { ERROR.ERR(ex); }
        }






        /// <summary>
        /// Converts the box text with CONVERT.TO_Int32 and stores it in MODULE.BUSY_TIMEOUT inside
        /// a RunOnUiThread action, which reads the text again when it runs.
        /// </summary>
        private void BUSY_TIMEOUT_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            try
            {
                if (BUSY_TIMEOUT != null) activity?.RunOnUiThread(() => { PLC1.MODULE.BUSY_TIMEOUT = CONVERT.TO_Int32(BUSY_TIMEOUT.Text); });

            }
            catch (Exception ex) { ERROR.ERR(ex); }

        }

        /// <summary>
        /// Follows the same pattern as the timeout box, but writes to MODULE.RUN_REQUEST_Interval.
        /// </summary>
        private void PLC_READ_INTERVAL_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            try
            {

                if (RUN_REQUEST_Interval != null) activity?.RunOnUiThread(() => { PLC1.MODULE.RUN_REQUEST_Interval = CONVERT.TO_Int32(RUN_REQUEST_Interval.Text); });




            }
            catch (Exception ex) { ERROR.ERR(ex); }
        }



        /// <summary>
        /// CONVERT.TO_UInt16 yields an unsigned 16-bit value, so the port stored in MODULE.PORT
        /// lies in 0 to 65535.
        /// </summary>
        private void TPORT_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            try
            {

                if (tPORT != null) activity?.RunOnUiThread(() => { PLC1.MODULE.PORT = CONVERT.TO_UInt16(tPORT.Text); });
            }
            catch (Exception ex) { ERROR.ERR(ex); }
        }

        /// <summary>
        /// Copies only non-null text into MODULE.IP_Address; the text is not parsed or checked
        /// here.
        /// </summary>
        private void TIP_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            try
            {
                if (tIP != null) if (tIP.Text != null) activity?.RunOnUiThread(() => { PLC1.MODULE.IP_Address = tIP.Text; });

            }
            catch (Exception ex) { ERROR.ERR(ex); }
    }



        /// <summary>
        /// Stops this page's timer through EXIT before raising the event, with the int 1 as sender.
        /// </summary>
        public void GOTO_PREV_FORM_Click(object sender, EventArgs e)
        {

            EXIT();
            EVENT_GOTO_PREV_FORM?.Invoke(1, e);
        }


        public void GOTO_NEXT_FORM_Click(object sender, EventArgs e)
        {
            EXIT();
            EVENT_GOTO_NEXT_FORM?.Invoke(1, e);

        }

        public event EventHandler EVENT_GOTO_NEXT_FORM;
        public event EventHandler EVENT_GOTO_PREV_FORM;



        bool _ENTERED = false;
        /// <summary>
        /// Setting this starts or stops this page's timer.
        /// </summary>
        public bool ENTERED {
            get
            {
                return _ENTERED;
            }
            // _ENTERED is stored before the timer is touched, and any exception from the timer is
            // swallowed, so the ENTERED check in REFRESH still follows the flag.
            set {
                try
                {
                    _ENTERED = value;


                    if (TimerRefreshCONTROLS != null)
                    {

                        TimerRefreshCONTROLS.Enabled = value;





                    }
                }
                catch { }
            }
        }



        public void EXIT()
        {
            try
            {

                ENTERED = false;


            }
            catch { }
        }
        /// <summary>
        /// Has the EventHandler signature so EXIT can be subscribed directly to an event.
        /// </summary>
        public void EXIT(object o, EventArgs e)
        {
            EXIT();
        }


        public static int ERR_COUNTER = 0;
    }

}
