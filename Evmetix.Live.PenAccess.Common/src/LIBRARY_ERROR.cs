using System.ComponentModel;

namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// PAF error codes
    /// </summary>
    public enum LIBRARY_ERROR : short
    {
        /// <summary>
        /// Success
        /// </summary>
        [Description("No error.")]
        PAF_SUCCESS = 0,

        /// <summary>
        /// Compatibility error
        /// </summary>
        [Description("Compatibility error. Service version is not supported.")]
        PAF_VERSIONMISMATCH,

        /// <summary>
        /// Communication error
        /// </summary>
        [Description("Communication error has occurred.")]
        PAF_COMMUNICATIONERROR,

        /// <summary>
        /// Proxy object error
        /// </summary>
        [Description("Proxy/Channel error has occurred.")]
        PAF_CHANNELERROR,

        /// <summary>
        /// Service timeout error
        /// </summary>
        [Description("Operation on the channel takes too long time.")]
        PAF_SERVICETIMEOUT,

        /// <summary>
        /// parameter is invalid
        /// </summary>
        [Description("The parameter value is out of bounds or in wrong format.")]
        PAF_INVALIDPARAMETER,

        /// <summary>
        /// Function call failed
        /// </summary>
        [Description("An undefined error occurred.")]
        PAF_UNDEFINED_ERROR,
        LIBRARY_ERROR_FILE_ACCESS,
        LIBRARY_ERROR_FILE_NOT_ACCESIBLE
    }
}
