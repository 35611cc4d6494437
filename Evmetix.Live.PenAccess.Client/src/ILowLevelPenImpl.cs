/*
 * Reads, writes and removes named data items on a pen through the native library, with blocking
 * methods and callback variants that run them on a task. Native progress reports are forwarded to
 * the pen object when it implements IProgressCallback.
 */
using Evmetix.Live.PenAccess.Common;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Evmetix.Live.PenAccess.Client
{
    class ILowLevelPenImpl : ILowLevelPen
    {
        public ILowLevelPenImpl(IPen pen, IPenIdentity identity)
        {
            _identity = identity;
            _pen = pen;
            // Storing the delegate in a field keeps it referenced as long as this object lives, so
            // the garbage collector cannot reclaim it while native code may still call it.
            _progressCallback = OnProgress;
        }

        public Stream Get(string id)
        {
            if (id == null)
            {
              throw new PenException(PEN_ERROR.PAF_INVALIDPARAMETER);              
            }
            
            IntPtr dataNative;
            UInt32 length;
            // The native call allocates the buffer and reports its length. Its contents are copied
            // into a managed array and the native buffer is released with PenLibraryFreeArray, so
            // the returned stream does not depend on native memory. A length of 0 gives an empty
            // stream.
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetData(_identity.GetNativeHandle(), id, out dataNative, out length, _progressCallback , IntPtr.Zero));

            byte[] managed = new byte[length];
            System.Runtime.InteropServices.Marshal.Copy(dataNative, managed, 0, (int)length);
            InternalCAPI.PenLibraryFreeArray(dataNative);
            return new MemoryStream(managed);
        }

        public void Get(string id, EndGet callback, object customObject)
        {
            Stream str = null; 
            // Returns right away. The result starts as success and is replaced if Get throws, and
            // str stays null on failure, so the callback receives a null stream together with the
            // exception.
            Task.Run<CallbackResult>(()=> 
            {
                CallbackResult result;
                try
                {                    
                    result = new CallbackResult();
                    str = Get(id);
                }
                catch (Exception e)
                {
                    result = new CallbackResult(e);
                }
                return result;
            }).ContinueWith(res => 
            {
                if(callback != null)
                {
                    callback(res.Result, _pen, str, customObject);
                }
            });
            return;
        }

        public void Set(string id, Stream data)
        {
            IntPtr nativeData = IntPtr.Zero;
            try
            {
                if(id == null)
                {
                    throw new PenException(PEN_ERROR.PAF_INVALIDPARAMETER);
                }

                // The stream is copied from its current position to the end, then into an
                // unmanaged buffer for the native call, and the finally block frees that buffer
                // whether or not the call succeeds. A null stream throws before anything is
                // allocated.
                byte[] managed;
                using (MemoryStream buffer = new MemoryStream())
                {
                    data.CopyTo(buffer);
                    managed = buffer.ToArray();
                }
                
                nativeData = System.Runtime.InteropServices.Marshal.AllocHGlobal(managed.Length);
                System.Runtime.InteropServices.Marshal.Copy(managed, 0, nativeData, managed.Length);
                PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibrarySetData(_identity.GetNativeHandle(),
                    id, nativeData, (UInt32)managed.Length, _progressCallback, IntPtr.Zero));
                
            }
            finally
            {
                if(nativeData != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(nativeData);
                }
            }
        }

        public void Set(string id, Stream data, EndSet callback, object customObject)
        {
            Task.Run<CallbackResult>(() =>
            {
                CallbackResult result;
                try
                {
                    result = new CallbackResult();
                    Set(id, data);
                }
                catch (Exception e)
                {
                    result = new CallbackResult(e);
                }
                return result;
            }).ContinueWith(res =>
            {
                if (callback != null)
                {
                    callback(res.Result, _pen, customObject);
                }
            });
        }


        public void Remove(string id)
        {            
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryRemoveData(_identity.GetNativeHandle(), id));
        }

        private void OnProgress(int percent, IntPtr data)
        {          
          IProgressCallback p = _pen as IProgressCallback;
          if (p != null)
              p.PenProgressing(percent);          
        }

        private IPenIdentity _identity;
        private IPen _pen;
        private InternalCAPI.PenProgressCallback _progressCallback;
    }
}
