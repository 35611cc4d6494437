namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Interface for the pens settings
    /// </summary>
    public interface IPenSettings
    {
        /// <summary>
        /// Returns setting object from pen.
        /// </summary>
        /// <returns></returns>
        PenSettings GetSettings();

        /// <summary>
        /// Set name in the pen
        /// </summary>
        /// <param name="newName"></param>
        void SetName(string newName);

        /// <summary>
        /// Set time in the pen
        /// </summary>
        /// <param name="newValue"></param>
        void SetTime(double newValue);

        /// <summary>
        /// Set pen's left hand mode
        /// </summary>
        /// <param name="newValue"></param>
        void SetLeftHand(bool newValue);

        /// <summary>
        /// Set bluetooth mode
        /// </summary>
        /// <param name="newValue">new value</param>
        void SetBtOn(bool newValue);
    }
}
