/*
 * Watches for USB devices whose hardware ID matches a configurable vendor, product and interface
 * filter, keeps a list of their COM ports, and raises PortConnected and PortDisconnected as they
 * arrive and leave. Construction first enumerates the present USB devices through SetupAPI
 * (Ports), then starts a background STA thread that hosts a hidden WPF window, and blocks until
 * that window has loaded and registered for device-interface notifications. WM_DEVICECHANGE
 * messages received by the window are forwarded to ProcessWindowsMessage. That method takes a
 * serial from the interface path, filters it by hardware ID and updates _comPorts before firing
 * the event. GetPortAndHub separately re-enumerates devices to find the USB port and hub numbers
 * of a device by its serial.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Evmetix.Logging;
using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Interop;

namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// The constructors do not return until the notification window on the helper thread has
    /// loaded, so they block the calling thread for that time.
    /// </summary>
    internal class UsbSerial
    {
        /// <summary>
        /// A WPF window that is never visible and exists only to own an HWND that
        /// RegisterDeviceNotification can post WM_DEVICECHANGE to. It runs modally on its own
        /// thread, so its dispatcher pumps those messages.
        /// </summary>
        private class MessageReceiverWindow : Window
        {
            /// <summary>
            /// Back-reference to the owner: every window message is forwarded to it, and its
            /// _windowCreatedEvent is signalled from Window_Loaded.
            /// </summary>
            private readonly UsbSerial _messageReceiver;
            /// <summary>
            /// Handle returned by RegisterDeviceNotification; zero means not registered. It is
            /// reset to zero after unregistering, so a repeated close skips
            /// UnregisterDeviceNotification.
            /// </summary>
            private IntPtr _deviceEventHandle = IntPtr.Zero;
            /// <summary>
            /// Unmanaged copy of the notification filter passed to RegisterDeviceNotification, held
            /// here until UnregisterFromDeviceNotifications frees it.
            /// </summary>
            private IntPtr _buffer = IntPtr.Zero;

            public MessageReceiverWindow(UsbSerial messageReceiver)
            {
                _messageReceiver = messageReceiver;

                // Hide window
                Opacity = 0;
                Width = 0;
                Height = 0;
                ShowInTaskbar = false;
                ShowActivated = false;
                WindowStartupLocation = WindowStartupLocation.Manual;
                // Left and Top take effect only with a Manual startup location; together with zero
                // size and zero opacity this keeps the window off-screen.
                Left = -100;
                Top = -100;
                WindowStyle = WindowStyle.None;

                // Registration waits for Loaded because the HWND exists only from then on; Closed
                // undoes the registration.
                Loaded += Window_Loaded;
                Closed += MessageReceiverWindow_Closed;
            }

            /// <summary>
            /// Reached when UsbSerial.UnregisterFromDeviceNotifications closes this window through
            /// its dispatcher.
            /// </summary>
            private void MessageReceiverWindow_Closed(object sender, EventArgs e)
            {
                UnregisterFromDeviceNotifications();
            }

            /// <summary>
            /// HwndSource hook that forwards every message, not only WM_DEVICECHANGE; filtering
            /// happens in ProcessWindowsMessage. handled stays false, so WPF still processes each
            /// message normally.
            /// </summary>
            private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
                _messageReceiver.ProcessWindowsMessage(msg, wParam, lParam);
                return IntPtr.Zero;
            }

            /// <summary>
            /// The hook is added before registering, so no notification is lost. Setting the event
            /// last releases the constructor waiting in RegisterForDeviceNotifications.
            /// </summary>
            private void Window_Loaded(object sender, RoutedEventArgs e)
            {
                var hwnd = new WindowInteropHelper(this).Handle;
                var source = HwndSource.FromHwnd(hwnd);
                // If FromHwnd yields null, no messages are forwarded, but registration and the
                // signal still happen.
                if (source != null) source.AddHook(WndProc);

                RegisterForNotification(hwnd);

                _messageReceiver._windowCreatedEvent.Set();
            }

            private void RegisterForNotification(IntPtr windowHandle)
            {
                // We want to receive messages about any device interface
                var devBroadcastDeviceInterface = new Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE();

                // dbcc_size must hold the marshaled size of the whole structure, including the
                // fixed-length name buffer. dbcc_classguid is left empty because
                // DEVICE_NOTIFY_ALL_INTERFACE_CLASSES is passed below.
                var devBroadcastDeviceInterfaceSize = Marshal.SizeOf(devBroadcastDeviceInterface);
                devBroadcastDeviceInterface.dbcc_size = devBroadcastDeviceInterfaceSize;
                devBroadcastDeviceInterface.dbcc_devicetype = (int)Win32Wrapper.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE;
                _buffer = Marshal.AllocHGlobal(devBroadcastDeviceInterfaceSize);
                Marshal.StructureToPtr(devBroadcastDeviceInterface, _buffer, true);
                // Failure is only logged; Window_Loaded still signals the constructor, which then
                // returns with no notifications arriving.
                _deviceEventHandle = Win32Wrapper.RegisterDeviceNotification(windowHandle, _buffer, (int)Win32Wrapper.DEVICE_NOTIFY.DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
                if (_deviceEventHandle == IntPtr.Zero)
                    Logger.Error("Failed to register for USB device notifications.");
            }

            private void UnregisterFromDeviceNotifications()
            {
                // Unregisters before freeing the filter buffer that was passed at registration.
                if (_deviceEventHandle != IntPtr.Zero) Win32Wrapper.UnregisterDeviceNotification(_deviceEventHandle);
                _deviceEventHandle = IntPtr.Zero;

                if (_buffer != IntPtr.Zero) Marshal.FreeHGlobal(_buffer);
            }
        }

        /// <summary>
        /// Thin SetupAPI helpers that turn failures into exceptions. Callers call EnumDeviceInfo
        /// with index 0, 1, 2 and so on until it returns false.
        /// </summary>
        private class MyWin32Wrapper
        {
            internal static IntPtr GetUsbClassDevs()
            {
                // The "USB" enumerator with ALLCLASSES and PRESENT gives every currently present
                // device enumerated by the USB bus, whatever its class. The list must be released
                // with SetupDiDestroyDeviceInfoList.
                var hDevInfo = Win32Wrapper.SetupDiGetClassDevs(IntPtr.Zero, "USB", IntPtr.Zero,
                    (int)
                        (Win32Wrapper.DIGCF.DIGCF_PRESENT | Win32Wrapper.DIGCF.DIGCF_ALLCLASSES));
                // Compared as Int64 against -1, so the check works with both 32-bit and 64-bit
                // pointer sizes.
                if (hDevInfo.ToInt64() == Win32Wrapper.INVALID_HANDLE_VALUE)
                {
                    throw new Exception("Failed to call SetupDiGetClassDevs");
                }
                return hDevInfo;
            }

            /// <summary>
            /// Returns false only at the end of the list (ERROR_NO_MORE_ITEMS); any other failure
            /// throws. cbSize must be the marshaled size of the structure for SetupAPI to accept
            /// it.
            /// </summary>
            internal static bool EnumDeviceInfo(IntPtr hDevInfo, uint iDevice,
                                                ref Win32Wrapper.SP_DEVINFO_DATA devInfoData)
            {
                devInfoData = new Win32Wrapper.SP_DEVINFO_DATA();
                devInfoData.cbSize =
                    (uint)Marshal.SizeOf(devInfoData);

                var retVal = Win32Wrapper.SetupDiEnumDeviceInfo(hDevInfo, iDevice, ref devInfoData);
                if (!retVal)
                {
                    var errCode = (Win32Wrapper.WinErrors)Marshal.GetLastWin32Error();
                    if (errCode == Win32Wrapper.WinErrors.ERROR_NO_MORE_ITEMS) return false;
                    throw new Exception("Failed to call SetupDiEnumDeviceInfo. Last error = " +
                                        errCode);
                }
                return true;
            }

            internal static IntPtr GetDeviceHardwareId(IntPtr hDevInfo, ref Win32Wrapper.SP_DEVINFO_DATA devInfoData)
            {
                return GetDeviceRegistryProperty(hDevInfo, ref devInfoData, (uint)Win32Wrapper.SPDRP.SPDRP_HARDWAREID);
            }

            internal static IntPtr GetDeviceLocationInformation(IntPtr hDevInfo, ref Win32Wrapper.SP_DEVINFO_DATA devInfoData)
            {
                return GetDeviceRegistryProperty(hDevInfo, ref devInfoData, (uint)Win32Wrapper.SPDRP.SPDRP_LOCATION_INFORMATION);
            }

            /// <summary>
            /// Two-call pattern: the first call passes no buffer only to learn requiredSize, and
            /// its return value is ignored. The second call fills an HGlobal buffer of that size.
            /// The returned pointer is owned by the caller, who must release it with
            /// Marshal.FreeHGlobal.
            /// </summary>
            internal static IntPtr GetDeviceRegistryProperty(IntPtr hDevInfo, ref Win32Wrapper.SP_DEVINFO_DATA devInfoData,
                                                             uint propertyValue)
            {
                uint requiredSize = 0;
                uint regType = 0;

                Win32Wrapper.SetupDiGetDeviceRegistryProperty(hDevInfo, ref devInfoData,
                                                       propertyValue, ref regType,
                                                       IntPtr.Zero, 0,
                                                       ref requiredSize);

                if (requiredSize <= 0)
                {
                    throw new Exception("Failed to get buffer size for calling SetupDiGetDeviceRegistryProperty.");
                }

                // Now we know how much space to allocate for retrieving property
                var propertyBuffer = Marshal.AllocHGlobal((int)requiredSize);

                var retVal = Win32Wrapper.SetupDiGetDeviceRegistryProperty(hDevInfo, ref devInfoData,
                                                       propertyValue, ref regType,
                                                       propertyBuffer, requiredSize,
                                                       ref requiredSize);
                if (!retVal)
                {
                    throw new Exception("Failed to call SetupDiGetDeviceRegistryProperty.");
                }

                return propertyBuffer;
            }

            /// <summary>
            /// Opens the device's hardware registry key for reading; callers read PortName from it.
            /// The SafeRegistryHandle owns the handle, so disposing the returned RegistryKey closes
            /// the key.
            /// </summary>
            internal static RegistryKey OpenDevRegKey(IntPtr hDevInfo, ref Win32Wrapper.SP_DEVINFO_DATA devInfoData)
            {
                var regKeyDevice = Win32Wrapper.SetupDiOpenDevRegKey(hDevInfo,
                                                                          ref devInfoData,
                                                                         (uint)Win32Wrapper.DICS_FLAG.DICS_FLAG_GLOBAL,
                                                                         0,
                                                                         (uint)Win32Wrapper.DIREG.DIREG_DEV,
                                                                         (uint)Win32Wrapper.REGKEYSECURITY.KEY_READ);
                if (regKeyDevice.ToInt64() == Win32Wrapper.INVALID_HANDLE_VALUE)
                {
                    throw new Exception("Failed to call SetupDiOpenDevRegKey");
                }

                return RegistryKey.FromHandle(new SafeRegistryHandle(regKeyDevice, true));
            }

            /// <summary>
            /// Same two-call pattern: a zero-length first call is expected to fail and report the
            /// size, then a StringBuilder of that capacity receives the instance ID.
            /// </summary>
            internal static string GetDeviceInstanceId(IntPtr hDevInfo, ref Win32Wrapper.SP_DEVINFO_DATA devInfoData)
            {
                StringBuilder instanceId = null;

                uint requiredSize;
                var retVal = Win32Wrapper.SetupDiGetDeviceInstanceId(hDevInfo, ref devInfoData, instanceId,
                    0, out requiredSize);
                if (!retVal)
                {
                    var error = Marshal.GetLastWin32Error();
                    if (error != 122) // error 122: buffer to small (expected behavior because we give zero length buffer)
                    {
                        throw new Exception("Failed get length of device instance id");
                    }
                }

                instanceId = new StringBuilder((int)requiredSize);

                retVal = Win32Wrapper.SetupDiGetDeviceInstanceId(hDevInfo, ref devInfoData, instanceId,
                                                                 requiredSize, out requiredSize);
                if (!retVal)
                {
                    var errCode = Marshal.GetLastWin32Error();
                    throw new Exception("Failed get device instance id");
                }

                return instanceId.ToString();
            }
        }
        /// <summary>
        /// P/Invoke declarations for user32 and SetupAPI, plus only the constants, flags and
        /// structures this class uses.
        /// </summary>
        private class Win32Wrapper
        {
            #region dll imports

            [DllImport("user32.dll", SetLastError = true)]
            public static extern IntPtr RegisterDeviceNotification(
                IntPtr hRecipient, IntPtr NotificationFilter, int Flags);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool UnregisterDeviceNotification(IntPtr hHandle);

            [DllImport("setupapi.dll", SetLastError = true)]
            public static extern bool SetupDiEnumDeviceInfo(
                IntPtr DeviceInfoSet, uint MemberIndex,
                ref SP_DEVINFO_DATA DeviceInfoData);

            [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern bool SetupDiDestroyDeviceInfoList(IntPtr hDevInfo);

            [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr SetupDiGetClassDevs(
                IntPtr classGuid, string enumerator,
                IntPtr hwndParent, Int32 flags);

            [DllImport("setupapi.dll",
                CharSet=CharSet.Auto, SetLastError = true)]
            public static extern bool SetupDiGetDeviceRegistryProperty(
                IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData,
                uint property, ref uint propertyRegDataType,
                IntPtr propertyBuffer, uint propertyBufferSize,
                ref uint requiredSize);

            [DllImport("Setupapi", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern IntPtr SetupDiOpenDevRegKey(IntPtr hDeviceInfoSet,
                                                                  ref  SP_DEVINFO_DATA deviceInfoData, uint scope,
                                                                  uint hwProfile, uint keyType, uint samDesired);
            
            [DllImport("Setupapi", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool SetupDiGetDeviceInstanceId(IntPtr hDeviceInfoSet, 
                                                                  ref SP_DEVINFO_DATA deviceInfoData,
                                                                  StringBuilder deviceId, 
                                                                  uint deviceInstanceIdSize,
                                                                  out uint requiredSize);

            #endregion

            #region structs and enums
            /// <summary>
            /// Message sent to the hidden window; its wParam carries a DBTDEVICE event code.
            /// </summary>
            public const int WM_DEVICECHANGE = 0x0219;
            public enum DBTDEVICE : uint
            {
                DBT_DEVICEARRIVAL = 0x8000,
                DBT_DEVICEREMOVECOMPLETE = 0x8004
            }

            public enum DBTDEVTYP : uint
            {
                DBT_DEVTYP_DEVICEINTERFACE = 5
            }

            /// <summary>
            /// Compared against handle values converted with ToInt64.
            /// </summary>
            public const long INVALID_HANDLE_VALUE = -1;

            /// <summary>
            /// This structure is sent when the dbch_devicetype is
            /// DBT_DEVTYP_DEVICEINTERFACE. Use this structure
            /// if you have specified DEVICE_NOTIFY_ALL_INTERFACE_CLASSES
            /// when registering for device notifications.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public struct DEV_BROADCAST_DEVICEINTERFACE
            {
                /// <summary>
                /// dbcc_size comes first and dbcc_devicetype follows at byte offset 4;
                /// ProcessWindowsMessage reads that offset before marshaling the whole structure.
                /// </summary>
                public Int32 dbcc_size;
                public Int32 dbcc_devicetype;
                public Int32 dbcc_reserved;
                public Guid dbcc_classguid;
                /// <summary>
                /// Receives the device interface path, which GetSerialFromDeviceString splits and
                /// MatchingHardwareId searches.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
                public string dbcc_name;
            }

            /// <summary>
            /// Registration flags.
            /// </summary>
            [Flags]
            public enum DEVICE_NOTIFY : uint
            {
                /// <summary>
                /// The hRecipient parameter is a window handle.
                /// </summary>
                DEVICE_NOTIFY_WINDOW_HANDLE = 0,
                /// <summary>
                /// Notifies the recipient of device interface events for
                /// all device interface classes. (The dbcc_classguid member is ignored.)
                /// This value can be used only if the dbcc_devicetype member
                /// is DBT_DEVTYP_DEVICEINTERFACE.
                /// </summary>
                DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004,
            }
            #region SetupDiGetClassDevs flags

            /// <summary>
            /// flags for SetupDiGetClassDevs
            /// </summary>
            [Flags]
            public enum DIGCF : int
            {
                DIGCF_PRESENT = 0x00000002, // Return only devices that are currently present in a system
                DIGCF_ALLCLASSES = 0x00000004
            }

            /// <summary>
            /// Only cbSize is set by managed code; the other fields are filled by SetupAPI, treated
            /// as opaque, and passed back by ref to identify the device.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct SP_DEVINFO_DATA
            {
                public UInt32 cbSize;

                private readonly Guid ClassGuid;
                private readonly UInt32 DevInst;
                private readonly IntPtr Reserved;
            }

            public enum SPDRP
                : int
            {
                SPDRP_HARDWAREID = 0x00000001,
                SPDRP_LOCATION_INFORMATION = 0x0000000D, // Retrieve the device Location Information (REG_SZ).

            }

            #endregion
            /// <summary>
            /// Backed by long so the int from Marshal.GetLastWin32Error can be cast and compared
            /// directly.
            /// </summary>
            public enum WinErrors
                : long
            {
                ERROR_NO_MORE_ITEMS = 0x103
            }

            public enum DIREG : uint
            {
                DIREG_DEV = 0x00000001

            }

            public enum REGKEYSECURITY : uint
            {
                KEY_READ = 0x20019

            }

            public enum DICS_FLAG : uint
            {
                DICS_FLAG_GLOBAL = 0x00000001
            }
            #endregion
        }

        /// <summary>
        /// One filter entry: each field is either a specific value or DontCare (-1), which matches
        /// anything. An entry with all three fields set to DontCare matches every USB device.
        /// </summary>
        internal class HardwareId
        {
            public const int DontCare = -1;
            public int VendorId = DontCare;
            public int ProductId = DontCare;
            public int InterfaceId = DontCare;
        }

        /// <summary>
        /// Created on the helper thread and only used through its Dispatcher from other threads.
        /// </summary>
        private MessageReceiverWindow _hiddenWindow;
        /// <summary>
        /// Currently known matching ports, filled by Init and updated by NotifyConnected and
        /// NotifyDisconnected on the window thread. The element type is nullable, so List.Find
        /// returns null when no serial matches.
        /// </summary>
        private List<SerialPortInfo?> _comPorts = new List<SerialPortInfo?>();

        /// <summary>
        /// Manual-reset event, set once by Window_Loaded and awaited by
        /// RegisterForDeviceNotifications.
        /// </summary>
        private readonly EventWaitHandle _windowCreatedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

        /// <summary>
        /// Raised on the hidden window's thread, not on the thread that created this object.
        /// </summary>
        public delegate void ComPortConnectedHandler(string comPort, string serial, int vid, int pid);
        public event ComPortConnectedHandler PortConnected;

        public delegate void ComPortDisconnectedHandler(string comPort, string serial);
        public event ComPortDisconnectedHandler PortDisconnected;

        /// <summary>
        /// Read by MatchingHardwareId on every enumeration and notification, so replacing it
        /// changes filtering from then on.
        /// </summary>
        public List<HardwareId> HardwareIds { get; set; }

        /// <summary>
        /// Default filter: one all-DontCare entry, so every USB device matches.
        /// </summary>
        public UsbSerial()
        {
            var arr = new List<HardwareId>();
            arr.Add(new HardwareId());
            Init(arr);
        }

        public UsbSerial(List<HardwareId> hardwareIds)
        {
            Init(hardwareIds);
        }

        /// <summary>
        /// Closes the hidden window through its dispatcher, which in turn unregisters the device
        /// notifications.
        /// </summary>
        ~UsbSerial()
        {
            UnregisterFromDeviceNotifications();
        }

        /// <summary>
        /// HardwareIds is set before Ports runs, because Ports filters by it, and before
        /// notifications start, so arriving messages are matched against it.
        /// </summary>
        private void Init(List<HardwareId> hardwareIds)
        {
            HardwareIds = hardwareIds;
            _comPorts = Ports();

            RegisterForDeviceNotifications();
        }

        private void RegisterForDeviceNotifications()
        {
            // WPF windows need an STA thread. ShowDialog blocks this thread and runs the
            // dispatcher loop for the window's lifetime, and marking the thread as background
            // keeps it from holding the process open.
            var th = new Thread((() =>
            {
                _hiddenWindow = new MessageReceiverWindow(this);
                _hiddenWindow.ShowDialog();
            }));
            th.SetApartmentState(ApartmentState.STA);
            th.IsBackground = true;
            th.Start();
            _windowCreatedEvent.WaitOne();
        }

        /// <summary>
        /// Forwards to ProcessWindowsMessage in the HwndSource hook signature, returning zero like
        /// the hidden window's own hook.
        /// </summary>
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
                              ref bool handled)
        {
            ProcessWindowsMessage(msg, wParam, lParam);

            return IntPtr.Zero;
        }

        private void UnregisterFromDeviceNotifications()
        {
            // Close must run on the window's own thread; Dispatcher.Invoke blocks until it has
            // run.
            if (_hiddenWindow != null) _hiddenWindow.Dispatcher.Invoke((Action)(() => _hiddenWindow.Close()));
        }

        /// <summary>
        /// Returns the live internal list, which the window thread keeps changing, not a snapshot.
        /// </summary>
        public List<SerialPortInfo?> GetPorts()
        {
            return _comPorts;
        }

        /// <summary>
        /// Finds the first matching device whose instance ID contains serial and parses its
        /// location information into port and hub numbers. Both stay 0 when nothing matches or an
        /// error occurs, because errors are logged rather than thrown.
        /// </summary>
        public void GetPortAndHub(string serial, out uint port, out uint hub)
        {
            port = 0;
            hub = 0;

            var hDevInfo = IntPtr.Zero;
            var deviceHardwareIds = IntPtr.Zero;
            var deviceLocation = IntPtr.Zero;
            try
            {
                uint iDevice = 0;
                var finished = false;

                hDevInfo = MyWin32Wrapper.GetUsbClassDevs();
                while (!finished)
                {
                    try
                    {
                        var devInfoData = new Win32Wrapper.SP_DEVINFO_DATA();
                        finished = !MyWin32Wrapper.EnumDeviceInfo(hDevInfo, iDevice, ref devInfoData);
                        if (!finished)
                        {
                            // Read and freed right away, with the pointer zeroed, so the finally
                            // block has nothing left to free for a device that was already
                            // handled.
                            deviceHardwareIds = MyWin32Wrapper.GetDeviceHardwareId(hDevInfo, ref devInfoData);
                            // The hardware ID property is a multi-string value; PtrToStringAuto
                            // stops at the first null, so only the first ID in it is matched.
                            var id = Marshal.PtrToStringAuto(deviceHardwareIds);
                            Marshal.FreeHGlobal(deviceHardwareIds);
                            deviceHardwareIds = IntPtr.Zero;

                            if (MatchingHardwareId(id))
                            {
                                deviceLocation = MyWin32Wrapper.GetDeviceLocationInformation(hDevInfo, ref devInfoData);
                                var loc = Marshal.PtrToStringAuto(deviceLocation);
                                Marshal.FreeHGlobal(deviceLocation);
                                deviceLocation = IntPtr.Zero;

                                var instanceId = MyWin32Wrapper.GetDeviceInstanceId(hDevInfo, ref devInfoData);
                                // Substring match: the serial only has to appear somewhere in the
                                // instance ID.
                                if (instanceId.Contains(serial))
                                {
                                    // For a location string such as "Port_#0002.Hub_#0003",
                                    // splitting on '.' and then taking the part after '#' gives
                                    // "0002" and "0003", parsed as port 2 and hub 3.
                                    var locationSplit = loc.Split('.');
                                    var portStr = locationSplit[0].Split('#')[1];
                                    var hubStr = locationSplit[1].Split('#')[1];

                                    port = uint.Parse(portStr);
                                    hub = uint.Parse(hubStr);
                                    // Stops at the first device that matches.
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on one device is logged and the loop moves on to the next
                        // index, because iDevice is still incremented.
                        Logger.Error("Unexpected exception occurred when reading device information.", e);
                    }
                    iDevice++;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Unexpected exception occurred when listing USB COM ports.", e);
            }
            finally
            {
                Win32Wrapper.SetupDiDestroyDeviceInfoList(hDevInfo);
                Marshal.FreeHGlobal(deviceHardwareIds);
                Marshal.FreeHGlobal(deviceLocation);
            }
        }

        /// <summary>
        /// Builds a SerialPortInfo for each matching USB device that has both a PortName and an
        /// instance ID. It returns an empty list if the device list cannot be obtained, and skips
        /// individual devices that fail.
        /// </summary>
        private List<SerialPortInfo?> Ports()
        {
            var hDevInfo = IntPtr.Zero;
            var deviceHardwareIds = IntPtr.Zero;
            try
            {
                var foundPorts = new List<SerialPortInfo?>();

                uint iDevice = 0;
                var finished = false;

                hDevInfo = MyWin32Wrapper.GetUsbClassDevs();
                while (!finished)
                {
                    try
                    {
                        var devInfoData = new Win32Wrapper.SP_DEVINFO_DATA();
                        finished = !MyWin32Wrapper.EnumDeviceInfo(hDevInfo, iDevice, ref devInfoData);
                        if (!finished)
                        {
                            deviceHardwareIds = MyWin32Wrapper.GetDeviceHardwareId(hDevInfo, ref devInfoData);
                            var id = Marshal.PtrToStringAuto(deviceHardwareIds);
                            Marshal.FreeHGlobal(deviceHardwareIds);
                            deviceHardwareIds = IntPtr.Zero;

                            if (MatchingHardwareId(id))
                            {
                                using (var regKey = MyWin32Wrapper.OpenDevRegKey(hDevInfo, ref devInfoData))
                                {
                                    // The COM port name, for example "COM5", stored in the
                                    // device's hardware registry key.
                                    var portName = (string)regKey.GetValue("PortName");
                                    var instanceId = MyWin32Wrapper.GetDeviceInstanceId(hDevInfo, ref devInfoData);

                                    // We need to look into the instance id to find the serial, VID and PID
                                    if (portName != null && instanceId != null)
                                    {
                                        int vid;
                                        int pid;
                                        GetVidPidFromInstanceId(instanceId, out vid, out pid);
                                        // Upper-casing makes this serial compare equal to the
                                        // upper-cased serial from GetSerialFromDeviceString when
                                        // notifications arrive.
                                        foundPorts.Add(new SerialPortInfo(GetSerialFromDeviceInstanceId(instanceId).ToUpper(), portName, vid, pid));
                                    }
                                    else
                                    {
                                        Logger.Warn("Failed to read the PortName and serial registry value for the USB device: " + id);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Unexpected exception occurred when reading device information.", ex);
                    }
                    iDevice++;
                }

                return foundPorts;
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception occurred when listing USB COM ports.", ex);
                return new List<SerialPortInfo?>();
            }
            finally
            {
                Win32Wrapper.SetupDiDestroyDeviceInfoList(hDevInfo);
                Marshal.FreeHGlobal(deviceHardwareIds);
            }
        }

        /// <summary>
        /// True if any filter entry matches, false for an empty HardwareIds list. Each non-DontCare
        /// field must appear as a substring of the upper-cased ID: VendorId 0x1234 looks for
        /// "VID_1234", and InterfaceId 0 looks for "MI_00".
        /// </summary>
        internal bool MatchingHardwareId(string hardwareId)
        {
            hardwareId = hardwareId.ToUpperInvariant();

            foreach (var id in HardwareIds)
            {
                var vidMatch = true;
                var pidMatch = true;
                var mividMatch = true;

                if (id.VendorId != HardwareId.DontCare)
                {
                    var vidStr = "VID_" + id.VendorId.ToString("X4");
                    vidMatch = hardwareId.Contains(vidStr);
                }
                if (id.ProductId != HardwareId.DontCare)
                {
                    var pidStr = "PID_" + id.ProductId.ToString("X4");
                    pidMatch = hardwareId.Contains(pidStr);
                }
                if (id.InterfaceId != HardwareId.DontCare)
                {
                    var mividStr = "MI_" + id.InterfaceId.ToString("X2");
                    mividMatch = hardwareId.Contains(mividStr);
                }

                if (vidMatch && pidMatch && mividMatch) return true;
            }

            return false;
        }

        internal void ProcessWindowsMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
            if (msg == Win32Wrapper.WM_DEVICECHANGE)
            {
                // For WM_DEVICECHANGE, wParam holds the event code; other event codes fall through
                // both checks.
                var eventType = (Win32Wrapper.DBTDEVICE)wParam.ToInt32();

                if (eventType == Win32Wrapper.DBTDEVICE.DBT_DEVICEARRIVAL)
                {
                    // Event for added device interface
                    var dbty = (Win32Wrapper.DBTDEVTYP)(uint)Marshal.ReadInt32(lParam, 4);
                    if (dbty == Win32Wrapper.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE)
                    {
                        var broadcast = (Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(lParam, typeof(Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE));
                        // The serial is extracted before matching; the full interface path is what
                        // gets tested against the filter.
                        var serial = GetSerialFromDeviceString(broadcast.dbcc_name);

                        if (MatchingHardwareId(broadcast.dbcc_name))
                            NotifyConnected(serial);
                    }
                }
                // Removal mirrors arrival: same type check, serial extraction and filter, but it
                // leads to NotifyDisconnected.
                if (eventType == Win32Wrapper.DBTDEVICE.DBT_DEVICEREMOVECOMPLETE)
                {
                    // Event for removed device
                    var dbty = (Win32Wrapper.DBTDEVTYP)(uint)Marshal.ReadInt32(lParam, 4);
                    if (dbty == Win32Wrapper.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE)
                    {
                        var broadcast = (Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(lParam, typeof(Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE));
                        var serial = GetSerialFromDeviceString(broadcast.dbcc_name);

                        if (MatchingHardwareId(broadcast.dbcc_name))
                            NotifyDisconnected(serial);
                    }
                }
            }
        }

        /// <summary>
        /// With no subscriber it returns without even updating _comPorts. A serial already in the
        /// list is ignored, so repeated arrivals fire only once. Otherwise it re-enumerates all
        /// ports to learn the COM name, and a serial not found there is logged and dropped.
        /// </summary>
        private void NotifyConnected(string serial)
        {
            if (PortConnected == null) return;

            // Using Value inside the predicate works because only non-null entries are ever added
            // to the list.
            var port = _comPorts.Find(s => s.Value.Serial == serial);
            if (port != null)
            {
                // Serial port already exists in our list. 
                return;
            }

            var connectedPorts = Ports();
            port = connectedPorts.Find(s => s.Value.Serial == serial);
            if (port == null)
            {
                // This can happen when other USB devices than Evmetix pens are connected/disconnected
                Logger.Error(string.Format("Serial port {0} doesn't exist. Cannot notify about connected event", serial));
                return;
            }
            // The port is added before the event is raised, so handlers already see it in
            // GetPorts.
            _comPorts.Add(port);
            PortConnected(port.Value.PortName, port.Value.Serial, port.Value.Vid, port.Value.Pid);
        }

        /// <summary>
        /// Only serials already in _comPorts produce an event. The entry is removed before handlers
        /// run, and, as with connecting, nothing changes when there is no subscriber.
        /// </summary>
        private void NotifyDisconnected(string serial)
        {
            if (PortDisconnected == null) return;

            var port = _comPorts.Find(s => s.Value.Serial == serial);
            if (port == null)
            {
                // This can happen when other USB devices than Evmetix pens are connected/disconnected
                Logger.Error(string.Format("Serial port {0} doesn't exist. Cannot notify about disconnect event", serial));
                return;
            }
            _comPorts.Remove(port);
            PortDisconnected(port.Value.PortName, port.Value.Serial);
        }

        /// <summary>
        /// Interface paths have '#'-separated fields; for
        /// "\\?\USB#VID_1234&amp;PID_5678#ABC123#{...}" the third field is "ABC123". Paths with
        /// fewer than three fields yield "".
        /// </summary>
        private string GetSerialFromDeviceString(string deviceString)
        {
            var parts = deviceString.Split('#');
            if (parts.Length < 3) return "";
            return parts[2].ToUpper();
        }

        /// <summary>
        /// The serial is the last backslash segment: "USB\VID_1234&amp;PID_5678\ABC123" gives
        /// "ABC123". IDs with fewer than three segments yield "".
        /// </summary>
        private string GetSerialFromDeviceInstanceId(string instanceId)
        {
            var parts = instanceId.Split('\\');
            var length = parts.Length;
            if (length < 3) return "";
            return parts[length - 1];
        }

        /// <summary>
        /// For "USB\VID_1234&amp;PID_5678\ABC123", splitting on '&amp;' gives "USB\VID_1234" and
        /// "PID_5678\ABC123". Hex "1234" becomes vid 4660, and "5678", cut at the backslash,
        /// becomes pid 22136. An ID with a third '&amp;' part, such as "&amp;MI_00", leaves both
        /// values at 0.
        /// </summary>
        private void GetVidPidFromInstanceId(string instanceId, out int vid, out int pid)
        {
            vid = 0;
            pid = 0;
            try
            {
                var array1 = instanceId.Split('&');
                if (array1.Length == 2)
                {
                    var array2 = array1[0].Split('_');
                    if (array2.Length == 2)
                    {
                        int.TryParse(array2[1], NumberStyles.HexNumber, null, out vid);
                    }
                    var array3 = array1[1].Split('_');
                    if (array3.Length == 2)
                    {
                        var array4 = array3[1].Split('\\');
                        if (array4.Length == 2)
                        {
                            int.TryParse(array4[0], NumberStyles.HexNumber, null, out pid);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Failed to get VID and PID from instance id path. Exception: {0}", ex.Message));
            }

        }
    }
}
