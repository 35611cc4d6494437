using System;


namespace Evmetix.nPGCAdapter
{
    /// <summary>
    ///  PenStroke is the exctration of a written stroke meant to be added to the Pgc object.
    /// </summary>
    public class PenStroke
    {
        internal IntPtr Handle => _strokeHandle ;
        private IntPtr _strokeHandle = IntPtr.Zero;
        private Boolean _isEmpty = true;
        /// <summary>
        /// Constructor
        /// </summary>
        public PenStroke()
        {
            PgcAdapterException.RaiseIfNotSucceeded(PgcAdapterInternalCApi.CreateStroke(ref _strokeHandle));
        }

        /// <summary>
        /// PushCoord adds a coordinates to the stroke meassured with blank paper as the reference.
        /// </summary>
        /// <param name="time">The timestamp of the sampled coordinate in milliseconds</param>
        /// <param name="pageAddress">The pageaddress based upon the paper grid 4294967168.<page>.0.0</param>
        /// <param name="x">The x coordinate in 600 dpi with top left corner of the blank page as (0,0)</param>
        /// <param name="y">The y coordinate in 600 dpi with top left corner of the blank page as (0,0)</param>
        /// <param name="force">The pen tip pressure</param>
        public void PushApplicationCoord(long time, string pageAddress, int x, int y, byte force)
        {
            PgcAdapterException.RaiseIfNotSucceeded(PgcAdapterInternalCApi.PushApplicationCoord(Handle, time, UtfConvert.StringToUtf8(pageAddress), x, y, force));
            _isEmpty = false;

        }

        /// <summary>
        /// Indicating if any coordinates has been added to this stroke
        /// </summary>
        /// <returns>true if no coordinates has been added</returns>
        public Boolean IsEmpty()
        {
            return _isEmpty;
        }
        /// <summary>
        /// Destructor
        /// </summary>
        ~PenStroke()
        {
            // Free the native memory
            if (_strokeHandle != IntPtr.Zero)
            {
                PgcAdapterInternalCApi.FreeStrokeHandle(ref _strokeHandle);
                _strokeHandle = IntPtr.Zero;
            }
        }
    }
}
