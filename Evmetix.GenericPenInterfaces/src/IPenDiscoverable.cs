namespace Evmetix.GenericPenInterfaces
{
    /// <summary>
    /// Interface that represents a discoverable device.
    /// </summary>
    public interface IPenDiscoverable
    {
        /// <summary>
        /// Connects to the discoverable device's pen.
        /// </summary>
        /// <returns>An instance of IPen if the device is a pen; otherwise <code>null</code></returns>
        IPen ConnectPen();

        /// <summary>
        /// Returns the device info.
        /// </summary>
        /// <returns>Instance of DeviceInfo</returns>
        DeviceInfo getDeviceInfo();

        /// <summary>
        /// Gets the friendly name of the corresponding pen
        /// </summary>
        /// <returns>The pen's friendly name</returns>
        string GetSerial();
    }

    /// <delegate>
    /// Specifies a set of methods for notification about a discovered Pen device.
    /// </delegate>
    public delegate void DiscoveryHandler(IPenDiscoverable discovery);
}
