// Stand-in for the Quabenor.DesktopSDK pen communication library (Smartpen, Smartpens and the
// pen communication service behind them). The smartpen is a device that is not attached here:
// Smartpens starts, reports its version and never raises an attach event, and every call on a
// Smartpen fails with SdkPenNotFound, as it does when the pen has been taken away.
using System;
using System.Collections.Generic;
using Quabenor.DesktopSDK.PenComm.Interop;
using Quabenor.DesktopSDK.PenComm.SmartpenExceptions;

namespace Quabenor.DesktopSDK.PenComm
{
    public class DesktopMetaInfo
    {
        public string name;
        public string version;
        public string systemInfo;
    }

    public class ServiceHandle
    {
        public static ServiceHandle Zero()
        {
            return new ServiceHandle();
        }
    }

    public class PenHandle
    {
    }

    public delegate int ProgressCallback(PenHandle penHandle, ulong total, ulong progress, IntPtr userData);

    public class ChangeItem
    {
        public string Title { get; set; }
        public List<PageChangeItem> Pages { get; set; } = new List<PageChangeItem>();
    }

    public class ChangeList
    {
        public List<ChangeItem> ChangeItems { get; } = new List<ChangeItem>();

        public void Update(int time, object callback, IntPtr userData, ServiceHandle handle, string parameters)
        {
            throw new SdkPenNotFound();
        }
    }

    public class SmartpenHardware
    {
        public string BatteryLevel { get { throw new SdkPenNotFound(); } }
        public long MemoryTotal { get { throw new SdkPenNotFound(); } }
        public long PenSize { get { throw new SdkPenNotFound(); } }
        public PenVersionInfo Version { get { throw new SdkPenNotFound(); } }

        public void Update()
        {
            throw new SdkPenNotFound();
        }
    }

    public class Smartpen
    {
        public string PenSerial { get; private set; }
        public SmartpenHardware Hardware { get; } = new SmartpenHardware();
        public ChangeList ChangeList { get; } = new ChangeList();

        public ServiceHandle Open() { throw new SdkPenNotFound(); }
        public void Close(ServiceHandle handle) { }
        public bool PropertyGet(int key, out byte[] value, ServiceHandle handle = null) { throw new SdkPenNotFound(); }
        public bool PropertyGet(PenAPI.PenPropertyKeys key, out byte[] value, ServiceHandle handle = null) { throw new SdkPenNotFound(); }
        public bool PropertySet(int key, byte[] value) { throw new SdkPenNotFound(); }
        public bool PropertySet(PenAPI.PenPropertyKeys key, byte[] value) { throw new SdkPenNotFound(); }
        public ulong UserTimeGet() { throw new SdkPenNotFound(); }
        public void UserTimeSet(ulong milliseconds) { throw new SdkPenNotFound(); }
        public void DataGet(string title, int time, string fileName, ProgressCallback progress, object userData, string parameters) { throw new SdkPenNotFound(); }
        public void DataCommand(string title, string command) { throw new SdkPenNotFound(); }
    }

    public class Smartpens
    {
        public delegate void SmartpenChangeCallback(Smartpen pen);
        public event SmartpenChangeCallback SmartpenAttachNormalEvent;
        public event SmartpenChangeCallback SmartpenDetachNormalEvent;

        public Smartpens(bool autoConnect, object dispatcher, bool optimizedSelection)
        {
        }

        public void Initialize() { }
        public void Initialize(DesktopMetaInfo metaInfo) { }
        public void Version(out string version) { version = "stand-in"; }
        public void VersionService(out string version) { version = "no pen communication service"; }
        public void Destroy() { }
    }
}

namespace Quabenor.DesktopSDK.PenComm.Interop
{
    public class PenVersionInfo
    {
        public string SoftwareRev { get; set; }
    }

    public class PageChangeItem
    {
        public ulong PageAddress { get; set; }
    }

    public static class PenAPI
    {
        public enum PenPropertyKeys
        {
            PENPROPERTYKEY_CUSTOM_SERVICE_REGISTRATION = 33024
        }
    }
}

namespace Quabenor.DesktopSDK.PenComm.SmartpenExceptions
{
    public class SmartpenException : Exception
    {
        public SmartpenException(string message) : base(message) { }
    }

    public class SdkPenNotFound : SmartpenException
    {
        public SdkPenNotFound() : base("The smartpen is not attached.") { }
    }
}
