/* Stand-in for the USB device library: the USB devices are the hid, render and capture lines of the
 * device list (devlist.h) grouped by vendor id, product id and the usb= attribute; a binder hears its
 * devices arrive, a bound device hears its HID and audio interfaces arrive and leave. */
#include "devlist.h"

typedef void (*ON_DEVICE_CONNECTED)(void *context, void *hDevice);
typedef struct { ON_DEVICE_CONNECTED OnDeviceConnected; } BINDER_CALLBACKS;
typedef struct {
    void (*OnDeviceDisconnected)(void *context);
    void (*OnAudioDeviceConnected)(void *context, const uint16_t *id, uint32_t mediaInterface, int bCapture);
    void (*OnAudioDeviceDisconnected)(void *context, const uint16_t *id, int bCapture);
    void (*OnHIDDeviceConnected)(void *context, const uint16_t *id, uint32_t mediaInterface, uint16_t usagePage, uint16_t usage);
    void (*OnHIDDeviceDisconnected)(void *context, const uint16_t *id);
} DEVICE_CALLBACKS;

typedef struct {
    uint16_t *ID, *Path;
    uint16_t VendorID, ProductID;
    uint32_t Reserved;
    uint16_t *SerialNumber, *Manufacturer, *Product;
} DEVICE_INFO;

typedef struct {
    char usb[512];
    uint16_t vid, pid;
    int lines;                  /* interfaces present */
    DEVICE_INFO info;
    DEVICE_CALLBACKS callbacks;
    void *context;
    int registered, announced;
    char told[4096];            /* the interfaces told to the registered callbacks, one a line */
} USB_DEVICE;

typedef struct { uint16_t vid, pid; BINDER_CALLBACKS callbacks; void *context; int active; } USB_BINDER;

static USB_DEVICE *g_devices[DL_MAX];
static int g_deviceCount;
static USB_BINDER *g_binders[256];
static int g_binderCount;
static pthread_mutex_t g_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

static int is_usb_kind(const char *kind) { return !strcmp(kind, "hid") || !strcmp(kind, "render") || !strcmp(kind, "capture"); }

static USB_DEVICE *find_device(const DL_ENTRY *e, int create)
{
    char usb[512];
    if (!dl_attr(e, "usb", usb, sizeof usb)) snprintf(usb, sizeof usb, "USB\\VID_%04X&PID_%04X", e->vid, e->pid);
    for (int i = 0; i < g_deviceCount; i++)
        if (!strcmp(g_devices[i]->usb, usb) && g_devices[i]->vid == e->vid && g_devices[i]->pid == e->pid) return g_devices[i];
    if (!create || g_deviceCount == DL_MAX) return NULL;
    USB_DEVICE *d = calloc(1, sizeof *d);
    char v[512];
    snprintf(d->usb, sizeof d->usb, "%s", usb);
    d->vid = e->vid;
    d->pid = e->pid;
    d->info.ID = dl_u16(usb);
    d->info.Path = dl_u16(usb);
    d->info.VendorID = e->vid;
    d->info.ProductID = e->pid;
    d->info.SerialNumber = dl_u16(dl_attr(e, "serial", v, sizeof v) ? v : "");
    d->info.Manufacturer = dl_u16(dl_attr(e, "manufacturer", v, sizeof v) ? v : "");
    d->info.Product = dl_u16(dl_attr(e, "product", v, sizeof v) ? v : "");
    g_devices[g_deviceCount++] = d;
    return d;
}

static void tell_interface(USB_DEVICE *d, const DL_ENTRY *e, int arrived)
{
    char line[520], *at;
    if (!d->registered) return;
    snprintf(line, sizeof line, "%s\n", e->path);
    at = strstr(d->told, line);
    if (arrived ? at != NULL : at == NULL) return;
    if (arrived) { if (strlen(d->told) + strlen(line) < sizeof d->told) strcat(d->told, line); }
    else memmove(at, at + strlen(line), strlen(at + strlen(line)) + 1);
    uint16_t *id = dl_u16(e->path);
    uint32_t mi = (uint32_t)dl_attr_num(e, "interface", 0);
    pthread_mutex_unlock(&g_lock);      /* the callee may wait for a thread that calls us */
    if (!strcmp(e->kind, "hid")) {
        if (arrived) d->callbacks.OnHIDDeviceConnected(d->context, id, mi, (uint16_t)dl_attr_num(e, "usagepage", 0), (uint16_t)dl_attr_num(e, "usage", 0));
        else d->callbacks.OnHIDDeviceDisconnected(d->context, id);
    } else {
        int capture = !strcmp(e->kind, "capture");
        if (arrived) d->callbacks.OnAudioDeviceConnected(d->context, id, mi, capture);
        else d->callbacks.OnAudioDeviceDisconnected(d->context, id, capture);
    }
    pthread_mutex_lock(&g_lock);
    free(id);
}

static void disconnect(USB_DEVICE *d)
{
    pthread_mutex_unlock(&g_lock);
    d->callbacks.OnDeviceDisconnected(d->context);
    pthread_mutex_lock(&g_lock);
}

/* Runs on the watcher thread for each line that arrives or leaves. */
static void on_changed(const DL_ENTRY *e, int arrived)
{
    if (!is_usb_kind(e->kind)) return;
    pthread_mutex_lock(&g_lock);
    USB_DEVICE *d = find_device(e, 1);
    if (d) {
        if (arrived) {
            tell_interface(d, e, 1);
            if (d->lines++ == 0)
                for (int i = 0; i < g_binderCount; i++)
                    if (g_binders[i]->active && g_binders[i]->vid == d->vid && g_binders[i]->pid == d->pid) {
                        d->announced = 1;
                        g_binders[i]->callbacks.OnDeviceConnected(g_binders[i]->context, d);
                    }
        } else {
            tell_interface(d, e, 0);
            if (--d->lines == 0) d->announced = 0;
            if (d->lines == 0 && d->registered) {
                d->registered = 0;
                disconnect(d);
            }
        }
    }
    pthread_mutex_unlock(&g_lock);
}

int QEUDInitialize(const char *logPath) { (void)logPath; return 1; }
void QEUDUninitialize(void) {}

void *QEUDCreateListener(void *hService, uint32_t tryActivateAudioDeviceTimes)
{
    (void)tryActivateAudioDeviceTimes;
    static int listening;
    pthread_mutex_lock(&g_lock);
    if (!listening) { listening = 1; dl_listen(on_changed); }
    pthread_mutex_unlock(&g_lock);
    return hService ? hService : (void *)1;
}

int QEUDDestroyListener(void *hListener) { return hListener != NULL; }

static void replay_binder(void *arg)
{
    USB_BINDER *b = arg;
    pthread_mutex_lock(&g_lock);
    for (int i = 0; i < g_deviceCount && b->active; i++)
        if (g_devices[i]->lines > 0 && !g_devices[i]->announced && g_devices[i]->vid == b->vid && g_devices[i]->pid == b->pid)
        {
            g_devices[i]->announced = 1;
            b->callbacks.OnDeviceConnected(b->context, g_devices[i]);
        }
    pthread_mutex_unlock(&g_lock);
}

void *QEUDBindUSB(void *hListener, uint16_t vendorID, uint16_t productID, const BINDER_CALLBACKS *callbacks, void *context)
{
    if (!hListener || !callbacks) return NULL;
    USB_BINDER *b = calloc(1, sizeof *b);
    b->vid = vendorID;
    b->pid = productID;
    b->callbacks = *callbacks;
    b->context = context;
    b->active = 1;
    pthread_mutex_lock(&g_lock);
    if (g_binderCount < 256) g_binders[g_binderCount++] = b;
    pthread_mutex_unlock(&g_lock);
    dl_post(replay_binder, b);
    return b;
}

/* A device whose last binder is gone is released: its interfaces and then the device leave. */
static void release_binder(void *arg)
{
    USB_BINDER *b = arg;
    pthread_mutex_lock(&g_lock);
    for (int i = 0; i < g_deviceCount; i++) {
        USB_DEVICE *d = g_devices[i];
        int bound = 0;
        for (int j = 0; j < g_binderCount; j++)
            bound |= g_binders[j]->active && g_binders[j]->vid == d->vid && g_binders[j]->pid == d->pid;
        if (d->vid != b->vid || d->pid != b->pid || bound || !d->announced) continue;
        d->announced = 0;
        pthread_mutex_lock(&g_dlLock);
        for (int k = 0; k < g_dlCount; k++)
            if (g_dl[k].present && is_usb_kind(g_dl[k].kind) && find_device(&g_dl[k], 0) == d) tell_interface(d, &g_dl[k], 0);
        pthread_mutex_unlock(&g_dlLock);
        if (d->registered) {
            d->registered = 0;
            disconnect(d);
        }
    }
    pthread_mutex_unlock(&g_lock);
}

int QEUDUnbindUSB(void *hBinder)
{
    if (!hBinder) return 0;
    pthread_mutex_lock(&g_lock);
    ((USB_BINDER *)hBinder)->active = 0;
    pthread_mutex_unlock(&g_lock);
    dl_post(release_binder, hBinder);
    return 1;
}

int QEUDGetBindDeviceID(void *hBinder, uint16_t *vendorID, uint16_t *productID)
{
    if (!hBinder) return 0;
    *vendorID = ((USB_BINDER *)hBinder)->vid;
    *productID = ((USB_BINDER *)hBinder)->pid;
    return 1;
}

void *QEUDGetDeviceInfo(void *hDevice) { return hDevice ? &((USB_DEVICE *)hDevice)->info : NULL; }

static void replay_device(void *arg)
{
    USB_DEVICE *d = arg;
    pthread_mutex_lock(&g_lock);
    pthread_mutex_lock(&g_dlLock);
    for (int i = 0; i < g_dlCount; i++)
        if (g_dl[i].present && is_usb_kind(g_dl[i].kind) && find_device(&g_dl[i], 0) == d) tell_interface(d, &g_dl[i], 1);
    pthread_mutex_unlock(&g_dlLock);
    pthread_mutex_unlock(&g_lock);
}

int QEUDRegisterDeviceCallback(void *hDevice, const DEVICE_CALLBACKS *callbacks, void *context)
{
    USB_DEVICE *d = hDevice;
    if (!d || !callbacks) return 0;
    pthread_mutex_lock(&g_lock);
    int ok = d->lines > 0 && !d->registered;
    if (ok) {
        d->callbacks = *callbacks;
        d->context = context;
        d->registered = 1;
        d->told[0] = 0;
        dl_post(replay_device, d);
    }
    pthread_mutex_unlock(&g_lock);
    return ok;
}

int QEUDUnregisterDeviceCallback(void *hDevice)
{
    if (!hDevice) return 0;
    pthread_mutex_lock(&g_lock);
    ((USB_DEVICE *)hDevice)->registered = 0;
    pthread_mutex_unlock(&g_lock);
    return 1;
}
