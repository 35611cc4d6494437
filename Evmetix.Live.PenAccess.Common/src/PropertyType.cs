/*
 * Lists six value kinds, from IntProperty at 0 to ByteArray at 5, implicitly numbered.
 */
namespace Evmetix.Live.PenAccess.Common
{
    public enum PropertyType
    {
        IntProperty,
        BoolProperty,
        StringProperty,
        LongProperty,
        DateTimeProperty,
        ByteArray
    }
}
