namespace Evmetix.Live.Common
{
    /// <summary>
    /// Reads and writes packets to a device.
    /// </summary>
    internal interface IPacketReadWriter
    {
        /// <summary>
        /// Reads a packet.
        /// </summary>
        /// <returns>Packet data</returns>
        byte[] ReadPacket();

        /// <summary>
        /// Writes a packet.
        /// </summary>
        /// <param name="buffer">Packet data</param>
        void WritePacket(byte[] buffer);

        /// <summary>
        /// Event indicating progress of a transfer.
        /// </summary>
        event ProgressEventDelegate ProgressEvent;

        /// <summary>
        /// Tells if data is coming.
        /// </summary>
        bool IsDataComing();

        /// <summary>
        /// Clears the data coming flag.
        /// </summary>
        void ResetDataComing();

        /// <summary>
        /// Sets the data coming flag.
        /// </summary>
        void SetDataComing();
    }
}
