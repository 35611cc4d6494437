/*
 * An InkException subtype; Stf2Writer.Write raises it for failures other than argument or I/O
 * errors.
 */
namespace Evmetix.Live.Ink {
    public class UnexpectedException : InkException {
        public UnexpectedException( string message ) : base( message ) { }
    }
}
