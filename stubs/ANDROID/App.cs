// Stand-in for the Android platform (no Android workload here): the activity, its start and its
// UI thread, with only the members MELVOMEX and MY_CONTROLS_AND call and the launcher needs.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.Content
{
    public class Context { }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    /// <summary>
    /// One screen: SetContentView inflates a layout, FindViewById searches it. All UI work runs
    /// one at a time on the one UI thread.
    /// </summary>
    public class Activity : Content.Context
    {
        static readonly BlockingCollection<Action> UI_QUEUE = new BlockingCollection<Action>();
        static readonly Thread UI_THREAD = START_UI_THREAD();

        public View ContentView { get; private set; }

        /// <summary>
        /// Starts the activity as Android does; the launcher calls it on the UI thread.
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        /// <summary>
        /// Ends the activity as Android does when the user leaves it; the launcher calls it on the
        /// UI thread.
        /// </summary>
        public void PerformDestroy() { OnDestroy(); }

        protected virtual void OnDestroy() { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void SetContentView(int layoutResID) { ContentView = LayoutInflater.FromContext(this).Inflate(layoutResID, null, false); }

        public T FindViewById<T>(int id) where T : View { return ContentView?.FindViewById<T>(id); }

        /// <summary>
        /// Runs the action at once on the UI thread, else queues it there, as Android does.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == UI_THREAD) { action(); } else { UI_QUEUE.Add(action); }
        }

        static Thread START_UI_THREAD()
        {
            Thread UI = new Thread(() => { foreach (Action A in UI_QUEUE.GetConsumingEnumerable()) { A(); } }) { IsBackground = true, Name = "UI" };
            UI.Start();
            return UI;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace Xamarin.Essentials
{
    /// <summary>
    /// Nothing to set up and no permission to ask for here.
    /// </summary>
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}
