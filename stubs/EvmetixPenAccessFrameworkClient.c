/*
 * Stand-in for the native pen access client library (EvmetixPenAccessFrameworkClient.dll) that
 * Evmetix.Live.PenAccess.Common's InternalCAPI declares and that Evmetix.Live.PenAccess.Client's PenManager, pen classes and LicenseManager call. The
 * real library reaches the pens of this machine; it is not here and neither is a pen, so this one
 * also stands in for the device: one attached USB pen (a professional pen, no real device) held in
 * memory for the life of the process. It reads firmware packages in the format of Evmetix.Live.Common's
 * FirmwareUtil ("EVFW", int32 vendor id, int32 product id, the version as a length-prefixed
 * string, then the pen binary) from the bytes it is given, and reports the pen reconnecting after
 * an upgrade. Every licence update is refused. It holds only the entry points these jobs reach.
 */
#include <stdlib.h>
#include <string.h>

enum { API_OK = 0, API_WRONG_ARGUMENT = 1, API_FAIL = 2, API_ACCESS_DENIED = 7 };
enum { PEN_TYPE_PROFESSIONAL = 26, CONNECTION_USB = 0, PEN_HANDLE = 1, MAX_MANAGERS = 64 };

typedef void (*PenEventCallback)(int device, void *param);
typedef void (*PenProgressCallback)(int percent, void *param);

typedef struct
{
    unsigned int vid;
    unsigned int pid;
    unsigned char compatible;
    char version[31];
} PenFirmwareInfo;

static struct
{
    int subscribed;
    PenEventCallback connected, disconnected;
    void *param;
} managers[MAX_MANAGERS + 1];
static int managerCount;

static struct
{
    const char *serial;
    int vid, pid, battery;
    unsigned int usedMemory, totalMemory;
    char name[64], firmwareVersion[31], password[64], hint[64];
    unsigned long long time;
    int shipmentMode;
} pen = { "PRO0000001", 0, 0x710, 80, 4096, 1048576, "Stand-in pen", "1.7.3.1", "", "", 0, 0 };

static const char *last_error = "No error.";

static int fail(int code, const char *error)
{
    last_error = error;
    return code;
}

static int checkPen(int device)
{
    return device == PEN_HANDLE ? API_OK : fail(API_WRONG_ARGUMENT, "No pen has this handle.");
}

int PenLibraryCreatePenManager(int *penManager)
{
    if (managerCount == MAX_MANAGERS)
        return fail(API_FAIL, "Too many pen managers.");
    *penManager = ++managerCount;
    return API_OK;
}

int PenLibraryInitPenManager(int penManager)
{
    return penManager > 0 && penManager <= managerCount ? API_OK : fail(API_WRONG_ARGUMENT, "No such pen manager.");
}

int PenLibrarySubscribeForEvents(int penManager, PenEventCallback connected, PenEventCallback disconnected,
                                 void *notification, void *update, void *param)
{
    if (PenLibraryInitPenManager(penManager) != API_OK)
        return API_WRONG_ARGUMENT;
    managers[penManager].subscribed = 1;
    managers[penManager].connected = connected;
    managers[penManager].disconnected = disconnected;
    managers[penManager].param = param;
    connected(PEN_HANDLE, param);
    return API_OK;
}

int PenLibraryEnumeratePens(int penManager, int **pens, int *count)
{
    *pens = malloc(sizeof(int));
    **pens = PEN_HANDLE;
    *count = 1;
    return PenLibraryInitPenManager(penManager);
}

void PenLibraryFreeArray(void *array)
{
    free(array);
}

void PenLibraryFreeString(char *text)
{
    free(text);
}

int PenLibraryDestroyPenManager(int penManager)
{
    if (PenLibraryInitPenManager(penManager) != API_OK)
        return API_WRONG_ARGUMENT;
    managers[penManager].subscribed = 0;
    return API_OK;
}

int PenLibraryLicenseUpdate(int penManager, const char *file, int *result)
{
    *result = API_FAIL;
    return fail(API_FAIL, "The licence was refused.");
}

const char *PenLibraryErrorToString(void)
{
    return last_error;
}

const char *PenLibraryGetLastErrorDetails(void)
{
    return "";
}

int PenLibraryGetPenType(int device, int *type) { *type = PEN_TYPE_PROFESSIONAL; return checkPen(device); }
int PenLibraryGetConnectionType(int device, int *type) { *type = CONNECTION_USB; return checkPen(device); }
int PenLibraryIsPenEmulated(int device, unsigned char *result) { *result = 0; return checkPen(device); }
int PenLibraryGetErrorState(int device, int *state) { *state = 0; return checkPen(device); }
int PenLibraryGetSerial(int device, char **serial) { *serial = strdup(pen.serial); return checkPen(device); }
int PenLibraryGetVid(int device, int *vid) { *vid = pen.vid; return checkPen(device); }
int PenLibraryGetPid(int device, int *pid) { *pid = pen.pid; return checkPen(device); }
int PenLibraryGetBatteryStatus(int device, int *battery) { *battery = pen.battery; return checkPen(device); }
int PenLibraryGetFirmwareVersion(int device, char **version) { *version = strdup(pen.firmwareVersion); return checkPen(device); }
int PenLibraryGetName(int device, char **name) { *name = strdup(pen.name); return checkPen(device); }
int PenLibraryGetTime(int device, unsigned long long *time) { *time = pen.time; return checkPen(device); }
int PenLibrarySetTime(int device, unsigned long long time) { pen.time = time; return checkPen(device); }
int PenLibraryGetUsedMemory(int device, unsigned int *used) { *used = pen.usedMemory; return checkPen(device); }
int PenLibraryGetTotalMemory(int device, unsigned int *total) { *total = pen.totalMemory; return checkPen(device); }
int PenLibraryEnableShipmentMode(int device) { pen.shipmentMode = 1; return checkPen(device); }
int PenLibraryRemoveStrokes(int device) { pen.usedMemory = 0; return checkPen(device); }
int PenLibraryPenProtectionIsEnabled(int device, unsigned char *set) { *set = pen.password[0] != 0; return checkPen(device); }
int PenLibraryPenProtectionIsLocked(int device, unsigned char *locked) { *locked = 0; return checkPen(device); }
int PenLibraryPenProtectionGetPasswordHint(int device, char **hint) { *hint = strdup(pen.hint); return checkPen(device); }

int PenLibrarySetName(int device, const char *name)
{
    strncpy(pen.name, name, sizeof pen.name - 1);
    return checkPen(device);
}

int PenLibraryPerformFactoryReset(int device)
{
    strcpy(pen.name, "Stand-in pen");
    pen.password[0] = pen.hint[0] = 0;
    pen.usedMemory = 0;
    pen.shipmentMode = 0;
    return checkPen(device);
}

static int checkPassword(const char *password)
{
    return strcmp(password, pen.password) == 0 ? API_OK : fail(API_ACCESS_DENIED, "The password is wrong.");
}

int PenLibraryPenProtectionUnlock(int device, const char *password)
{
    return checkPen(device) != API_OK ? API_WRONG_ARGUMENT : checkPassword(password);
}

int PenLibraryPenProtectionChangePassword(int device, const char *password, const char *newPassword, const char *hint)
{
    int result = checkPen(device);
    if (result == API_OK)
        result = checkPassword(password);
    if (result != API_OK)
        return result;
    strncpy(pen.password, newPassword, sizeof pen.password - 1);
    strncpy(pen.hint, hint, sizeof pen.hint - 1);
    return API_OK;
}

int PenLibraryPenProtectionSetPassword(int device, const char *password, const char *hint)
{
    if (pen.password[0] != 0)
        return fail(API_ACCESS_DENIED, "A password is already set.");
    return PenLibraryPenProtectionChangePassword(device, "", password, hint);
}

int PenLibraryPenProtectionClearPassword(int device, const char *password)
{
    return PenLibraryPenProtectionChangePassword(device, password, "", "");
}

/* Reads the package header; returns 1 when it is a package for this pen. */
static int readPackage(const unsigned char *data, int len, PenFirmwareInfo *info)
{
    int at = 12, length = 0, shift = 0;
    memset(info, 0, sizeof *info);
    if (len < 13 || memcmp(data, "EVFW", 4) != 0)
        return 0;
    memcpy(&info->vid, data + 4, 4);
    memcpy(&info->pid, data + 8, 4);
    while (at < len && (data[at] & 0x80) && shift < 28)
    {
        length |= (data[at++] & 0x7f) << shift;
        shift += 7;
    }
    if (at >= len)
        return 0;
    length |= data[at++] << shift;
    if (length > len - at)
        return 0;
    memcpy(info->version, data + at, length < 30 ? length : 30);
    info->compatible = info->vid == (unsigned int)pen.vid && info->pid == (unsigned int)pen.pid;
    return info->compatible;
}

int PenLibraryFirmwareValidate2(int device, const unsigned char *data, int len, unsigned char *res)
{
    PenFirmwareInfo info;
    *res = (unsigned char)readPackage(data, len, &info);
    return checkPen(device);
}

int PenLibraryFirmwareGetInfo2(int device, const unsigned char *data, int len, PenFirmwareInfo *info)
{
    readPackage(data, len, info);
    return checkPen(device);
}

int PenLibraryFirmwareUpgrade2(int device, const unsigned char *data, int removal, int len,
                               PenProgressCallback onProgress, void *userData)
{
    PenFirmwareInfo info;
    if (checkPen(device) != API_OK)
        return API_WRONG_ARGUMENT;
    if (!readPackage(data, len, &info))
        return fail(API_FAIL, "The firmware package is not for this pen.");
    for (int percent = 0; percent <= 100; percent += 10)
        onProgress(percent, userData);
    strcpy(pen.firmwareVersion, info.version);
    /* The pen reboots into the new firmware: it goes away and comes back. */
    for (int i = 1; i <= managerCount; i++)
        if (managers[i].subscribed)
            managers[i].disconnected(PEN_HANDLE, managers[i].param);
    for (int i = 1; i <= managerCount; i++)
        if (managers[i].subscribed)
            managers[i].connected(PEN_HANDLE, managers[i].param);
    return API_OK;
}
