using System;
using Android.App;
using Android.Widget;

namespace MY_CONTROLS_AND
{
    public static class VIEW
    {
        /// <summary>
        /// Sets the text on the UI thread; nothing if the activity or the view is null.
        /// </summary>
        public static void SET_TEXT(Activity activity, TextView CONTROL, string TEXT)
        {
            try
            {
                if (activity == null) { return; }
                if (CONTROL == null) { return; }
                activity.RunOnUiThread(() => { CONTROL.Text = TEXT; });
            }
            catch (Exception) { }
        }
    }
}
