/*
 * Accepts incoming Bluetooth connections from pens on a fixed service GUID and name, turns each
 * accepted client into a Pen, and announces it through FireConnectEvent. Radio state from
 * BluetoothEventsListener drives the lifecycle: Enumerate subscribes and starts it, RadioUp
 * registers the listener and the range events, and RadioDown closes the clients, clears both maps
 * and unregisters. Two dictionaries keyed by remote address hold each pen and its client side by
 * side. Out-of-range events and lost connection or pairing lead to DisconnectPen, which removes
 * both entries, closes the client and then disconnects the pen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Evmetix.Live.Common;
using Evmetix.Live.Common.Ape;
using EmulatorT = Evmetix.Live.PenDriver.Emulator;

namespace Evmetix.Live.PenDriver
{
    class BluetoothPenSources : IPenSource
    {
        private readonly Guid ServiceGuid = new Guid("{27A385DF-EE3A-437B-8E3D-D5A9A64FC918}");
        private readonly string ServiceName = "EVMETIX_APE";

        private BluetoothListener _listener;
        private BluetoothWin32Events _bluetoothEvents;
        private BluetoothEventsListener _DongleEvents;
        /// <summary>
        /// Paired with _managedClients by address. lock(_managedPens) is the lock object used when
        /// either map is added to, removed from or cleared inside a lock.
        /// </summary>
        private readonly Dictionary<BluetoothAddress, Pen> _managedPens;
        private readonly Dictionary<BluetoothAddress, BluetoothClient> _managedClients;

        public int ReadWriteTimeout { get; set; }

        public BluetoothPenSources()
        {
            ReadWriteTimeout = 2000;
            _managedPens = new Dictionary<BluetoothAddress, Pen>();
            _managedClients = new Dictionary<BluetoothAddress, BluetoothClient>();
            _DongleEvents = new BluetoothEventsListener();
        }

        ~BluetoothPenSources()
        {
            // Stop raises RadioDown when the radio was last seen up and Enumerate attached the
            // handler, so clients are closed before the service is unregistered. Failures in
            // either call are caught.
            _DongleEvents.Stop();
            UnRegisterEvmetixApeService();
        }

        #region IPenSource implementation

        public event FireConnectEventDelegate FireConnectEvent;

        public void Enumerate()
        {
            Logger.Debug("Enumerate bluetooth pens.");
            // Handlers are attached before Start because Start runs the first check synchronously,
            // and a RadioUp raised then would otherwise be missed.
            _DongleEvents.RadioDown += _DongleEvents_RadioDown;
            _DongleEvents.RadioUp += _DongleEvents_RadioUp;
            _DongleEvents.Start();
        }

        void _DongleEvents_RadioUp()
        {
            Logger.Debug("Bluetooth dongle is up.");
            _managedPens.Clear();
            RegisterEvmetixApeService();
        }

        void _DongleEvents_RadioDown()
        {
            Logger.Debug("Bluetooth dongle is down.");
            // Each client is closed and disposed before the maps are cleared. The service is
            // unregistered after the lock is released.
            lock (_managedPens)
            {
                foreach (BluetoothClient client in _managedClients.Values)
                {
                    client.Close();
                    client.Dispose();
                }
                _managedClients.Clear();
                _managedPens.Clear();
            }
            UnRegisterEvmetixApeService();
        }

        public System.IO.Stream Reconnect(Pen pen)
        {
            // Returns null: this source offers no new stream for reconnecting a pen, and
            // ForceCloseStream below does nothing.
            return null;
        }

        public void ForceCloseStream(System.IO.Stream stream)
        {
        }

        #endregion

        #region Private methods

        private void UnRegisterEvmetixApeService()
        {
            Logger.Debug("Unregigter Evmetix Ape bluetooth service.");
            try
            {
                // Range handlers are detached before the event source is disposed, so no later
                // range event reaches DisconnectPen through them.
                _bluetoothEvents.InRange -= bluetoothEvents_InRange;
                _bluetoothEvents.OutOfRange -= bluetoothEvents_OutOfRange;
                _bluetoothEvents.Dispose();

                if (_listener != null)
                {
                    _listener.Stop();
                    // Cleared so a repeated unregister does not stop the same listener twice.
                    _listener = null;
                }
            }
            catch (Exception e)
            {
                Logger.Debug(string.Format("Failed to unregister bluetooth service: {0}", e.Message));
            }
        }

        private void RegisterEvmetixApeService()
        {
            Logger.Debug("Regigter Evmetix Ape bluetooth service.");
            try
            {
                // A new event source and listener are built on each RadioUp. The previous ones are
                // released by UnRegisterEvmetixApeService on RadioDown.
                _bluetoothEvents = new BluetoothWin32Events();
                _bluetoothEvents.InRange += bluetoothEvents_InRange;
                _bluetoothEvents.OutOfRange += bluetoothEvents_OutOfRange;

                _listener = new BluetoothListener(ServiceGuid);
                _listener.ServiceName = ServiceName;
                _listener.Start();
                // The listener is passed as the async state, so the callback re-arms and ends the
                // accept on the listener that started it, even after _listener is replaced.
                _listener.BeginAcceptBluetoothClient(new AsyncCallback(BluetoothListenerAcceptClientCallback), _listener);
            }
            catch (Exception e)
            {
                Logger.Debug(string.Format("Failed to register bluetooth service: {0}", e.Message));
            }
        }

        void bluetoothEvents_OutOfRange(object sender, BluetoothWin32RadioOutOfRangeEventArgs e)
        {
            Logger.Debug(string.Format("OutOfRange event received, Device - {0}, Name - {1}, State - {2}", 
                e.Device.DeviceAddress, e.Device.DeviceName, e.Device.Connected));

            // Only a device reported as no longer connected whose address is in the map is
            // disconnected. The address lookup yields the pen id that DisconnectPen searches for.
            if (!e.Device.Connected && _managedPens.ContainsKey(e.Device.DeviceAddress))
            {
                DisconnectPen(_managedPens[e.Device.DeviceAddress].Id);
            }
        }

        void bluetoothEvents_InRange(object sender, BluetoothWin32RadioInRangeEventArgs e)
        {
            Logger.Debug(string.Format("InRange event received, Device - {0}, Name - {1}, State - {2}",
                e.Device.DeviceAddress, e.Device.DeviceName, e.Device.Connected));

            // Losing either the Connected or the Paired flag is enough. For example, LostStates
            // holding only Paired disconnects a known pen even though the device is still in
            // range.
            if ((e.LostStates & BluetoothWin32RadioEventStates.Connected) != 0 ||
                (e.LostStates & BluetoothWin32RadioEventStates.Paired) != 0)
            {
                if (_managedPens.ContainsKey(e.Device.DeviceAddress))
                {
                    DisconnectPen(_managedPens[e.Device.DeviceAddress].Id);
                }
            }
        }

        private void BluetoothListenerAcceptClientCallback(IAsyncResult result)
        {
            try
            {
                BluetoothListener listener = (BluetoothListener)result.AsyncState;
                // The next accept is queued before EndAccept, so another pen can connect while
                // this one handshakes. If BeginAccept throws, for example on a stopped listener,
                // the accept chain ends and the exception is logged below.
                listener.BeginAcceptBluetoothClient(new AsyncCallback(BluetoothListenerAcceptClientCallback), listener);
                BluetoothClient client = listener.EndAcceptBluetoothClient(result);
                string name = client.RemoteMachineName;
                Logger.Debug(string.Format("listener found, Device - {0}, Name - {1}", client.RemoteEndPoint.Address, name));
                Pen pen = null;
                
                // Makes a single attempt; the loop bound sets how many tries are made.
                for (int i = 0; i < 1; i++)
                {
                    pen = ConnectPen(client);
                    if (pen != null)
                    {
                        break;
                    }
                }

                if (pen != null)
                {
                    lock (_managedPens)
                    {
                        // Dictionary.Add throws if the address is already present. The catch below
                        // then logs the failure and FireConnectEvent is not raised.
                        _managedPens.Add(client.RemoteEndPoint.Address, pen);
                        _managedClients.Add(client.RemoteEndPoint.Address, client);
                    }
                    // Copies the delegate to a local, so an unsubscribe between the null check and
                    // the call cannot cause a null invocation.
                    FireConnectEventDelegate FireConnectEvent = this.FireConnectEvent;
                    if (pen != null && FireConnectEvent != null)
                    {
                        FireConnectEvent(this, pen);
                    }
                }
                else
                {
                    // A client whose handshake failed is not kept, so no map entry refers to it.
                    client.Close();
                    client.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.Debug(string.Format("Failed to accept bluetooth client: {0}", e.Message));
            }
        }

        /// <summary>
        /// FactoryPen runs the protocol handshake over the client's network stream and builds the
        /// Pen. Any failure, including an incompatible major version, is logged and returns null,
        /// which the caller treats as a rejected client.
        /// </summary>
        private Pen ConnectPen(BluetoothClient client)
        {
            Pen pen = null;
            if (client != null)
            {
                BluetoothAddress id = client.RemoteEndPoint.Address;
                try 
                {
                    FactoryPen front = new FactoryPen(this, new ClientCommandsFactory());
                    front.Connect(client.GetStream());
                    Pen pen2 = front.CreatePen();
                    pen = pen2;
                }
                catch (Evmetix.Live.Common.Ape.Exceptions.IncompatibleException e) 
                {
                    Logger.Warn(id + ": Exception occurred when connecting to serial port. Major versions differ for APE.", e);
                }
                catch (Exception e2) 
                {
                    Logger.Warn(id + ": Exception occurred when connecting to serial port.", e2);
                }
            }
            return pen;
        }

        public void DisconnectPen(PenId id)
        {
            try
            {
                Pen pen = null;
                BluetoothAddress address = null;
                lock (_managedPens)
                {
                    // Scans linearly because the maps are keyed by address, not by PenId.
                    foreach (KeyValuePair<BluetoothAddress, Pen> pair in _managedPens)
                    {
                        if (pair.Value.Id == id)
                        {
                            pen = pair.Value;
                            address = pair.Key;
                            break;
                        }
                    }
                }
                if (pen != null)
                {
                    BluetoothClient client;
                    lock (_managedPens)
                    {
                        _managedPens.Remove(address);
                        client = _managedClients[address];
                        _managedClients.Remove(address);
                    }
                    // The client is closed first, then the pen is told to disconnect, and its
                    // disconnect event is raised last.
                    client.Close();
                    client.Dispose();
                    pen.Disconnect();
                    pen.SendDisconnectEvent();
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Exception occurred when disconnecting pen.", e);
            }
        }

        #endregion

        public IEnumerable<Pen> Pens
        {
            get
            {
                List<Pen> list;
                lock (_managedPens)
                {
                    list = new List<Pen>();
                    foreach (KeyValuePair<BluetoothAddress, Pen> pair in _managedPens)
                    {
                        list.Add(pair.Value);
                    }
                }
                // Returns a list filled under the lock, so callers can enumerate it while other
                // threads add or remove pens.
                return list.ToList<Pen>();
            }
        }
    }
}
