using System.Collections.Generic;
using System.IO;
using Evmetix.Live.Common;

namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Event handler that is called when a pen connects to the PC.
    /// </summary>
    /// <param name="sender">PenSource instance.</param>
    /// <param name="pen">The Pen that was connected.</param>
    internal delegate void FireConnectEventDelegate(object sender, Pen pen);

    /// <summary>
    /// A class for enumerating Pens and getting the time of the pen
    /// </summary>
    internal interface IPenSource
    {
        /// <summary>
        /// Connect and disconnect events are fired during this call.
        /// </summary>
        void Enumerate();

        /// <summary>
        /// Get all the connected Pens 
        /// </summary>
        /// <returns>found Pens, might be empty</returns>
        IEnumerable<Pen> Pens { get; }

        /// <summary>
        /// Will call the event with Pen objects if a pen is connected.
        /// A disconnect event is issued if the Pen already is connected.
        /// Note that this does not mean that a pen has been physically connected; 
        /// you need to enumerate to know if a Pen is plugged into the PC.
        /// </summary>
        event FireConnectEventDelegate FireConnectEvent;

        /// <summary>
        /// Will reconnect to the Pen if the pen is connected.
        /// </summary>
        /// <param name="pen">The Pen that will be connected again.</param>
        /// <returns>A Stream that can be used for communication with the Pen.</returns>
        Stream Reconnect(Pen pen);

        /// <summary>
        /// Only used for software that emulate the pen and does not use standard SerialPort
        /// It is used for releasing the handle to the stream so it can be removed from memory
        /// The stream will not be disconnected.
        /// </summary>
        /// <param name="stream">old stream that will be replaced.</param>
        void ForceCloseStream(Stream stream);

        /// <summary>
        /// Force disconnection of a Pen. Used for instance when restarting the protocol.
        /// </summary>
        /// <param name="id">the pens id</param>
        void DisconnectPen(PenId id);
    }
}
