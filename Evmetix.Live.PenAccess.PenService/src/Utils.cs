/*
 * Reports a pen operation as unsupported through PenErrorHandler when the given operation
 * interface is null, and does nothing otherwise.
 */
using System;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.PenService
{
    class Utils
    {
        public static void CheckOperationSupported(Object operationInterface)
        {
            if (operationInterface == null)
            {
                PenErrorHandler.Throw(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }
        }
    }
}
