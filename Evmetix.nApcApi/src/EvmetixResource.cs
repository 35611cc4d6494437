/*
 * Abstract base that holds the native handle of a pen and gives subclasses the standard dispose
 * pattern. Public Dispose runs Dispose(true) and suppresses finalization, and the finalizer runs
 * Dispose(false). Subclasses override Dispose(bool) to release the native side first and then call
 * this base version, which only zeroes the handle. Repeat calls therefore find IntPtr.Zero and do
 * nothing.
 */
using System;

namespace Evmetix.nApcApi
{
    /// <summary>
    /// Base class and interface for a resource owned by Evmetix
    /// </summary>
    /// ----------------------------------------------------------------------------
    public abstract class EvmetixResource : IDisposable
    {
        /// <summary>
        /// Handle to the resource
        /// </summary>
        /// ----------------------------------------------------------------------------
        protected IntPtr _resourceHandle;

        /// <summary>
        /// Base EvmetixResource constructor
        /// </summary>
        /// ----------------------------------------------------------------------------
        protected EvmetixResource()
        {
            // Zero means no native resource is held; every Dispose override tests for it before
            // releasing anything.
            _resourceHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Specific EvmetixResource constructor
        /// </summary>
        /// ----------------------------------------------------------------------------
        protected EvmetixResource(IntPtr handle)
        {
            _resourceHandle = handle;
        }

        /// <summary>
        /// The resource owned by Evmetix
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
            // Called after Dispose(true) so that the finalizer does not run a second release for
            // an object that is already disposed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The resource owned by Evmetix
        /// </summary>
        /// ----------------------------------------------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            if (_resourceHandle != IntPtr.Zero)
            {
                _resourceHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// EvmetixResource destructor
        /// </summary>
        /// ----------------------------------------------------------------------------
        ~EvmetixResource()
        {
            // Runs with disposing false. For a derived pen, C# runs the derived finalizer first
            // and then this one, so Dispose(false) can run twice; the second call finds a zero
            // handle.
            Dispose(false);
        }


        /// <summary>
        /// Returns the native resource handle
        /// </summary>
        /// ----------------------------------------------------------------------------
        internal IntPtr ResourceHandle
        {
            get
            {
                // Internal read access lets EvmetixDfuPens copy each pen's handle into a native
                // array without exposing the handle outside the assembly.
                return _resourceHandle;
            }
        }
    }
}
