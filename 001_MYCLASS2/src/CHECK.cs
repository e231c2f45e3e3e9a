/*
 * Reports whether a string holds at least one non-whitespace character; null, empty and
 * whitespace-only text give false, and the checks after IsNullOrWhiteSpace add nothing.
 */
using System;
using System.Net.Sockets;

namespace MY_CLASS2
{
    public static class CHECK
    {
        public static bool STRING(string value)
        {
            try
            {
                if (value == null) { return false; }
                if (String.IsNullOrEmpty(value)) { return false; }
                if (value.Length == 0) { return false; }
                if (String.IsNullOrWhiteSpace(value)) { return false; }
                if (value == "" || value == " " || value == "  ") { return false; }
                return true;
            }
            catch { return false; }
        }
    }
}
