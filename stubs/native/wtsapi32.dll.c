/* Stand-in for the Windows terminal services calls of wtsapi32 that the service makes to find the signed-in user's
 * temp folder: this machine has no Windows sessions, so the session list comes back empty, and no session has a
 * user token. */
#include <stdint.h>
#include <stdlib.h>

typedef struct { uint32_t SessionID; char *pWinStationName; int32_t State; } WTS_SESSION_INFO;

int WTSEnumerateSessions(void *hServer, uint32_t reserved, uint32_t version, WTS_SESSION_INFO **ppSessionInfo, uint32_t *pCount)
{
    (void)hServer;
    if (reserved != 0 || version != 1 || !ppSessionInfo || !pCount) return 0;
    *ppSessionInfo = calloc(1, sizeof(WTS_SESSION_INFO)); /* the list, with no session in it */
    *pCount = 0;
    return *ppSessionInfo != NULL;
}

int WTSQueryUserToken(uint32_t sessionId, void **phToken)
{
    (void)sessionId;
    if (phToken) *phToken = NULL;
    return 0;
}

void WTSFreeMemory(void *pMemory)
{
    free(pMemory);
}
