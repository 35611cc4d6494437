/*
 * Reads and writes a PenProperty on a given BasicPen.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    using Evmetix.Live.PenAccess.Common;
    internal interface IProperty
    {
        PenProperty Get(BasicPen pen);

        void Set(BasicPen pen, PenProperty property);
    }
}
