namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// Because of marshalling the type need to be explicit int
    /// </summary>
    internal enum PenPropertyType
    {
        IntProperty = 0,
        BoolProperty = 1,
        StringProperty = 2,
        LongProperty = 3
    }
}
