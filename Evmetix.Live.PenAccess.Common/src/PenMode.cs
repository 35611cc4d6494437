/*
 * Is internal, so it is visible only inside this assembly, and none of the public contracts here
 * refer to it.
 */
namespace Evmetix.Live.PenAccess.Common
{
    internal enum PenMode
    {
        ApplicationMode,
        DfuMode
    }
}
