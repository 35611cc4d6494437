// Stand-in for the Windows USB serial device layer of the pen driver (src/UsbSerial.cs, left out
// of the build): that file finds pens through SetupAPI and a hidden WPF window that receives
// WM_DEVICECHANGE, and neither exists under Mono. No USB pen is attached here: the stand-in
// reports no ports and never raises PortConnected or PortDisconnected.
using System.Collections.Generic;

namespace Evmetix.Live.PenDriver
{
    internal class UsbSerial
    {
        internal class HardwareId
        {
            public const int DontCare = -1;
            public int VendorId = DontCare;
            public int ProductId = DontCare;
            public int InterfaceId = DontCare;
        }

        public delegate void ComPortConnectedHandler(string comPort, string serial, int vid, int pid);
        public event ComPortConnectedHandler PortConnected;

        public delegate void ComPortDisconnectedHandler(string comPort, string serial);
        public event ComPortDisconnectedHandler PortDisconnected;

        public UsbSerial(List<HardwareId> hardwareIds)
        {
        }

        public List<SerialPortInfo?> GetPorts()
        {
            return new List<SerialPortInfo?>();
        }

        public void GetPortAndHub(string serial, out uint port, out uint hub)
        {
            port = 0;
            hub = 0;
        }
    }
}
