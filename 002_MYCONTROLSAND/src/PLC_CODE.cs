/*
 * Base for a PLC panel that finds its PLC_LAYOUT1 by id and tells subclasses when to bind the
 * controls and when to refresh the values. REFRESH_LAYOUT must run first: it stores the found
 * layout, and REFRESH_VALUE raises its event only once a layout is stored. Subclasses do their
 * work by subscribing to the two events.
 */
using System;
using System.Timers;

namespace MY_CONTROLS_AND
{
    public class PLC_CODE
    {
        public event EventHandler EVENT_REFRESH_VALUE;
        public event EventHandler EVENT_REFRESH_LAYOUT;

        public PLC_LAYOUT1 LAYOUT = null;
        public int PLC_LAYOUT_ID = 0;
        public int COUNT = 0;

        public Android.App.Activity activity = null;
        /// <summary>
        /// A 1 ms timer whose Elapsed handler adds one to COUNT.
        /// </summary>
        private System.Timers.Timer T = new System.Timers.Timer(1.0);

        public PLC_CODE(Android.App.Activity _activity , int _PLC_LAYOUT_ID)
        {
            try
            {
                // With a null activity the timer handler is not attached and both refresh methods
                // return at once.
                if (_activity == null) { return; }
                activity = _activity;
                PLC_LAYOUT_ID = _PLC_LAYOUT_ID;

                if (activity == null) { return; }
                T.Elapsed += T_Elapsed;
            }
            catch (Exception) { }
        }

        public void REFRESH_LAYOUT()
        {
            try
            {
                if (activity == null) { return; }

                // The layout is found again on each call, so a layout inflated anew replaces the
                // stored one; if none is found, the old one is kept and no event is raised.
                LAYOUT = activity.FindViewById<PLC_LAYOUT1>(PLC_LAYOUT_ID);

                if (LAYOUT == null) { return; }
                EVENT_REFRESH_LAYOUT?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception) { }
        }

        public void REFRESH_VALUE()
        {
            try
            {
                if (activity == null) { return; }
                if (LAYOUT == null) { return; }
                EVENT_REFRESH_VALUE?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception) { }
        }

        private void T_Elapsed(object sender, ElapsedEventArgs e)
        {
            ++COUNT;
        }
    }
}
