/*
 * Holds the major and minor protocol version bytes of a handshake reply; both are fixed in the
 * constructor and can only be read afterwards.
 */
namespace Evmetix.Live.Common.Ape
{
  internal class HandshakeResponse
  {
    private readonly byte _majorVersion;
    private readonly byte _minorVersion;

    public HandshakeResponse(byte majorVersion, byte minorVersion)
    {
      _majorVersion = majorVersion;
      _minorVersion = minorVersion;
    }

    public byte MajorVersion
    {
      get { return _majorVersion; }
    }

    public byte MinorVersion
    {
      get { return _minorVersion; }
    }
  }
}
