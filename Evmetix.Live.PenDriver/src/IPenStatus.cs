namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Interface for reading the pens status
    /// </summary>
    public interface IPenStatus
    {
        /// <summary>
        /// returns PenStatus object from the pen
        /// </summary>
        /// <returns>PenStatus object</returns>
        PenStatus GetStatus();
    }
}
