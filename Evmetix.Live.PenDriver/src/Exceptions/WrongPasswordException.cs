namespace Evmetix.Live.PenDriver.Exceptions
{
    /// <summary>
    /// The exception that is thrown when the password is incorrect
    /// </summary>
    public class WrongPasswordException : PenDriverException
    {
        public WrongPasswordException(string message)
            : base(message)
        {
        }
    }
}
