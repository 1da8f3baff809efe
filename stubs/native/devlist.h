/* Device list of the USB, HID and AUX stand-ins: the file that QE_DEVICE_LIST names, one device
 * interface a line: "kind vid pid path key=value...", kinds hid, render, capture, aux ('#' starts a
 * comment). The file <list>.off names paths that are offline for the moment. A watcher thread reloads
 * both files when they change and reports each line that arrives or leaves. */
#ifndef STUB_DEVLIST_H
#define STUB_DEVLIST_H
#ifndef _GNU_SOURCE
#define _GNU_SOURCE
#endif
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <unistd.h>
#include <sys/stat.h>
#include "common.h"

#define DL_MAX 64

typedef struct {
    char kind[16];
    uint16_t vid, pid;
    char path[512];
    char attrs[2048];
    int present;
} DL_ENTRY;

typedef void (*DL_CHANGED)(const DL_ENTRY *e, int arrived);

static DL_ENTRY g_dl[DL_MAX];
static int g_dlCount;
static pthread_mutex_t g_dlLock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static DL_CHANGED g_dlListeners[4];
static int g_dlListenerCount;
static pthread_t g_dlThread;
static int g_dlStarted;

/* Value of key in the attributes of e, copied into out; returns out, or NULL if absent. */
static inline char *dl_attr(const DL_ENTRY *e, const char *key, char *out, size_t n)
{
    size_t k = strlen(key);
    for (const char *p = e->attrs; p && *p;) {
        while (*p == ' ') p++;
        if (!strncmp(p, key, k) && p[k] == '=') {
            const char *v = p + k + 1, *end = strchr(v, ' ');
            size_t len = end ? (size_t)(end - v) : strlen(v);
            if (len >= n) len = n - 1;
            memcpy(out, v, len);
            out[len] = 0;
            return out;
        }
        p = strchr(p, ' ');
    }
    return NULL;
}

static inline long dl_attr_num(const DL_ENTRY *e, const char *key, long def)
{
    char v[64];
    return dl_attr(e, key, v, sizeof v) ? strtol(v, NULL, 0) : def;
}

static inline int dl_offline(const char *path)
{
    const char *list = getenv("QE_DEVICE_LIST");
    char off[1024], line[1024];
    if (!list) return 0;
    snprintf(off, sizeof off, "%s.off", list);
    FILE *f = fopen(off, "r");
    int found = 0;
    while (f && !found && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        found = !strcmp(line, path);
    }
    if (f) fclose(f);
    return found;
}

/* Reads the list again; reports the lines that arrived or left to every listener. */
static inline void dl_reload(void)
{
    const char *list = getenv("QE_DEVICE_LIST");
    DL_ENTRY now[DL_MAX];
    int count = 0;
    char line[4096];
    FILE *f = list ? fopen(list, "r") : NULL;
    while (f && count < DL_MAX && fgets(line, sizeof line, f)) {
        char *hash = strchr(line, '#');
        if (hash) *hash = 0;
        line[strcspn(line, "\r\n")] = 0;
        DL_ENTRY e;
        memset(&e, 0, sizeof e);
        unsigned vid, pid;
        int used = 0;
        if (sscanf(line, "%15s %i %i %511s %n", e.kind, (int *)&vid, (int *)&pid, e.path, &used) < 4) continue;
        e.vid = (uint16_t)vid;
        e.pid = (uint16_t)pid;
        snprintf(e.attrs, sizeof e.attrs, "%s", line + used);
        e.present = !dl_offline(e.path);
        now[count++] = e;
    }
    if (f) fclose(f);

    DL_ENTRY *events = malloc(sizeof(DL_ENTRY) * DL_MAX * 2);
    int arrived[DL_MAX * 2], n = 0;
    pthread_mutex_lock(&g_dlLock);
    for (int i = 0; i < g_dlCount; i++) {
        int still = 0;
        for (int j = 0; j < count; j++)
            still |= now[j].present && !strcmp(now[j].kind, g_dl[i].kind) && !strcmp(now[j].path, g_dl[i].path);
        if (g_dl[i].present && !still) { events[n] = g_dl[i]; arrived[n++] = 0; }
    }
    for (int j = 0; j < count; j++) {
        int was = 0;
        for (int i = 0; i < g_dlCount; i++)
            was |= g_dl[i].present && !strcmp(now[j].kind, g_dl[i].kind) && !strcmp(now[j].path, g_dl[i].path);
        if (now[j].present && !was) { events[n] = now[j]; arrived[n++] = 1; }
    }
    memcpy(g_dl, now, sizeof(DL_ENTRY) * count);
    g_dlCount = count;
    int listeners = g_dlListenerCount;
    pthread_mutex_unlock(&g_dlLock);
    for (int i = 0; i < n; i++)
        for (int l = 0; l < listeners; l++) g_dlListeners[l](&events[i], arrived[i]);
    free(events);
}

/* Tasks run in order on the watcher thread, the one thread that calls the callbacks. */
typedef struct DL_TASK { void (*fn)(void *); void *arg; struct DL_TASK *next; } DL_TASK;
static DL_TASK *g_dlHead, *g_dlTail;
static pthread_cond_t g_dlCond = PTHREAD_COND_INITIALIZER;
static pthread_mutex_t g_dlTaskLock = PTHREAD_MUTEX_INITIALIZER;

static inline void dl_post(void (*fn)(void *), void *arg)
{
    DL_TASK *t = calloc(1, sizeof *t);
    t->fn = fn;
    t->arg = arg;
    pthread_mutex_lock(&g_dlTaskLock);
    if (g_dlTail) g_dlTail->next = t; else g_dlHead = t;
    g_dlTail = t;
    pthread_cond_signal(&g_dlCond);
    pthread_mutex_unlock(&g_dlTaskLock);
}

static inline void dl_run_tasks(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    ts.tv_nsec += 50000000;
    if (ts.tv_nsec >= 1000000000) { ts.tv_sec++; ts.tv_nsec -= 1000000000; }
    pthread_mutex_lock(&g_dlTaskLock);
    if (!g_dlHead) pthread_cond_timedwait(&g_dlCond, &g_dlTaskLock, &ts);
    while (g_dlHead) {
        DL_TASK *t = g_dlHead;
        g_dlHead = t->next;
        if (!g_dlHead) g_dlTail = NULL;
        pthread_mutex_unlock(&g_dlTaskLock);
        t->fn(t->arg);
        free(t);
        pthread_mutex_lock(&g_dlTaskLock);
    }
    pthread_mutex_unlock(&g_dlTaskLock);
}

static inline long long dl_stamp(const char *path)
{
    struct stat st;
    if (!path || stat(path, &st) != 0) return -1;
    return (long long)st.st_mtim.tv_sec * 1000000000LL + st.st_mtim.tv_nsec + st.st_size * 7;
}

static void *dl_watch(void *arg)
{
    (void)arg;
    long long last = -2, lastOff = -2;
    for (;;) {
        const char *list = getenv("QE_DEVICE_LIST");
        char off[1024];
        snprintf(off, sizeof off, "%s.off", list ? list : "");
        long long s = dl_stamp(list), so = dl_stamp(off);
        if (s != last || so != lastOff) {
            last = s;
            lastOff = so;
            dl_reload();
        }
        dl_run_tasks();
    }
    return NULL;
}

typedef struct { DL_CHANGED fn; DL_ENTRY e; } DL_REPLAY;
static inline void dl_replay(void *arg) { DL_REPLAY *r = arg; r->fn(&r->e, 1); free(r); }

/* Adds a listener and starts watching; the lines present so far reach it as arrivals. */
static inline void dl_listen(DL_CHANGED listener)
{
    pthread_mutex_lock(&g_dlLock);
    if (listener) g_dlListeners[g_dlListenerCount++] = listener;
    if (!g_dlStarted) {
        g_dlStarted = 1;
        pthread_create(&g_dlThread, NULL, dl_watch, NULL);
        pthread_detach(g_dlThread);
    } else if (listener) {
        for (int i = 0; i < g_dlCount; i++)
            if (g_dl[i].present) {
                DL_REPLAY *r = malloc(sizeof *r);
                r->fn = listener;
                r->e = g_dl[i];
                dl_post(dl_replay, r);
            }
    }
    pthread_mutex_unlock(&g_dlLock);
}

/* Marks path offline (or back online) in <list>.off. */
static inline void dl_set_offline(const char *path, int offline)
{
    const char *list = getenv("QE_DEVICE_LIST");
    char off[1024], line[1024], *kept = calloc(1, 65536);
    if (!list) { free(kept); return; }
    snprintf(off, sizeof off, "%s.off", list);
    FILE *f = fopen(off, "r");
    while (f && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (*line && strcmp(line, path) && strlen(kept) + strlen(line) + 2 < 65536) { strcat(kept, line); strcat(kept, "\n"); }
    }
    if (f) fclose(f);
    if (offline && strlen(kept) + strlen(path) + 2 < 65536) { strcat(kept, path); strcat(kept, "\n"); }
    f = fopen(off, "w");
    if (f) { fputs(kept, f); fclose(f); }
    free(kept);
}

/* UTF-16 copy of a UTF-8 (ASCII) string, allocated. */
static inline uint16_t *dl_u16(const char *s)
{
    size_t n = strlen(s);
    uint16_t *w = calloc(n + 1, sizeof(uint16_t));
    for (size_t i = 0; i < n; i++) w[i] = (unsigned char)s[i];
    return w;
}
#endif
