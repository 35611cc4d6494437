namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing pin code.
    /// </summary>
    internal interface IGetPinOperation
    {
        /// <summary>
        /// Gets pin code.
        /// </summary>        
        string GetPin();
    }
}
