/*
 * Gives each command an int code, counting up from zero.
 */
namespace Evmetix.Live.Common.Ape.Message
{
    enum CommandId : int { Get = 0x00000000, Put = 0x00000001, Delete = 0x00000002 };
}
