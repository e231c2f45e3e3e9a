/*
 * Wraps a TextView that it finds by id in an activity, instead of subclassing it. The activity and
 * id are kept so RESTORE can find the view again after the layout is recreated, carrying the shown
 * text over. Reads of TEXT go to the view directly, while every write is posted to the activity's
 * UI thread.
 */
using System;

namespace MY_CONTROLS_AND
{
    public class LABEL
    {
        private Android.App.Activity activity;
        private int ID;
        private Android.Widget.TextView CONTROL;
        private Android.Graphics.Color color, back_color;
        

        /// <summary>
        /// With a null activity no field is set, so TEXT later returns "" and every setter and
        /// RESTORE do nothing.
        /// </summary>
        public LABEL(Android.App.Activity _activity, int _ID)
        {
            if(_activity == null) { return; }
            activity = _activity;
            ID = _ID;
            NEW(_activity, ID);
        }
        private void NEW(Android.App.Activity activity, int ID)
        {
            try
            {
                if (activity == null) { return; }
                CONTROL = activity.FindViewById<Android.Widget.TextView>(ID);

            }
            catch(Exception) { }
        }
        /// <summary>
        /// With no view bound yet it only looks the view up; otherwise it saves the current text,
        /// binds the newly found view and writes the saved text into it.
        /// </summary>
        public void RESTORE()
        {
            try
            {
                if (activity == null) { return; }


                if(CONTROL == null)
                {
                    CONTROL = activity.FindViewById<Android.Widget.TextView>(ID);
                }
                else
                {
                    string BAK = this.TEXT;
                    CONTROL = activity.FindViewById<Android.Widget.TextView>(ID);
                    if(CONTROL != null)
                    {
                        this.TEXT = BAK;
                    }
                }
            }
            catch(Exception) { }
        }

        public string TEXT
        {
            get
            {
                // A missing view and a view with null Text both read as "", so callers never get
                // null.
                if (CONTROL == null) { return ""; }
                if (CONTROL.Text==null) { return ""; }
                else { return CONTROL.Text; }
            }
            set
            {
                if (CONTROL == null) { return; }
                // A null value is written as "".
                activity?.RunOnUiThread(() => { if (CONTROL.Text != null) { if (value != null) { this.CONTROL.Text = value; } else this.CONTROL.Text = ""; } });
            }
        }
        public Android.Graphics.Color COLOR
        {
            set
            {
                // The color is stored even when no view is bound yet.
                color = value;
                if (CONTROL == null) { return; }
                activity?.RunOnUiThread(() => { this.CONTROL.SetTextColor(value); });
            }
        }
        public Android.Graphics.Color BACK_COLOR
        {
            set
            {
                back_color = value;
                if (CONTROL == null) { return; }
                activity?.RunOnUiThread(() => { this.CONTROL.SetBackgroundColor(value); });
            }
        }
    }
}
