/*
 * Stand-in for the native APC pen SDK (ApcApi) behind Evmetix.nApcApi, which the pen
 * service's APC pen driver starts. The SDK reaches USB pens and pens in firmware upgrade mode;
 * no such pen is attached here, so it starts and stops, reports its version and never calls the
 * attach callbacks. It holds only the entry points of that start and stop.
 */
#include <stdlib.h>
#include <string.h>

enum { PENSDK_OK = 0 };

int apcInitialize(void *attach, void *detach, void *param) { return PENSDK_OK; }
int apcEnumeratePens(void) { return PENSDK_OK; }
int apcExit(void) { return PENSDK_OK; }
int apcDfuInitialize(void *attach, void *detach, void *param) { return PENSDK_OK; }
int apcDfuExit(void) { return PENSDK_OK; }

int apcGetApiVersion(char **version)
{
    *version = strdup("stand-in");
    return PENSDK_OK;
}

int apcFreeString(char **text)
{
    free(*text);
    *text = NULL;
    return PENSDK_OK;
}
