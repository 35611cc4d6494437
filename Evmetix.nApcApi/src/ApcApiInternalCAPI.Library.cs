/*
 * Declares the raw entry points of the apcapi library: setup and shutdown, discovery queries, pen
 * connection, stored page retrieval, pen settings, encrypted data, certificates and keys, and
 * firmware update. Every function returns an int status, which the managed wrappers hand to
 * APCException.RaiseIfNotSucceeded. Outputs come back through ref parameters, and strings and data
 * blocks are native allocations with matching free functions. Free and disconnect calls take
 * handles by ref so native code can clear them, and all calls and callbacks use the Cdecl
 * convention.
 */
using System;
using System.Runtime.InteropServices;

namespace Evmetix.nApcApi
{
    internal static partial class ApcApiInternalCAPI
    {
        /// <summary>
        /// Given without an extension, so the platform loader resolves the library by its normal
        /// search and naming rules, as apcapi.dll on Windows.
        /// </summary>
        private const string PAPGEN_DLL_NAME = "apcapi";

        #region ProtoTypes
        #region Delegates
        // callback prototypes
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ApcAttachFunction(IntPtr discovery, IntPtr param);

        /// <summary>
        /// Both callback types receive a native discovery handle and the param pointer given to
        /// apcInitialize; a delegate passed as either must stay referenced for as long as the SDK
        /// may call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ApcDetachFunction(IntPtr discovery, IntPtr param);
        #endregion //Delegates

        /// <summary>
        ///Inittiate the Api functionallity
        /// </summary>
        /// <param name="pfAttachFunction">pointer to callback that reveals APC's with a discovery</param>
        /// <param name="pfDetachFunction">pointer to callback that reveals removed APC's with a discovery</param>
        /// <param name="param">param is a pointer to a specific data structure that each APC User should have to
        /// retrieve information within the callbacks </param>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcInitialize(ApcAttachFunction pfAttachFunction,
            ApcDetachFunction pfDetachFunction, IntPtr param);
        
        /// <summary>Retreives the Version of the Api</summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetApiVersion(ref IntPtr version);

        /// <summary>Renumerates all pens and will discover pens that are powered up after initiation</summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcEnumeratePens();

        /// <summary>Must be called by the end of the program</summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcExit();
        #endregion

        #region Discovery Prototypes
        /// <summary>
        /// Vendor and product IDs arrive as 16-bit unsigned values through the two ref parameters.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetDeviceVidAndPid(IntPtr discovery, ref UInt16 pVendorId, ref UInt16 pProductId);

        /// <summary>
        /// Sets penSerial to a native ANSI string that the caller copies and then releases with
        /// apcFreeString.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetDevicePenSerial(IntPtr discovery, ref IntPtr penSerial);

        /// <summary>
        /// Takes the handle by ref so native code can reset it; the managed wrappers also zero
        /// their own copy afterwards.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcFreeDiscoveryHandle(ref IntPtr discovery);


        /// <summary>
        /// Releases a string pointer handed out by the API; callers must copy the text first,
        /// because the pointer cannot be read afterwards.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcFreeString(ref IntPtr stringToFree);
        #endregion //Discovery Prototypes

        #region Pen Connectivity
        /// <summary>
        /// Takes the discovery first and writes the new pen handle second; that pen handle is what
        /// apcDisconnectPen later takes by ref.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcConnectPen(IntPtr discovery, ref IntPtr pen);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcDisconnectPen(ref IntPtr pen);

        /// <summary>
        /// Has the same shape as apcGetDevicePenSerial but reads from a connected pen handle rather
        /// than a discovery handle.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetPenSerial(IntPtr pen, ref IntPtr penSerial);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetPenProductName(IntPtr pen, ref IntPtr productName);

        #endregion //Pen Connectivity

        #region Pen Storage
        /// <summary>Gets the object handle to the list of page addressData currently stored in the pen.</summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetPageList(IntPtr pen, ref IntPtr pPageAddressList, ref Int32 pTotalPageDataSize);

        /// <summary>
        /// Releases the list handle returned by apcGetPageList; like the other free calls, it takes
        /// the pointer by ref.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcFreePageList(ref IntPtr pPageList);

        /// <summary>Gets the object handle to the complete data from one or more pages as specified within pPageAddressList.</summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetPages(IntPtr pen, [In, MarshalAs(UnmanagedType.LPArray)] byte[] pPageAddressList, ApcGetPagesProgressFunction pfProgressFunc, IntPtr param, ref IntPtr pPageData, ref Int32 pPageDataSize);

        /// <summary>
        /// Gives the same outputs as apcGetPages without an address list, so no byte array is
        /// marshalled; the progress callback and param are passed straight through.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetAllPages(IntPtr pen, ApcGetPagesProgressFunction pfProgressFunc, IntPtr param, ref IntPtr pPageData, ref Int32 pPageDataSize);


        /// <summary>
        /// Progress callback for the page and encrypted-data downloads. The serial arrives as a
        /// native char pointer that the marshaller converts to a managed string, ANSI by default,
        /// for the duration of each call. The delegate instance must stay alive until the download
        /// call returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ApcGetPagesProgressFunction(string penSerial, int receivedBytes, int totalBytes, IntPtr param);

        /// <summary>
        /// Releases a page data pointer such as the one written by apcGetPages or apcGetAllPages.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcFreePageData(ref IntPtr pPageData);

        /// <summary>Deletes the object represented by the object handle within pPageAddress.</summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcRemovePage(IntPtr pen, [In, MarshalAs(UnmanagedType.LPArray)] byte[] pPageAddress);

        /// <summary>Deletes all strokes from the pen</summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcRemoveAllStrokes(IntPtr pen);

        /// <summary>
        /// MarshalAs I1 makes the bool a single byte, matching a C bool; the default four-byte
        /// Win32 BOOL marshalling would read and write the wrong width. Every bool parameter below
        /// carries the same attribute.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetSecureDeleteEnabled(IntPtr pen, [In, Out, MarshalAs(UnmanagedType.I1)] ref bool pSecureDeleteEnabled);
        #endregion

        #region Additional Data

        /// <summary>
        /// Five 16-bit outputs in fixed order: capacity, writing hours and minutes, then idle hours
        /// and minutes; swapped ref arguments at a call site still compile.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetBatteryStatus(IntPtr pen, ref Int16 pRemainingCapacity, ref Int16 pRemainingWritingHours, ref Int16 pRemainingWritingMinutes, ref Int16 pRemainingIdleHours, ref Int16 pRemainingIdleMinutes);

        /// <summary>
        /// Used and total memory come back as 64-bit values through the two ref parameters.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetMemoryStatus(IntPtr pen, ref Int64 pUsedMemory, ref Int64 pTotalMemory);

        /// <summary>
        /// Writes three separate native string pointers, one each for name, email and phone.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetUserData(IntPtr pen, ref IntPtr pName, ref IntPtr pEmail, ref IntPtr pPhone);

        /// <summary>
        /// The three fields are passed as raw byte arrays with no length arguments, so the caller
        /// must encode the text into bytes itself.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcSetUserData(IntPtr pen, [In, MarshalAs(UnmanagedType.LPArray)] byte[] pName, [In, MarshalAs(UnmanagedType.LPArray)] byte[] pEmail, [In, MarshalAs(UnmanagedType.LPArray)] byte[] pPhone);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetPenLockedStatus(IntPtr pen, [In, Out, MarshalAs(UnmanagedType.I1)] ref bool pPenLocked);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcIsPenPasswordSet(IntPtr pen, [In, Out, MarshalAs(UnmanagedType.I1)] ref bool pPenIsPasswordProtected);

        /// <summary>
        /// The password travels as a byte array, and no length parameter accompanies it.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcUnlockPen(IntPtr pen, [In, MarshalAs(UnmanagedType.LPArray)] byte[] password);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetPasswordHint(IntPtr pen, ref IntPtr passwordHint);

        /// <summary>
        /// Old password, new password and hint are separate arrays in that order, and none of them
        /// carries a length.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcSetPasswordData(IntPtr pen, [In, MarshalAs(UnmanagedType.LPArray)] byte[] pOldPassword, [In, MarshalAs(UnmanagedType.LPArray)] byte[] pNewPassword, [In, MarshalAs(UnmanagedType.LPArray)] byte[] pNewPasswordHint);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcRemovePasswordData(IntPtr pen, [In, MarshalAs(UnmanagedType.LPArray)] byte[] password);

        /// <summary>
        /// Returns two 64-bit values whose names mark them as milliseconds; apcSetTime takes only
        /// the first of them.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetTime(IntPtr pen, ref Int64 penHostSystemTimeMs, ref Int64 pSystemClockTimeMs);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcSetTime(IntPtr pen, Int64 penHostSystemTimeMs);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetPenRevisions(IntPtr pen, ref IntPtr pHardware, ref IntPtr pApplicationSoftware, ref IntPtr pParameterSoftware, ref IntPtr pCustomizationSoftware);

        /// <summary>
        /// The auto power-off delay is a 16-bit unsigned count of seconds, so it ranges from 0 to
        /// 65535 seconds, about 18.2 hours.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetAutoPowerOff(IntPtr pen, ref ushort seconds);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcSetAutoPowerOff(IntPtr pen, ushort seconds);

        /// <summary>
        /// The getter and setter share a 32-bit int interval, read by ref and written by value.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetWakeUpTime(IntPtr pen, ref int pInterval);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcSetWakeUpTime(IntPtr pen, int interval);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetBluetoothEnabled(IntPtr pen, [In, Out, MarshalAs(UnmanagedType.I1)] ref bool pEnabled);

        /// <summary>
        /// By-value bools also need MarshalAs I1 so the native side receives a one-byte C bool.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcSetBluetoothEnabled(IntPtr pen, [MarshalAs(UnmanagedType.I1)] bool enabled);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetBluetoothPin(IntPtr pen, ref IntPtr pPinCode);

        /// <summary>
        /// The PIN goes in as a byte array without a length argument.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcSetBluetoothPin(IntPtr pen, [In, MarshalAs(UnmanagedType.LPArray)] byte[] pPinCode);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetBluetoothDiscoverableAllowed(IntPtr pen, [In, Out, MarshalAs(UnmanagedType.I1)] ref bool pDiscoverableAllowed);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcSetBluetoothDiscoverableAllowed(IntPtr pen, [MarshalAs(UnmanagedType.I1)] bool discoverableAllowed);
        #endregion

        #region Encrypted Data
        
        /// <summary>
        /// Reports the size of pending encrypted data through the ref int, before any download.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcHasEncryptedData(IntPtr pen, ref Int32 lEncryptedDataSize);

        /// <summary>
        /// Reuses the page-download progress callback type and returns a native buffer plus its
        /// size, in the same pattern as apcGetAllPages.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetEncryptedData(IntPtr pen, ApcGetPagesProgressFunction pfProgressFunc, IntPtr pParam, ref IntPtr pEncryptedPageData, ref Int32 pEncryptedDataSize);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcClearEncryptedData(IntPtr pen);
        #endregion

        #region Certificates
        /// <summary>
        /// Each RSA exponent, modulus and signature buffer is paired with an explicit 32-bit size,
        /// so those arrays may hold arbitrary bytes; pName has no size and is passed as a bare
        /// pointer.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcInstallCertificate(IntPtr pen, Int16 format_version,
                                                           [MarshalAs(UnmanagedType.LPArray)] byte[] pName,
                                                           Int64 serial_number,
                                                           [In, MarshalAs(UnmanagedType.LPArray)] byte[] RSA_Exponent_Buffer, Int32 size_RSA_Exponent,
                                                           [In, MarshalAs(UnmanagedType.LPArray)] byte[] RSA_Modulus_Buffer, Int32 size_RSA_Modulus,
                                                          [In, MarshalAs(UnmanagedType.LPArray)] byte[] Digital_Signature, Int32 size_Digital_Signature);

        /// <summary>
        /// pName comes back as a native string pointer, alongside the format version and 64-bit
        /// serial that apcInstallCertificate takes.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetCertificateInfo(IntPtr pen, ref Int16 format_version, ref IntPtr pName, ref Int64 serial_number);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcClearCertificate(IntPtr pen);


        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcHasSigningKey(IntPtr pen, [MarshalAs(UnmanagedType.I1)]ref bool bHasSigningKey);

        
        /// <summary>
        /// Installs an RSA private key split into eight components (exponent, modulus, D, P, Q,
        /// DMP1, DMQ1, IQMP), each followed by its byte length; the arguments are positional, so a
        /// swapped pair passes type checking.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcInstallSigningKey(IntPtr pen, Int16 format_version,
                                                          [In, MarshalAs(UnmanagedType.LPArray)] byte[] RSA_Exponent_Buffer, Int32 size_RSA_Exponent,
                                                          [In, MarshalAs(UnmanagedType.LPArray)] byte[] RSA_Modulus_Buffer, Int32 size_RSA_Modulus,
                                                          [In, MarshalAs(UnmanagedType.LPArray)] byte[] RSA_D_Buffer, Int32 size_RSA_D,
                                                          [In, MarshalAs(UnmanagedType.LPArray)] byte[] RSA_P_Buffer, Int32 size_RSA_P,
                                                          [In, MarshalAs(UnmanagedType.LPArray)] byte[] RSA_Q_Buffer, Int32 size_RSA_Q,
                                                          [In, MarshalAs(UnmanagedType.LPArray)] byte[] RSA_DMP1_Buffer, Int32 size_RSA_DMP1,
                                                          [In, MarshalAs(UnmanagedType.LPArray)] byte[] RSA_DMQ1_Buffer, Int32 size_RSA_DMQ1,
                                                          [In, MarshalAs(UnmanagedType.LPArray)] byte[] RSA_IQMP_Buffer, Int32 size_RSA_IQMP);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcClearSigningKey(IntPtr pen);
       
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcHasCertificateAuthenticator(IntPtr pen, [MarshalAs(UnmanagedType.I1)] ref bool bHasCA);

        /// <summary>
        /// The old and new authenticators are both passed with explicit lengths, the old one first.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcInstallCertificateAuthenticator(IntPtr pen,
                                                               [In, MarshalAs(UnmanagedType.LPArray)] byte[] OldCertificateAuthenticator, Int32 sizeOldCA,
                                                               [In, MarshalAs(UnmanagedType.LPArray)] byte[] NewCertificateAuthenticator, Int32 sizeNewCA);
        #endregion

        #region DFU
        /// <summary>
        /// The DFU subsystem has its own attach and detach callback types and its own
        /// apcDfuInitialize and apcDfuExit pair, separate from those for normal pens. Delegates
        /// handed to it must likewise stay referenced while it runs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DfuApcAttachFunc(IntPtr discovery, IntPtr param);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DfuApcDetachFunc(IntPtr discovery, IntPtr param);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcDfuInitialize(DfuApcAttachFunc pfAttachFunc, DfuApcDetachFunc pfDetachFunc, IntPtr param);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcDfuExit();

        /// <summary>
        /// Reports through a one-byte bool whether the discovered device is in DFU mode.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcDfuGetMode(IntPtr discovery, [In, Out, MarshalAs(UnmanagedType.I1)] ref bool pbDfuMode);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetDfuDeviceVidAndPid(IntPtr discovery, ref UInt16 pVendorId, ref UInt16 pProductId);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetDfuDevicePenSerial(IntPtr discovery, ref IntPtr penSerial);

        /// <summary>
        /// Runs the location query on a DFU discovery handle; apcGetDeviceLocation below asks the
        /// same of a connected pen handle.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetDiscoveryLocation(IntPtr discovery, ref uint usbPort, ref uint usbHub);

        /// <summary>
        /// Frees DFU discovery handles: DfuDiscovery calls this one, while Discovery uses
        /// apcFreeDiscoveryHandle.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcFreeDfuDiscoveryHandle(ref IntPtr discovery);


        /// <summary>
        /// Argument order: the output pen pointer comes first and the discovery second, the reverse
        /// of apcConnectPen.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcDfuConnectPen(ref IntPtr pen, IntPtr discovery);


        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcDfuDisconnectPen(ref IntPtr pen);

        /// <summary>
        /// The [In] array is passed with its length, which FirmwareFile supplies as the array's
        /// Length cast to uint.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcVerifyFirmwareFile([In]byte[] buffer, UInt32 bufferLength);

        /// <summary>
        /// Outputs are written in the order version, vendor ID, product ID, so call sites must pass
        /// their ref arguments in that same order.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetDfuFileInfo([In]byte[] buffer, UInt32 bufferLength, ref UInt16 fwVersion, ref UInt16 fwVID, ref UInt16 fwPID);

        /// <summary>
        /// Both mode switches take only a pen handle and report the outcome through the status
        /// code.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcSetDfuMode(IntPtr pen);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcSetApplicationMode(IntPtr pen);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcGetDeviceLocation(IntPtr pen, ref uint usbPort, ref uint usbHub);

        /// <summary>
        /// The progress delegate must stay referenced while native code may still call it.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcDfuDownloadFirmware(IntPtr pen, [In]byte[] buffer, UInt32 bufferLength, ApcDfuDownloadProgressFunction dfuProgressCallback, IntPtr param);

        /// <summary>
        /// ppPenHandles and downloadResults are raw pointers, so the caller must build the
        /// unmanaged array of size handles and the result buffer itself.
        /// </summary>
        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcDfuDownloadMultipleFirmware(IntPtr ppPenHandles, int size, [In] byte[] buffer, UInt32 bufferLength, ApcDfuDownloadProgressFunction dfuProgressCallback, IntPtr param, IntPtr downloadResults);

        /// <summary>
        /// DownloadHandler mirrors this signature without the param pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ApcDfuDownloadProgressFunction(int downloadedBytes, int totalBytes, IntPtr param);

        [DllImport(PAPGEN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int apcDfuAbort(IntPtr pen);
        
        #endregion
    }
}
