using System;
using System.Threading.Tasks;
using InTheHand.Net;
using InTheHand.Net.Sockets;

namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// The asynchronous accept and the remote end point that the pen sources use, on the
    /// InTheHand.Net.Bluetooth 4 API, which has only the blocking accept and the client's socket.
    /// </summary>
    internal static class BluetoothExtensions
    {
        public static IAsyncResult BeginAcceptBluetoothClient(this BluetoothListener listener, AsyncCallback callback, object state)
        {
            var accept = Task.Factory.StartNew(_ => listener.AcceptBluetoothClient(), state);
            accept.ContinueWith(task => callback(task));
            return accept;
        }

        public static BluetoothClient EndAcceptBluetoothClient(this BluetoothListener listener, IAsyncResult result)
        {
            return ((Task<BluetoothClient>)result).Result;
        }

        extension(BluetoothClient client)
        {
            public BluetoothEndPoint RemoteEndPoint
            {
                get { return (BluetoothEndPoint)client.Client.RemoteEndPoint; }
            }
        }
    }
}
