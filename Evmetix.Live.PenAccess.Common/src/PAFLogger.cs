/*
 * Static front that forwards error, info, warn, debug and fatal messages to one shared
 * Log4NetLogger. The logger is built once, when the class is first used, from Log4Net.xml under
 * the user's roaming application data folder. Every method writes through that single instance.
 * Each level offers a message, title-plus-message and title-plus-exception form, except Error,
 * whose single-argument form takes a title.
 */
using System;
using System.IO;

namespace Evmetix.Live.PenAccess.Common
{
    static class PAFLogger
    {
        /// <summary>
        /// If building this logger throws, the type initializer fails and every later call on the
        /// class throws TypeInitializationException.
        /// </summary>
        private static readonly Evmetix.Logging.Log4NetLogger Log = new Evmetix.Logging.Log4NetLogger(new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Evmetix\PenAccessCsCppClient\" + "Log4Net.xml"), "PenAccessFrameworkCppCsRepo", "PenAccessCppCs");

        public static string GetCurrentLog()
        {
            // Returns the log file path as the logger reports it.
            return Log.LogFilePath;
        }

        public static void Error(string title)
        {
            Log.Error(title);
        }

        public static void Error(string title, Exception exception)
        {
            Log.Error(title, exception);
        }

        public static void Error(string title, string message)
        {
            // Unlike the other title overloads, this joins both parts before logging: "Connect"
            // and "timeout" log as "Connect: timeout".
            Log.Error(title + ": " + message);
        }

        public static void Info(string message)
        {
            Log.Info(message);
        }

        public static void Info(string title, string message)
        {
            Log.Info(title, message);
        }

        public static void Info(string title, Exception exception)
        {
            Log.Info(title, exception);
        }

        public static void Warn(string message)
        {
            Log.Warn(message);
        }

        public static void Warn(string title, string message)
        {
            Log.Warn(title, message);
        }

        public static void Warn(string title, Exception exception)
        {
            Log.Warn(title, exception);
        }

        public static void Debug(string message)
        {
            Log.Debug(message);
        }

        public static void Debug(string title, string message)
        {
            Log.Debug(title, message);
        }

        public static void Debug(string title, Exception exception)
        {
            Log.Debug(title, exception);
        }

        public static void Fatal(string message)
        {
            Log.Fatal(message);
        }

        public static void Fatal(string title, string message)
        {
            Log.Fatal(title, message);
        }

        public static void Fatal(string title, Exception exception)
        {
            Log.Fatal(title, exception);
        }
    }
}
