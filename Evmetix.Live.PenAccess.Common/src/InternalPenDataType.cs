/*
 * Lists pen data formats with implicit values 0 to 4, so inserting or reordering members changes
 * their integer values.
 */
namespace Evmetix.Live.PenAccess.Common
{
    public enum InternalPenDataType
    {
        Pgc1x,
        Pgc20,
        Stf2x,
        Binary,
        EncryptedStf2x
    };
}
