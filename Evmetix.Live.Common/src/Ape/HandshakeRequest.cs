/*
 * An empty type with no state; its constructor does nothing.
 */
using Evmetix.Live.Common.Ape.Message;
namespace Evmetix.Live.Common.Ape
{
    internal class HandshakeRequest
    {
        public HandshakeRequest()
        {

        }
    }
}
