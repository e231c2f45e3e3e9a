/*
 * Keeps a timestamped message log, newest first, trimmed to its first 800 characters once it
 * passes 1000. It passes the whole log, not just the new line, to
 * MESSAGE_FUNCTION_AT_YOUR_PROJECT.
 */
using System;
namespace MY_CLASS2
{
    public static class MSG
    {
        public static void MSg(object _MSG)
        {
            if (_MSG == null) { return; }
            try
            {
                if (MESSAGE.Length > 1000) { MESSAGE = MESSAGE.Remove(800); }
                MESSAGE = DateTime.Now.ToString("HH:mm:ss") + ":" + _MSG.ToString() + "\r\n" + MESSAGE;

                MESSAGE_FUNCTION_AT_YOUR_PROJECT?.Invoke(MESSAGE.ToString());
            }
            catch (Exception) { }

        }
        public static void MSg(object sender, EventArgs e) { if (sender == null) { return; } MSg(sender); }
        public static string MESSAGE = "";
        public delegate void MSG_DELEGATE(string message);
        public static MSG.MSG_DELEGATE MESSAGE_FUNCTION_AT_YOUR_PROJECT;
    }
}
