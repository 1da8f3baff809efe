/* Stand-in for the Windows registry calls of advapi32 that the service's registry watch makes:
 * a key opens as a handle, and a change notification is armed; this machine has no Windows
 * registry, so no change ever signals the caller's event. */
#include <stdint.h>
#include <stdlib.h>
#include "common.h"

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6

typedef struct { int armed; } REG_KEY;

int RegOpenKeyExW(void *hKey, const uint16_t *subKey, uint32_t options, uint32_t samDesired, void **phkResult)
{
    (void)hKey; (void)subKey; (void)options; (void)samDesired;
    if (!phkResult) return ERROR_INVALID_HANDLE;
    *phkResult = calloc(1, sizeof(REG_KEY));
    return ERROR_SUCCESS;
}

int RegNotifyChangeKeyValue(void *hKey, int bWatchSubtree, uint32_t dwNotifyFilter, void *hEvent, int fAsynchronous)
{
    (void)bWatchSubtree; (void)dwNotifyFilter; (void)hEvent; (void)fAsynchronous;
    if (!hKey) return ERROR_INVALID_HANDLE;
    ((REG_KEY *)hKey)->armed = 1;
    return ERROR_SUCCESS;
}

int RegCloseKey(void *hKey)
{
    if (!hKey) return ERROR_INVALID_HANDLE;
    free(hKey);
    return ERROR_SUCCESS;
}
