/*
 * Static helpers that write protocol traffic as Debug entries, indenting message lines under
 * command lines and data lines under message lines. Each call creates a logger whose name ends
 * with the calling thread's registered name, or with "ProtocolLogger" when NameThread was never
 * called on that thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Evmetix.Logging;
using Evmetix.Logging.Interfaces;

namespace Evmetix.Live.Common.Ape
{
  internal class ProtocolLogger
  {
    /// <summary>
    /// Shared by all threads and keyed by managed thread id; every access locks it.
    /// </summary>
    private static Dictionary<int, string> _threadNames = new Dictionary<int, string>();

    #region Public methods

    public static void NameThread(string name)
    {
      int currentManagedThreadId = Thread.CurrentThread.ManagedThreadId;
      // Calling again on the same thread replaces the earlier name.
      lock (_threadNames)
        _threadNames[currentManagedThreadId] = name;
    }

    public static void LogCommandStart(string command)
    {
      Logger().Debug("Sending command: " + command);
    }

    public static void LogCommandEnd(string command)
    {
      Logger().Debug("Done sending command: " + command);
    }

    public static void LogMessageStart(string message)
    {
      Logger().Debug("   Sending message: " + message);
    }

    public static void LogMessageEnd(string message)
    {
      Logger().Debug("   Done sending message: " + message);
    }

    public static void LogMessageReceived(string message)
    {
      Logger().Debug("   Received message: " + message);
    }

    public static void LogDataSent(byte[] data)
    {
      LogBinary("      Sending data: ", data);
    }

    public static void LogDataReceived(byte[] data)
    {
      LogBinary("      Received data: ", data);
    }

    #endregion

    #region Private methods

    private static string ThreadName()
    {
      int currentManagedThreadId = Thread.CurrentThread.ManagedThreadId;
      lock (_threadNames)
        if (_threadNames.ContainsKey(currentManagedThreadId))
          return _threadNames[currentManagedThreadId];
      return "ProtocolLogger";
    }

    private static void LogBinary(string title, byte[] data)
    {
      // At most the first 16 bytes are shown in hex: for 20 bytes the line is the title, " 0x", 16
      // hex pairs, "..." and " (20 bytes)".
      int len = Math.Min(data.Length, 16);
      var builder = new System.Text.StringBuilder(len*2 + title.Length);
      builder.Append(title);
      builder.Append(" 0x");
      for (int i = 0; i < len; i++)
        builder.AppendFormat("{0:X2} ", data[i]);
      if (data.Length > len)
        builder.Append("...");
      builder.Append(" (");
      builder.Append(data.Length);
      builder.Append(" bytes)");

      Logger().Debug(builder.ToString());
    }

    private static Log4NetLogger Logger()
    {
      // Built anew on each call, so the name always reflects the current thread.
      return new Log4NetLogger("Evmetix.ZeusPenDriverRepo", "Evmetix.Live." + ThreadName(), "Evmetix.Live");
    }

    #endregion
  }
}
