namespace Evmetix.GenericPenInterfaces
{
    /// <summary>
    /// Interface that represents the wake up time feature of pen.
    /// </summary>
    public interface IPenWakeUpTime
    {
        /// <summary>
        /// Gets a value representing the wake up time of the pen.
        /// </summary>
        /// <returns>Value in seconds</returns>
        int GetWakeUpTime();

        /// <summary>
        /// Sets the wake up time of the pen.
        /// </summary>
        /// <param name="interval">Value in seconds to wake up from deepsleep</param>
        void SetWakeUpTime(int interval);
    }
}
