/*
 * Declares the managed entry points into one native pen-access library. Most pen-library functions
 * return NativePAFError, and the emulator functions return EvmetixPenEmulatorStatus. Pen-library
 * calls identify their target by int handles: a manager handle from PenLibraryCreatePenManager, a
 * device int, or a stroke int. Emulator calls use uint emulator and pen handles instead. Results
 * come back in several ways: as out scalars or enums, through caller-owned structs passed by ref,
 * or as raw native pointers with a count or size that the caller must convert itself. Native code
 * calls back into managed code through the cdecl delegate types declared at the end of the class.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// Holds only static extern declarations and nested delegate types, so it carries no state of
    /// its own. ExactSpelling stops the runtime from probing for A- or W-suffixed export names, so
    /// each method name must match a native export exactly.
    /// </summary>
    internal class InternalCAPI
    {
        #region Constants

        /// <summary>
        /// File name given to the platform loader by every declaration below. Loading happens on
        /// the first call to any of them, not when the class is first touched. A missing file
        /// therefore surfaces as DllNotFoundException at that first call, and a missing export as
        /// EntryPointNotFoundException.
        /// </summary>
        private const string NativeLibraryName = "EvmetixPenAccessFrameworkClient.dll";

        #endregion

        #region Methods

        /// <summary>
        /// Returns the device's strokes as a raw native pointer plus an element count. The
        /// declaration neither copies nor releases that memory, so the caller must read it with
        /// Marshal methods. progressUserData is an opaque IntPtr that the marshaler passes through
        /// untouched.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetStrokes(int device, PenProgressCallback progressCallback, IntPtr progressUserData, out IntPtr strokes, out uint count);

        /// <summary>
        /// Same shape as PenLibraryGetStrokes but for the annotation stroke set, which has its own
        /// remove call further down.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetAnnotStrokes(int device, PenProgressCallback progressCallback, IntPtr progressUserData, out IntPtr strokes, out uint count);

        /// <summary>
        /// Takes a stroke int rather than a device int; result and size describe a native byte
        /// buffer that the caller must copy out itself.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetStrokeData(int stroke, out IntPtr result, out uint size);

        /// <summary>
        /// The out enum is marshaled as its underlying integer type, so PenDataType's declared size
        /// must match the native field width for the value to arrive intact.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetStrokeDataType(int stroke, out PenDataType result);

        /// <summary>
        /// Like the other stroke getters this is keyed by stroke, not device; count is an element
        /// count, unlike the byte size returned by PenLibraryGetStrokeData.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetPageData(int stroke, out IntPtr result, out uint count);

        /// <summary>
        /// Takes the same stroke int as the three getters above.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryDestroyStroke(int stroke);

        /// <summary>
        /// Works per device and has a separate counterpart for annotation strokes directly below.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryRemoveStrokes(int device);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryRemoveAnnotStrokes(int device);

        /// <summary>
        /// With no CharSet set, path is marshaled as a null-terminated ANSI copy (UTF-8 on
        /// non-Windows .NET) that lives only for the duration of the call. removal carries no
        /// MarshalAs, so it crosses as a four-byte Win32 BOOL, whereas the bool parameters marked
        /// I1 elsewhere cross as one byte.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryFirmwareUpgrade(int device, string path,
                                                               bool removal,
                                                               PenProgressCallback onprogress, IntPtr userData);

        /// <summary>
        /// In-memory variant of the path-based upgrade. The byte array is handed over as a pointer
        /// to its contents for the duration of the call, and the native side receives no array
        /// length. len is the only bound it sees and must not exceed data.Length.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryFirmwareUpgrade2(int device, byte[] data,
                                                               bool removal, int len,
                                                               PenProgressCallback onprogress, IntPtr userData);

        /// <summary>
        /// The MarshalAs(I1) makes the out flag a single byte, matching a C/C++ bool; without it
        /// the marshaler would expect four bytes.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryFirmwareValidate(int device, string path, [MarshalAs(UnmanagedType.I1)] out bool res);

        /// <summary>
        /// Buffer variant of the validation call; len again is the only size the native side sees.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryFirmwareValidate2(int device, byte[] data, int len, [MarshalAs(UnmanagedType.I1)] out bool res);

        /// <summary>
        /// The path variant returns info as a plain int, whereas the buffer variant below fills a
        /// full PenFirmwareInfo struct.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryFirmwareGetInfo(int device, string path, out int info);

        /// <summary>
        /// Because info is passed by ref, the caller's struct is sent in with its current field
        /// values and whatever native code writes is copied back. It must be initialized before the
        /// call.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryFirmwareGetInfo2(int device, byte[] data, int len, ref PenFirmwareInfo info);

        /// <summary>
        /// Enum out parameter; as with PenDataType, the enum's underlying type must match the
        /// native width.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetPenType(int device, out PenType result);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryIsPenEmulated(int device, [MarshalAs(UnmanagedType.I1)] out bool result);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetPid(int device, out int result);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetVid(int device, out int result);

        /// <summary>
        /// Returns a pointer to a native string rather than a managed string. The caller converts
        /// it, for example with Marshal.PtrToStringAnsi, and the declaration itself does not
        /// release it.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetSerial(int device, out IntPtr result);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetBatteryStatus(int device, out int result);

        /// <summary>
        /// Same raw-pointer string pattern as PenLibraryGetSerial.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetFirmwareVersion(int device, out IntPtr result);

        /// <summary>
        /// Returned as a 16-bit unsigned value, narrower than the int used by the other numeric
        /// getters here.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetObjectVersion(int device, out UInt16 result);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetErrorState(int device, out int result);

        /// <summary>
        /// name is an IntPtr, so the caller builds and owns the native string buffer and must keep
        /// it valid until the call returns.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibrarySetName(int device, IntPtr name);

        /// <summary>
        /// Counterpart of PenLibrarySetName; the name comes back as a raw native pointer for the
        /// caller to convert.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetName(int device, out IntPtr name);

        /// <summary>
        /// time is a 64-bit unsigned value whose unit and epoch are defined by the native library;
        /// PenLibraryGetTime returns it in the same form.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibrarySetTime(int device, UInt64 time);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetTime(int device, out UInt64 time);

        /// <summary>
        /// Used and total memory are both UInt32 and come from separate calls, so a ratio computed
        /// from them reflects two separate reads.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetUsedMemory(int device, out UInt32 res);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetTotalMemory(int device, out UInt32 res);

        /// <summary>
        /// Takes a manager handle; PenLibraryCreatePenManager is the only declaration here that
        /// hands one out.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryInitPenManager(int penManager);

        /// <summary>
        /// Each delegate is turned into a native function pointer for this call. The runtime does
        /// not keep the delegate alive on the native side's behalf, so the caller must hold
        /// references to all four for as long as native code may invoke them. If a delegate is
        /// collected, a later callback jumps into freed memory. param is passed through as an
        /// opaque value.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibrarySubscribeForEvents(int penManager, PenConnectedCallback penConnectCallback,
                                                                   PenDisconnectedCallback penDisconnectCallback,
                                                                   PenNotificationCallback penNotificationCallback,
                                                                   PenUpdateCallback penUpdateCallback, IntPtr param);

        /// <summary>
        /// count is a signed int here, unlike the uint counts used by the stroke and session calls.
        /// pens is a native pointer the caller must walk itself.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryEnumeratePens(int penManager, out IntPtr pens, out int count);

        /// <summary>
        /// The only declaration with an out manager handle; the manager-level calls in this block
        /// take the value it returns.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryCreatePenManager(out int penManager);

        /// <summary>
        /// app_identity is marshaled as a temporary null-terminated copy, like the other plain
        /// string parameters.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibrarySetApplicationIdentity(int penManager, string app_identity);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryDestroyPenManager(int penManager);

        /// <summary>
        /// The outcome is reported twice: the NativePAFError return value, plus a separate out int
        /// result that the caller should check as well.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryLicenseUpdate(int penManager, string file, out int result);

        /// <summary>
        /// Takes no argument, unlike EvmetixPenEmulatorStatusToString, and returns a raw pointer to
        /// a native string for the caller to convert.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern IntPtr PenLibraryErrorToString();

        /// <summary>
        /// Also returns a raw native string pointer; a managed string is obtained only after
        /// explicit conversion.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern IntPtr PenLibraryGetLastErrorDetails();

        /// <summary>
        /// Returns nothing, so neither this nor PenLibraryFreeString can report failure to the
        /// caller.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern void PenLibraryFreeArray(IntPtr array);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern void PenLibraryFreeString(IntPtr str);

        /// <summary>
        /// Enum out parameter; its underlying type must match the native width.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetConnectionType(int device, out ConnectionType penConnectionType);

        /// <summary>
        /// Uses ref rather than out, so the current value of res is passed in as well; the caller
        /// must initialize it, and native code may leave it unchanged.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryIsPenCharging(int device, ref int res);

        /// <summary>
        /// objName selects the object by name; result and size describe a native buffer that the
        /// caller copies out, optionally with progress reporting.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetData(int device, string objName, out IntPtr result, out uint size, PenProgressCallback progress, IntPtr userData);

        /// <summary>
        /// data is a raw pointer, so the caller must supply size bytes of unmanaged or pinned
        /// memory and keep it valid until the call returns. The marshaler does not copy or pin
        /// anything for an IntPtr.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibrarySetData(int device, string objName, IntPtr data, uint size, PenProgressCallback progress, IntPtr userData);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryRemoveData(int device, string objName);

        /// <summary>
        /// list and count describe a native array of property identifiers that the caller must read
        /// element by element.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetSupportedPropertyIDs(int device, out IntPtr list, out uint count);

        /// <summary>
        /// res is a caller-supplied buffer and nothing tells the native side its length, so the
        /// caller must allocate enough room for the requested property's value.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetProperty(int device, PenPropertyNative id, IntPtr res);

        /// <summary>
        /// PropertyUnion travels by value, with a separate PenPropertyType argument alongside it.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibrarySetProperty(int device, PenPropertyNative id, PropertyUnion property, PenPropertyType type);

        /// <summary>
        /// Unlike the IntPtr string getters, out string makes the marshaler build the managed
        /// string itself and release the returned native buffer with CoTaskMemFree.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPatlicGetPatlic(int device, out string patlic);

        /// <summary>
        /// The pen identifier, expiration and duration getters below all return UInt64 values
        /// through separate calls.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPatlicGetPenid(int device, out UInt64 penid);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPatlicGetExpiration(int device, out UInt64 expire);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPatlicGetDuration(int device, out UInt64 duration);

        /// <summary>
        /// Same out string marshaling as PenLibraryPatlicGetPatlic.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPatlicGetSignature(int device, out string signature);

        /// <summary>
        /// Takes only the device, so no confirmation or option can be passed through this
        /// declaration.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPerformFactoryReset(int device);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryEnableShipmentMode(int device);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibrarySetScreenCalibrationData(int device, out IntPtr data);

        /// <summary>
        /// The host address is a signed Int64 here, while the Bluetooth calls below take ulong.
        /// Both are 64 bits wide, so the bit pattern crosses unchanged either way.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryGetHIDMode(int device, Int64 hostBTAddress, out PenHidMode mode);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibrarySetHIDMode(int device, Int64 hostBTAddress, PenHidMode mode);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryBluetoothIsSupported(int device, [MarshalAs(UnmanagedType.I1)] out bool supported);

        /// <summary>
        /// Returns the address as a number; the next call returns the same information as a native
        /// string pointer instead.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryBluetoothGetAddress(int device, out ulong address);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryBluetoothGetAddressString(int device, out IntPtr address);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryBluetoothGetRadioState(int device, [MarshalAs(UnmanagedType.I1)] out bool enabled);

        /// <summary>
        /// Setter counterpart of PenLibraryBluetoothGetRadioState; the I1 marshaling sends a single
        /// byte.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryBluetoothSwitchRadioState(int device, [MarshalAs(UnmanagedType.I1)] bool enabled);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryBluetoothGetDiscoverableModeState(int device, [MarshalAs(UnmanagedType.I1)] out bool enabled);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryBluetoothEnableDiscoverableMode(int device);

        /// <summary>
        /// btAddress identifies which connection to drop.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryBluetoothDisconnect(int device, ulong btAddress);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryBluetoothPairingIsSupported(int device, [MarshalAs(UnmanagedType.I1)] out bool supported);

        /// <summary>
        /// Takes a host address and a second ulong alongside the device.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryBluetoothPairingEnableDiscoverableMode(int device, ulong bthostAddress, ulong paternId);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryBluetoothPairingRemove(int device, ulong btHostAddress);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenProtectionIsSupported(int device, [MarshalAs(UnmanagedType.I1)] out bool res);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenProtectionIsEnabled(int device, [MarshalAs(UnmanagedType.I1)] out bool res);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenProtectionIsLocked(int device, [MarshalAs(UnmanagedType.I1)] out bool res);

        /// <summary>
        /// Passwords and hints are IntPtr, so the caller allocates each native string, keeps it
        /// valid for the call, and can wipe and free the buffer as soon as the call returns.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenProtectionUnlock(int device, IntPtr password);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenProtectionSetPassword(int device, IntPtr password, IntPtr hint);

        /// <summary>
        /// Takes three caller-owned native strings; each must stay valid until the call returns.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenProtectionChangePassword(int device, IntPtr password, IntPtr newPassword, IntPtr hint);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenProtectionClearPassword(int device, IntPtr password);

        /// <summary>
        /// The hint comes back as a raw native pointer for the caller to convert.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenProtectionGetPasswordHint(int device, out IntPtr hint);

        /// <summary>
        /// The caller's PenEncryptionInfo is passed by ref, so it must be initialized before the
        /// call and receives whatever native code writes.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenEncryptionGetKeyInfo(int device, ref PenEncryptionInfo encryptionInfo);

        /// <summary>
        /// Each buffer travels with its own length because the native side gets only a pointer to
        /// the array contents.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenEncryptionInstallCA(int device, byte[] oldCA, int oldCALen, byte[] newCA, int newCALen);

        /// <summary>
        /// Three byte buffers, each followed by its length, plus a marshaled name string and a
        /// ulong serial.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenEncryptionInstallKey(int device, string name, ulong serial, byte[] exp, int expLen, byte[] mod, int modLen, byte[] sgn, int sgnLen);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenEncryptionRemoveKey(int device);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenEncryptionIsCAInstalled(int device, [MarshalAs(UnmanagedType.I1)] out bool installed);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenEncryptionIsKeyInstalled(int device, [MarshalAs(UnmanagedType.I1)] out bool installed);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenEnablePGMode(int device);

        /// <summary>
        /// Sets a PenNotificationType filter; posting itself is switched on and off separately by
        /// the call below.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenNotificationsPostingSetFilter(int device, PenNotificationType type);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenNotificationsPostingSetEnabled(int device, [MarshalAs(UnmanagedType.I1)] bool enabled);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenStreamingSetEnabled(int device, [MarshalAs(UnmanagedType.I1)] bool enabled);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenStreamingIsEnabled(int device, [MarshalAs(UnmanagedType.I1)] out bool res);

        /// <summary>
        /// The struct is passed by value, so native code gets a copy and any change it makes is not
        /// seen by the caller. The next declaration is the same call for PenStreamWithFeatureInfo2.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenStreamWithFeatureSetSettings(int device, PenStreamWithFeatureInfo streamWithFeatureInfo);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenStreamWithFeatureSetSettings2(int device, PenStreamWithFeatureInfo2 streamWithFeatureInfo);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenAudioIsSupported(int device, [MarshalAs(UnmanagedType.I1)] out bool supported);

        /// <summary>
        /// filename is a caller-owned native string pointer, as with the playback call below.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenAudioRecordingStart(int device, IntPtr filename);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenAudioRecordingStop(int device);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenAudioRecordingIsStarted(int device, [MarshalAs(UnmanagedType.I1)] out bool recording);

        /// <summary>
        /// offset is an unsigned position into the playback whose unit the native side defines.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenAudioPlaybackStart(int device, IntPtr filename, uint offset);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenAudioPlaybackStop(int device);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenAudioPlaybackIsStarted(int device, [MarshalAs(UnmanagedType.I1)] out bool playing);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenStrokesSyncIsSupported(int device, [MarshalAs(UnmanagedType.I1)] out bool supported);

        /// <summary>
        /// Returns the start and end of a range as signed 64-bit values;
        /// PenLibraryPenStrokesSyncReadData takes a range in the same form.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenStrokesSyncGetRange(int device, out long range_start, out long range_end);

        /// <summary>
        /// Returns a native buffer and byte size for the requested range, with optional progress
        /// reporting.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenStrokesSyncReadData(int device, long range_start, long range_end,
                                                               out IntPtr result, out uint size,
                                                               PenProgressCallback progressCallback,
                                                               IntPtr progressUserData);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenSessionsIsSupported(int device, [MarshalAs(UnmanagedType.I1)] out bool supported);

        /// <summary>
        /// names and count describe a native array. This array has its own release function,
        /// PenLibraryFreeSessionNames, separate from PenLibraryFreeArray.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenSessionsGetNames(int device, out IntPtr names, out uint count);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern void PenLibraryFreeSessionNames(IntPtr names);

        /// <summary>
        /// The session name is a caller-supplied IntPtr, and the session's bytes come back as a
        /// native buffer with its size.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenSessionsGetBytes(int device, IntPtr name,
                                                               out IntPtr result, out uint size,
                                                               PenProgressCallback progressCallback,
                                                               IntPtr progressUserData);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenSessionsRemove(int device, IntPtr name);

        /// <summary>
        /// Same out string marshaling as the Patlic getters: the marshaler builds the managed
        /// string and frees the native one.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryFingerGet(int device, out string fingerlist);

        /// <summary>
        /// Put and Del both take a UInt64 userID; Cancel below takes only the device.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryFingerPut(int device, UInt64 userID);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryFingerDel(int device, UInt64 userID);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryFingerCancel(int device);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryMuteSetEnabled(int device, [MarshalAs(UnmanagedType.I1)] bool enabled);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryMuteGetEnabled(int device, [MarshalAs(UnmanagedType.I1)] out bool enabled);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenDownConSetEnabled(int device, [MarshalAs(UnmanagedType.I1)] bool enabled);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryPenDownConGetEnabled(int device, [MarshalAs(UnmanagedType.I1)] out bool enabled);

        /// <summary>
        /// startTime is UInt64, and items comes back through out string marshaling.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryArchiveEventGetItems(int device, UInt64 startTime, out string items);

        /// <summary>
        /// Outcome is reported both by the return value and by the out int res.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern NativePAFError PenLibraryArchiveEventPutItem(int device, string docID, uint copy, out int res);

        /// <summary>
        /// First call of the emulator group. It returns EvmetixPenEmulatorStatus rather than
        /// NativePAFError, and hands out a UInt32 emulator handle that the other emulator-level
        /// calls take.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorCreate(string ident, out UInt32 penEmulator);

        /// <summary>
        /// Delegate lifetime works as in PenLibrarySubscribeForEvents: both delegates must stay
        /// referenced from managed code for as long as the emulator may invoke them.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorSetEventHandlers(uint penEmulator, PenEmulatorPenCreatedCallback penCreatedCallback,
                                                                    PenEmulatorPenForgottenCallback penForgottenCallback, IntPtr param);

        /// <summary>
        /// pid and vid are UInt16 here, whereas PenLibraryGetPid and PenLibraryGetVid return int.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorCreatePen(uint penEmulator, string serial, UInt16 pid, UInt16 vid, out UInt32 pen);

        /// <summary>
        /// The array comes back as a native pointer and count, with EvmetixPenEmulatorPensFree as
        /// its dedicated release call.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorGetPens(uint penEmulator, out IntPtr pens, out UInt32 count);

        /// <summary>
        /// The serial comes back as a native string pointer for the caller to convert.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorPenGetSerial(uint pen, out IntPtr serial);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorPenGetPID(uint pen, out UInt16 pid);

        /// <summary>
        /// status and count describe a native array; EvmetixPenEmulatorPenConnectionsFree is
        /// declared for releasing it.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorPenGetConnections(uint pen, out IntPtr status, out UInt32 count);

        /// <summary>
        /// Attach and Detach take the same connection type value, so one pen can be attached and
        /// detached separately for each connection type.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorPenAttach(uint pen, PenEmulatorPenConnectionType connection);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorPenDetach(uint pen, PenEmulatorPenConnectionType connection);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorPenForget(uint pen);

        /// <summary>
        /// The JSON comes back as a native string pointer; EvmetixPenEmulatorFree takes a plain
        /// IntPtr of this kind.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorPenGetJsonObject(uint pen, string objectId, out IntPtr json);

        /// <summary>
        /// objectId and json are both marshaled as temporary null-terminated copies.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorPenPutJsonObject(uint pen, string objectId, string json);

        /// <summary>
        /// len is passed separately from bytes because native code receives only a pointer to the
        /// array contents.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorPenPutBinaryObject(uint pen, string objectId, byte[] bytes, UInt32 len);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorPenDeleteObject(uint pen, string objectId);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorPenPutObjectWithPath(uint pen, string objectId, string path);

        /// <summary>
        /// The message goes in as a byte array with an explicit length, the same pattern as
        /// PenLibraryFirmwareUpgrade2.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern EvmetixPenEmulatorStatus EvmetixPenEmulatorPenSendNotification(uint pen, Byte[] message, UInt32 length);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern void EvmetixPenEmulatorRelease(uint penEmulator);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern void EvmetixPenEmulatorPenRelease(uint pen);

        /// <summary>
        /// Pairs by name with EvmetixPenEmulatorPenRelease; the UInt32 it returns has a meaning
        /// defined by the native side.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern UInt32 EvmetixPenEmulatorPenRetain(uint pen);

        /// <summary>
        /// Takes the pointer by ref, so native code receives the address of the caller's variable
        /// and can overwrite it as part of freeing.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern void EvmetixPenEmulatorPensFree(ref IntPtr pens);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern void EvmetixPenEmulatorPenConnectionsFree(ref IntPtr connections);

        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern void EvmetixPenEmulatorFree(IntPtr ptr);

        /// <summary>
        /// Query for a string description of a PenEmulatorError
        /// </summary>
        /// <param name="res">EvmetixPenEmulatorStatus to query for</param>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern IntPtr EvmetixPenEmulatorStatusToString(EvmetixPenEmulatorStatus res);

        /// <summary>
        /// Query for details about the last PenEmulatorError on this thread
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        internal static extern IntPtr EvmetixPenEmulatorGetLastErrorDetails();

        #endregion

        #region Nested Types

        /// <summary>
        /// percent is a signed 32-bit value; param is an opaque pointer. As with every delegate
        /// here, the instance passed to native code must be kept referenced while it may be called.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void PenProgressCallback(Int32 percent, IntPtr param);

        /// <summary>
        /// The notification payload arrives only as a pointer and length, so managed code must copy
        /// the bytes, for example with Marshal.Copy, to get a managed array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void PenNotificationCallback(int device,
                                                       PenNotificationType type,
                                                       IntPtr data,
                                                       UInt32 len,
                                                       IntPtr param);

        /// <summary>
        /// Connect, disconnect and update callbacks share one shape: a device int plus the opaque
        /// param.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void PenConnectedCallback(int device, IntPtr param);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void PenDisconnectedCallback(int device, IntPtr param);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void PenUpdateCallback(int device, IntPtr param);

        /// <summary>
        /// The serial arrives as a native string pointer that the handler converts itself; the
        /// forgotten callback below has the same shape.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void PenEmulatorPenCreatedCallback(IntPtr serial, IntPtr param);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void PenEmulatorPenForgottenCallback(IntPtr serial, IntPtr param);

        #endregion
    }
}
