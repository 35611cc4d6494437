/*
 * Declares the cdecl functions exported by ApcApi.dll and the delegate types that native code
 * calls back through, giving EvmetixPen and EvmetixPens their route to the pen hardware. Every
 * pen call takes an opaque IntPtr handle, and those handles first arrive through the callbacks
 * registered by apcInitialize. The int-returning calls hand back a status that the wrappers pass
 * to APCException.RaiseIfNotSucceeded. Text goes in as NUL-terminated UTF-8 byte arrays from
 * UtfConvert.StringToUtf8, and comes out as native pointers that the wrappers copy with
 * UtfConvert.GetUtf8String and then release with the matching apcFree function. apcExit closes the
 * session that apcInitialize opened.
 */
using System;
using System.Runtime.InteropServices;

namespace Evmetix.nApcApi
{
    /// <summary>
    /// APC Api C-style method definitions
    /// </summary>
    /// ----------------------------------------------------------------------------
    internal sealed partial class ApcApiInternalCAPI
    {
        #region Common
        [StructLayout(LayoutKind.Sequential, Size = 2)]
        private struct ApcDfuFileInfo
        {
            public ushort Version;
            public ushort VendorId;
            public ushort ProductId;
        }

        /// <summary>
        /// Shared shape for the connect, disconnect, power-down, memory-full and clock-sync
        /// notifications: resourceHandle names the discovery or pen, and param carries the value
        /// given to apcInitialize, which EvmetixPens sets to IntPtr.Zero. The cdecl convention
        /// must match the native prototype. A delegate passed as this type has to stay referenced
        /// from managed code for as long as native code may call it, because the garbage collector
        /// does not see native references.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void PenCallback(IntPtr resourceHandle, IntPtr param);
        #endregion

        #region Pen API
        /// <summary>
        /// Progress callback for page and encrypted-data transfers, carrying the pen serial and the
        /// received and total byte counts. EvmetixPen.ProgressFunction forwards the three values
        /// to its Progress event and ignores param. The string parameter uses the default ANSI
        /// marshalling for delegate parameters.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ApcGetPagesProgressFunction(string penSerial, int receivedBytes, int totalBytes, IntPtr param);

        /// <summary>
        /// The five callbacks are matched to native slots by position: connected, disconnected,
        /// powered down, memory full, clock synchronized. Reordering these parameters would route
        /// notifications to the wrong handlers. EvmetixPens passes a null delegate for the
        /// memory-full slot, which marshals as a null function pointer.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcInitialize")]
        public static extern int apcInitialize(
            PenCallback penConnectedCallback,
            PenCallback penDisconnectedCallback,
            PenCallback penPoweredDownCallback,
            PenCallback penMemoryFullCallback,
            PenCallback penClockSynchronizePerformedCallback,
            IntPtr param);

        /// <summary>
        /// Ends the session opened by apcInitialize. EvmetixPens.Dispose calls it only after
        /// disconnecting every cached pen, and it swallows any failure.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcExit")]
        public static extern int apcExit();

        // Note that the resourceHandle is treated as either a pen or discovery depending on the function called.
        // They are equal for all purposes, and we need one function for both (when not ORing the Pen Handles).
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcFreeResource")]
        public static extern int apcFreeResource(ref IntPtr resourceHandle);

        /// <summary>
        /// The handle is passed by reference. EvmetixPen.Dispose hands over its own
        /// _resourceHandle field and zeroes it afterwards, so the field does not keep a handle that
        /// has already been disconnected.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcDisconnectPen")]
        public static extern int apcDisconnectPen(ref IntPtr discoveryHandle);

        /// <summary>
        /// Releases a string returned through a ref IntPtr out-parameter: the serial, product name,
        /// revisions, user data, password hint, PIN or certificate name. The wrappers copy the
        /// bytes with UtfConvert.GetUtf8String first, because reading the pointer after this call
        /// would touch released memory.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcFreeString")]
        public static extern void apcFreeString(ref IntPtr nStr);

        /// <summary>
        /// Pairs with apcGetPageList. GetPageList decodes the semicolon-separated page list into a
        /// managed string before handing the pointer back here.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcFreePageList")]
        public static extern void apcFreePageList(ref IntPtr nPageList);

        /// <summary>
        /// Releases the data buffer returned by apcGetPages, apcGetAllPages or apcGetEncryptedData,
        /// after its dataSize bytes have been copied into a managed array with Marshal.Copy.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcFreePageData")]
        public static extern void apcFreePageData(ref IntPtr nBuffer);

        /// <summary>
        /// The pointer written to PenSerial belongs to the caller until it is passed to
        /// apcFreeString. GetSerial starts it at IntPtr.Zero, reads it and then frees it.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetPenSerial")]
        public static extern int apcGetPenSerial(
            IntPtr resourceHandle,
            ref IntPtr PenSerial // out: byte[PENSDK_MAX_STRING_LEN]
        );

        /// <summary>
        /// Same ownership rule as apcGetPenSerial: GetProductName reads the name and then frees the
        /// pointer.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetPenProductName")]
        public static extern int apcGetPenProductName(
            IntPtr resourceHandle,
            ref IntPtr ProductName // out: byte[PENSDK_MAX_STRING_LEN]
        );

        /// <summary>
        /// Fills four separately owned string pointers in one call. GetPenRevisions reads all four
        /// before releasing each one with apcFreeString.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetPenRevisions")]
        public static extern int apcGetPenRevisions(
            IntPtr resourceHandle,
            ref IntPtr PenSerial,               // out: byte[PENSDK_MAX_STRING_LEN]
            ref IntPtr PenProtocolRevision,     // out: byte[PENSDK_MAX_STRING_LEN]
            ref IntPtr HostProtocolRevision,    // out: byte[PENSDK_MAX_STRING_LEN]
            ref IntPtr FirmwareRevision         // out: byte[PENSDK_MAX_STRING_LEN]
        );

        /// <summary>
        /// Each value is written into a short passed by reference. GetBatteryStatus starts all five
        /// at zero and hands them to BatteryStatus in this same parameter order.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetBatteryStatus")]
        public static extern int apcGetBatteryStatus(
            IntPtr resourceHandle,
            ref short RechargeableBatteryLevel,           // out: 0-100 %
            ref short NonRechargeableBatteryLevel,        // out: 0-100 %
            ref short EstimatedWritingTimeLeftInMinutes,  // out: 0-600, Writing Time = 10*writingHours + writingMinutes                          
            ref short BatteryRechargeable,                // out: 1 = Battery supported by pen
            ref short BatteryNonRechargeable              // out: 1 = Battery supported by pen
            );

        /// <summary>
        /// Both byte counts are 64-bit values written by reference. GetMemoryStatus passes them on
        /// in this order: free memory first, total memory second.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetMemoryStatus")]
        public static extern int apcGetMemoryStatus(
            IntPtr resourceHandle,
            ref long PenFreeMemory,        // out: Bytes of free memory in the pen currently
            ref long PenTotalMemory        // out: Total bytes of memory available in this pen
            );

        /// <summary>
        /// Three independent string pointers. GetUserData releases each one separately with
        /// apcFreeString once all three have been read.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetUserData")]
        public static extern int apcGetUserData(
            IntPtr resourceHandle,
            ref IntPtr Name,   // out: byte[PENSDK_MAX_NAME_LEN + 1]
            ref IntPtr Email,  // out: byte[PENSDK_MAX_NAME_LEN + 1]
            ref IntPtr Phone   // out: byte[PENSDK_MAX_NAME_LEN + 1]
        );

        /// <summary>
        /// Each array is a NUL-terminated UTF-8 string from UtfConvert.StringToUtf8, so its length
        /// is the byte count plus one, not a fixed buffer size. SetUserData passes them in this
        /// Name, Email, Phone order.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcSetUserData")]
        public static extern int apcSetUserData(
            IntPtr resourceHandle,
            byte[] Name,   // byte[PENSDK_MAX_NAME_LEN + 1]
            byte[] Email,  // byte[PENSDK_MAX_NAME_LEN + 1]
            byte[] Phone   // byte[PENSDK_MAX_NAME_LEN + 1]
        );

        /// <summary>
        /// Both timestamps are milliseconds since the Unix epoch. GetHostSystemTime converts only
        /// HostSystemUnixEpochInMs, with DateConvert.MsToDateTime, and drops the pen clock value.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetTime")]
        public static extern int apcGetTime(
            IntPtr resourceHandle,
            ref long HostSystemUnixEpochInMs,        // out: Host system time last synchronized with pen
            ref long PenRealTimeClockUnixEpochInMs   // out: Pen time last synchronized with host
        );

        /// <summary>
        /// Receives milliseconds since the Unix epoch from DateConvert.DateTimeToMs. That method
        /// rejects any time before the epoch, so SetHostSystemTime never passes a negative value
        /// here.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcSetTime")]
        public static extern int apcSetTime(
            IntPtr resourceHandle,
            long HostSystemUnixEpochInMs
        );

        /// <summary>
        /// The hint pointer follows the same read-then-apcFreeString rule as the other string
        /// outputs.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetPasswordHint")]
        public static extern int apcGetPasswordHint(
            IntPtr resourceHandle,
            ref IntPtr NewPasswordHint  // out: byte[PENSDK_MAX_STRING_LEN]
        );

        /// <summary>
        /// The previous password, new password and new hint are three NUL-terminated UTF-8 arrays
        /// from SetPasswordData, given in that order.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcSetPasswordData")]
        public static extern int apcSetPasswordData(
            IntPtr resourceHandle,
            byte[] PreviousPassword,  // byte[PENSDK_MAX_STRING_LEN]
            byte[] NewPassword,       // byte[PENSDK_MAX_STRING_LEN]
            byte[] NewPasswordHint    // byte[PENSDK_MAX_STRING_LEN]
        );

        /// <summary>
        /// Takes the current password as NUL-terminated UTF-8; RemovePasswordData sends it
        /// unchanged.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcRemovePasswordData")]
        public static extern int apcRemovePasswordData(
            IntPtr resourceHandle,
            byte[] PreviousPassword  // byte[PENSDK_MAX_STRING_LEN]
        );

        /// <summary>
        /// Takes the password as a NUL-terminated UTF-8 array built by EvmetixPen.Unlock.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcUnlockPen")]
        public static extern int apcUnlockPen(
            IntPtr resourceHandle,
            byte[] pen_password  // byte[PENSDK_MAX_STRING_LEN]
        );

        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcRemoveAllStrokes")]
        public static extern int apcRemoveAllStrokes(IntPtr resourceHandle);

        /// <summary>
        /// By default, a bool passed by reference marshals as a four-byte Win32 BOOL. The same
        /// default applies to every bool parameter in this class.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetSecureDeleteEnabled")]
        public static extern int apcGetSecureDeleteEnabled(
            IntPtr resourceHandle,
            ref bool SecureDeleteEnabled                 // out: Secure delete status for the pen
        );

        /// <summary>
        /// Returns one pointer to a semicolon-separated UTF-8 list of page addresses, plus the
        /// total size of their page data. The pointer is released with apcFreePageList.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetPageList")]
        public static extern int apcGetPageList(
            IntPtr resourceHandle,
            ref IntPtr pageList,
            ref int totalPageDataSize
        );

        /// <summary>
        /// The single page address is a NUL-terminated UTF-8 array from RemovePage.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcRemovePage")]
        public static extern int apcRemovePage(IntPtr resourceHandle, byte[] PageAddress  /*[PENSDK_MAX_STRING_LEN*/);


        /// <summary>
        /// pageAddressList is one NUL-terminated UTF-8 string with the addresses joined by
        /// semicolons, as GetPages builds it. A byte[] marshals as a bare pointer, so the
        /// terminating zero is what bounds the list on the native side. The data comes back through
        /// noteData and dataSize and is released with apcFreePageData.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetPages")]
        public static extern int apcGetPages(
            IntPtr resourceHandle,
            byte[] pageAddressList, //[PENSDK_MAX_STRING_LEN*num of pages*];
            ApcGetPagesProgressFunction Progress,
            IntPtr param,
            ref IntPtr noteData,
            ref int dataSize
        );

        /// <summary>
        /// Same output contract as apcGetPages, but without an address list. GetAllPages copies
        /// dataSize bytes and then frees the buffer.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetAllPages")]
        public static extern int apcGetAllPages(
            IntPtr resourceHandle,
            ApcGetPagesProgressFunction Progress,
            IntPtr param,
            ref IntPtr noteData,
            ref int dataSize
        );

        /// <summary>
        /// The value is an unsigned 16-bit count of seconds, so it lies between 0 and 65535.
        /// GetAutoPowerOff returns it unchanged.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetAutoPowerOff")]
        public static extern int apcGetAutoPowerOff(
            IntPtr resourceHandle,
            ref ushort Seconds  // out: APCFAULT or the current Auto Power Off time; for Twist 0 = OFF, 60 = 60 sec, 300 = 5min
        );
        /// <summary>
        /// SetAutoPowerOff passes the caller's value straight through, so whether it is accepted is
        /// decided only by the status this call returns.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcSetAutoPowerOff")]
        public static extern int apcSetAutoPowerOff(
            IntPtr resourceHandle,
            ushort seconds  //in: Value must be supported by the pen or APIFAULT is given
        );

        /// <summary>
        /// Both callback shapes carry a pen serial, a native pointer and its size in bytes. Like
        /// the other delegates, they use cdecl and the default ANSI string marshalling.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ApcHandleInputDataCallback(string penSerial, IntPtr pInput_Data, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ApcHandleNoteDataCallback(string penSerial, IntPtr pBuffer, int size);

        #region Pen Wakeup
        /// <summary>
        /// The interval is read into an int passed by reference, and GetWakeUpTime returns it
        /// unchanged.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetWakeUpTime")]
        public static extern int apcGetWakeUpTime(IntPtr resourceHandle, ref int interval);

        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcSetWakeUpTime")]
        public static extern int apcSetWakeUpTime(IntPtr resourceHandle, int interval);
        #endregion
        #region Bluetooth
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetBluetoothEnabled")]
        public static extern int apcGetBluetoothEnabled(
            IntPtr resourceHandle,
            ref bool btStatus);

        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcSetBluetoothEnabled")]
        public static extern int apcSetBluetoothEnabled(
            IntPtr resourceHandle,
            bool btEnabled);

        /// <summary>
        /// The PIN comes back as a native string pointer, up to the 17 bytes given in the inline
        /// note. GetBluetoothPin reads it and releases it with apcFreeString.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetBluetoothPin")]
        public static extern int apcGetBluetoothPin(
            IntPtr resourceHandle,
            ref IntPtr pinCode /* out byte[17] */);

        /// <summary>
        /// SetBluetoothPin passes StringToUtf8 output. Its length is the UTF-8 byte count plus one,
        /// not a fixed 17.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcSetBluetoothPin")]
        public static extern int apcSetBluetoothPin(
            IntPtr resourceHandle,
            byte[] pinCode /* in byte[17] */);

        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetBluetoothDiscoverableAllowed")]
        public static extern int apcGetBluetoothDiscoverableAllowed(
            IntPtr resourceHandle,
            ref bool discoverableAllowed);

        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcSetBluetoothDiscoverableAllowed")]
        public static extern int apcSetBluetoothDiscoverableAllowed(
            IntPtr resourceHandle,
            bool discoverableAllowed);
        #endregion

        #region Synchronizable
        /// <summary>
        /// Writes a size into encryptedDataSize, and HasEncryptedData returns that int unchanged.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcHasEncryptedData")]
        public static extern int apcHasEncryptedData(IntPtr resourceHandle, ref int encryptedDataSize);

        /// <summary>
        /// Same progress and output-buffer contract as apcGetAllPages. GetEncryptedData copies
        /// dataSize bytes and frees the buffer with apcFreePageData.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetEncryptedData")]
        public static extern int apcGetEncryptedData(IntPtr resourceHandle,
            ApcGetPagesProgressFunction Progress,
            IntPtr param,
            ref IntPtr noteData,
            ref int dataSize);

        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcClearEncryptedData")]
        public static extern int apcClearEncryptedData(IntPtr resourceHandle);
        #endregion
        #region Pen Security

        #region Certification
        /// <summary>
        /// Each key buffer is followed by its length, because a byte[] marshals as a bare pointer
        /// that the native side cannot measure. InstallCertificate sends 0 with any null buffer.
        /// Name is NUL-terminated UTF-8, and SerialNumber is a 64-bit value.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcInstallCertificate")]
        public static extern int apcInstallCertificate(IntPtr resourceHandle,
            short FormatVersion,
            byte[] Name,
            long SerialNumber,
            byte[] RSA_Exponent_Buffer,
            int RSA_Exponent_Size,
            byte[] RSA_Modulus_Buffer,
            int RSA_Modulus_Size,
            byte[] Digital_Signature,
            int Digital_Signature_Size);
        /// <summary>
        /// Name may come back as IntPtr.Zero. GetCertificateInfo reads that as an empty string and
        /// frees the pointer only when it is non-zero.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcGetCertificateInfo")]
        public static extern int apcGetCertificateInfo(
            IntPtr resourceHandle,
            ref short FormatVersion,
            ref IntPtr Name,
            ref long SerialNumber);
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcClearCertificate")]
        public static extern int apcClearCertificate(IntPtr resourceHandle);
        #endregion

        #region Authentication
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcHasSigningKey")]
        public static extern int apcHasSigningKey(IntPtr resourceHandle, ref bool fASignetKeyIsInstalled);

        /// <summary>
        /// Eight buffers holding the RSA values named by their parameters, each immediately
        /// followed by its byte length. Arguments are matched by position, so this interleaved
        /// order must match the native prototype exactly.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcInstallSigningKey")]
        public static extern int apcInstallSigningKey(IntPtr resourceHandle,
            short FormatVersion,
            byte[] RSA_Exponent_Buffer,
            int RSA_Exponent_Size,
            byte[] RSA_Modulus_Buffer,
            int RSA_Modulus_Size,
            byte[] RSA_d_Buffer,
            int RSA_d_Size,
            byte[] RSA_p_Buffer,
            int RSA_p_Size,
            byte[] RSA_q_Buffer,
            int RSA_q_Size,
            byte[] RSA_dmp1_Buffer,
            int RSA_dmp1_Size,
            byte[] RSA_dmq1_Buffer,
            int RSA_dmq1_Size,
            byte[] RSA_iqmp_Buffer,
            int RSA_iqmp_Size);
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcClearSigningKey")]
        public static extern int apcClearSigningKey(IntPtr resourceHandle);

        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcHasCertificateAuthenticator")]
        public static extern int apcHasCertificateAuthenticator(IntPtr resourceHandle, ref bool certificate_authenticator_is_installed);

        /// <summary>
        /// The currently installed authenticator comes first and the replacement second, each
        /// followed by its byte length.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcInstallCertificateAuthenticator")]
        public static extern int apcInstallCertificateAuthenticator(IntPtr resourceHandle,
            byte[] OldCertificateAuthenticator,
            int OldCertificateAuthenticator_Size,
            byte[] NewCertificateAuthenticator,
            int NewCertificateAuthenticator_Size);
        #endregion

        #endregion
        #endregion
    }
}
