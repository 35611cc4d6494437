using System;

namespace Evmetix.Live.PenDriver.Exceptions
{
    /// <summary>
    /// The base clas of Pen Driver exception
    /// </summary>
    public class PenDriverException : Exception
    {
        public PenDriverException(string message)
            : base(message)
        {
        }
    }
}
