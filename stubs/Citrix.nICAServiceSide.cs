// Stand-in for the Citrix nICAServiceSide library (ICA virtual channels and session events of a
// Citrix server). No Citrix server runs here: CitrixEventManager.Instance refuses, so the pen
// driver leaves its Citrix pen source out, as it does on any machine that is not a Citrix server.
using System;

namespace nICAServiceSide
{
    [Flags]
    public enum CitrixEventType
    {
        SessionConnect = 1,
        SessionDisconnect = 2,
        ApplicationStarted = 4,
        ApplicationStopped = 8
    }

    public delegate void CitrixEventHandler(CitrixEventType citrixEvent);

    public delegate bool ProgressFunction(uint bytesDone, uint bytesTotal);

    public class VirtualChannelTimeoutException : Exception
    {
    }

    public enum PackageType : byte
    {
        INITIALIZE_EVENT_CHANNEL = 1,
        PEN_CONNECTED,
        PEN_DISCONNECTED,
        RESULT_TYPE
    }

    public enum Result : byte
    {
        SUCCESS = 0,
        FAILURE
    }

    /// <summary>A channel package: its type byte, then the pen id or the result as the value.</summary>
    public class CitrixProtocol
    {
        public PackageType Type { get; set; }
        public byte[] PackageValue { get; set; } = new byte[0];

        public string PenId
        {
            get { return System.Text.Encoding.UTF8.GetString(PackageValue); }
        }

        public byte[] Serialize()
        {
            var package = new byte[PackageValue.Length + 1];
            package[0] = (byte)Type;
            PackageValue.CopyTo(package, 1);
            return package;
        }

        public void Deserialize(byte[] package)
        {
            Type = (PackageType)package[0];
            PackageValue = new byte[package.Length - 1];
            Array.Copy(package, 1, PackageValue, 0, PackageValue.Length);
        }
    }

    public class CitrixEventManager
    {
        public static CitrixEventManager Instance
        {
            get { throw new InvalidOperationException("Not a Citrix session."); }
        }

        public event CitrixEventHandler CitrixEvent;
    }

    public class CitrixVirtualChannel : IDisposable
    {
        public CitrixVirtualChannel(string name)
        {
            throw new InvalidOperationException("Not a Citrix session: no virtual channel " + name + ".");
        }

        public uint Timeout { get; set; }

        public event ProgressFunction DataProgress;

        public byte[] ReadPacket()
        {
            throw new InvalidOperationException("Not a Citrix session.");
        }

        public void WritePacket(byte[] packet)
        {
            throw new InvalidOperationException("Not a Citrix session.");
        }

        public void Dispose()
        {
        }
    }
}
