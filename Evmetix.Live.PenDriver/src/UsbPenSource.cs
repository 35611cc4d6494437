/*
 * Finds USB serial pens, opens a serial port for each, and keeps one Pen object per port name in a
 * dictionary that is locked on its SyncRoot throughout. Enumerate and the connect handler both go
 * through CreatePen, which opens the port with retries, tries to build a real pen through a
 * FactoryPen handshake, and falls back to a placeholder pen so that every reported port gets an
 * entry. Reconnect hands an existing pen a freshly opened port, and ForceCloseStream tears a
 * stream down by reaching into the framework's private serial-port fields through reflection.
 * Hot-plug notifications from UsbSerial add or remove dictionary entries and raise the connect or
 * disconnect events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using Evmetix.Live.Common;
using Evmetix.Live.Common.Ape;
using Evmetix.Live.Common.Ape.Exceptions;
using Evmetix.Live.PenDriver.Emulator;

namespace Evmetix.Live.PenDriver
{
    using LockTaken = System.Boolean;

    internal class UsbPenSource : IPenSource
    {
        /// <summary>
        /// Built from the static hardware id list, which is already initialized when any instance
        /// is created, so the device filter is in place before the handlers are attached in the
        /// constructor.
        /// </summary>
        private readonly UsbSerial _usbSerial = new UsbSerial(_aresHardwareIds);
        /// <summary>
        /// Keyed by port name, so one port maps to at most one pen; writers replace rather than add
        /// duplicates.
        /// </summary>
        private readonly Dictionary<string, Pen> _managedPens;
        /// <summary>
        /// Vendor id shared by every entry of the hardware id list.
        /// </summary>
        private const int _evmetixVid = 7777;
        public UsbPenSource()
        {
            // Milliseconds, as SerialPort expects; a value is only applied when a port is opened
            // in ConnectPen or Reconnect, so changing it later affects only ports opened
            // afterwards.
            ReadWriteTimeout = 2000;
            _managedPens = new Dictionary<string, Pen>();
            // UsbSerial raises these for hot-plug changes; the handlers may run concurrently with
            // Enumerate, which is why all dictionary access takes the same lock.
            _usbSerial.PortConnected += SerialPortConnected;
            _usbSerial.PortDisconnected += SerialPortDisconnected;
        }

        public int ReadWriteTimeout { get; set; }

        public event FireConnectEventDelegate FireConnectEvent;

        /// <summary>
        /// Rebuilds the pen table from scratch: existing entries are dropped without being
        /// disconnected, then each port currently reported is turned into a pen.
        /// </summary>
        public void Enumerate()
        {
            Logger.Info("Enumerating USB pens.");

            SerialPortInfo serialPort;
            // CreatePen takes the same lock again; Monitor is reentrant on one thread, so this
            // nesting does not deadlock and keeps the whole rebuild atomic for other threads.
            lock(((ICollection)_managedPens).SyncRoot)
            {
                _managedPens.Clear();

                var serialPorts = _usbSerial.GetPorts();
                foreach(var nPort in serialPorts)
                {
                    // GetPorts yields untyped elements, so each is cast to the SerialPortInfo
                    // struct.
                    serialPort = (SerialPortInfo)nPort;
                    Logger.Info("Found a USB pen connected to " + serialPort.PortName);
                    CreatePen(serialPort.PortName, serialPort.Serial, serialPort.Vid, serialPort.Pid);
                }
            }
        }

        /// <summary>
        /// Always returns a non-null pen: a real one when the handshake succeeds, otherwise a
        /// LivePen2 placeholder carrying the vendor id, product id and serial. The result is stored
        /// under portName and given its hub and port location before returning.
        /// </summary>
        private Pen CreatePen(String portName, String serial, Int32 vid, Int32 pid)
        {
            Pen result = null;
            const Int32 maxTrials = 3;

            // Up to three handshake attempts, each reopening the port; a port that cannot be
            // opened at all ends the loop at once, because OpenPenPort has already retried.
            for(var i = 0; i < maxTrials; i++)
            {
                var penPort = OpenPenPort(portName);
                if(penPort != null && penPort.IsOpen)
                {
                    result = ConnectPen(penPort, serial);
                    if(result != null)
                    {
                        break;
                    }

                    Logger.Info(String.Format("Failed to connect port {0}, serial {1}. Trial {2}", portName, serial, i));
                }
                else
                {
                    Logger.Info(String.Format("Failed to open port {0}, serial {1}", portName, serial));
                    break;
                }
            }

            if(result == null)
            {
                Logger.Info(String.Format("Failed to open/connect port {0}, serial {1}. Creating dummy one", portName, serial));
                // The placeholder keeps the port visible to callers of Pens even though no
                // handshake completed.
                result = new LivePen2(this, new ClientCommandsFactory());
                result.VendorId = vid;
                result.ProductId = pid;
                result.SetDefaultIdSafely(serial);
            }
            lock(((ICollection)_managedPens).SyncRoot)
            {
                if(_managedPens.ContainsKey(portName))
                {
                    Logger.Warn(String.Format("Pen is already in the list: {0}. Object will be replaced", portName));
                }

                // Indexer assignment overwrites an existing entry instead of throwing as Add
                // would.
                _managedPens[portName] = result;
            }
            UInt32 hub = 0;
            UInt32 port = 0;
            // The physical hub and port are looked up by serial, not by port name.
            _usbSerial.GetPortAndHub(serial, out hub, out port); // Get port and hub
            result.InitializePortAndHub(hub, port);
            return result;
        }

        /// <summary>
        /// Returns the new port's base stream, or null when the pen is not managed here or the port
        /// cannot be opened; the pen receives the SerialPort object itself through KeepSerialPort.
        /// </summary>
        public Stream Reconnect(Pen pen)
        {
            Stream result = null;
            lock(((ICollection)_managedPens).SyncRoot)
            {
                if(_managedPens.ContainsValue(pen))
                {
                    // Reverse lookup from value to key, since the dictionary is keyed by port
                    // name.
                    var portName = EmulatorPenSource.FindKey(_managedPens, pen);
                    Logger.Info("Trying to reconnect pen at " + portName);

                    var serialPort = OpenPenPort(portName);
                    if(serialPort != null && serialPort.IsOpen)
                    {
                        serialPort.ReadTimeout = ReadWriteTimeout;
                        serialPort.WriteTimeout = ReadWriteTimeout;
                        pen.KeepSerialPort(serialPort);
                        result = serialPort.BaseStream;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Order matters: the framework's event-loop thread is stopped first, then the native
        /// handle is closed directly, and only then are the ordinary Close and Dispose called, each
        /// with exceptions ignored so that a failure in one step does not stop the next.
        /// </summary>
        public void ForceCloseStream(Stream stream)
        {
            ShutdownEventLoopHandler(stream);
            CloseStreamHandler(stream);

            try
            {
                Logger.Info("Closing Stream.");
                stream.Close();
            }
            catch(Exception)
            {
            }

            try
            {
                stream.Dispose();
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Makes up to 14 attempts (i runs from 1 to 14) and ends the loop early by setting i to
        /// the limit on success. On failure the last, unopened SerialPort is returned rather than
        /// null, which is why callers test IsOpen as well as null.
        /// </summary>
        private SerialPort OpenPenPort(string portName)
        {
            SerialPort result = null;
            const Int32 maxTrials = 15;

            for(var i = 1; i < maxTrials; i++)
            {
                try
                {
                    result = new SerialPort(portName);
                    result.Open();
                    // Clears anything buffered on the port so the handshake starts from an empty
                    // stream.
                    result.DiscardInBuffer();
                    result.DiscardOutBuffer();
                    i = maxTrials;
                }
                catch(Exception nEx)
                {
                    Trace.WriteLine("!!! ERROR: Failed to open COM port/USB Pen handle. Stop Evmetix.Live.PenAccess.WindowsService service!");
                    Logger.Warn(String.Format("Failed to open COM port/USB Pen handle. Stop Evmetix.Live.PenAccess.WindowsService service!. Trial {0}", i), nEx);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the FactoryPen handshake over the port's stream and asks it for the concrete pen;
        /// yields null if the port is not open or any step throws.
        /// </summary>
        private Pen ConnectPen(SerialPort serialPort, String serial)
        {
            Pen result = null;
            if(serialPort != null && serialPort.IsOpen)
            {
                serialPort.ReadTimeout = ReadWriteTimeout;
                serialPort.WriteTimeout = ReadWriteTimeout;

                var factoryPen = new FactoryPen(this, new ClientCommandsFactory());
                try
                {
                    factoryPen.SetDefaultIdSafely(serial);
                    factoryPen.KeepSerialPort(serialPort);
                    factoryPen.Connect(serialPort.BaseStream);
                    result = factoryPen.CreatePen();
                }
                catch(IncompatibleException nEx)
                {
                    // IncompatibleException is logged separately because it reports a differing
                    // major protocol version.
                    Logger.Warn(serial + ": Exception occurred when connecting to serial port. Major versions differ for APE.", nEx);
                }
                catch(Exception nEx)
                {
                    Logger.Warn(serial + ": Exception occurred when connecting to serial port.", nEx);
                }
                finally
                {
                    // Only a failed handshake disposes the factory; on success the created pen is
                    // returned and the factory is left as is.
                    if(result == null)
                    {
                        factoryPen.Dispose();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads private fields of the stream's runtime type by name to stop the internal
        /// event-loop thread. If any field is missing it logs and returns without doing anything,
        /// and every exception is caught and logged.
        /// </summary>
        private static void ShutdownEventLoopHandler(Stream internalSerialStream)
        {
            try
            {
                Logger.Info("Shuting down .NET SerialPort event loop.");

                // Get the InternalSerialStream instance used by .NET framework to handle serial port calls
                var fieldInfo = internalSerialStream.GetType().GetField("eventRunner", BindingFlags.NonPublic | BindingFlags.Instance);
                if(fieldInfo == null)
                {
                    Logger.Warn("Unable to find EventLoopRunner field. ");
                    return;
                }

                var eventLoopRunner = fieldInfo.GetValue(internalSerialStream);
                var eventLoopRunnerType = eventLoopRunner.GetType();

                var fieldInfo1 = eventLoopRunnerType.GetField("endEventLoop", BindingFlags.NonPublic | BindingFlags.Instance);
                var fieldInfo2 = eventLoopRunnerType.GetField("eventLoopEndedSignal", BindingFlags.NonPublic | BindingFlags.Instance);
                var fieldInfo3 = eventLoopRunnerType.GetField("waitCommEventWaitHandle", BindingFlags.NonPublic | BindingFlags.Instance);

                if(fieldInfo1 == null || fieldInfo2 == null || fieldInfo3 == null)
                {
                    Logger.Warn("Unable to find the EventLoopRunner internal wait handle or loop signal fields. ");
                    return;
                }

                Logger.Info("Waiting for the SerialPort internal EventLoopRunner thread to finish...");
                var eventLoopFinishedWh = (WaitHandle)fieldInfo2.GetValue(eventLoopRunner);
                var waitCommEventWh = (ManualResetEvent)fieldInfo3.GetValue(eventLoopRunner);

                // Send the signal to finish 
                fieldInfo1.SetValue(eventLoopRunner, true);
                do
                {
                    waitCommEventWh.Set();
                }
                while(!eventLoopFinishedWh.WaitOne(2000));
                Logger.Info("Wait completed. Now it is safe to continue disposal.");
            }
            catch(Exception nEx)
            {
                Logger.Error("SerialPort shutdown failure: {0}", nEx);
            }
        }

        /// <summary>
        /// Pulls the raw handle out of the stream's private SafeFileHandle field, closes it through
        /// a new owning SafeFileHandle, then zeroes the inner handle and nulls the stream's field
        /// so those objects no longer hold the handle that was just closed.
        /// </summary>
        private static void CloseStreamHandler(Stream internalSerialStream)
        {
            try
            {
                // Get the InternalSerialStream instance used by .NET framework to handle serial port calls
                var fieldInfo = internalSerialStream.GetType().GetField("_handle", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);

                if(fieldInfo != null)
                {
                    var safeFileHandle = fieldInfo.GetValue(internalSerialStream);
                    if(safeFileHandle != null)
                    {
                        var fieldInfo1 = safeFileHandle.GetType().GetField("handle", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);
                        if(fieldInfo1 != null)
                        {
                            var nativeHandle = (IntPtr)fieldInfo1.GetValue(safeFileHandle);

                            try
                            {
                                Logger.Info("Closing Stream Handle.");
                                // The second argument, ownsHandle set to true, is what makes Close
                                // release the native handle.
                                using(var sfh = new Microsoft.Win32.SafeHandles.SafeFileHandle(nativeHandle, true))
                                {
                                    // will close the file handle and call win32 CloseHandle() function,
                                    //	which will release all resources in device driver level!!!
                                    sfh.Close();
                                }
                            }
                            catch(Exception nEx)
                            {
                                Logger.Info("Exception when closing pen stream handler ", nEx);
                            }
                            fieldInfo1.SetValue(safeFileHandle, IntPtr.Zero);
                        }
                        fieldInfo.SetValue(internalSerialStream, null);
                    }
                }
            }
            catch(Exception nEx)
            {
                Logger.Error("Close Stream Handler Failure: {0}", nEx);
            }
        }

        /// <summary>
        /// Copies the table under the lock and returns the copy's values, so callers enumerate a
        /// snapshot that later hot-plug changes do not alter.
        /// </summary>
        public IEnumerable<Pen> Pens
        {
            get
            {
                Dictionary<String, Pen> list;
                LockTaken lockTaken = false;
                var syncRoot = ((ICollection)_managedPens).SyncRoot;
                try
                {
                    // The ref overload sets lockTaken only once the lock is held, so the finally
                    // block exits only a lock that was actually entered.
                    Monitor.Enter(syncRoot, ref lockTaken);
                    list = new Dictionary<String, Pen>();
                    foreach(var pair in _managedPens)
                    {
                        list.Add(pair.Key, pair.Value);
                    }
                }
                finally
                {
                    if(lockTaken)
                    {
                        Monitor.Exit(syncRoot);
                    }
                }
                return list.Values;
            }
        }

        /// <summary>
        /// CreatePen registers the new pen, then the controller is asked to disconnect that pen id
        /// before the connect event is raised with the pen.
        /// </summary>
        private void SerialPortConnected(String portName, String serial, Int32 vid, Int32 pid)
        {
            Logger.Info(String.Format("Detected that a USB pen {0} has been connected to {1}", serial, portName));
            var pen = CreatePen(portName, serial, vid, pid);
            PenController.Instance.DisconnectPen(pen.Id);
            // The delegate is copied once so that a subscriber leaving between the null test and
            // the call cannot make the call throw.
            var fireEvent = FireConnectEvent;
            if(pen != null && fireEvent != null)
            {
                fireEvent(this, pen);
            }
        }


        /// <summary>
        /// Removes the entry under the lock, but disconnects and notifies outside it, so the pen's
        /// own work does not block other dictionary users.
        /// </summary>
        private void SerialPortDisconnected(String portName, String serial)
        {
            try
            {
                Pen pen = null;
                LockTaken lockTaken = false;
                var syncRoot = ((ICollection)_managedPens).SyncRoot;
                try
                {
                    Monitor.Enter(syncRoot, ref lockTaken);
                    Logger.Info(String.Format("Detected that a USB pen {0} has been disconnected from {1} got lock!", serial, portName));
                    if(_managedPens.ContainsKey(portName))
                    {
                        Logger.Info(String.Format("Managed pens contains pen {0}", portName));
                        pen = _managedPens[portName];
                        _managedPens.Remove(portName);
                    }
                }
                finally
                {
                    if(lockTaken)
                    {
                        Monitor.Exit(syncRoot);
                    }
                }

                if(pen != null)
                {
                    try
                    {
                        pen.Disconnect();
                    }
                    catch(IOException nEx)
                    {
                        // Every IOException from Disconnect is caught here so that
                        // SendDisconnectEvent still runs; only the missing-port message is logged.
                        // Any other exception type skips to the outer catch, and no disconnect
                        // event is sent.
                        if(nEx.Message.Contains("The specified port does not exist."))
                        {
                            Logger.Error("Serial port was closed!!! But we still need to notify all pens");
                        }
                    }
                    pen.SendDisconnectEvent();
                }
            }
            catch(Exception nEx)
            {
                Logger.Warn("An exception occurred when trying to close a serial port " + portName, nEx);
            }
        }

        public void DisconnectPen(Evmetix.Live.Common.PenId id)
        {
        }

        /// <summary>
        /// Device filter handed to UsbSerial. Each entry pairs the shared vendor id with a product
        /// id and an interface id; 0x0701 names interface 0, while all other entries carry -1.
        /// </summary>
        private static List<UsbSerial.HardwareId> _aresHardwareIds = new List<UsbSerial.HardwareId>
        {
            new UsbSerial.HardwareId
            {
                VendorId = _evmetixVid,
                ProductId = 0x0700, //Ares
                InterfaceId = -1
            },
            new UsbSerial.HardwareId
            {
                VendorId = _evmetixVid,
                ProductId = 0x0701, //Ares (uses First Channel and the bulk driver (SERIALAPE.sys).
                InterfaceId = 0
            },
            new UsbSerial.HardwareId
            {
                VendorId = _evmetixVid,
                ProductId = 0x0703, //Ufo_acap
                InterfaceId = -1
            },
            new UsbSerial.HardwareId
            {
                VendorId = _evmetixVid,
                ProductId = 0x0704, //Als
                InterfaceId = -1
            },
            new UsbSerial.HardwareId
            {
                VendorId = _evmetixVid,
                ProductId = 0x0705, //Hip2
                InterfaceId = -1
            },
            new UsbSerial.HardwareId
            {
                VendorId = _evmetixVid,
                ProductId = 0x0706, //Ufo_bd
                InterfaceId = -1
            },
            new UsbSerial.HardwareId
            {
                VendorId = _evmetixVid,
                ProductId = 0x0707, //3rdParty
                InterfaceId = -1
            },
            new UsbSerial.HardwareId
            {
                VendorId = _evmetixVid,
                ProductId = 0x0708,
                InterfaceId = -1
            },
            new UsbSerial.HardwareId
            {
                VendorId = _evmetixVid,
                ProductId = 0x0709, //Ares Radio
                InterfaceId = -1
            },
            new UsbSerial.HardwareId
            {
                VendorId = _evmetixVid,
                ProductId = 0x0710, //PgnIo Debug Board
                InterfaceId = -1
            }
        };
    }

    /// <summary>
    /// Port description consumed by Enumerate, which casts each element from UsbSerial.GetPorts to
    /// this type.
    /// </summary>
    public struct SerialPortInfo
    {
        public String Serial;
        public String PortName;
        public Int32 Vid;
        public Int32 Pid;

        /// <summary>
        /// Takes serial before portName, the reverse of CreatePen's parameter order, so the two
        /// strings are easy to swap by mistake.
        /// </summary>
        public SerialPortInfo(String serial, String portName, Int32 vid, Int32 pid)
        {
            Serial = serial;
            PortName = portName;
            Vid = vid;
            Pid = pid;
        }
    }
}
