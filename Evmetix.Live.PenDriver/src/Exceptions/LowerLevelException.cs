/*
 * Pen failure carrying a numeric status code, also appended to the message, e.g. "Failed. Status
 * code: 5".
 */
namespace Evmetix.Live.PenDriver.Exceptions {
    public class LowerLevelException : PenException {
        public int StatusCode { get; internal set; }
        public LowerLevelException(string message, int statusCode) : base(message + " Status code: " + statusCode) {
            this.StatusCode = statusCode;
        }
    }
}
