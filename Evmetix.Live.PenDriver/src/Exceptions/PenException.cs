namespace Evmetix.Live.PenDriver.Exceptions
{
    /// <summary>
    /// An exception that can be thrown when a pen related exception happens
    /// </summary>
    public class PenException : PenDriverException
    {
        public PenException(string message)
            : base(message)
        {
        }
    }
}
