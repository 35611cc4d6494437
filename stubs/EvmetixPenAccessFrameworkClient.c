/*
 * Stand-in for the native pen access client library (EvmetixPenAccessFrameworkClient.dll) that
 * 009's InternalCAPI declares and that 003's PenManager and LicenseManager call. The real library
 * reaches the pens of this machine; it is not here and no pen is attached, so this one keeps pen
 * managers, reports no connected pen, raises no pen event and refuses every licence update.
 * It holds only the entry points that the client's start path and the licence update call.
 */
#include <stdlib.h>

enum { API_OK = 0, API_WRONG_ARGUMENT = 1, API_FAIL = 2 };

static int managers;
static const char *last_error = "No error.";

int PenLibraryCreatePenManager(int *penManager)
{
    *penManager = ++managers;
    return API_OK;
}

int PenLibraryInitPenManager(int penManager)
{
    return penManager > 0 && penManager <= managers ? API_OK : API_WRONG_ARGUMENT;
}

int PenLibrarySubscribeForEvents(int penManager, void *connected, void *disconnected,
                                 void *notification, void *update, void *param)
{
    return PenLibraryInitPenManager(penManager);
}

int PenLibraryEnumeratePens(int penManager, int **pens, int *count)
{
    *pens = malloc(sizeof(int));
    *count = 0;
    return PenLibraryInitPenManager(penManager);
}

void PenLibraryFreeArray(void *array)
{
    free(array);
}

int PenLibraryDestroyPenManager(int penManager)
{
    return PenLibraryInitPenManager(penManager);
}

int PenLibraryLicenseUpdate(int penManager, const char *file, int *result)
{
    last_error = "The licence was refused.";
    *result = API_FAIL;
    return API_FAIL;
}

const char *PenLibraryErrorToString(void)
{
    return last_error;
}

const char *PenLibraryGetLastErrorDetails(void)
{
    return "";
}
