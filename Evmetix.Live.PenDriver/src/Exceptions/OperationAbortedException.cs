namespace Evmetix.Live.PenDriver.Exceptions
{
    /// <summary>
    /// The exception that is thrown when the operation is aborted because of connectivity problem
    /// </summary>
    public class OperationAbortedException : PenDriverException
    {
        public OperationAbortedException(string message)
            : base(message)
        {
        }
    }
}
