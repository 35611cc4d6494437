namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen provides auto power off values.
    /// </summary>
    internal interface IGetOffSupportedValuesOperation
    {
        /// <summary>
        /// Gets supported auto power off values.
        /// 0 indicates that autopower off feature is unavailable.
        /// </summary>        
        int[] GetOffSupportedValues();
    }
}
