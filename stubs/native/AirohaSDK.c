/* Stand-in for the earbud SDK that reaches the headset's equalizer through its dongle: a handle opens
 * for a hid line of the device list (devlist.h) by its path; the equalizers written to the device are
 * kept by category and read back. The TWS state and the device type are what the line lists (tws=,
 * devicetype=); unlisted, they are answered with a failure. Results reach the result callback. */
#include "devlist.h"

typedef struct { double Frequency, Gain, Q; uint8_t BandType; } EQ_PARAMETER;
typedef struct { int32_t BandCount, SampleRate, Index; double Calibration, LeftGain, RightGain; EQ_PARAMETER Parameters[10]; } EQ_PAYLOAD;
typedef struct { int32_t CategoryId, Status; EQ_PAYLOAD Payload; } EQ_SETTINGS;
typedef struct { int32_t HandleID, MsgID, StatusCode, Extra1, Extra2; uint8_t Extra3[256]; } EQ_RESULT;
typedef struct {
    int16_t Vid, Pid;
    int32_t ConnDevType, TargetDevType;
    void (*LogCallback)(int logLevel, const uint16_t *log, int handleID);
    void (*ResultCallback)(EQ_RESULT result);
    const char *SerialNum, *HIDDevicePath;
    uint32_t IsCheckReconnect;
} INIT_PARAM;

enum { STATUS_SUCCESS = 0, STATUS_FAIL = 4 };
enum { MSG_TWS_STATUS = 1009, MSG_PEQ_INFO = 3001, MSG_SAVE_EQ_STATUS = 3005, MSG_REALTIME_UPDATE_EQ = 3004, MSG_DEVICE_TYPE = 9002 };

typedef struct { char path[512]; EQ_SETTINGS eq[32]; int count, running; } DEVICE;
typedef struct { DEVICE *device; void (*result)(EQ_RESULT); int open; } HANDLE;

static DEVICE *g_devices[DL_MAX];
static int g_deviceCount;
static HANDLE g_handles[256];
static pthread_mutex_t g_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

typedef struct { void (*fn)(EQ_RESULT); EQ_RESULT r; } POSTED;
static void deliver(void *arg) { POSTED *p = arg; p->fn(p->r); free(p); }

static void result(short handle, int msgID, int status, int extra1, int extra2)
{
    POSTED *p = calloc(1, sizeof *p);
    p->fn = g_handles[handle].result;
    p->r.HandleID = handle;
    p->r.MsgID = msgID;
    p->r.StatusCode = status;
    p->r.Extra1 = extra1;
    p->r.Extra2 = extra2;
    if (p->fn) dl_post(deliver, p); else free(p);
}

static HANDLE *get(short handle) { return handle >= 0 && handle < 256 && g_handles[handle].open ? &g_handles[handle] : NULL; }

/* The listed line of the device, or NULL if it is not present. */
static int listed(const char *path, const char *key, long *value)
{
    int found = 0;
    char v[64];
    pthread_mutex_lock(&g_dlLock);
    for (int i = 0; i < g_dlCount && !found; i++)
        if (g_dl[i].present && !strcmp(g_dl[i].kind, "hid") && !strcmp(g_dl[i].path, path)) {
            found = 1;
            if (key) { found = dl_attr(&g_dl[i], key, v, sizeof v) != NULL; if (found) *value = strtol(v, NULL, 0); }
        }
    pthread_mutex_unlock(&g_dlLock);
    return found;
}

int InitializeAirohaSDKEx(const INIT_PARAM *param)
{
    if (!param || !param->HIDDevicePath) return -1;
    dl_listen(NULL);
    dl_reload();
    if (!listed(param->HIDDevicePath, NULL, NULL)) return -1;
    pthread_mutex_lock(&g_lock);
    DEVICE *d = NULL;
    for (int i = 0; i < g_deviceCount && !d; i++)
        if (!strcmp(g_devices[i]->path, param->HIDDevicePath)) d = g_devices[i];
    if (!d && g_deviceCount < DL_MAX) {
        d = calloc(1, sizeof *d);
        snprintf(d->path, sizeof d->path, "%s", param->HIDDevicePath);
        g_devices[g_deviceCount++] = d;
    }
    int handle = -1;
    for (int i = 0; i < 256 && handle < 0 && d; i++)
        if (!g_handles[i].open) {
            g_handles[i] = (HANDLE){ d, param->ResultCallback, 1 };
            handle = i;
        }
    pthread_mutex_unlock(&g_lock);
    return handle;
}

void CloseAirohaSDKByHandleEx(short handle)
{
    pthread_mutex_lock(&g_lock);
    if (get(handle)) g_handles[handle].open = 0;
    pthread_mutex_unlock(&g_lock);
}

int CheckRemoteStatusEx(short handle) { return get(handle) ? 0 : -1; }

static int listed_result(short handle, int msgID, const char *key)
{
    long value = 0;
    HANDLE *h = get(handle);
    if (!h) return -1;
    int ok = listed(h->device->path, key, &value);
    result(handle, msgID, ok ? STATUS_SUCCESS : STATUS_FAIL, (int)value, 0);
    return 0;
}

int GetDeviceTypeEx(short handle) { return listed_result(handle, MSG_DEVICE_TYPE, "devicetype"); }
int GetTwsConnectStatusEx(short handle) { return listed_result(handle, MSG_TWS_STATUS, "tws"); }

int GetAllEQSettingsEx(short handle)
{
    pthread_mutex_lock(&g_lock);
    HANDLE *h = get(handle);
    if (h) result(handle, MSG_PEQ_INFO, STATUS_SUCCESS, h->device->count, h->device->running);
    pthread_mutex_unlock(&g_lock);
    return h ? 0 : -1;
}

int SetEQSettingEx(short handle, uint32_t categoryId, const EQ_PAYLOAD *payload, int bSave)
{
    pthread_mutex_lock(&g_lock);
    HANDLE *h = get(handle);
    if (h && payload) {
        DEVICE *d = h->device;
        int i = 0;
        while (i < d->count && d->eq[i].CategoryId != (int32_t)categoryId) i++;
        if (i < 32) {
            d->eq[i] = (EQ_SETTINGS){ (int32_t)categoryId, 1, *payload };
            if (i == d->count) d->count++;
            d->running = i;
        }
        result(handle, bSave ? MSG_SAVE_EQ_STATUS : MSG_REALTIME_UPDATE_EQ, i < 32 ? STATUS_SUCCESS : STATUS_FAIL, 0, 0);
    }
    pthread_mutex_unlock(&g_lock);
    return h && payload ? 0 : -1;
}

int GetEqSettingsBySeqNumEx(short handle, uint32_t seqNum, EQ_SETTINGS *settings)
{
    pthread_mutex_lock(&g_lock);
    HANDLE *h = get(handle);
    int ok = h && settings && seqNum < (uint32_t)h->device->count;
    if (ok) *settings = h->device->eq[seqNum];
    pthread_mutex_unlock(&g_lock);
    return ok ? 0 : -1;
}
