/*
 * Sends all of the assembly's log messages through one shared Log4NetLogger, created once when the
 * class is first used, so every call writes to the same logger. Each method passes its arguments
 * straight to the matching level. The one exception is Error(title, message), which joins its two
 * strings before logging them.
 */
using System;
using Evmetix.Logging;

namespace Evmetix.Live.Ink
{
    internal static class Logger
    {
        /// <summary>
        /// Built once as a static readonly field from the three strings shown, and shared by every
        /// caller of this class.
        /// </summary>
        private static readonly Log4NetLogger Log = new Log4NetLogger("Evmetix.Inkframework", "Ink", "Evmetix.Live.Ink");

        internal static void Error(string title)
        {
            Log.Error(title);
        }

        internal static void Error(string title, Exception exception)
        {
            Log.Error(title, exception);
        }

        /// <summary>
        /// Unlike the two-string overloads for Info, Warn, Debug and fatal, this one passes a
        /// single joined string: for example, title "Parse" and message "bad header" are logged as
        /// "Parse: bad header".
        /// </summary>
        internal static void Error(string title, string message)
        {
            Log.Error(title + ": " + message);
        }

        internal static void Info(string message)
        {
            Log.Info(message);
        }

        internal static void Info(string title, string message)
        {
            Log.Info(title, message);
        }

        internal static void Info(string title, Exception exception)
        {
            Log.Info(title, exception);
        }


        internal static void Warn(string message)
        {
            Log.Warn(message);
        }

        internal static void Warn(string title, string message)
        {
            Log.Warn(title, message);
        }

        internal static void Warn(string title, Exception exception)
        {
            Log.Warn(title, exception);
        }

        internal static void Debug(string message)
        {
            Log.Debug(message);
        }

        internal static void Debug(string title, string message)
        {
            Log.Debug(title, message);
        }

        internal static void Debug(string title, Exception exception)
        {
            Log.Debug(title, exception);
        }

        internal static void Fatal(string message)
        {
            Log.Fatal(message);
        }

        internal static void fatal(string title, string message)
        {
            Log.Fatal(title, message);
        }

        internal static void Fatal(string title, Exception exception)
        {
            Log.Fatal(title, exception);
        }
    }
}
