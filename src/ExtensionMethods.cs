/*
 * Extension helpers that add or remove a console trace listener, write a caller-stamped trace line
 * in DEBUG builds, read an exception's HRESULT, and flatten an exception chain into one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Runtime.CompilerServices;

namespace Selvera.SharedComponents
{
    static class ExtensionMethods
    {
        internal static void AddConsoleListener(this TraceListenerCollection listeners)
        {
            // Scans the shared Trace.Listeners, so repeated calls leave at most one console
            // listener there.
            foreach (var item in Trace.Listeners)
            {
                if (item is ConsoleTraceListener) return;    // no-op
            }
            Trace.Listeners.Add(new ConsoleTraceListener());
        }

        internal static void RemoveConsoleListener(this TraceListenerCollection listeners)
        {
            // Iterates over a copy because removing items from the collection while enumerating it
            // directly would break the loop.
            foreach (var item in Trace.Listeners.Cast<TraceListener>().ToArray())
            {
                if (item is ConsoleTraceListener) listeners.Remove(item);
            }
        }

        /// <summary>
        /// The compiler drops these calls, arguments included, unless DEBUG is defined, and the
        /// caller attributes fill in the file, line and member.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void MARKER(this object obj, string message = "*** MARKER ***",
            [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            Trace.TraceInformation("{0}({1}) - {2}: {3}", filePath, lineNumber, memberName, message);
        }

        internal static int GetHResult(this Exception ex)
        {
            return Marshal.GetHRForException(ex);
        }

        internal static string Unwind(this Exception ex, string message = null)
        {
            var sb = new StringBuilder(message);
            // Each message in the chain goes on its own line after the optional prefix: for
            // example, prefix "Load failed" with outer message "A" and inner message "B" gives
            // "Load failed\nA\nB".
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                sb.Append("\n");
                sb.Append(e.Message);
            }
            return sb.ToString();
        }

        internal static bool IsNullOrWhiteSpace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }
    }
}
