using System;

namespace Evmetix.GenericPenInterfaces
{
    /// <struct>
    /// The DeviceInfo struct
    /// </struct>
    public struct DeviceInfo
    {
        /// <summary>
        /// This field is the product VendorId
        /// </summary>
        public ushort VendorId;

		/// <summary>
        /// This field is the product ProductId
        /// </summary>
        public ushort ProductId;

		/// <summary>
        /// Constructs an instance of DeviceInfo with the given properties.
        /// </summary>
        public DeviceInfo(ushort vendorId, ushort productId) : this()
		{
            VendorId = vendorId;
            ProductId = productId;
		}
    }

    /// <summary>
    /// Interface that represents a pen.
    /// </summary>
    public interface IPen
    {
        /// <summary>
        /// Gets the pen serial number.
        /// </summary>
        /// <returns>The serial number</returns>
        string GetSerial();

        /// <summary>
        /// Gets the pen product name.
        /// </summary>
        /// <returns>The pen product name</returns>
        string GetProductName();

        /// <summary>
        /// Gets the current battery status.
        /// </summary>
        /// <returns>A structure containing different timers for battery status</returns>
        BatteryStatus GetBatteryStatus();

        /// <summary>
        /// Gets the number of used bytes and total size in bytes for the memory.
        /// </summary>
        /// <returns>A structure containing occupation and available bit for the memory</returns>
        MemoryStatus GetMemoryStatus();

        /// <summary>
        /// Gets the system time from the host device.
        /// </summary>
        /// <returns>A datetime containing illuminated system time</returns>
        DateTime GetHostSystemTime();

        /// <summary>
        /// Sets the pen host system time.
        /// </summary>
        /// <param name="dateTime">host date and time struct</param>
        void SetHostSystemTime(DateTime dateTime);

        /// <summary>
        /// Gets all pen revisions.
        /// </summary>
        /// <returns>Structure containing all pen software revisions</returns>
        Evmetix.GenericPenInterfaces.PenRevisions GetPenRevisions();

        /// <summary>
        /// Fires when data is transferring.
        /// </summary>
        event ProgressHandler Progress;
    }

    /// <struct>
    /// The BatteryStatus struct
    /// </struct>
    public struct BatteryStatus
    {
        /// <summary>
        /// This field is the arbitrary relative unit, always at scale 0-100.
        /// </summary>
        public short RemainingCapacity;

        /// <summary>
        /// This field is the battery statistics in hours; time remaining while pen is in writingMode
        /// </summary>
        public short RemainingWritingHours;

        /// <summary>
        /// This field is the battery statistics in minutes; time remaining while pen is in writingMode
        /// </summary>
        public short RemainingWritingMinutes;

        /// <summary>
        /// This field is the battery statistics in hours; time remaining while pen is in IdleMode
        /// </summary>
        public short RemainingIdleHours;

        /// <summary>
        /// This field is the battery statistics in minutes; time remaining while pen is in IdleMode
        /// </summary>
        public short RemainingIdleMinutes;

        /// <summary>
        /// Constructs an instance of BatteryStatus with the given properties.
        /// <param name="remainingCapacity">Battery capacity</param>
        /// <param name="remainingWritingHours">Remaining hours when pen is in writingMode</param>
        /// <param name="remainingWritingMinutes">Remaining minutes when pen is in writingMode</param>
        /// <param name="remainingIdleHours">Remaining hours when pen is in IdleMode</param>
        /// <param name="remainingIdleMinutes">Remaining minutes when pen is in IdleMode</param>
        /// </summary>
        public BatteryStatus(short remainingCapacity, short remainingWritingHours, short remainingWritingMinutes, short remainingIdleHours, short remainingIdleMinutes) : this()
        {
            RemainingCapacity = remainingCapacity;
            RemainingWritingHours = remainingWritingHours;
            RemainingWritingMinutes = remainingWritingMinutes;
            RemainingIdleHours = remainingIdleHours;
            RemainingIdleMinutes = remainingIdleMinutes;
        }
    }

    /// <class>
    /// The PenRevisions class
    /// </class>
    public class PenRevisions
    {
        /// <summary>
        /// Pen hardware revision
        /// </summary>
        public string Hardware;
        /// <summary>
        /// Pen application software revision
        /// </summary>
        public string ApplicationSoftware;
        /// <summary>
        /// Pen parameter software revision
        /// </summary>
        public string ParameterSoftware;
        /// <summary>
        /// Pen customization software revision
        /// </summary>
        public string CustomizationSoftware;

        /// <summary>
        /// Constructs an instance of the PenRevisions with the given parameters.
        /// </summary>
        /// <param name="hardware">Pen hardware revision</param>
        /// <param name="applicationSoftware">Pen application software revision</param>
        /// <param name="parameterSoftware">Pen parameter software revision</param>
        /// <param name="customizationSoftware">Pen customization software revision</param>
        public PenRevisions(string hardware, string applicationSoftware, string parameterSoftware, string customizationSoftware)
        {
            this.Hardware = hardware;
            this.ApplicationSoftware = applicationSoftware;
            this.ParameterSoftware = parameterSoftware;
            this.CustomizationSoftware = customizationSoftware;
        }
    }

    /// <struct>
    /// The MemoryStatus struct
    /// </struct>
    public struct MemoryStatus
    {
        /// <summary>
        /// The total amount of memory used in bytes
        /// </summary>
        public long UsedMemory;

        /// <summary>
        /// The total memory of the pen
        /// </summary>
        public long TotalMemory;

        /// <summary>
        /// Constructs an instance of MemoryStatus with the given parameters
        /// </summary>
        /// <param name="usedMemory">The total amount of used memory in bytes</param>
        /// <param name="totalMemory">The total amount of memory that the pen has</param>
        public MemoryStatus(long usedMemory, long totalMemory) : this()
        {
            UsedMemory = usedMemory;
            TotalMemory = totalMemory;
        }
    }
    /// <delegate>
    /// Specifies a set of methods for notification about data progressing.
    /// </delegate>
    public delegate void ProgressHandler(string penSerial, int receivedBytes, int totalBytes);

}
