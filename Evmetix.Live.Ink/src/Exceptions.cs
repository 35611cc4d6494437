using System;

namespace Evmetix.Live.Ink
{
    /// <summary>
    /// Exception indicating that the data are correct, but are encrypted.
    /// </summary>
    public class EncryptedDataException : InkException
    {
        /// <summary>
        /// Exception constructor.
        /// </summary>
        /// <param name="message">Exception message</param>
        public EncryptedDataException(string message) : base(message)
        {
        }
    }
    /// <summary>
    /// Exception to indicate the use of a parameter that is out of range.
    /// </summary>
    public class InvalidParameterException : InkException
    {
        /// <summary>
        /// Exception constructor.
        /// </summary>
        /// <param name="message">Exception message</param>
        public InvalidParameterException(string message)
            : base(message)
        {
        }
    }
}
