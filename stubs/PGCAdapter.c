/*
 * Stand-in for the native PGC adapter library behind Evmetix.nPGCAdapter, which writes
 * pen strokes in the PGC 1.1 format for Evmetix.Live.Ink's Pgc11Writer. That format and its library are not
 * here, so no PGC can be created: CreatePGC fails with PGCADAPTER_API_FAIL and GetApiVersion names
 * the stand-in. Every other entry point that Evmetix.nPGCAdapter declares refuses in the same way, and the
 * free functions have nothing to free, so a refused PGC stays a clean error.
 */
#include <stdlib.h>
#include <string.h>

enum { PGCADAPTER_API_FAIL = 1 };

int CreatePGC(const char *penSerial, int swVersion, long long creationTime, const char *penBrand,
              void **pgcHandle)
{
    *pgcHandle = NULL;
    return PGCADAPTER_API_FAIL;
}

void GetApiVersion(char **version)
{
    *version = strdup("stand-in");
}

void FreeByteBuffer(void **buffer)
{
    free(*buffer);
    *buffer = NULL;
}

int CreateStroke(void **newStroke)
{
    *newStroke = NULL;
    return PGCADAPTER_API_FAIL;
}

int CreatePageStfStrokes(void **strokeHandle, const char *pageAddress, const char *stfData, int size)
{
    *strokeHandle = NULL;
    return PGCADAPTER_API_FAIL;
}

int SetStringProperty(void *pgcHandle, int propertyId, const char *value) { return PGCADAPTER_API_FAIL; }
int SetLong64Property(void *pgcHandle, int propertyId, long long value) { return PGCADAPTER_API_FAIL; }
int AddStroke(void *pgcHandle, void *stroke) { return PGCADAPTER_API_FAIL; }
int AddPageStrokes(void *pgcHandle, void *pageStrokes) { return PGCADAPTER_API_FAIL; }
int SetTriggerPidget(void *pgcHandle, const char *pidgetAddress, short id) { return PGCADAPTER_API_FAIL; }
int GetPGC(void *pgcHandle, void **buffer, int *size) { return PGCADAPTER_API_FAIL; }

int PushApplicationCoord(void *stroke, long long time, const char *pageAddress, int x, int y,
                         unsigned char force)
{
    return PGCADAPTER_API_FAIL;
}

void FreePGCHandle(void **pgcHandle) { *pgcHandle = NULL; }
void FreeStrokeHandle(void **strokeHandle) { *strokeHandle = NULL; }
void FreePageStfStrokes(void **strokeHandle) { *strokeHandle = NULL; }
