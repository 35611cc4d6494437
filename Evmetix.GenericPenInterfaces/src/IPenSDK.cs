using System;
namespace Evmetix.GenericPenInterfaces
{
    public enum PENSDK_ERROR : short
    {
        /*
           All C# function call a calling this API will use exceptions to indicate any error that occurs, use method ToString to get a description of the exception.
       */
        [System.ComponentModel.Description("No error. Function call succeeded.")]
        PENSDK_OK				= 0, //Function call succeeded, OK!!!
        [System.ComponentModel.Description("Function call failed.")]
        PENSDK_FAIL				= 1, //Function call failed for an unknown reason
        [System.ComponentModel.Description("Function call failed because pen is locked.")]
        PENSDK_PENACCESSDENIED	= 2, //Function call failed due to that the pen is password locked.
        [System.ComponentModel.Description("Function call failed because pen is not connected anymore.")]
        PENSDK_PENNOTCONNECTED  = 3, //Function call failed because pen is not connected anymore.
        [System.ComponentModel.Description("Function call failed because pen is already connected.")]
        PENSDK_PENALREADYCONNECTED = 4, //Function call failed because the pen is already connected.
        [System.ComponentModel.Description("Function call failed because pen does not support the operation.")]
        PENSDK_PENOPERATIONNOTSUPPORTED = 5, //Function call failed because pen does not support the operation.
        [System.ComponentModel.Description("API not initialized.")]
        PENSDK_NOTINITIALIZED = 6, //The API is not initialized by the host application.
        [System.ComponentModel.Description("API already initialized.")]
        PENSDK_ALREADYINITIALIZED = 7, //The API has already been initialized by the host application.
        [System.ComponentModel.Description("Wrong DLL version.")]
        PENSDK_VERSION_ERR = 8, //The host application is trying to work with a plug-in that has the wrong major version
        [System.ComponentModel.Description("The parameter value is out of bounds or in wrong format.")]
        PENSDK_INVALIDPARAMETER = 9, //The parameter value is out of bounds or in wrong format
        [System.ComponentModel.Description("Function call failed because pen is already in progress by other instance. Try again later.")]
        PENSDK_PAGETRANSACTIONALREADYSTARTED = 10, //Function call failed because pen is already in progress by other instance. Try again later.
        [System.ComponentModel.Description("Function call failed because the device PID and VID is not supported.")]
        PENSDK_DEVICENOTSUPPORTED = 11, //Function call failed because the device PID and VID is not supported.   
        [System.ComponentModel.Description("An undefined error occurred.")]
        PENSDK_UNDEFINED_ERROR = 12, //An undefined error occurred
        [System.ComponentModel.Description("License is required in order to proceeed")]
        PENSDK_LICENSE_IS_REQUIRED = 13 //license is required when working with PenDriver in order to proceeed.
    }

    /// <summary>
    /// Interface that represents the PenSDK entry point class.
    /// </summary>
    public interface IPenSDK : IDisposable
    {
        /// <summary>
        /// Fires the Discovery event for each pen nearby.
        /// </summary>
        void EnumeratePens();

        /// <summary>
        /// Returns the assembly version consists of four parts: {major}.{minor}.{build}.{revision}.
        /// </summary>
        /// <returns>The assembly version</returns>
        string GetVersion();

        /// <summary>
        /// Initializes the API.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Gets the Controller name.
        /// </summary>
        /// <returns>Controller name</returns>
        string GetName();

        /// <summary>
        /// Exits the API.
        /// </summary>
        void Exit();

        /// <summary>
        /// Fires when a pen has been added.
        /// </summary>
        event DiscoveryHandler PenConnected;

        /// <summary>
        /// Fires when a pen has been removed.
        /// </summary>
        event DiscoveryHandler PenDisconnected;
    }
}
