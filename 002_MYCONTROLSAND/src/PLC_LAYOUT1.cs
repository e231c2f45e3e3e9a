/*
 * A RelativeLayout that inflates the PLC_LAYOUT1 resource into itself and keeps its child controls
 * in public fields, so the PLC code can wire and fill them without its own lookups.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MY_CONTROLS_AND;

namespace MY_CONTROLS_AND
{
    public class PLC_LAYOUT1 : RelativeLayout
    {
        public Button bCONNECT, bDISCONNECT, bPING;
        public EDITTEXT tIP;
        public EDITTEXT RUN_REQUEST_Interval;
        public EDITTEXT BUSY_TIMEOUT;
        public CHECKBOX checkENABLED;
        public TextView STATUS;
        public TextView RESPONSE_TIME;

        /// <summary>
        /// This constructor does not inflate, so every control field stays null.
        /// </summary>
        public PLC_LAYOUT1(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public PLC_LAYOUT1(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            LayoutInflater inflater = LayoutInflater.FromContext(context);

            // With attachToRoot set to true the inflated children become children of this layout,
            // which the FindViewById calls below depend on.
            inflater?.Inflate(Resource.Layout.PLC_LAYOUT1, this, true);

            bCONNECT = FindViewById<Button>(Resource.Id.bCONNECT);
            bDISCONNECT = FindViewById<Button>(Resource.Id.bDISCONNECT);
            bPING = FindViewById<Button>(Resource.Id.bPING);

            checkENABLED = FindViewById<CHECKBOX>(Resource.Id.PLC_ENABLED);
            tIP = FindViewById<EDITTEXT>(Resource.Id.tIP);

            RUN_REQUEST_Interval = FindViewById<EDITTEXT>(Resource.Id.RUN_REQUEST_Interval);
            BUSY_TIMEOUT = FindViewById<EDITTEXT>(Resource.Id.BUSY_TIMEOUT);

            STATUS = FindViewById<TextView>(Resource.Id.PLC_STATUS);
            RESPONSE_TIME = FindViewById<TextView>(Resource.Id.PLC_RESPONSE_TIME);
        }
    }
}
