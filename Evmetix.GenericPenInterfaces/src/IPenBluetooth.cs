namespace Evmetix.GenericPenInterfaces
{
    /// <summary>
    /// Interface that represents Bluetooth features of a pen.
    /// </summary>
    public interface IPenBluetooth
    {
        /// <summary>
        /// Gets a value indicating whether Bluetooth communication is enabled for the pen.
        /// </summary>
        /// <returns><code>True</code> if bluetooth enabled; otherwise <code>false</code></returns>
        bool GetBluetoothEnabled();

        /// <summary>
        /// Sets a value indicating whether Bluetooth communication should be enabled for the pen.
        /// </summary>
        /// <param name="enabled">Set to <code>true</code> to enable; otherwise <code>false</code></param>
        void SetBluetoothEnabled(bool enabled);

        /// <summary>
        /// Gets the Bluetooth pin code of the pen.
        /// </summary>
        /// <returns>the pairing code as a string ranging from four digits</returns>
        string GetBluetoothPin();

        /// <summary>
        /// Sets the Bluetooth pin code.
        /// </summary>
        /// <param name="pinCode">The bluetooth password consists of digits or of ABC ranging from four digits</param>
        void SetBluetoothPin(string pinCode);

        /// <summary>
        /// Gets a value indicating whether the option of making the pen discoverable is allowed.
        /// </summary>
        /// <returns>True if allowed; otherwise false</returns>
        bool GetBluetoothDiscoverableAllowed();

        /// <summary>
        /// Sets a value indicating whether the option of making the pen discoverable is allowed.
        /// </summary>
        /// <param name="discoverableAllowed">True to allow; otherwise false</param>
        void SetBluetoothDiscoverableAllowed(bool discoverableAllowed);
    }
}
