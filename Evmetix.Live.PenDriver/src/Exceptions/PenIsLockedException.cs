namespace Evmetix.Live.PenDriver.Exceptions
{
    /// <summary>
    /// The exception that is thrown when the pen is locked
    /// </summary>
    public class PenIsLockedException : PenDriverException
    {
        public PenIsLockedException(string message)
            : base(message)
        {
        }
    }
}
