/* Stand-in for the remote control library: it holds the service and its one client connection as
 * the callers open and close them; no remote peer ever reaches it, so nothing pairs and no message
 * arrives. */
#include <stdint.h>
#include <string.h>

static int g_service, g_connected;

int QERCInitialize(const char *logPath) { (void)logPath; return 1; }
void QERCUninitialize(void) { g_service = g_connected = 0; }
const char *QERCGetVersion(void) { return "1,0,0,0"; }
int QERCCreateService(const char *connectionInfo, const void *callbacks, void *context) { (void)connectionInfo; (void)context; g_service = callbacks != NULL; return g_service; }
void QERCDestroyService(void) { g_service = 0; }
int QERCConnect(const char *connectionInfo, const void *callbacks, void *context) { (void)connectionInfo; (void)callbacks; (void)context; return 0; }
void QERCDisconnect(int bUnpair) { (void)bUnpair; g_connected = 0; }
int QERCGetConnectionStatus(void) { return g_connected; }
/* Sent to no one: there is no paired peer. */
int QERCSendData(int msgType, const char *data) { (void)msgType; (void)data; return g_service && g_connected; }
int QERCResponsePairInfo(const char *data) { (void)data; return g_service; }
