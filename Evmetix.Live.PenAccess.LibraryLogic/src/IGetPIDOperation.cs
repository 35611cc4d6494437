namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing PID number
    /// </summary>
    internal interface IGetPIDOperation
    {
        /// <summary>
        /// Gets PID number
        /// </summary>        
        long GetPID();
    }
}
