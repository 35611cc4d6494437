using System;
using Evmetix.Logging;
using System.IO;

namespace Evmetix.Live.PenAccess.Common.Logging
{
    /// <summary>
    /// For detailed documentation on the methods, check the evmetix.logging.log4netlogger documentation.
    /// </summary>
    public static class PAFLogger
    {
		private static readonly Log4NetLogger Log = new Log4NetLogger(
			new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Evmetix\PenAccess\Log4Net.xml"),
			"PenAccessFrameworkRepo",
			"PenAccess");

        /// <summary>Gets the current log.</summary>
        public static string GetCurrentLog()
        {
            return Log.LogFilePath;
        }
        /// <summary>Creates a log entry with the logging method error.</summary>
        /// <param name="title">How is the log to be titled,</param>
        public static void Error(string title)
        {
            Log.Error(title);
        }

        /// <summary>Creates a log entry with the logging method error.</summary>
        /// <param name="title">The title of the error.</param>
        /// <param name="exception">The exception that triggered this log.</param>
        public static void Error(string title, System.Exception exception)
        {
            Log.Error(title, exception);
        }

        /// <summary>Creates a log entry with the logging method error.</summary>
        /// <param name="title">The title of the error.</param>
        /// <param name="message">The message that triggered this log.</param>
        public static void Error(string title, string message)
        {
            Log.Error(title + ": " + message);
        }

        /// <summary>Creates a log entry with the logging method Info.</summary>
        /// <param name="message">How is the log to be titled,</param>
        public static void Info(string message)
        {
            Log.Info(message);
        }

        /// <summary>Creates a log entry with the logging method Info.</summary>
        /// <param name="title">The title of the info.</param>
        /// <param name="message">The message of the info log.</param>
        public static void Info(string title, string message)
        {
            Log.Info(title, message);
        }

        /// <summary>Creates a log entry with the logging method Info.</summary> 
        /// <param name="title">The title of the info.</param>
        /// <param name="exception">The exception of the info log.</param>
        public static void Info(string title, System.Exception exception)
        {
            Log.Info(title, exception);
        }

        /// <summary>Creates a log entry with the logging method Warn.</summary>
        /// <param name="message">How is the log to be titled,</param>
        public static void Warn(string message)
        {
            Log.Warn(message);
        }


        /// <summary>Creates a log entry with the logging method Warn.</summary>
        /// <param name="title">The title of the warning.</param>
        /// <param name="message">The message of the warning.</param>
        public static void Warn(string title, string message)
        {
            Log.Warn(title, message);
        }

        /// <summary>Creates a log entry with the logging method Warn.</summary>
        /// <param name="title">The title of the warning.</param> 
        /// <param name="exception">The exception of the warning.</param>
        public static void Warn(string title, System.Exception exception)
        {
            Log.Warn(title, exception);
        }

        /// <summary>Creates a log entry with the logging method Debug.</summary>
        /// <param name="message">How is the log to be titled,</param>
        public static void Debug(string message)
        {
            Log.Debug(message);
        }

        /// <summary>Creates a log entry with the logging method Debug.</summary>
        /// <param name="title">The title of the debug message.</param>
        /// <param name="message">The value of the debug message.</param>
        public static void Debug(string title, string message)
        {
            Log.Debug(title, message);
        }

        /// <summary>Creates a log entry with the logging method Debug.</summary>
        /// <param name="title">The title of the debug message.</param>
        /// <param name="exception">The exception of the debug message.</param>
        public static void Debug(string title, System.Exception exception)
        {
            Log.Debug(title, exception);
        }

        /// <summary>Creates a log entry with the logging method Fatal.</summary>
        /// <param name="message">How is the log to be titled,</param> 
        public static void Fatal(string message)
        {
            Log.Fatal(message);
        }

        /// <summary>Creates a log entry with the logging method Fatal.</summary>
        /// <param name="title">The title of the fatal error.</param> 
        /// <param name="message">The message of the fatal error.</param>
        public static void Fatal(string title, string message)
        {
            Log.Fatal(title, message);
        }

        /// <summary>Creates a log entry with the logging method Fatal.</summary>
        /// <param name="title">The title of the fatal error.</param> 
        /// <param name="exception">The exception of the fatal error.</param>
        public static void Fatal(string title, System.Exception exception)
        {
            Log.Fatal(title, exception);
        }
    }
}
