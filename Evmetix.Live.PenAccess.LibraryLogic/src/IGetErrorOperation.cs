using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen that can return an error.
    /// </summary>
    internal interface IGetErrorOperation
    {
        /// <summary>
        /// Gets pen error.
        /// </summary>                
        PEN_ERROR GetError();
    }
}
