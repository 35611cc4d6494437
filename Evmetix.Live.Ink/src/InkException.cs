using System;

namespace Evmetix.Live.Ink
{
    /// <summary>
    /// Describes ink related exception thrown.
    /// </summary>
    public class InkException : Exception
    {
        /// <summary>
        /// Exception constructor.
        /// </summary>
        /// <param name="message"></param>
        public InkException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Describes the pgc exception which is caused by adding two pages into document with same page addresses.
    /// </summary>
    public class PageAddressUsedException : InkException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public PageAddressUsedException(string message):base(message)
        {
        }
    }
}
