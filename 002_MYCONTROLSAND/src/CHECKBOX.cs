using System;
using Android.App;
using Android.Content;
using Android.Widget;

namespace MY_CONTROLS_AND
{
    /// <summary>
    /// Check box whose value is pushed from code with SET.
    /// </summary>
    public class CHECKBOX : CheckBox
    {
        public CHECKBOX(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Sets the box on the UI thread, only when the value differs; the change raises
        /// CheckedChange.
        /// </summary>
        public void SET(Activity activity, bool VALUE)
        {
            try
            {
                if (activity == null) { return; }
                activity.RunOnUiThread(() => { if (this.Checked != VALUE) { this.Checked = VALUE; } });
            }
            catch (Exception) { }
        }
    }
}
