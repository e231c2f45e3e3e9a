/*
 * Hosts three pages in one landscape launcher activity, links them into a cycle of next and
 * previous moves, and opens on the controller page. A 50 ms timer hops to the UI thread and hands
 * the controller object held by the controller page to the home page, so both pages refer to the
 * same object once it exists.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Widget;
using Xamarin.Essentials;
using Android.Content.PM;
using Android.Views;
using System;
using Android.Graphics;
using Android.Content;
using Android.Text;
using System.Timers;
using static MY_CLASS2.CONVERT;
using static MY_CLASS2.ERROR;
using Android.Runtime;

using MY_CLASS2;
using MY_CONTROLS_AND;
using MY_PLC_NET2;

namespace MELVOMEX
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", MainLauncher = true, ScreenOrientation = ScreenOrientation.Landscape)]
    public class MainActivity : AppCompatActivity 
    {
        FORM_HOME? HOME;
        FORM_PLC? PLC_FORM;
        FORM_MSG? MSG_FORM;
        
        /// <summary>
        /// Passes permission results to Xamarin.Essentials first, so its pending permission
        /// requests can complete, and then to the base activity.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnCreate(Android.OS.Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Runs before any page is created, so Essentials is ready for the pages.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            PLC_FORM = new(this);
            HOME = new(this);
            MSG_FORM = new(this);

            // Next moves go home → controller → message → home, and previous moves go message →
            // controller → home; the home page gets no previous handler. Handlers are attached
            // only after all three pages exist.
            HOME.EVENT_GOTO_NEXT_FORM += PLC_FORM.SHOW;
            PLC_FORM.EVENT_GOTO_NEXT_FORM += MSG_FORM.SHOW;

            PLC_FORM.EVENT_GOTO_PREV_FORM += HOME.SHOW;
            MSG_FORM.EVENT_GOTO_NEXT_FORM += HOME.SHOW;
            MSG_FORM.EVENT_GOTO_PREV_FORM += PLC_FORM.SHOW;

            // The handler is attached before Start so that no tick fires without it.
            Timer_REFRESH.Elapsed += MAIN_REFRESH; 
            Timer_REFRESH.Start();

            PLC_FORM.SHOW();
        }

        /// <summary>
        /// Stops the refresh, the pages' timers and the controller link, so nothing runs on for an
        /// activity that is gone.
        /// </summary>
        protected override void OnDestroy()
        {
            Timer_REFRESH.Stop();
            HOME?.EXIT();
            PLC_FORM?.EXIT();
            MSG_FORM?.EXIT();
            if (PLC_FORM?.PLC1 != null) PLC_FORM.PLC1.MODULE.ENABLE = false;
            base.OnDestroy();
        }

        private void MAIN_REFRESH(object? sender, ElapsedEventArgs e)
        {
            try
            {
                // System.Timers.Timer raises Elapsed on a pool thread, so the work is posted to
                // the UI thread; this catch covers only the posting, not exceptions raised later
                // inside ag.
                RunOnUiThread(ag);

            }
            catch (Exception ex)
            {
                ERROR.ERR("READ_WRITE_TimerElapsed" + ex.Message);
            }
        }

        int LAYOUT_NUMBER=0;
        int LAYOUT_CHANGE_COUNT=0;
        /// <summary>
        /// A 50 ms interval gives about 20 syncs per second, running until OnDestroy stops it.
        /// </summary>
        System.Timers.Timer Timer_REFRESH = new(50);
        /// <summary>
        /// Copies the controller object from the controller page to the home page only when both
        /// pages and the object exist, so early ticks do nothing. Repeating it on every tick also
        /// passes on any later replacement of the object.
        /// </summary>
        void ag()
        {
            if (PLC_FORM != null )
            {
                if (PLC_FORM.PLC1 != null)
                {
                    if (HOME != null)
                    {
                        HOME.PLC1 = PLC_FORM.PLC1;
                    }
                }
            }
        }
    }
}
