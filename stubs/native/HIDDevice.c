/* Stand-in for the HID device library: opens the hid lines of the device list (devlist.h) by path and
 * keeps what is written to a device so that a later read gets it back. Feature and output reports are
 * kept by report id (and command, for the 0xAA protocol); HID V3 properties (report 136, identifier
 * 0xDD00/0xDD01) by feature id: a SET (command 2, blocks of feature id, length, value) stores them and a
 * GET (command 1, feature ids) reads them; both are answered by an input report (status 0, then a
 * block for each feature held; a GET of nothing held gets no answer), and a SET is followed by a
 * notification (command 3) of the features written.
 * Attributes of a hid line preload what the device holds: report=<hex> (a whole report) and
 * v3.<feature>=<hex> (a V3 property value); v1=<get>:<set>[:<input>] names a HID V1 setting (v1_setting);
 * fwsize=<bytes> and fwout=<file> are the size of the firmware image that the device takes over the V3
 * OTA exchange (start 257, data 258 = offset + bytes, stop 259, notification 260) and where it stores
 * what it receives. */
#include "devlist.h"
#include <ctype.h>
#include <time.h>

typedef void (*ON_INPUT_REPORT)(void *context, uint32_t dataLength, void *data);
typedef struct { ON_INPUT_REPORT OnInputReport; } DEVICE_CALLBACKS;

enum { V3_INPUT = 134, V3_OUTPUT = 135, V3_FEATURE = 136, V3_DIRECT = 0xDD00, V3_FORWARD = 0xDD01 };
enum { V3_GET = 1, V3_SET = 2, V3_NOTIFY = 3, OTA_START = 257, OTA_DATA = 258, OTA_STOP = 259, OTA_NOTIFY = 260 };
enum { OTA_FAILED = 1, OTA_SUCCESS = 2, OTA_ERASING = 3 };        /* HIDV3Status, and erasing */

typedef struct { uint32_t key; uint32_t len; uint8_t *data; } STORED;

typedef struct {
    char path[512];
    int present;
    STORED *items;
    int count;
    uint8_t *pending;           /* V3 packets of a split message */
    uint32_t pendingLen;
    uint16_t pendingCmd;
    DL_ENTRY entry;
    FILE *otaFile;
    uint32_t otaTotal, otaReceived, otaBurst;
    int otaActive;
} HID_STATE;

typedef struct { HID_STATE *state; DEVICE_CALLBACKS callbacks; void *context; int open; } HID_HANDLE;

static HID_STATE *g_states[DL_MAX];
static int g_stateCount;
static HID_HANDLE *g_handles[256];
static int g_handleCount;
static pthread_mutex_t g_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

static STORED *find_item(HID_STATE *s, uint32_t key)
{
    for (int i = 0; i < s->count; i++)
        if (s->items[i].key == key) return &s->items[i];
    return NULL;
}

static void store(HID_STATE *s, uint32_t key, const uint8_t *data, uint32_t len)
{
    STORED *it = find_item(s, key);
    if (!it) {
        s->items = realloc(s->items, sizeof(STORED) * (s->count + 1));
        it = &s->items[s->count++];
        it->key = key;
        it->data = NULL;
    }
    it->data = realloc(it->data, len ? len : 1);
    memcpy(it->data, data, len);
    it->len = len;
}

static int hex_bytes(const char *hex, uint8_t *out, int max)
{
    int n = 0;
    for (; isxdigit((unsigned char)hex[0]) && isxdigit((unsigned char)hex[1]) && n < max; hex += 2) {
        char b[3] = { hex[0], hex[1], 0 };
        out[n++] = (uint8_t)strtoul(b, NULL, 16);
    }
    return n;
}

static uint32_t v3_key(uint16_t identifier, uint16_t feature) { return 0x80000000u | ((uint32_t)(identifier & 1) << 16) | feature; }

static uint32_t report_key(const uint8_t *data, uint32_t len)
{
    if ((data[0] == 0x87 || data[0] == 0x88) && len > 2 && data[1] == 0xAA) return ((uint32_t)data[0] << 8) | data[2];
    return data[0];
}

/* The device's contents as its list line gives them. */
static void preload(HID_STATE *s)
{
    uint8_t buf[4096];
    for (const char *p = s->entry.attrs; p && *p; p = strchr(p, ' ')) {
        while (*p == ' ') p++;
        if (!strncmp(p, "report=", 7)) {
            int n = hex_bytes(p + 7, buf, sizeof buf);
            if (n > 0) store(s, report_key(buf, n), buf, n);
        } else if (!strncmp(p, "v3.", 3)) {
            char *eq;
            long feature = strtol(p + 3, &eq, 0);
            if (*eq == '=') store(s, v3_key(V3_DIRECT, (uint16_t)feature), buf, hex_bytes(eq + 1, buf, sizeof buf));
        }
    }
    s->otaTotal = (uint32_t)dl_attr_num(&s->entry, "fwsize", 0);
}

static HID_STATE *state_of(const char *path, int create)
{
    for (int i = 0; i < g_stateCount; i++)
        if (!strcmp(g_states[i]->path, path)) return g_states[i];
    if (!create || g_stateCount == DL_MAX) return NULL;
    HID_STATE *s = calloc(1, sizeof *s);
    snprintf(s->path, sizeof s->path, "%s", path);
    g_states[g_stateCount++] = s;
    return s;
}

static void on_changed(const DL_ENTRY *e, int arrived)
{
    if (strcmp(e->kind, "hid")) return;
    pthread_mutex_lock(&g_lock);
    HID_STATE *s = state_of(e->path, 1);
    if (s) {
        /* a device that comes back as it was listed keeps what was written to it; another listing starts anew */
        if (arrived && (!s->entry.kind[0] || strcmp(s->entry.attrs, e->attrs) || s->entry.vid != e->vid || s->entry.pid != e->pid)) {
            for (int i = 0; i < s->count; i++) free(s->items[i].data);
            s->count = 0;
            s->entry = *e;
            preload(s);
        }
        s->present = arrived;
    }
    pthread_mutex_unlock(&g_lock);
}

typedef struct { HID_HANDLE *h; uint32_t len; uint8_t data[]; } INPUT;

static void deliver(void *arg)
{
    INPUT *in = arg;
    uint8_t *copy = NULL;
    pthread_mutex_lock(&g_lock);
    int open = in->h->open;
    pthread_mutex_unlock(&g_lock);
    if (open) {
        copy = malloc(in->len);
        memcpy(copy, in->data, in->len);
        in->h->callbacks.OnInputReport(in->h->context, in->len, copy);
    }
    free(in);
}

/* Sends an input report to every open handle of the device. */
static void send_input(HID_STATE *s, const uint8_t *data, uint32_t len)
{
    for (int i = 0; i < g_handleCount; i++)
        if (g_handles[i]->open && g_handles[i]->state == s) {
            INPUT *in = malloc(sizeof(INPUT) + len);
            in->h = g_handles[i];
            in->len = len;
            memcpy(in->data, data, len);
            dl_post(deliver, in);
        }
}

static void send_v3(HID_STATE *s, uint16_t identifier, uint16_t cmd, const uint8_t *payload, uint16_t plen)
{
    uint8_t *msg = malloc(9 + plen);
    msg[0] = V3_INPUT;
    msg[1] = identifier & 0xFF; msg[2] = identifier >> 8;
    msg[3] = cmd & 0xFF; msg[4] = cmd >> 8;
    msg[5] = 1; msg[6] = 0;
    msg[7] = plen & 0xFF; msg[8] = plen >> 8;
    memcpy(msg + 9, payload, plen);
    send_input(s, msg, 9 + plen);
    free(msg);
}

static void ota_notify(HID_STATE *s, uint16_t identifier, uint8_t status)
{
    uint32_t left = s->otaTotal - s->otaReceived;
    uint16_t pct = s->otaTotal ? (uint16_t)((uint64_t)s->otaReceived * 10000 / s->otaTotal) : 0;
    uint8_t p[11];
    memcpy(p, &s->otaReceived, 4);
    memcpy(p + 4, &left, 4);
    memcpy(p + 8, &pct, 2);
    p[10] = status;
    send_v3(s, identifier, OTA_NOTIFY, p, sizeof p);
}

/* After the last block the device restarts: all interfaces of its USB device leave and come back. */
static void *restart(void *arg)
{
    HID_STATE *s = arg;
    char usb[512], other[512];
    const char *paths[DL_MAX];
    int n = 0;
    usleep(300000);
    pthread_mutex_lock(&g_dlLock);
    int hasUsb = dl_attr(&s->entry, "usb", usb, sizeof usb) != NULL;
    for (int i = 0; i < g_dlCount; i++)
        if (g_dl[i].vid == s->entry.vid && g_dl[i].pid == s->entry.pid && strcmp(g_dl[i].kind, "aux")
            && (dl_attr(&g_dl[i], "usb", other, sizeof other) ? hasUsb && !strcmp(usb, other) : !hasUsb))
            paths[n++] = strdup(g_dl[i].path);
    pthread_mutex_unlock(&g_dlLock);
    for (int i = 0; i < n; i++) dl_set_offline(paths[i], 1);
    usleep(1500000);
    for (int i = 0; i < n; i++) { dl_set_offline(paths[i], 0); free((void *)paths[i]); }
    return NULL;
}

static void ota_data(HID_STATE *s, uint16_t identifier, const uint8_t *p, uint32_t plen)
{
    uint32_t offset;
    if (!s->otaActive || plen < 4) return;
    memcpy(&offset, p, 4);
    if (offset == s->otaReceived && s->otaReceived + (plen - 4) <= s->otaTotal) {
        if (s->otaFile) fwrite(p + 4, 1, plen - 4, s->otaFile);
        s->otaReceived += plen - 4;
    }
    STORED *count = find_item(s, v3_key(V3_DIRECT, 2817));
    uint32_t burst = count && count->len ? count->data[0] : 1;
    if (++s->otaBurst < burst && s->otaReceived < s->otaTotal) return;
    s->otaBurst = 0;
    ota_notify(s, identifier, OTA_SUCCESS);
    if (s->otaReceived == s->otaTotal) {
        s->otaActive = 0;
        if (s->otaFile) { fclose(s->otaFile); s->otaFile = NULL; }
        pthread_t t;
        pthread_create(&t, NULL, restart, s);
        pthread_detach(t);
    }
}

static void v3_message(HID_STATE *s, uint16_t identifier, uint16_t cmd, const uint8_t *p, uint32_t plen)
{
    char out[1024];
    if (cmd == V3_GET || cmd == V3_SET) {
        /* GET: feature ids; SET: blocks (feature id, value length, value). The answer: status 0 and
         * a block for each feature that the device holds. */
        uint8_t *reply = malloc(1 + plen * 2 + 4096), *r = reply + 1;
        reply[0] = 0;
        for (uint32_t o = 0; o + 2 <= plen;) {
            uint16_t feature = p[o] | p[o + 1] << 8, len = 0;
            if (cmd == V3_SET) {
                if (o + 4 > plen) break;
                len = p[o + 2] | p[o + 3] << 8;
                if (o + 4 + len > plen) break;
                store(s, v3_key(identifier, feature), p + o + 4, len);
                o += 4;
            }
            STORED *it = find_item(s, v3_key(identifier, feature));
            o += cmd == V3_SET ? len : 2;
            if (!it || (r - reply) + 4 + it->len > 1 + plen * 2 + 4096) continue;
            r[0] = feature & 0xFF; r[1] = feature >> 8; r[2] = it->len & 0xFF; r[3] = (it->len >> 8) & 0xFF;
            memcpy(r + 4, it->data, it->len);
            r += 4 + it->len;
        }
        if (r > reply + 1) send_v3(s, identifier, cmd, reply, (uint16_t)(r - reply));
        /* the device tells the features that changed */
        if (r > reply + 1 && cmd == V3_SET) send_v3(s, identifier, V3_NOTIFY, reply, (uint16_t)(r - reply));
        free(reply);
    } else if (cmd == OTA_START) {
        if (s->otaFile) fclose(s->otaFile);
        s->otaFile = dl_attr(&s->entry, "fwout", out, sizeof out) ? fopen(out, "wb") : NULL;
        s->otaReceived = s->otaBurst = 0;
        s->otaActive = s->otaTotal > 0;
        ota_notify(s, identifier, s->otaActive ? OTA_SUCCESS : OTA_FAILED);
    } else if (cmd == OTA_DATA) {
        ota_data(s, identifier, p, plen);
    } else if (cmd == OTA_STOP) {
        s->otaActive = 0;
        if (s->otaFile) { fclose(s->otaFile); s->otaFile = NULL; }
    }
}

/* A V3 packet: header (report id, identifier, command, packet count, packet index, payload length). */
static int v3_packet(HID_STATE *s, const uint8_t *d, uint32_t len)
{
    if (len < 9 || (d[0] != V3_FEATURE && d[0] != V3_OUTPUT)) return 0;
    uint16_t identifier = d[1] | d[2] << 8, cmd = d[3] | d[4] << 8, plen = d[7] | d[8] << 8;
    if (identifier != V3_DIRECT && identifier != V3_FORWARD) return 0;
    if (plen > len - 9) plen = (uint16_t)(len - 9);
    uint8_t count = d[5], index = d[6];
    /* The OTA packets carry their action and 0 where the others carry packet count and index. */
    if (count <= 1 || index + 1 >= count || (cmd >= OTA_START && cmd <= OTA_NOTIFY)) {
        if (index > 0 && s->pending && s->pendingCmd == cmd) {
            s->pending = realloc(s->pending, s->pendingLen + plen);
            memcpy(s->pending + s->pendingLen, d + 9, plen);
            v3_message(s, identifier, cmd, s->pending, s->pendingLen + plen);
        } else {
            v3_message(s, identifier, cmd, d + 9, plen);
        }
        free(s->pending);
        s->pending = NULL;
        s->pendingLen = 0;
    } else {
        if (index == 0) { free(s->pending); s->pending = NULL; s->pendingLen = 0; }
        s->pending = realloc(s->pending, s->pendingLen + plen);
        memcpy(s->pending + s->pendingLen, d + 9, plen);
        s->pendingLen += plen;
        s->pendingCmd = cmd;
    }
    return 1;
}

/* A HID V1 setting of the list line, v1=<get>:<set>[:<input>] (hex report ids): what report <set> writes,
 * report <get> reads back, and the device tells it in input report <input>. */
static void v1_setting(HID_STATE *s, const uint8_t *data, uint32_t len)
{
    for (const char *p = strstr(s->entry.attrs, "v1="); p; p = strstr(p + 3, "v1=")) {
        unsigned get = 0, set = 0, input = 0;
        int n = sscanf(p + 3, "%x:%x:%x", &get, &set, &input);
        if (n < 2 || set != data[0]) continue;
        uint8_t *copy = malloc(len);
        memcpy(copy, data, len);
        copy[0] = (uint8_t)get;
        store(s, get, copy, len);
        if (n == 3) { copy[0] = (uint8_t)input; send_input(s, copy, len); }
        free(copy);
    }
}

static int write_report(void *hDevice, uint32_t len, const uint8_t *data)
{
    HID_HANDLE *h = hDevice;
    if (!h || !data || !len) return 0;
    pthread_mutex_lock(&g_lock);
    int ok = h->open && h->state->present;
    if (ok && !v3_packet(h->state, data, len)) {
        store(h->state, report_key(data, len), data, len);
        v1_setting(h->state, data, len);
    }
    pthread_mutex_unlock(&g_lock);
    return ok;
}

/* Injected input: each line appended to <list>.input, "path hex", is an input report that the device
 * at path sends once to its open handles (a run or test plays the device's own controls this way). */
static void inject_line(char *line)
{
    char path[512];
    int used = 0;
    uint8_t buf[4096];
    if (sscanf(line, "%511s %n", path, &used) < 1 || !used) return;
    int n = hex_bytes(line + used, buf, sizeof buf);
    pthread_mutex_lock(&g_lock);
    HID_STATE *s = state_of(path, 0);
    if (s && s->present && n > 0) send_input(s, buf, (uint32_t)n);
    pthread_mutex_unlock(&g_lock);
}

static void *inject_watch(void *arg)
{
    char file[1024], line[8192];
    long done = -1;
    (void)arg;
    snprintf(file, sizeof file, "%s.input", getenv("QE_DEVICE_LIST"));
    for (;; usleep(20000)) {
        FILE *f = fopen(file, "r");
        if (!f) { done = 0; continue; }
        fseek(f, 0, SEEK_END);
        long size = ftell(f);
        if (done < 0 || size < done) done = done < 0 ? size : 0;    /* what stood before the start is past */
        fseek(f, done, SEEK_SET);
        while (fgets(line, sizeof line, f) && strchr(line, '\n')) {
            done += (long)strlen(line);
            inject_line(line);
        }
        fclose(f);
    }
    return NULL;
}

static void inject_start(void)
{
    pthread_t t;
    if (!getenv("QE_DEVICE_LIST")) return;
    pthread_create(&t, NULL, inject_watch, NULL);
    pthread_detach(t);
}

static void listen_once(void)
{
    static int listening;
    pthread_mutex_lock(&g_lock);
    if (!listening) { listening = 1; dl_listen(on_changed); inject_start(); }
    pthread_mutex_unlock(&g_lock);
}

int QEHDInitialize(const char *logPath) { (void)logPath; listen_once(); return 1; }
void QEHDUninitialize(void) {}

void *QEHDOpenHIDDevice(const char *devicePath, const DEVICE_CALLBACKS *callbacks, void *context)
{
    if (!devicePath || !callbacks) return NULL;
    listen_once();
    dl_reload();
    pthread_mutex_lock(&g_lock);
    HID_STATE *s = state_of(devicePath, 0);
    HID_HANDLE *h = NULL;
    if (s && s->present && g_handleCount < 256) {
        h = calloc(1, sizeof *h);
        h->state = s;
        h->callbacks = *callbacks;
        h->context = context;
        h->open = 1;
        g_handles[g_handleCount++] = h;
    }
    pthread_mutex_unlock(&g_lock);
    return h;
}

int QEHDWriteOutputReport(void *hDevice, uint32_t dataLength, const uint8_t *data) { return write_report(hDevice, dataLength, data); }
int QEHDSendFeatureReport(void *hDevice, uint32_t dataLength, const uint8_t *data) { return write_report(hDevice, dataLength, data); }

int QEHDGetFeatureReport(void *hDevice, uint32_t dataLength, uint8_t *data)
{
    HID_HANDLE *h = hDevice;
    if (!h || !data || !dataLength) return 0;
    pthread_mutex_lock(&g_lock);
    STORED *it = h->open && h->state->present ? find_item(h->state, report_key(data, dataLength)) : NULL;
    if (it) memcpy(data, it->data, it->len < dataLength ? it->len : dataLength);
    pthread_mutex_unlock(&g_lock);
    return it != NULL;
}

int QEHDReleaseReportData(void *hDevice, void *data) { (void)hDevice; free(data); return 1; }

int QEHDCloseHIDDevice(void *hDevice)
{
    HID_HANDLE *h = hDevice;
    if (!h) return 0;
    pthread_mutex_lock(&g_lock);
    h->open = 0;                                           /* kept: queued inputs may still name it */
    pthread_mutex_unlock(&g_lock);
    return 1;
}
