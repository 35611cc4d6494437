/*
 * Provides an abstract logger whose Create makes a logger tagged with a given object's class, and
 * a FileLogger in which every instance shares one static writer appending to lanmeRel.log in the
 * working directory. Nothing is written until Configure enables logging; each line is then
 * prefixed with date, time and class name and flushed at once.
 */
using System;
using System.IO;

namespace lanmeRel
{
    public abstract class Logger
    {
        public abstract Logger Create(object logClass);
        public abstract void WriteLine(string str);
    }

    internal class FileLogger : Logger
    {
        static Object logLock = new Object();
        static StreamWriter sw;
        /// <summary>
        /// Static, so one Configure call switches all FileLogger instances together.
        /// </summary>
        static bool Enabled;
        static string Path;

        string logClassName;
        public static void Configure(bool Enable, string Path)
        {
            Enabled = Enable;
            FileLogger.Path = Path;
            if (Enabled)
            {
                ensureOpen();
                sw.Write("lanmeRel logging started ");
                sw.Write(DateTime.Now.ToShortDateString());
                sw.Write(" ");
                sw.WriteLine(DateTime.Now.ToShortTimeString());
                sw.Flush();
            }            
        }

        static void ensureOpen()
        {
            lock (logLock)
            {
                // The lock ensures only one writer is opened even if two threads get here at once;
                // later calls reuse it.
                if (sw == null)
                {
                    sw = new StreamWriter(new FileStream("lanmeRel.log", FileMode.Append));
                }
            }
        }
    

        public FileLogger(Object logClass)
        {
            // Only the runtime type name is kept, e.g. "[QuabenorPens] " for the logger created in
            // QuabenorPens.
            this.logClassName = "[" + logClass.GetType().Name + "] ";
        }

        public override void WriteLine(string str)
        {
            if (Enabled)
            {
                ensureOpen();
                sw.Write('[');
                sw.Write(DateTime.Now.ToShortDateString());
                sw.Write('|');
                sw.Write(DateTime.Now.ToShortTimeString());
                sw.Write("] ");
                sw.Write(logClassName);
                sw.WriteLine(str);
                sw.Flush();
            }
        }

        public override Logger Create(object logClass)
        {
            return new FileLogger(logClass);
        }
    }

}
