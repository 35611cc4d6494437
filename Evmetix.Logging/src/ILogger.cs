/*
 * Declares the logging contract implemented in this library: five severities (Error, Info, Warn,
 * Debug, Fatal), each taking either a single text, a title with an exception, or a title with a
 * message.
 */
using Evmetix.Logging;

namespace Evmetix.Logging.Interfaces
{
    /// <summary>
    /// Internal, so only code in this assembly can name this contract; Log4NetLogger implements it
    /// here.
    /// </summary>
    internal interface ILogger
    {
        void Error(string title);
        void Error(string title, System.Exception exception);
        void Error(string title, string message);
        void Info(string message);
        void Info(string title, System.Exception exception);
        void Info(string title, string message);
        void Warn(string message);
        void Warn(string title, System.Exception exception);
        void Warn(string title, string message);
        void Debug(string message);
        void Debug(string message, System.Exception exception);
        void Debug(string title, string message);
        void Fatal(string message);
        void Fatal(string message, System.Exception exception);
        void Fatal(string title, string message);
    }
}
