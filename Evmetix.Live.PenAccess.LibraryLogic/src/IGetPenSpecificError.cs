namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Interface that provides access to Pen Specific Error (PSE).
    /// </summary>
    internal interface IGetPenSpecificError
    {
        /// <summary>
        /// Gets PenSpecificError, binary encoded reason PVE for this error. 
        ///(64 bits)
        /// Byte 0 Pen class
        /// Byte 1 Pen hardware dependent error source.
        /// Byte 2 Firmware version (only first two digits: 123.5.2 results in 1235)
        /// Byte 3 Firmware dependent error code.
        /// Byte 4 Firmware error source / line number.
        /// Byte 5-6 Firmware dependent error information.
        /// Byte7  Error code for HW failer source. 
        /// Returs 0 if no PSE has been detected.
        /// Only known error (error code != 0) should be sent. Accurately the
        /// PSE should be followed by an PVE.
        /// If there is a known PSE the last known PSE is returned.
        /// </summary>                
        ulong GetPenSpecificError();
    }
}
