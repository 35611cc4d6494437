/*
 * Wraps an in-memory byte array as pen page data for all regular addresses, and serves it as a
 * stream, a size or a file.
 */
using System.IO;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client {
  internal class BytesDataImpl : IPenData {
    private byte[] _data;

    internal BytesDataImpl(byte[] data) {
      _data = data;
    }

    public void Dispose() {
    }

    public Stream GetAsStream() {
      if (_data == null) {
        return null;
      }
      return new MemoryStream(_data);
    }

    public long GetDataSize() {
      if (_data == null) {
        return 0;
      }
      return _data.Length;
    }

    public PenDataType GetDataType() {
      return PenDataType.PageData;
    }

    public PageAddress[] GetPageAddresses() {
      return new PageAddress[] { PageAddress.AllRegularAddress };
    }

    public string SaveToFile(string filePath) {
      DirectoryInfo folder = null;
      // A bare file name equals its own GetFileName result, so the folder is created only when the
      // path has a directory part.
      if (!Path.GetFileName(filePath).Equals(filePath)) {
        folder = new DirectoryInfo(Path.GetDirectoryName(filePath));
        if (!folder.Exists) {
          folder.Create();
        }
      }
      // With null data no file is written, but the full path is still returned.
      if (_data != null) {
        File.WriteAllBytes(filePath, _data);
      }
      return new FileInfo(filePath).FullName;
    }
  }
}
