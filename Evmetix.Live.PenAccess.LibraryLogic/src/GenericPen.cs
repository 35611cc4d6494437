/*
 * Wraps a native APC pen object as a library pen. Device operations here call
 * ThrowErrorIfInProgress, and most also call CheckIfLocked. Each one then casts the native pen to
 * the optional capability interface it needs and throws an unsupported-operation fault when that
 * interface is missing. GetPageList merges regular, encrypted and binary page addresses into one
 * list. VID and PID are kept from the constructor, and the native pen's byte-count progress events
 * are turned into percentages through OnProgress.
 */
using System;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.GenericPenInterfaces;
using Evmetix.nApcApi;
using System.Collections.Generic;
using System.Linq;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Base for pens reached through a native IPen. Derived classes supply the lock test through
    /// CheckIfLocked, which the operations here call before reading from or writing to the device.
    /// </summary>
    internal abstract class GenericPen : BasicPen,
        IGetPageListOperation,
        IRemoveStrokesOperation,
        IRemoveStrokesPagesOperation,
        IGetTotalMemoryOperation,
        IGetUsedMemoryOperation,
        IGetPropertyOperation,
        ISetPropertyOperation,
        IGetFirmwareVersionOperation,
        IGetBatteryStatusOperation,
        IGetOffIntervalOperation,
        ISetOffIntervalOperation,
        IGetOffSupportedValuesOperation,
        IGetVIDOperation,
        IGetPIDOperation,
        IGetConnectionTypeOperation
    {
        /// <summary>
        /// Set once in the constructor and cast on each call to whichever capability interface
        /// (IPenSynchronizable, IPenAutoPower and so on) an operation needs.
        /// </summary>
        protected IPen _nativePen = null;
        /// <summary>
        /// Both IDs are passed in by the creator, and GetPID and GetVID return them without
        /// querying the device.
        /// </summary>
        protected long _pid = 0;
        protected long _vid = 0;

        protected abstract void CheckIfLocked();

        /// <summary>
        /// The constructor subscribes to the native Progress event at once, so pen must not be
        /// null.
        /// </summary>
        public GenericPen(InternalPenType type, IPen pen, string serial, IPenDriver penDriver,long vid,long pid)
            : base(type, serial, false, penDriver)
        {
            _nativePen = pen;
            _vid = vid;
            _pid = pid;
            _nativePen.Progress += new ProgressHandler(_nativePen_Progress);
        }

        #region IGetPageListOperation Members

        /// <summary>
        /// Builds the list in three steps: regular pages from IPenSynchronizable, then the single
        /// EncryptedId marker when encrypted data exists, then binary pages not already listed.
        /// Only the first capability is required. For the other two, a not-supported APCException
        /// is swallowed and any other APCException propagates.
        /// </summary>
        public string[] GetPageList()
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();

            //Get regular pages
            List<string> pages = new List<string>();
            if (!(_nativePen is IPenSynchronizable))
            {
                PAFLogger.Error("ApcPen.GetPageList: IPenSynchronizablePGC not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            int count;
            string[] addressList = ((IPenSynchronizable)_nativePen).GetPageList(out count);

            pages.AddRange(addressList);

            if (_nativePen is IPenSynchronizableEncrypted)
            {
                try
                {
                    // HasEncryptedData returns a count, and only a positive value adds the marker.
                    if (((IPenSynchronizableEncrypted)_nativePen).HasEncryptedData() > 0)
                        pages.Add(PageAddress.EncryptedId);
                }
                catch (APCException ex)
                {  // don't let a failure in the encrypted data stop things from working normally
                   if (ex.ErrorCode != PENSDK_ERROR.PENSDK_PENOPERATIONNOTSUPPORTED)
                        throw;
                }
            }

            if (_nativePen is IPenSynchronizableBinary)
            {
                try
                {
                    //after implementing IPenSynchronizableBinary & IPenSynchronizableEncrypted in the same time:
                    //This is a workaround for the pen emulator - it doesn't make a difference between regular meta records and iss meta records (at least for ISS3.5)
                    string[] issPages = ((IPenSynchronizableBinary)_nativePen).GetBinaryPages();
                    if (issPages!=null && issPages.Length>0)
                    {
                        bool isNew;
                        // Each binary page is compared with every address collected so far,
                        // including binary pages added earlier in this loop, so a repeated binary
                        // page is added only once.
                        foreach(string issPage in issPages)
                        {
                            isNew = true;
                            foreach(string p in pages)
                            {
                                // If parsing or comparing either address throws, the catch marks
                                // the page as already present, so such a binary page is dropped
                                // instead of failing the whole listing.
                                try
                                {
                                    if (new PageAddress(p).IsEqual(new PageAddress(issPage)))
                                        isNew=false;
                                }
                                catch{isNew = false;}
                            }
                            if (isNew)
                                pages.Add(issPage);
                        }
                    }
                }
                catch (APCException ex)
                {  // don't let a failure in the encrypted data stop things from working normally
                    if (ex.ErrorCode != PENSDK_ERROR.PENSDK_PENOPERATIONNOTSUPPORTED)
                       throw;
                }
            }            
            return pages.ToArray();
        }

        /// <summary>
        /// Clears all regular strokes in one native call. The method is virtual so a derived pen
        /// can clear other storage after this runs.
        /// </summary>
        public virtual void RemoveStrokes()
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();

            if (!(_nativePen is IPenSynchronizable))
            {
                PAFLogger.Error("ApcPen.RemoveStrokes: IPenSynchronizable not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            ((IPenSynchronizable)_nativePen).RemoveAllStrokes();
        }

        /// <summary>
        /// Removes pages one at a time and skips the all-encrypted address because it is not a
        /// regular page. If building a PageAddress throws, the pages before it in the array have
        /// already been removed.
        /// </summary>
        public virtual void RemoveStrokesPages(string[] pages)
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();

            if (!(_nativePen is IPenSynchronizable))
            {
                PAFLogger.Error("ApcPen.RemoveStrokes: IPenSynchronizable not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            PageAddress pg;
            foreach(string address in pages){
                pg = new PageAddress(address);
                if (!pg.IsEqual(PageAddress.AllEncryptedAddress))
                    ((IPenSynchronizable)_nativePen).RemovePage(address);
            }
        }

        #endregion

        #region IGetMemoryUsedOperation Members

        /// <summary>
        /// Each memory getter makes its own GetMemoryStatus call, so total and used memory come
        /// from two separate device reads.
        /// </summary>
        public long GetTotalMemory()
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            return _nativePen.GetMemoryStatus().TotalMemory;
      
        }

        public long GetUsedMemory()
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            return _nativePen.GetMemoryStatus().UsedMemory;
        }

        #endregion

        #region IGetPropertyOperation Members

        /// <summary>
        /// PropertyFactory picks the property object for the ID. This pen is passed both to the
        /// factory and to Get.
        /// </summary>
        public PenProperty GetProperty(InternalPropertyID propertyId)
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IProperty property = PropertyFactory.Instance.GetPropertyObject(propertyId, this);
            return property.Get(this);
        }

        #endregion

        #region ISetPropertyOperation Members

        public void SetProperty(InternalPropertyID propertyId, PenProperty property)
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IProperty p = PropertyFactory.Instance.GetPropertyObject(propertyId, this);
            p.Set(this, property);
        }

        #endregion

        #region IGetFirmwareVersionOperation Members

        public string GetFirmwareVersion()
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            PenRevisions rev = _nativePen.GetPenRevisions();
            return ParseFirmwareVersion(rev.ApplicationSoftware);
        }

        #endregion
        #region IGetBatteryStatusOperation Members

        public int GetBatteryStatus()
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            return  _nativePen.GetBatteryStatus().RemainingCapacity;
        }

        #endregion
        #region IGetOffIntervalOperation Members
        public int GetOffInterval()
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IPenAutoPower ap = _nativePen as IPenAutoPower;

            if (ap == null)
            {
                PAFLogger.Error("ApcPen.GetPin: IPenBluetooth not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            return ap.GetAutoPowerOff();
        }
        #endregion
        #region ISetOffIntervalOperation Members

        public void SetOffInterval(int seconds)
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IPenAutoPower ap = _nativePen as IPenAutoPower;

            if (ap == null)
            {
                PAFLogger.Error("ApcPen.GetPin: IPenBluetooth not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            // Only values the device itself lists are accepted, which keeps the ushort cast within
            // the device's own range. For example, with a list of {300, 600}, a value of 450 gets
            // an invalid-parameter fault and nothing is written.
            int[] pocketModeIntervalValuesList = ap.GetSupportedValues();
            if (!pocketModeIntervalValuesList.Contains(seconds))
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_INVALIDPARAMETER);
            ap.SetAutoPowerOff((ushort) seconds);
        }

        #endregion
        #region IGetOffSupportedValuesOperation Members

        /// <summary>
        /// Unlike the other device operations here, this method makes no CheckIfLocked call, so the
        /// supported values can be read while the pen is locked.
        /// </summary>
        public int[] GetOffSupportedValues()
        {
            ThrowErrorIfInProgress();
            IPenAutoPower ap = _nativePen as IPenAutoPower;

            if (ap == null)
            {
                PAFLogger.Error("ApcPen.GetOffSupportedValues: IPenAutoPower not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            return ap.GetSupportedValues();
        }

        #endregion
        /// <summary>
        /// Used to get VID from pen
        /// </summary>
        /// <returns>VID number</returns>
        public long GetVID()
        {
            return _vid;
        }

        /// <summary>
        /// Used to get PID from pen
        /// </summary>
        /// <returns>PID number</returns>
        public long GetPID()
        {
            return _pid;
        }

        /// <summary>
        /// Used to get connection type
        /// </summary>
        /// <returns>ConnectionType</returns>
        public ConnectionType GetConnectionType()
        {
            // This class reports USB for every pen.
            return ConnectionType.Usb;
        }


        public override object GetNativePen()
        {
            return _nativePen;
        }

        /// <summary>
        /// The id comes from the native pen's serial, not from the serial passed to the
        /// constructor.
        /// </summary>
        protected override string GetIdFromPen()
        {
            return _nativePen.GetSerial();
        }

        /// <summary>
        /// Splits at most once, at the first underscore. For example, 1.4_32_37 gives 32_37, and a
        /// string with no underscore is returned whole.
        /// </summary>
        private static string ParseFirmwareVersion(string applicationSoftware)
        {
            //Eg. 1.4_3237 => 3237
            string[] items = applicationSoftware.Split(new char[] { '_' }, 2);
            if (items.Length == 2)
                return items[1];
            else
                return applicationSoftware;
        }
        
        /// <summary>
        /// Truncates to a whole percentage. For example, 512 of 2048 bytes is 0.25 and reports 25,
        /// and 2047 of 2048 is about 0.9995 and reports 99.
        /// </summary>
        private void _nativePen_Progress(string penSerial, int receivedBytes, int totalBytes)
        {
            double progress = (double)receivedBytes / (double)totalBytes;
            OnProgress((int)(progress*100));
        }
    }
}
