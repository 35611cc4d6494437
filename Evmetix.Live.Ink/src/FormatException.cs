/*
 * An InkException subtype that carries only a message, passed to the base.
 */
namespace Evmetix.Live.Ink {
    public class FormatException : InkException {
        public FormatException( string message )
            : base( message ) {
        }
    }
}
