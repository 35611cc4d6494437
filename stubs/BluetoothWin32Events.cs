// Stand-in for the Windows radio events of the 32feet Bluetooth library (BluetoothWin32Events),
// which the served InTheHand.Net.Bluetooth 4.x package no longer holds. Windows sends these
// events from its Bluetooth stack; there is none here, so InRange and OutOfRange never fire.
using System;
using InTheHand.Net.Sockets;

namespace InTheHand.Net.Bluetooth
{
    [Flags]
    public enum BluetoothWin32RadioEventStates
    {
        None = 0,
        Connected = 1,
        Paired = 2
    }

    public class BluetoothWin32RadioInRangeEventArgs : EventArgs
    {
        public BluetoothDeviceInfo Device { get; set; }
        public BluetoothWin32RadioEventStates LostStates { get; set; }
    }

    public class BluetoothWin32RadioOutOfRangeEventArgs : EventArgs
    {
        public BluetoothDeviceInfo Device { get; set; }
    }

    public class BluetoothWin32Events : IDisposable
    {
        public event EventHandler<BluetoothWin32RadioInRangeEventArgs> InRange;
        public event EventHandler<BluetoothWin32RadioOutOfRangeEventArgs> OutOfRange;

        public void Dispose()
        {
        }
    }
}
