using System.ComponentModel;

namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// PAF error codes
    /// </summary>
    public enum PEN_ERROR : short
    {
        /// <summary>
        /// Success
        /// </summary>
        [Description("No error.")]
        PAF_SUCCESS = 0,

        /// <summary>
        /// Function call failed
        /// </summary>
        [Description("Function call failed.")]
        PAF_FAIL,

        /// <summary>
        /// Function call failed because pen is locked
        /// </summary>
        [Description("Function call failed because pen is locked.")]
        PAF_PENACCESSDENIED,

        /// <summary>
        /// Function call failed because pen is not connected anymore
        /// </summary>
        [Description("Function call failed because pen is not connected anymore.")]
        PAF_PENNOTCONNECTED,

        /// <summary>
        /// Function call failed because pen does not support the operation
        /// </summary>
        [Description("Function call failed because pen does not support the operation.")]
        PAF_PENOPERATIONNOTSUPPORTED,

        /// <summary>
        /// Pen does not support the requested interface
        /// </summary>
        [Description("The pen does not support the requested interface.")]
        PAF_PENINTERFACENOTSUPPORTED,

        /// <summary>
        /// Parameter is invalid
        /// </summary>
        [Description("The parameter value is out of bounds or in wrong format.")]
        PAF_INVALIDPARAMETER,

        /// <summary>
        /// Function call failed because pen is already in progress by other instance 
        /// </summary>
        [Description("Function call failed because pen is already in progress by other instance. Try again later.")]
        PAF_ALREADYINPROGRESS,

        /// <summary>
        /// Function call failed because the device PID and VID is not supported
        /// </summary>
        [Description("Function call failed because the device PID and VID is not supported.")]
        PAF_DEVICENOTSUPPORTED,

        /// <summary>
        /// Pen operation been aborted
        /// </summary>
        [Description("The pen operation has been aborted.")]
        PAF_ABORTED,

        /// <summary>
        /// Pen is connected but can't be used, pen is in wrong mode (bootloader?) 
        /// </summary>
        [Description("The pen is connected, but it does not respond to commands.")]
        PAF_PENNOTRESPONDING,

        /// <summary>
        /// This error occurs when the pen firmware has detected a fatal, non-recoverable error (Panic). This error code is used by all PenUtils functions as well as the async callback functions. The error listed below has been omitted from the Evmetix Personal Digital Pens API Manual, and is only accessible via these functions:void PenUtilsSetFirmwarePath(...), bool PenUtilsLockVidPid(...), PenUtilsStabilizeFWCallbackType, Error PenUtilsStabilizeFW(...), bool PenUtilsClearPanicError(...).
        /// </summary>
        [Description("This error occurs when the pen firmware has detected a fatal, non-recoverable error (Panic). ")]
        PAF_PENPANIC,

        /// <summary>
        /// Firmware package not valid
        /// </summary>
        [Description("Firmware package not valid.")]
        PAF_FIRMWARENOTVALID,

        /// <summary>
        /// Pen not respond within the timeout period
        /// </summary>
        [Description("The pen did not respond within the timeout period.")]
        PAF_PENTIMEOUT,

        /// <summary>
        /// missing license
        /// </summary>
        [Description("License is missing")]
        PAF_LICENSE_ERROR,

        /// <summary>
        /// Pen is in DFU mode
        /// </summary>
        [Description("Pen is in DFU mode")]
        PAF_PEN_IN_DFU_MODE,

        /// <summary>
        /// Pen returned specific error
        /// </summary>
        [Description("Pen specific error")]
        PAF_PEN_SPECIFIC_ERROR,

        /// <summary>
        /// Restricted operation was refused by Pen
        /// </summary>
        [Description("Operation was refused by Pen.")]
        PAF_OBJECT_REFUSED_BY_PEN,

        /// <summary>
        /// Operation requestes a non existing feature
        /// </summary>
        [Description("Requested object not found.")]
        PAF_OBJECT_NOT_FOUND,

        /// <summary>
        /// Operation was not permitted
        /// </summary>
        [Description("Operation is not permitted.")]
        PAF_OPERATION_NOT_PERMITTED,

        /// <summary>
        /// PenUsbDFU was still running when detaching stream interface
        /// </summary>
        [Description("Pen is temporary blocked.")]
        PAF_PEN_TEMPORARY_BLOCKED,

        /// <summary>
        /// Failure class. A different type of error occurred. Should not be used in the final release
        /// </summary>
        [Description("An undefined error occurred.")]
        PAF_UNDEFINED_ERROR,
        DECRYPTION_FAILED,
        PEN_ERROR_PROPERTY_OBSOLETE
    }
}
