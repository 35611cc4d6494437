/*
 * Plain value type that groups a firmware image's version with the vendor and product identifiers
 * a device must match before the image can be downloaded to it; the constructor just stores the
 * three unsigned 16-bit values.
 */
using System;

namespace Evmetix.nApcApi
{
    /// <summary>
    /// Representation of the file format for Device Firmware Upgrade data
    /// </summary>
    /// ----------------------------------------------------------------------------
    public struct  DfuFileInfo
    {
        /// <summary>
        /// Firmware version of the file
        /// </summary>
        public ushort Version;

        /// <summary>
        /// Vendor Identification that device has to match to download file (VID)
        /// </summary>
        public ushort VendorId;
        
        /// <summary>
        /// Product Identification that device has to match to download file (PID)
        /// </summary>
        public ushort ProductId;

        /// <summary>
        /// A struct constructor has to assign every field before returning, so all three are set
        /// here.
        /// </summary>
        public DfuFileInfo(ushort version, ushort vendorId, ushort productId)
        {
            this.Version = version;
            this.VendorId = vendorId;
            this.ProductId = productId;
        }
    }
}
