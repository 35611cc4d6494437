namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Provides an access to the current state of the emulator
    /// </summary>
    internal interface IEmulatorStateConnected
    {
        /// <summary>
        /// Returns pen connection state: connected/disconnected
        /// </summary>
        bool IsEmulatorConnected();
    }
}
