/*
 * Stand-in for the native PGC adapter library behind 008's Evmetix.nPGCAdapter, which writes
 * pen strokes in the PGC 1.1 format for 002's Pgc11Writer. That format and its library are not
 * here, so no PGC can be created: CreatePGC fails with PGCADAPTER_API_FAIL and GetApiVersion names
 * the stand-in. It holds only the entry points that are reached without a PGC handle.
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
