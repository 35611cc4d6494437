/*
 * Wraps a native stroke-data handle and exposes the recorded strokes through the IPenData
 * operations. Each query passes the handle to InternalCAPI or Util: the data type, the raw size,
 * the bytes as a stream or a file, and the page addresses. The object owns the handle and releases
 * it exactly once, through Dispose or the finalizer. After release the handle reads zero.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    internal class PenStrokesDataImpl : IPenData
    {
        /// <summary>
        /// Native handle owned by this object. Zero means it has already been released.
        /// </summary>
        private int _strokeDataHandle;

        internal PenStrokesDataImpl(int strokeDataHandle)
        {
            _strokeDataHandle = strokeDataHandle;
        }

        /// <summary>
        /// Runs only when Dispose was never called, so the native stroke data is still released.
        /// </summary>
        ~PenStrokesDataImpl()
        {
            Dispose(false);
        }

        /// <summary>
        /// Lets other library code pass the handle to native calls. It reads zero once the object
        /// is disposed.
        /// </summary>
        internal int Handle
        {
            get
            {
                return _strokeDataHandle;
            }
        }

        #region IPenData Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public PenDataType GetDataType()
        {
            PenDataType dataType;
            // A native error is turned into Unknown rather than an exception.
            NativePAFError err = InternalCAPI.PenLibraryGetStrokeDataType(_strokeDataHandle, out dataType);
            if (err != NativePAFError.PENLIBRARY_API_OK)
            {
                return PenDataType.Unknown;
            }
            return dataType;
        }

        public System.IO.Stream GetAsStream()
        {
            // Util gives null when the bytes cannot be read, and the caller then gets null instead
            // of an empty stream.
            byte[] strokesAsBytes = Util.GetStrokeAsBytes(_strokeDataHandle);
            if (strokesAsBytes == null)
            {
                return null;
            }
            return new MemoryStream(strokesAsBytes);
        }

        public long GetDataSize()
        {
            // Returns the size of the raw stroke data.
            IntPtr rawData;
            uint dataSize;
            // Only the size is kept; the data pointer is ignored. A failed native call yields 0,
            // so a zero result can mean either an error or empty data.
            NativePAFError err = InternalCAPI.PenLibraryGetStrokeData(_strokeDataHandle, out rawData, out dataSize);
            return (err == NativePAFError.PENLIBRARY_API_OK) ? dataSize : 0;
        }

        public string SaveToFile(string filePath)
        {
            DirectoryInfo directory = null;

            // A bare name equals its own GetFileName, so no directory is touched and the file
            // resolves against the current directory. For "out/strokes.pgd", the directory "out"
            // is created if it is missing.
            bool onlyFileName = System.IO.Path.GetFileName(filePath).Equals(filePath);

            if (!onlyFileName)
            {
                directory = new DirectoryInfo(System.IO.Path.GetDirectoryName(filePath));
                if (!directory.Exists)
                {
                    directory.Create();
                }
            }

            byte[] readResult = Util.GetStrokeAsBytes(_strokeDataHandle);
            // When no bytes are read, nothing is written, but the resolved full path is still
            // returned.
            if (readResult != null)
            {
                System.IO.File.WriteAllBytes(filePath, readResult);
            }

            FileInfo fileInfo = new FileInfo(filePath);
            return fileInfo.FullName;
        }

        public PageAddress[] GetPageAddresses()
        {
            IntPtr strings;
            uint count;

            // Returns null on a native error instead of an empty array.
            if (InternalCAPI.PenLibraryGetPageData(_strokeDataHandle, out strings, out count) != NativePAFError.PENLIBRARY_API_OK)
            {
                return null;
            }

            IntPtr[] ptrs = new IntPtr[count];
            PageAddress[] addresses = new PageAddress[count];

            // The native side hands back count pointers to ANSI strings. The pointers are copied
            // into a managed array and converted one by one. The native array is freed only after
            // every string has been read from it.
            Marshal.Copy(strings, ptrs, 0, (int)count);
            for (uint i = 0; i < count; i++)
            {
                string s = Marshal.PtrToStringAnsi(ptrs[i]);
                addresses[i] = new PageAddress(s);
            }

            InternalCAPI.PenLibraryFreeArray(strings);

            return addresses;
        }

        #endregion

        /// <summary>
        /// Both the Dispose and finalizer paths release the same handle. The zero check and reset
        /// make repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_strokeDataHandle != 0)
            {
                InternalCAPI.PenLibraryDestroyStroke(_strokeDataHandle);
                _strokeDataHandle = 0;
            }
        }
    }
}
