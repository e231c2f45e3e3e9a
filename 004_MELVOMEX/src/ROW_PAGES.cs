/*
 * Defines a row view that fills itself from the ROW_PAGES layout when it is built from XML.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Views.ViewGroup;
using static MY_CLASS2.CONVERT;
using MY_CLASS2;
using MY_CONTROLS_AND;
using MY_PLC_NET2;



namespace MELVOMEX;

public class ROW_PAGES : RelativeLayout
{
    public TextView txtValue;
    /// <summary>
    /// The runtime uses this to wrap an existing Java instance, and it inflates nothing.
    /// </summary>
    public ROW_PAGES(nint handle, JniHandleOwnership transfer) : base(handle, transfer)
    {

    }

    public ROW_PAGES(Context context, IAttributeSet attrs) : base(context, attrs)
    {
        // attachToRoot is true, so the inflated views become children of this layout.
        LayoutInflater.FromContext(context)?.Inflate(Resource.Layout.ROW_PAGES, this, true);
        LOAD();
    }

    private void LOAD()
    {
    }
}
