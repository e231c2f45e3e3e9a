// Stand-in for the Android platform's widgets: text, edit fields, buttons, check boxes and layouts
// that keep their text, colours and checked state and raise their events. They draw nothing.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string TEXT = "";
        public Color? TextColor { get; private set; }
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { TEXT = (attrs as XML_ATTRIBUTES)?.TEXT ?? ""; }

        /// <summary>
        /// Never null; every change raises AfterTextChanged.
        /// </summary>
        public string Text
        {
            get { return TEXT; }
            set { TEXT = value ?? ""; AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs()); }
        }

        public void SetTextColor(Color color) { TextColor = color; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context, null) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// In this stub, this constructor and the next ignore their style arguments, unlike
        /// Android, which applies the given style attribute and resource.
        /// </summary>
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
        /// <summary>
        /// This stub ignores the Java handle and makes a new field with no id or text, unlike
        /// Android, which wraps the existing Java object.
        /// </summary>
        public EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(null, null) { }

        /// <summary>
        /// Del deletes the last character.
        /// </summary>
        protected override bool ON_KEY(Keycode keyCode)
        {
            // Android deletes the character before the cursor, or the selection; this stub has no
            // cursor.
            if (keyCode != Keycode.Del || Text == "") { return false; }
            Text = Text.Substring(0, Text.Length - 1);
            return true;
        }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        bool CHECKED;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// A change raises CheckedChange; setting the same value raises nothing.
        /// </summary>
        public bool Checked
        {
            get { return CHECKED; }
            set
            {
                if (CHECKED == value) { return; }
                CHECKED = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public void Toggle() { Checked = !Checked; }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; private set; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
