using System;
using System.IO;
using System.Text;
using Evmetix.Live.FirmwareUtil.Exceptions;

namespace Evmetix.Live.FirmwareUtil
{
    /// <summary>
    /// A firmware package: the header "EVFW", vendor id, product id and version (BinaryWriter
    /// layout), followed by the binary that the pen runs.
    /// </summary>
    public class FirmwarePackage
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("EVFW");

        /// <summary>
        /// Reads the package from the stream, which stays the whole package file.
        /// </summary>
        public FirmwarePackage(Stream package)
        {
            try
            {
                package.Position = 0;
                var reader = new BinaryReader(package);
                if (Encoding.ASCII.GetString(reader.ReadBytes(Magic.Length)) != "EVFW")
                    throw new FirmwarePackageException("Not a firmware package.");
                VendorId = reader.ReadInt32();
                ProductId = reader.ReadInt32();
                Version = reader.ReadString();
                PenBinary = new MemoryStream(reader.ReadBytes((int)(package.Length - package.Position)));
                package.Position = 0;
                FirmwareFile = package;
            }
            catch (EndOfStreamException e)
            {
                throw new FirmwarePackageException("Firmware package is truncated.", e);
            }
        }

        public int VendorId { get; private set; }
        public int ProductId { get; private set; }
        public string Version { get; private set; }

        /// <summary>The whole package, as the emulated pen takes it.</summary>
        public Stream FirmwareFile { get; private set; }

        /// <summary>The binary that a real pen takes.</summary>
        public Stream PenBinary { get; private set; }
    }
}

namespace Evmetix.Live.FirmwareUtil.Exceptions
{
    public class FirmwarePackageException : Exception
    {
        public FirmwarePackageException(string message) : base(message) { }
        public FirmwarePackageException(string message, Exception inner) : base(message, inner) { }
    }
}
