/* Stand-in for the MISC library: a main event loop that runs until it is told to quit, a process
 * launcher that starts the program it is given, and plain stand-ins of the window, monitor and power calls. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <spawn.h>
#include <pthread.h>
#include <limits.h>
#include <sys/wait.h>
#include "common.h"

#define QE_TRUE 1
#define QE_FALSE 0

extern char **environ;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_cond = PTHREAD_COND_INITIALIZER;
static int g_quit;

int QEMISCInitialize(const char *logPath) { (void)logPath; return QE_TRUE; }
void QEMISCUninitialize(void) {}

void QEMISCStartMainEventLoop(void)
{
    pthread_mutex_lock(&g_lock);
    while (!g_quit) pthread_cond_wait(&g_cond, &g_lock);
    g_quit = 0;
    pthread_mutex_unlock(&g_lock);
}

void QEMISCStopMainEventLoop(void)
{
    pthread_mutex_lock(&g_lock);
    g_quit = 1;
    pthread_cond_broadcast(&g_cond);
    pthread_mutex_unlock(&g_lock);
}

/* Starts path with the command line args (quoted as a shell reads them); with exitCode, waits for its end. */
int QEMISCLaunchProcess(const uint16_t *path, const uint16_t *args, int bShow, uint32_t *exitCode)
{
    (void)bShow;
    char p[PATH_MAX], *a, *cmd;
    size_t n = u16_len(args) * 4 + 8;
    u16_to_utf8(path, p, sizeof p);
    if (access(p, X_OK) != 0) return QE_FALSE;
    a = malloc(n);
    u16_to_utf8(args, a, n);
    cmd = malloc(strlen(p) + n + 8);
    sprintf(cmd, "exec '%s' %s", p, a);
    char *argv[] = { "/bin/sh", "-c", cmd, NULL };
    pid_t pid;
    int rc = posix_spawn(&pid, "/bin/sh", NULL, NULL, argv, environ);
    free(a);
    free(cmd);
    if (rc != 0) return QE_FALSE;
    if (exitCode) {
        int status = 0;
        waitpid(pid, &status, 0);
        *exitCode = WIFEXITED(status) ? (uint32_t)WEXITSTATUS(status) : 1u;
    }
    return QE_TRUE;
}

/* Starts the program of that name beside the running one. */
int QEMISCLaunchOSCProcess(const uint16_t *name)
{
    char exe[PATH_MAX] = { 0 }, n[256];
    if (readlink("/proc/self/exe", exe, sizeof exe - 1) < 0) return QE_FALSE;
    char *slash = strrchr(exe, '/');
    if (slash) slash[1] = 0;
    u16_to_utf8(name, n, sizeof n);
    uint16_t full[PATH_MAX];
    char u8[PATH_MAX];
    snprintf(u8, sizeof u8, "%s%s", exe, n);
    size_t k = 0;
    for (; u8[k] && k < PATH_MAX - 1; k++) full[k] = (unsigned char)u8[k];
    full[k] = 0;
    static const uint16_t none[1];
    return QEMISCLaunchProcess(full, none, QE_TRUE, NULL);
}

/* ---- windows: no desktop here, the handles keep what is set on them */
typedef struct { double x, y; } POINT;
typedef struct { double w, h; } SIZE;
typedef struct { POINT origin; SIZE size; } RECT;
typedef struct { void *cb[5]; void *ctx; SIZE minSize; RECT frame; } WINDOW;

void *QEMISCCreateOSCWindow(uint32_t x, uint32_t y, uint32_t w, uint32_t h)
{
    WINDOW *win = calloc(1, sizeof *win);
    win->frame = (RECT){ { x, y }, { w, h } };
    return win;
}
void QEMISCDestoryOSCWindow(void *h) { free(h); }

void *QEMISCAttachWindow(void *windowHandle, const void *callbacks, void *ctx)
{
    if (!windowHandle) return NULL;
    WINDOW *win = calloc(1, sizeof *win);
    memcpy(win->cb, callbacks, sizeof win->cb);
    win->ctx = ctx;
    return win;
}
void QEMISCDetachWindow(void *h) { free(h); }
void QEMISCActivateWindow(void *h) { (void)h; }
void QEMISCDeactivateWindow(void *h) { (void)h; }
SIZE QEMISCGetWindowMinSize(void *h) { return ((WINDOW *)h)->minSize; }
void QEMISCSetWindowMinSize(void *h, SIZE s) { ((WINDOW *)h)->minSize = s; }
RECT QEMISCGetWindowFrame(void *h) { return ((WINDOW *)h)->frame; }
void QEMISCSetWindowFrame(void *h, RECT r) { ((WINDOW *)h)->frame = r; }
double QEMISCGetWindowTitleBarHeight(void *h) { (void)h; return 0; }
void QEMISCSetWindowBorderless(void *h) { (void)h; }
void QEMISCSetWindowCornerRadius(void *h, double r) { (void)h; (void)r; }

/* ---- monitors: one full HD display */
#pragma pack(push, 1)
typedef struct { double scale; RECT frame; const uint16_t *name; } MONITOR;
typedef struct { int32_t count; MONITOR *monitors; } MONITOR_LIST;
#pragma pack(pop)
static const uint16_t g_displayName[] = { 'D', 'I', 'S', 'P', 'L', 'A', 'Y', '1', 0 };

void *QEMISCCreateMonitorListener(const void *callbacks, void *ctx)
{
    (void)callbacks;
    return ctx ? ctx : (void *)1;
}
void QEMISCDestroyMonitorListener(void *h) { (void)h; }

void *QEMISCGetMonitors(void *h)
{
    (void)h;
    MONITOR_LIST *list = malloc(sizeof *list);
    list->count = 1;
    list->monitors = malloc(sizeof(MONITOR));
    list->monitors[0] = (MONITOR){ 1.0, { { 0, 0 }, { 1920, 1080 } }, g_displayName };
    return list;
}

void QEMISCReleaseMonitors(void *h, void *p)
{
    (void)h;
    MONITOR_LIST *list = p;
    if (list) { free(list->monitors); free(list); }
}

/* ---- power state: the machine stays awake */
void *QEMISCCreatePowerStateListener(const void *callbacks, void *ctx)
{
    (void)callbacks;
    return ctx ? ctx : (void *)1;
}
int QEMISCQueryPowerState(void *h) { (void)h; return 1; /* POWER_WEAKUP */ }
