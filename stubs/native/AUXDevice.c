/* Stand-in for the AUX (wired audio) device library: the aux lines of the device list (devlist.h),
 * "aux 0 0 <device id> hwid=<hardware id> name=<name> capture=0|1", arrive and leave at the listener;
 * binding a hardware id reports the render and capture device ids listed under it. */
#include "devlist.h"

typedef struct {
    void (*OnDeviceConnected)(void *context, void *info);
    void (*OnDeviceDisconnected)(void *context, const uint16_t *deviceID);
} DEVICE_CALLBACKS;
typedef struct { void (*OnBindFinished)(void *context, void *info); } BIND_CALLBACKS;
typedef struct { uint16_t *HardwareID, *DeviceID, *Name; int32_t bCapture; } DEVICE_INFO;
typedef struct { uint16_t *HardwareID, *RenderID, *CaptureID; } BIND_DEVICE_INFO;

typedef struct { DEVICE_CALLBACKS callbacks; void *context; int active; } AUX_LISTENER;
typedef struct { char hwid[512]; BIND_CALLBACKS callbacks; void *context; } AUX_BINDER;

static AUX_LISTENER *g_listeners[16];
static int g_listenerCount;
static pthread_mutex_t g_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

static void tell(AUX_LISTENER *l, const DL_ENTRY *e, int arrived)
{
    char v[512];
    if (l->active) {
        if (arrived) {
            DEVICE_INFO *info = calloc(1, sizeof *info);  /* kept: the caller may read it later */
            info->HardwareID = dl_u16(dl_attr(e, "hwid", v, sizeof v) ? v : e->path);
            info->DeviceID = dl_u16(e->path);
            info->Name = dl_u16(dl_attr(e, "name", v, sizeof v) ? v : e->path);
            info->bCapture = (int32_t)dl_attr_num(e, "capture", 0);
            l->callbacks.OnDeviceConnected(l->context, info);
        } else {
            uint16_t *id = dl_u16(e->path);
            l->callbacks.OnDeviceDisconnected(l->context, id);
            free(id);
        }
    }
}

static void on_changed(const DL_ENTRY *e, int arrived)
{
    if (strcmp(e->kind, "aux")) return;
    pthread_mutex_lock(&g_lock);
    for (int i = 0; i < g_listenerCount; i++) tell(g_listeners[i], e, arrived);
    pthread_mutex_unlock(&g_lock);
}

typedef struct { AUX_LISTENER *l; DL_ENTRY e; } REPLAY;
static void replay(void *arg)
{
    REPLAY *r = arg;
    pthread_mutex_lock(&g_lock);
    tell(r->l, &r->e, 1);
    pthread_mutex_unlock(&g_lock);
    free(r);
}

int QEAUXInitialize(const char *logPath) { (void)logPath; return 1; }
void QEAUXUninitialize(void) {}

void *QEAUXStartListener(uint16_t ipcPort, const DEVICE_CALLBACKS *callbacks, void *context, uint32_t tryActivateAudioDeviceTimes)
{
    static int listening;
    (void)ipcPort; (void)tryActivateAudioDeviceTimes;
    if (!callbacks) return NULL;
    AUX_LISTENER *l = calloc(1, sizeof *l);
    l->callbacks = *callbacks;
    l->context = context;
    l->active = 1;
    pthread_mutex_lock(&g_lock);
    if (g_listenerCount < 16) g_listeners[g_listenerCount++] = l;
    if (!listening) { listening = 1; dl_listen(on_changed); }
    else {
        /* a later listener hears the devices present so far */
        pthread_mutex_lock(&g_dlLock);
        for (int i = 0; i < g_dlCount; i++)
            if (g_dl[i].present && !strcmp(g_dl[i].kind, "aux")) {
                REPLAY *r = malloc(sizeof *r);
                r->l = l;
                r->e = g_dl[i];
                dl_post(replay, r);
            }
        pthread_mutex_unlock(&g_dlLock);
    }
    pthread_mutex_unlock(&g_lock);
    return l;
}

int QEAUXStopListener(void *hListener)
{
    if (!hListener) return 0;
    pthread_mutex_lock(&g_lock);
    /* the devices present leave the listener that stops */
    pthread_mutex_lock(&g_dlLock);
    for (int i = 0; i < g_dlCount; i++)
        if (g_dl[i].present && !strcmp(g_dl[i].kind, "aux")) tell(hListener, &g_dl[i], 0);
    pthread_mutex_unlock(&g_dlLock);
    ((AUX_LISTENER *)hListener)->active = 0;
    pthread_mutex_unlock(&g_lock);
    return 1;
}

static void bind_finish(void *arg)
{
    AUX_BINDER *b = arg;
    char v[512];
    BIND_DEVICE_INFO *info = NULL;
    pthread_mutex_lock(&g_dlLock);
    for (int i = 0; i < g_dlCount; i++) {
        const DL_ENTRY *e = &g_dl[i];
        if (!e->present || strcmp(e->kind, "aux") || strcmp(dl_attr(e, "hwid", v, sizeof v) ? v : e->path, b->hwid)) continue;
        if (!info) { info = calloc(1, sizeof *info); info->HardwareID = dl_u16(b->hwid); }
        if (dl_attr_num(e, "capture", 0)) { if (!info->CaptureID) info->CaptureID = dl_u16(e->path); }
        else if (!info->RenderID) info->RenderID = dl_u16(e->path);
    }
    pthread_mutex_unlock(&g_dlLock);
    b->callbacks.OnBindFinished(b->context, info);       /* NULL: nothing listed under the id */
}

void *QEAUXBind(void *hListener, const uint16_t *auxHardwareID, const BIND_CALLBACKS *callbacks, void *context)
{
    if (!hListener || !auxHardwareID || !callbacks) return NULL;
    AUX_BINDER *b = calloc(1, sizeof *b);
    u16_to_utf8(auxHardwareID, b->hwid, sizeof b->hwid);
    b->callbacks = *callbacks;
    b->context = context;
    dl_post(bind_finish, b);
    return b;
}

int QEAUXUnbind(void *hBinder, int bPersistent) { (void)bPersistent; return hBinder != NULL; }
