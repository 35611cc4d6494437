namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing whether it has a signing key
    /// </summary>
    internal interface IHasSigningKeyOperation
    {
        /// <summary>
        /// Gets whether pen has a signing key
        /// </summary>
        bool HasSigningKey();
    }
}
