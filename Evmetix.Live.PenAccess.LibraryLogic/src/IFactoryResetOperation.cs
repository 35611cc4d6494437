namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of resetting network settings to factory defaults.
    /// </summary>
    internal interface IFactoryResetOperation
    {
        /// <summary>
        /// Factory resets pen.
        /// </summary>
        void FactoryReset();
    }
}
