namespace Evmetix.Live.PenDriver.Exceptions
{
    /// <summary>
    /// The exception that is thrown when the driver faces a problem
    /// </summary>
    public class UnexpectedException : PenDriverException
    {
        public UnexpectedException(string message)
            : base(message)
        {
        }
    }
}
