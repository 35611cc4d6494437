/*
 * Lists int status codes from OK at zero up in steps of one, with ObjectRefused at nine.
 */
namespace Evmetix.Live.Common.Ape.Message
{
    public enum StatusCode : int { OK = 0x00000000, UserAbort = 0x00000001, GenericError = 0x00000002, UnknownCommand = 0x00000003, ObjectNotFound = 0x00000004, MemoryFull = 0x00000005, BatteryLow = 0x00000006, CommandInProgress = 0x00000007, NotPermitted = 0x00000008, ObjectRefused = 0x009 };
}
