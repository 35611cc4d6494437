namespace Evmetix.GenericPenInterfaces
{
    /// <summary>
    /// Interface that represents the Auto Power Off feature of pen.
    /// </summary>
    public interface IPenAutoPower
    {
        /// <summary>
        /// Gets the value specifying the time for the power nap option enabling power saving mode when the pen is not in use.
        /// </summary>
        /// <returns>Time in seconds before the pen goes into power saving mode</returns>
        ushort GetAutoPowerOff();

        /// <summary>
        /// Sets a value specifying the time for the power nap option to enabled power saving mode when the pen is not in use.
        /// </summary>
        /// <param name="seconds">Time in seconds sets the time before the pen goes into power saving mode</param>
        void SetAutoPowerOff(ushort seconds);

        /// <summary>
        /// Gets a list of supported power options
        /// </summary>
        /// <returns>List of ints with supported power options</returns>
        int[] GetSupportedValues();
    }
}
