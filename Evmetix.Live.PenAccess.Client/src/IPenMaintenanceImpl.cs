/*
 * Handles pen maintenance. Factory reset and clearing stored strokes go straight to the native
 * library, while log collection reads diagnostic data through the pen object's other interfaces.
 * GetPenLogs tries the first stroke data set and then the support.json file, logging any exception
 * from either. It returns whatever succeeded, so the array holds zero, one or two entries, with
 * the stroke bytes first when both are present.
 */
namespace Evmetix.Live.PenAccess.Client
{
	using System;
	using System.Collections.Generic;
    using Evmetix.Live.PenAccess.Common;
    using System.IO;

    class IPenMaintenanceImpl : IPenMaintenance
    {
        private IPenIdentity _identity;
        private IPen _pen;

        public IPenMaintenanceImpl(IPen pen, IPenIdentity identity)
        {
            _pen = pen;
            _identity = identity;
        }

        public void FactoryReset()
        {
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPerformFactoryReset(_identity.GetNativeHandle()));
        }

        public byte[][] GetPenLogs()
        {
            List<byte[]> logs = new List<byte[]>();
            try
            {
                byte[] penLogBytes = GetPenLog();
                if (penLogBytes != null)
                    logs.Add(penLogBytes);
            }
            catch (Exception e)
            {
                PAFLogger.Error("IPenMaintenanceImpl.GetPenLogs: Failed to get pen log", e);
            }

            try
            {
                byte[] supportJsonBytes = GetSupportJson();
                if (supportJsonBytes != null)
                    logs.Add(supportJsonBytes);
            }
            catch (Exception e)
            {
                PAFLogger.Error("IPenMaintenanceImpl.GetPenLogs: Failed to get support.json", e);
            }

            return logs.ToArray();
        }

        public void ClearMemory()
        {
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryRemoveStrokes(_identity.GetNativeHandle()));
        }

        private byte[] GetPenLog()
        {
            // Returns null when the pen has no strokes interface, returns no data, or returns a
            // first entry that is not PenStrokesDataImpl. Only the first entry is used.
            var strokesApi = _pen as IPenStrokes;
            if (strokesApi != null)
            {
                var data = strokesApi.GetStrokes();
                if (data != null && data.Length > 0)
                {
                    var strokesData = data[0] as PenStrokesDataImpl;
                    if (strokesData != null)
                    {
                        return Util.GetStrokeAsBytes(strokesData.Handle);
                    }
                }
            }

            return null;
        }

        private byte[] GetSupportJson()
        {
            // The direct cast throws InvalidCastException if the pen is not an ILowLevelPen, and
            // stream.Length requires a seekable stream. GetPenLogs catches and logs either
            // failure.
            using (Stream stream = ((ILowLevelPen)_pen).Get("support.json"))
            {
                byte[] bytes = new byte[stream.Length];
                int offset = 0;
                // Read may return fewer bytes than requested, so the loop repeats until the buffer
                // is full. If the stream ends first, the rest of the buffer stays zero.
                while (offset < bytes.Length)
                {
                    int read = stream.Read(bytes, offset, bytes.Length - offset);
                    if (read <= 0)
                        break;
                    offset += read;
                }

                return bytes;
            }
        }
    }
}
