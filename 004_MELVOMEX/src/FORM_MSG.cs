/*
 * Shows the shared message and error text. SHOW loads the FORM_MSG layout, marks its own
 * navigation button, wires the next and previous buttons, and binds two LABEL wrappers. REFRESH
 * copies the static MSG.MESSAGE and ERROR.ERRORS strings into those labels. It runs once directly
 * from SHOW and then on every 100 ms tick while ENTERED keeps the timer enabled. Navigation clicks
 * call EXIT, which stops the timer, before raising the page-change events.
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

namespace MELVOMEX
{
    public class FORM_MSG
    {
        public Android.App.Activity activity;

        LABEL txtMSG;
        LABEL txtERROR;



        public FORM_MSG(Android.App.Activity mainActivity)
        {

            activity = mainActivity;
         
            // Each instance has its own timer for its REFRESH. It stays off until SHOW sets
            // ENTERED.
            if (TimerRefreshCONTROLS != null)
            {
                // The body runs after the field initializer, so REFRESH is attached once to this
                // instance's own timer.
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
        const int ID_BUTTON_THIS = Resource.Id.BUTTON_MSG;
        const int ID_BUTTON_NEXT_FORM = 2131230847;
        const int ID_BUTTON_PREV_FORM = 2131230850;
        public System.Timers.Timer TimerRefreshCONTROLS = new System.Timers.Timer(100);
        public void SHOW()
        {
            try
            {

                if (activity == null) return;
                activity.SetContentView(Resource.Layout.FORM_MSG);

    

                BUTTON_THIS = activity.FindViewById<Button>(ID_BUTTON_THIS);
                // The colour change is posted through RunOnUiThread so it is applied on the
                // Android UI thread; black on orange marks this page's button as the current page.
                if (BUTTON_THIS != null) activity.RunOnUiThread(() =>
                {
                    BUTTON_THIS.SetTextColor(Color.Black);
                    BUTTON_THIS.SetBackgroundColor(Color.Orange);
                });

                BUTTON_NEXT_FORM = activity.FindViewById<Button>(ID_BUTTON_NEXT_FORM);
                if (BUTTON_NEXT_FORM != null) BUTTON_NEXT_FORM.Click += new EventHandler(GOTO_NEXT_FORM_Click);


                BUTTON_PREV_FORM = activity.FindViewById<Button>(ID_BUTTON_PREV_FORM);
                if (BUTTON_PREV_FORM != null) BUTTON_PREV_FORM.Click += new EventHandler(GOTO_PREV_FORM_Click);


         
                // The LABEL objects are built on the first SHOW; on later visits RESTORE is called
                // on the existing objects instead of creating new wrappers.
                if (txtMSG == null) txtMSG = new LABEL(activity, Resource.Id.txtMSG); else txtMSG.RESTORE();
                if (txtERROR == null) txtERROR = new LABEL(activity, Resource.Id.txtERROR); else txtERROR.RESTORE();


                // One direct REFRESH fills the labels at once, so the text does not wait for the
                // first 100 ms tick; ENTERED is set afterwards to start the timer.
                REFRESH(null, null);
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

                if (activity == null) return;

                // Both strings are read fresh on every call, so text added to MSG or ERROR after
                // the page opened appears within one tick.
                if (txtMSG != null) txtMSG.TEXT = MY_CLASS2.MSG.MESSAGE;
                if (txtERROR != null) txtERROR.TEXT = MY_CLASS2.ERROR.ERRORS;

            }
            catch (Exception ex)
            {

                ERROR.ERR(ex);
            }
        }


        /// <summary>
        /// Stops the timer through EXIT before raising the event, with the int 1 as sender.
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
        public bool ENTERED
        {
            get
            {
                return _ENTERED;
            }
            set
            {

                _ENTERED = value;


                if (TimerRefreshCONTROLS != null)
                {
                    // Besides storing the flag, starting or stopping the timer is the only effect;
                    // REFRESH in this class does not test ENTERED itself.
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
        /// Has the EventHandler signature so EXIT can be subscribed to an event.
        /// </summary>
        public void EXIT(object o, EventArgs e)
        {
            EXIT();
        }





      
    }


    
}
