/*
 * A text field that reports an edit only when the user presses Enter after changing the text, and
 * that lets code write values without raising those reports. AfterTextChanged marks a pending edit
 * in CHANGED, and an Enter key with a pending edit calls RUN_EVENT, which raises both public
 * events. SET posts its write to the UI thread with EVENT_BLOCK raised, so the change caused by
 * that write is neither marked nor reported. While the field has focus, SET_BLOCK is true and SET
 * skips the write, so polled values cannot overwrite what the user is typing.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace MY_CONTROLS_AND
{
    public class EDITTEXT : EditText
    {
        /// <summary>
        /// The sender passed to EVENT_TEXT_CHANGED is the current Text string, not the control;
        /// EVENT_CONTROL_CHANGED passes the control itself.
        /// </summary>
        public event EventHandler EVENT_TEXT_CHANGED;
        public event EventHandler EVENT_CONTROL_CHANGED;
        /// <summary>
        /// While true, text changes and Enter keys are ignored and RUN_EVENT raises nothing; SET
        /// holds it true until its UI-thread write has run.
        /// </summary>
        public bool EVENT_BLOCK = false;
        public bool SET_BLOCK = false;

        // KeyPress
        private bool CHANGED = false;

        /// <summary>
        /// Each constructor calls NEW, so the handlers are attached however the view is created,
        /// including inflation from layout XML through the attribute-set constructor.
        /// </summary>
        public EDITTEXT(Context context) : base(context) { NEW(); }
        public EDITTEXT(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { NEW(); }
        public EDITTEXT(Context context, Android.Util.IAttributeSet attrs, int A) : base(context, attrs, A) { NEW(); }
        public EDITTEXT(Context context, Android.Util.IAttributeSet attrs, int A, int B) : base(context, attrs, A, B) { NEW(); }
        public EDITTEXT(IntPtr JR, Android.Runtime.JniHandleOwnership JN) : base(JR, JN) { NEW(); }

        private void NEW()
        {
            try
            {
                this.AfterTextChanged += this_AfterTextChanged;

                // KeyPress
                this.KeyPress += CONTROL_KeyPress;

                this.FocusChange += EDITTEXT_FocusChange;
            }
            catch (Exception) { }
        }

        public void RUN_EVENT()
        {
            // Cleared before the block check, so a second Enter with no new edit raises nothing,
            // even when the first call was blocked.
            CHANGED = false;
            if(EVENT_BLOCK == true) { return; }                     // EVENT_BLOCK == TRUE
            if(EVENT_TEXT_CHANGED != null)
            {
                EVENT_TEXT_CHANGED(this.Text, new EventArgs());
            }
            if (EVENT_CONTROL_CHANGED != null)
            {
                EVENT_CONTROL_CHANGED(this, new EventArgs());
            }
        }

        private void EDITTEXT_FocusChange(object sender, FocusChangeEventArgs e)
        {
            if(e.HasFocus == true)
            {
                SET_BLOCK = true;
            }
            else
            {
                SET_BLOCK = false;
            }
        }

        private void this_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            if(EVENT_BLOCK == true) { return; }                     // EVENT_BLOCK == TRUE
            // Stays true until Enter is pressed or SET writes, so several keystrokes produce a
            // single report.
            CHANGED = true;
        }

        /// <summary>
        /// Every key goes on to the field, so typing and deleting still work.
        /// </summary>
        private void CONTROL_KeyPress(object sender, Android.Views.View.KeyEventArgs e)
        {
            e.Handled = false;
            if (EVENT_BLOCK == true) { return; }                     // EVENT_BLOCK == TRUE

            // Example: the user types "12" and presses Enter, so RUN_EVENT runs once; a second
            // Enter with no new edit finds CHANGED false and does nothing.
            if (e.KeyCode == Keycode.Enter)
            {
                if(CHANGED == true)
                {
                    RUN_EVENT();
                }
            }
        }

        #region "FUNCTION"

        /// <summary>
        /// VALUE is turned into text with ToString, and null becomes an empty string; a null
        /// activity or a focused field leaves the text unchanged.
        /// </summary>
        public void SET(Activity activity, object VALUE)
        {
            string S;

            try
            {
                if (SET_BLOCK == true) { return; }
                if (activity == null) { return; }

                // Raised before posting, so the AfterTextChanged caused by the write returns early
                // and leaves CHANGED false.
                EVENT_BLOCK = true;

                S = "";
                if (VALUE != null) { S = VALUE.ToString(); }
                // The text is written only when it differs, to avoid a needless text change.
                // EVENT_BLOCK is reset once the text is written on the UI thread.
                activity.RunOnUiThread(() =>
                {
                    if (this.Text != S) { this.Text = S; }
                    EVENT_BLOCK = false;
                    CHANGED = false;
                });
            }
            catch (Exception)
            {
                // If posting throws, the flags are reset here, so the field keeps reporting user
                // edits.
                EVENT_BLOCK = false;
                CHANGED = false;
            }
        }

        /// <summary>
        /// Both colors are applied together on the UI thread; with a null activity nothing is
        /// applied.
        /// </summary>
        public void SET_COLOR(Activity activity, Android.Graphics.Color TEXT_COLOR, Android.Graphics.Color BAK_COLOR)
        {
            try
            {
                if (activity == null) { return; }

                activity.RunOnUiThread(() =>
                {
                    this.SetTextColor(TEXT_COLOR);
                    this.SetBackgroundColor(BAK_COLOR);
                });
            }
            catch (Exception) { }
        }

        #endregion
    }
}
