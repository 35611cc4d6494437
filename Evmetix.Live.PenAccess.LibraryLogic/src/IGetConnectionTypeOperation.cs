using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing connection type: Usb, Bluetooth or Virtual.    
    /// </summary>
    internal interface IGetConnectionTypeOperation
    {
        /// <summary>
        /// Gets current pen connection type.
        /// </summary>
        ConnectionType GetConnectionType();
    }
}
