namespace Evmetix.Live.Ink
{
    public class DecodingError : Sample
    {
        public enum Code
        {
            DecodeFailed = 0,
            LockedSegment = 1,
            NonEvmetixPaper = 2,
            FrameSkipped = 3,

            NoCoordBeforeCoord = 98,
            CommunicationFailure = 99,
            OutOfBoundsCoordinate = 100
        };

        /// <summary>
        /// Gets or sets the code value for the reason of the decoding error
        /// </summary>
        public virtual Code ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the time stamp value indicating the origin of the sample
        /// </summary>
        public ulong TimeStamp { get; set; }

        public DecodingError()
            : base()
        {
        }

        public DecodingError(Code errorCode)
            : base()
        {
            ErrorCode = errorCode;
        }

        public DecodingError(Code errorCode, ulong timeStamp)
            : base()
        {
            ErrorCode = errorCode;
            TimeStamp = timeStamp;
        }
    }
}
