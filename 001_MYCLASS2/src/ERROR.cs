/*
 * Keeps a text log of errors, newest first, and forwards each entry to an optional callback. ERR
 * formats an exception, an object array or any other object into one line. That line is tagged
 * with the calling member, file and line number supplied through the caller-info attributes. It is
 * prepended with the time to ERRORS, and ERROR_FUNCTION_AT_YOUR_PROJECT then receives the entry
 * without the time.
 */
using DIO = System.IO;
using SYS = System;
using System.Runtime.CompilerServices;


namespace MY_CLASS2
{
    public static class ERROR
    {
        public static void ERR(object _ERROR,
            [CallerFilePath] string callingFilePath = "",
      [CallerMemberName] string callingMethod = "",
                [CallerLineNumber] int callingFileLineNumber = 0)
        {
            if (_ERROR == null) { return; }
            try
            {
                // Once the log passes 1000 characters it is cut to its first 800, which drops the
                // oldest entries because new ones are added at the front.
                if (ERRORS.Length > 1000) { ERRORS = ERRORS.Remove(800); }
                string ERROR = "";
                // Only the exact System.Exception type takes this branch and logs just the
                // message; derived exceptions go through TO_STRING and log their full ToString
                // text.
                if (_ERROR.GetType() == typeof(SYS.Exception))
                {
                    ERROR += ((SYS.Exception)_ERROR).Message;
                }
                else if (ARRAY.IS_ARRAY(_ERROR))
                {
                    object[] OBJS = (object[])(_ERROR);
                    for (int I = 0; I < OBJS.Length; I++)
                    {
                        ERROR += CONVERT.TO_STRING(OBJS[I]) + " , ";
                    }
                }
                else
                {
                    ERROR += CONVERT.TO_STRING(_ERROR);
                }

                ERROR += "| FUN=" + callingMethod + "| FILE=" + callingFilePath
                    + "| LINE=" + callingFileLineNumber.ToString();
                ERRORS = SYS.DateTime.Now.ToString("HH:mm:ss") + ":" + ERROR + "\r\n" + ERRORS;

                // Failures in this block, including in the callback, are caught and ignored.
                ERROR_FUNCTION_AT_YOUR_PROJECT?.Invoke(ERROR);
            }
            catch (SYS.Exception) { }

        }
        /// <summary>
        /// Event-handler-shaped overload that logs the sender and ignores the event arguments.
        /// </summary>
        public static void ERR(object sender, SYS.EventArgs e) { if (sender == null) { return; } ERR(sender); }
        public static string ERRORS = "";

        public delegate void ERR_DELEGATE(object ERROR);
        public static ERROR.ERR_DELEGATE ERROR_FUNCTION_AT_YOUR_PROJECT;

    }
}
