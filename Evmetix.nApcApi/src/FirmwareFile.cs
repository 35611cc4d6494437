/*
 * Holds a firmware image in memory and asks the native API to verify it or to report its version,
 * vendor and product IDs.
 */
using System;

namespace Evmetix.nApcApi
{
    public class FirmwareFile
    {
        /// <summary>
        /// The caller's array is stored without copying, so later changes to it show up in Verify,
        /// GetInfo and Buffer.
        /// </summary>
        private byte[] _data;

        public FirmwareFile(byte[] data)
        {
            _data = data;
        }

        public void Verify()
        {
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcVerifyFirmwareFile(_data, (uint)_data.Length));
        }

        public DfuFileInfo GetInfo()
        {
            UInt16 pid = 0, vid = 0, ver = 0;

            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetDfuFileInfo(_data, (uint)_data.Length, ref ver, ref pid, ref vid));

            return new DfuFileInfo(ver, pid, vid);
        }

        public byte[] Buffer
        {
            get { return _data; }
        }
    }
}
