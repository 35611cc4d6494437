using Evmetix.Live.Common;
using Evmetix.Live.Common.Json.Ares;

namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Interface for pens general info
    /// </summary>
    public interface IPenInfo
    {
        /// <summary>
        /// Pen Id.
        /// </summary>
        PenId Id { get; }

        /// <summary>
        /// Get USB vendor id.
        /// </summary>
        int VendorId { get; }

        /// <summary>
        /// Get USB product id.
        /// </summary>
        int ProductId { get; }

        /// <summary>
        /// Firmware version.
        /// </summary>
        string FirmwareVersion { get; }

        /// <summary>
        /// Returns the total memory.
        /// </summary>
        int TotalMem { get; }

        /// <summary>
        /// Bluetooth MAC-address e.g 001b089a5b7a.
        /// </summary>
        string BtAddress { get; }

        /// <summary>
        /// Error counter.
        /// </summary>
        ulong Error { get; }

        ulong ObjRev { get; }

        /// <summary>
        /// Hardware revision.
        /// </summary>
        string HwRev { get; }

        /// <summary>
        /// Returns the pen's pen info.
        /// </summary>
        /// <returns>Pen info</returns>
        Evmetix.Live.Common.Json.Ares.Info GetInfo();
    }
}
