namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Implementation of screen calibration data interface.
    /// </summary>
    internal class IScreenCalibrationDataImpl : IScreenCalibrationData
    {
        /// <summary>
        /// Setting screen calibration.
        /// </summary>
        /// <param name="screenCalibrationData">Screen calibration data.</param>
        public void SetScreenCalibrationData(ScreenCalibrationData screenCalibrationData)
        {

        }
    }
}
