/*
 * Wraps a native pen handle and builds a text identity from the connection type and serial that
 * the pen library reports for it.
 */
namespace Evmetix.Live.PenAccess.Client
{
    using Evmetix.Live.PenAccess.Common;
    using System;

    /// <summary>
    /// Pen identity class.
    /// </summary>
    internal class PenIdentity : IPenIdentity
    {
        private string _identityStr;
        private int _nativeHandle;

        /// <summary>
        /// Failures from the native calls are logged and swallowed, so construction still succeeds:
        /// the handle is stored, but the identity string stays null if either query failed.
        /// </summary>
        public PenIdentity(int nativeHandle)
        {
            try
            {                
                _nativeHandle = nativeHandle;
                
                ConnectionType connectionType;
                PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetConnectionType(_nativeHandle,
                    out connectionType));

                IntPtr nPtr;
                PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetSerial(_nativeHandle, out nPtr));

                string serialStr = Util.ExtractString(nPtr);
                // The identity is the connection type's name followed directly by the serial, with
                // no separator.
                _identityStr = connectionType.ToString() + serialStr;                
            }
            catch (Exception e)
            {
                PAFLogger.Info($"PenIdentity constructor: exception  {e}");
            }                        
        }

        public virtual int GetNativeHandle()
        {            
            return _nativeHandle;
        }

        public virtual string GetIdentity()
        {            
            return _identityStr;
        }
    }
}
