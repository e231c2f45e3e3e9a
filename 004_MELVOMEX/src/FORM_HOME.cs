/*
 * Drives a read-only status page: SHOW loads the FORM_HOME layout, binds LABEL wrappers and a
 * next-page button, then sets ENTERED, which enables a 100 ms System.Timers.Timer. Each tick runs
 * REFRESH. REFRESH reads input registers and discrete inputs from the PLC1 Modbus module and
 * writes them as text into the labels. Ticks do nothing until PLC1 is assigned from outside and
 * its module reports CONNECTED. Leaving the page goes through EXIT, which clears ENTERED and so
 * stops the timer, before a page-change event is raised.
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


namespace MELVOMEX
{
    public class FORM_HOME
    {
        public Android.App.Activity activity;
        /// <summary>
        /// Not created in this class; REFRESH returns early while it is null, so the labels keep
        /// their layout text until a PLC connection is supplied.
        /// </summary>
        public PLC_MODBUS1 PLC1;


        LABEL AIR;
        LABEL OUT_TEMP;
        LABEL FAN;
        LABEL Y1;
        LABEL Y3;
        LABEL FILTER;
        LABEL PLC_STATUS;


        int view_times = 0;




        public FORM_HOME(Android.App.Activity mainActivity)
        {

            activity = mainActivity; 

            // Each instance has its own timer for its REFRESH. It stays off until SHOW sets
            // ENTERED.
            if (TimerRefreshCONTROLS != null)
            {
                // Field initializers run before the constructor body, so TimerRefreshCONTROLS
                // already exists here and REFRESH is attached once per instance.
                TimerRefreshCONTROLS.Elapsed += new System.Timers.ElapsedEventHandler(REFRESH);
                TimerRefreshCONTROLS.Enabled = false;
                TimerRefreshCONTROLS.Stop();
            }
        }
        public void SHOW(object sender, EventArgs e)
        {
            SHOW();
        }

       
        Button BUTTON_THIS;
        Button BUTTON_NEXT_FORM;
        Button BUTTON_PREV_FORM;
        const int ID_BUTTON_THIS = 0;
        const int ID_BUTTON_NEXT_FORM = 2131230850;
        const int ID_BUTTON_PREV_FORM = 0;
        /// <summary>
        /// The interval is 100 ms, and Elapsed is raised on a thread-pool thread, so REFRESH runs
        /// off the Android UI thread.
        /// </summary>
        public System.Timers.Timer TimerRefreshCONTROLS = new System.Timers.Timer(100);
        public void SHOW()
        {
            if (activity == null) return;
            try
            {
                // SetContentView replaces the whole screen, so the button and labels are looked up
                // again on every SHOW; references from an earlier visit point at views that are no
                // longer displayed.
                activity.SetContentView(Resource.Layout.FORM_HOME);
      
                BUTTON_NEXT_FORM = activity.FindViewById<Button>(ID_BUTTON_NEXT_FORM);
                // The handler goes on the freshly inflated button, and a click leaves the page
                // through GOTO_NEXT_FORM_Click.
                if (BUTTON_NEXT_FORM != null) BUTTON_NEXT_FORM.Click += new EventHandler(GOTO_NEXT_FORM_Click);


                AIR = new LABEL(activity, Resource.Id.TEXT_AIR_TEMP);
                OUT_TEMP = new LABEL(activity, Resource.Id.TEXT_OUT_TEMP);
                FAN= new LABEL(activity, Resource.Id.TEXT_FAN_STATUS);
                Y1 = new LABEL(activity, Resource.Id.TEXT_Y1);
                Y3 = new LABEL(activity, Resource.Id.TEXT_Y3);
                FILTER= new LABEL(activity, Resource.Id.TEXT_FILTER);
                PLC_STATUS= new LABEL(activity, Resource.Id.TEXT_RUN_MODE);



                // Set last, after every label exists, because this starts the timer; SHOW does not
                // call REFRESH itself, so the first values appear about one 100 ms interval later.
                ENTERED = true;


            }

            catch (Exception ex)
            {

                // A failure while inflating or binding is reported here, and ENTERED is left
                // unchanged, so the timer stays off.
                ERROR.ERR(ex);


            }
        }
        void REFRESH(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {

                // Each guard ends only this tick; the next tick retries, so a lost connection just
                // freezes the values already shown.
                if (activity == null) return;
                if (PLC1 == null) return;
                if (PLC1.MODULE.CONNECTED == false) return;
                if (PLC1.MODULE.INPUT_REGISTERS == null) return;



                // GET_RUN_MODE turns the code in register index 2 into text, e.g. 5 becomes
                // "Normal run".
                string RUN_MODE = GET_RUN_MODE(PLC1.MODULE.INPUT_REGISTERS[2]);


                if (PLC_STATUS != null) PLC_STATUS.TEXT = RUN_MODE;


             
                // Register values are shown as their plain ToString text, with no scaling or
                // units.
                if (AIR != null) AIR.TEXT = PLC1.MODULE.INPUT_REGISTERS[6].ToString();
                if (OUT_TEMP != null) OUT_TEMP.TEXT = PLC1.MODULE.INPUT_REGISTERS[18].ToString();
              
                if (Y1 != null) Y1.TEXT = PLC1.MODULE.INPUT_REGISTERS[53].ToString();
                if (Y3 != null) Y3.TEXT = PLC1.MODULE.INPUT_REGISTERS[54].ToString();

                // This check comes after the register labels are written, so the register values
                // still update when the discrete-input array is missing.
                if (PLC1.MODULE.DISCRETE_INPUTS == null) return;


                if (FAN != null)
                {
                    bool DI_F1 = PLC1.MODULE.DISCRETE_INPUTS[(int)0];
                    bool DI_F05 = PLC1.MODULE.DISCRETE_INPUTS[(int)1];
                    // Bit 0 takes precedence over bit 1; when neither is set, FAN.TEXT is not
                    // assigned and keeps whatever it showed before.
                    if (DI_F1) FAN.TEXT = "Full Speed"; else if (DI_F05) FAN.TEXT = "Half Speed";
                }


                if (FILTER != null)
                {
                    bool DI_F1 = PLC1.MODULE.DISCRETE_INPUTS[(int)37];
                    if (DI_F1) FILTER.TEXT = "Normal"; else FILTER.TEXT = "ALARM"; ;
                }


            }
            catch (Exception ex)
            {

                // An exception in any tick, for example an index past the end of a shorter array,
                // is reported here and the timer keeps running.
                ERROR.ERR(ex);

            }
        }

        /// <summary>
        /// Maps codes 0 to 11 to text; any other value, e.g. 12 or -1, falls to default and returns
        /// the initial "Disabled".
        /// </summary>
        public string GET_RUN_MODE(int RUN_MD)
        {

            string RUN = "Disabled";
            try
            {
               
                   
                    switch (RUN_MD)
                    {
                        case 0: RUN = "Stopped";break;
                        case 1: RUN = "Starting up"; break;
                        case 2: RUN = "Starting reduced speed"; break;
                        case 3: RUN = "Starting full speed"; break;
                        case 4: RUN = "Starting normal run"; break;
                        case 5: RUN = "Normal run"; break;
                        case 6: RUN = "Support heating"; break;
                        case 7: RUN = "Support cooling"; break;
                        case 8: RUN = "CO2 run"; break;
                        case 9: RUN = "Night cooling"; break;
                        case 10: RUN = "Full speed stop"; break;
                        case 11: RUN = "Stopping fan"; break;
                       
                        default:
                            break;
                    }

           

            }

            catch (Exception ex)
            {

                ERROR.ERR(ex);
      
            }

            return RUN;
        }

      


        /// <summary>
        /// EXIT runs first so this page's timer is stopped before listeners switch pages; the event
        /// carries the boxed int 1 as sender, not the button.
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
            set {

                _ENTERED = value;

                
                if (TimerRefreshCONTROLS != null)
                {
                   
                    // On System.Timers.Timer, setting Enabled to true starts counting the interval
                    // from now, and setting it to false stops further ticks.
                    TimerRefreshCONTROLS.Enabled = value;

                



                }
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
    }

}
