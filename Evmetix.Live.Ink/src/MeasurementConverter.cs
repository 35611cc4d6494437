namespace Evmetix.Live.Ink
{
    /// <summary>
    /// Converts pattern units (AU and AD) to millimeters.
    /// </summary>
    internal class MeasurementConverter
    {
        /// <summary>
        /// Millimeters per AU.
        /// </summary>
        internal const double _MmPerAu = 0.0375;
        /// <summary>
        /// Millimeters per AD.
        /// </summary>
        internal const double _MmPerAd = 0.3;

        private MeasurementConverter()
        {
        }

        /// <summary>
        /// Converts a value in AU to mm.
        /// </summary>
        /// <param name="au">Value in AU.</param>
        /// <returns>Value in mm.</returns>
        internal static double AuToMm(int au)
        {
            return au * _MmPerAu;
        }

        /// <summary>
        /// Converts a value in AD to mm.
        /// </summary>
        /// <param name="ad">Value in AD.</param>
        /// <returns>Value in mm.</returns>
        internal static double AdToMm(double ad)
        {
            return ad * _MmPerAd;
        }
    }
}
