namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Interface containing the pens run commands
    /// </summary>
    public interface IPenRunCommands
    {
        /// <summary>
        /// Set pen's shipment mode
        /// </summary>
        /// <param name="newValue">new value</param>
        void SetShipmentMode(bool newValue);

        /// <summary>
        /// Set pen's bt Discoverable
        /// </summary>
        /// <param name="newValue"></param>
        void SetBtDisc(bool newValue);

        /// <summary>
        /// Set factory reset
        /// </summary>
        void SetFactoryReset();
    }
}
