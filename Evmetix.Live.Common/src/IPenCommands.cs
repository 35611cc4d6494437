using System;
using System.IO;
using Evmetix.Live.Common.Ape;

namespace Evmetix.Live.Common
{
    internal delegate void ProgressEventDelegate(UInt32 dataDone, UInt32 dataToDo);

    /// <summary>
    /// Provides methods to request commands to Ares device
    /// </summary>
    internal interface IPenCommands
    {
        /// <summary>
        /// Event indicating progress of a transfer.
        /// </summary>
        event ProgressEventHandler ProgressEvent;

        /// <summary>
        /// Event indicating packet notification from Ares device has been received.
        /// </summary>
        event NotificationEventHandler NotificationEvent;

        /// <summary>
        /// Event indicating serial port is broken.
        /// </summary>
        event SerialPortBrokenEventHandler SerialPortBrokenEvent;

        /// <summary>
        /// Set or Get the timeout
        /// </summary>
        int Timeout { get; set; }

        /// <summary>
        /// Starts handshaking process with Ares device.
        /// </summary>
        /// <returns>An HandshakeResponse object</returns>
        HandshakeResponse HandshakeRequest();

        /// <summary>
        /// Sends a GET command for object in Ares device.
        /// </summary>
        /// <param name="objectId">Target object type</param>
        /// <returns>Memory stream object containing requested object</returns>
        MemoryStream GetRequest(String objectId);

        /// <summary>
        /// Sends a PUT command for object in Ares device.
        /// </summary>
        /// <param name="objectData">Object data to send</param>
        /// <param name="objectId">Target object type</param>
        void PutRequest(MemoryStream objectData, String objectId);

        /// <summary>
        /// Sends a DELETE command for object in Ares device.
        /// </summary>
        /// <param name="objectId">Target object type</param>
        void DeleteRequest(String objectId);

        /// <summary>
        /// Sends a controlled send packet to store all strokes
        /// </summary>
        void ControlledAbort();
        
        /// <summary>
        /// Starts waiting for notifications.
        /// </summary>
        void StartWaitingForNotifications();
    }
}
