// Stand-in for the phone's launcher: starts MELVOMEX's MainActivity as Android does, then takes
// commands from standard input, one a line, each run on the UI thread:
//   show            prints the screen, one view a line
//   click ID        clicks the view
//   type ID TEXT    focuses the field, deletes its text with Del, types TEXT and presses Enter,
//                   which ends the edit
//   check ID        toggles the check box
//   quit            ends the activity and stops (so does the end of input)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;

namespace PHONE
{
    public static class PHONE
    {
        static void Main()
        {
            Activity ACTIVITY = START();
            string LINE;
            while ((LINE = Console.ReadLine()) != null && LINE.Trim() != "quit")
            {
                if (LINE.Trim() != "") { Console.Write(COMMAND(ACTIVITY, LINE)); }
            }
            QUIT(ACTIVITY);
        }

        public static Activity START()
        {
            Activity ACTIVITY = new MELVOMEX.MainActivity();
            ON_UI_THREAD(ACTIVITY, () => ACTIVITY.PerformCreate(null));
            return ACTIVITY;
        }

        public static void QUIT(Activity ACTIVITY) { ON_UI_THREAD(ACTIVITY, () => ACTIVITY.PerformDestroy()); }

        // Runs the action on the UI thread and waits for it.
        static void ON_UI_THREAD(Activity ACTIVITY, Action ACTION)
        {
            using ManualResetEventSlim DONE = new ManualResetEventSlim();
            ACTIVITY.RunOnUiThread(() => { try { ACTION(); } finally { DONE.Set(); } });
            DONE.Wait();
        }

        /// <summary>
        /// Runs one command and returns what it prints.
        /// </summary>
        public static string COMMAND(Activity ACTIVITY, string LINE)
        {
            string[] WORDS = LINE.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string OUTPUT = "";
            Dictionary<int, string> NAMES = IDS();
            ON_UI_THREAD(ACTIVITY, () =>
            {
                if (WORDS[0] == "show") { OUTPUT = SHOW(ACTIVITY.ContentView, NAMES, new StringBuilder()).ToString(); return; }
                if (!new[] { "click", "type", "check" }.Contains(WORDS[0]) || WORDS.Length < 2) { OUTPUT = "unknown command: " + LINE.Trim() + "\n"; return; }
                View VIEW = NAMES.Where(I => I.Value == WORDS[1]).Select(I => ACTIVITY.FindViewById<View>(I.Key)).FirstOrDefault(V => V != null);
                if (VIEW == null) { OUTPUT = "unknown id: " + WORDS[1] + "\n"; return; }
                if (WORDS[0] == "click") { VIEW.PerformClick(); }
                else if (WORDS[0] == "type" && VIEW is EditText FIELD)
                {
                    FIELD.RequestFocus();
                    for (int i = FIELD.Text.Length; i > 0; i--) { FIELD.OnKeyDown(Keycode.Del); }
                    FIELD.Text += WORDS.Length > 2 ? WORDS[2] : "";
                    FIELD.OnKeyDown(Keycode.Enter);
                    FIELD.ClearFocus();
                }
                else if (WORDS[0] == "check" && VIEW is CompoundButton BOX) { BOX.Toggle(); }
                else { OUTPUT = "cannot " + WORDS[0] + " " + WORDS[1] + "\n"; }
            });
            return OUTPUT;
        }

        /// <summary>
        /// id name, type, text, text colour, background colour, checked.
        /// </summary>
        static StringBuilder SHOW(View VIEW, Dictionary<int, string> NAMES, StringBuilder OUTPUT)
        {
            if (VIEW == null) { return OUTPUT; }
            TextView TEXT = VIEW as TextView;
            OUTPUT.Append(NAMES.GetValueOrDefault(VIEW.Id, "-")).Append(' ').Append(VIEW.GetType().Name)
                .Append(" \"").Append(TEXT?.Text.Replace("\n", "\\n").Replace("\r", "\\r")).Append("\" ")
                .Append(TEXT?.TextColor?.ToString() ?? "-").Append(' ').Append(VIEW.BackgroundColor?.ToString() ?? "-")
                .Append(VIEW is CompoundButton BOX ? (BOX.Checked ? " checked" : " unchecked") : "").Append('\n');
            if (VIEW is ViewGroup GROUP)
            {
                for (int i = 0; i < GROUP.ChildCount; i++) { SHOW(GROUP.GetChildAt(i), NAMES, OUTPUT); }
            }
            return OUTPUT;
        }

        // The names of every Resource.Id of the loaded assemblies.
        static Dictionary<int, string> IDS()
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(A => LayoutInflater.RESOURCES(A, "Id"))
                .ToDictionary(F => (int)F.GetValue(null), F => F.Name);
        }
    }
}
