/*
 * Forwards error, warning, info and debug messages to one shared Log4NetLogger, so code in this
 * assembly can log without holding a logger of its own. The overloads that take a title pass the
 * title and the message or exception straight through.
 */
using System;
using Evmetix.Logging;

namespace Evmetix.Live.Common
{
    internal static class Logger
    {
        /// <summary>
        /// Created once, when the class is first used, and every method below writes through this
        /// single instance.
        /// </summary>
        private static readonly Log4NetLogger Log = new Log4NetLogger("Evmetix.ZeusPenDriverRepo", "Common", "Evmetix.Live");

        public static void Error(string title)
        {
            Log.Error(title);
        }

        public static void Error(string title, Exception exception)
        {
            Log.Error(title, exception);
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
    }
}
