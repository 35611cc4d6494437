/*
 * Exception that carries an APE StatusCode next to its message. The one-argument constructor takes
 * its message from GetStatusCodeMessageString, which turns each listed status into a fixed English
 * sentence. The other constructors use the caller's message and keep the code only as data.
 */
using System;
using Evmetix.Live.Common.Ape.Message;

namespace Evmetix.Live.Common.Ape.Exceptions
{
  internal class StatusCodeException : ApeException
  {
    public StatusCodeException(StatusCode statusCode) : base(GetStatusCodeMessageString(statusCode))
    {
      StatusCode = statusCode;
    }

    public StatusCodeException(StatusCode statusCode, string message) : base(message)
    {
      StatusCode = statusCode;
    }

    public StatusCodeException(StatusCode statusCode, string message, Exception innerException)
      : base(message, innerException)
    {
      StatusCode = statusCode;
    }

    /// <summary>
    /// Set only by the constructors, so it always matches the status the exception was created
    /// with.
    /// </summary>
    public StatusCode StatusCode { get; private set; }

    public static string GetStatusCodeMessageString(StatusCode statusCode)
    {
      string statusCodeMessageString = "";
      switch (statusCode)
      {
        case StatusCode.OK:
          statusCodeMessageString = "Status OK.";
          break;
        case StatusCode.ObjectNotFound:
          statusCodeMessageString = "Object not found.";
          break;
        case StatusCode.GenericError:
          statusCodeMessageString = "Generic error.";
          break;
        case StatusCode.UnknownCommand:
          statusCodeMessageString = "Unknown command.";
          break;
        case StatusCode.UserAbort:
          statusCodeMessageString = "User aborted running process.";
          break;
        case StatusCode.BatteryLow:
          statusCodeMessageString = "Battery low.";
          break;
        case StatusCode.CommandInProgress:
          statusCodeMessageString = "Command in progress.";
          break;
        case StatusCode.MemoryFull:
          statusCodeMessageString = "Memory full.";
          break;
        case StatusCode.NotPermitted:
          statusCodeMessageString = "Not permitted.";
          break;
        case StatusCode.ObjectRefused:
          statusCodeMessageString = "Object refused.";
          break;
        // Reached by any value that is not one of the ten cases listed above, such as a raw byte
        // cast to StatusCode by a message parser, and gives "Unknown error."
        default:
          statusCodeMessageString = "Unknown error.";
          break;
      }
      return statusCodeMessageString;
    }
  }
}
