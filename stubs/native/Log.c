/* Stand-in for the Log library: writes each trace line, with its level, file and line,
 * into the log file that QELInitialize or QELOpenLogFile names. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <time.h>
#include <sys/stat.h>
#include "common.h"

typedef struct {
    FILE *fp;
    char path[1024];
    unsigned long long maxSize;
    int enabled;
    pthread_mutex_t lock;
} LOG_FILE;

static LOG_FILE *g_main;
static int g_enabled = 1;
static char g_module[256];

static LOG_FILE *open_log(const char *path, unsigned long long maxSize)
{
    if (!path || !*path) return NULL;
    LOG_FILE *f = calloc(1, sizeof(LOG_FILE));
    /* make the folders of the path */
    char dir[1024];
    snprintf(dir, sizeof dir, "%s", path);
    for (char *p = dir + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(dir, 0755); *p = '/'; }
    f->fp = fopen(path, "a");
    if (!f->fp) { free(f); return NULL; }
    snprintf(f->path, sizeof f->path, "%s", path);
    f->maxSize = maxSize;
    f->enabled = 1;
    pthread_mutex_init(&f->lock, NULL);
    return f;
}

static void write_line(LOG_FILE *f, const char *level, const uint16_t *file, unsigned line, const uint16_t *msg)
{
    if (!f || !f->enabled || !f->fp) return;
    char fileU8[1024], *msgU8;
    size_t n = u16_len(msg) * 4 + 8;
    msgU8 = malloc(n);
    u16_to_utf8(file, fileU8, sizeof fileU8);
    u16_to_utf8(msg, msgU8, n);
    const char *base = strrchr(fileU8, '/');
    if (!base) base = strrchr(fileU8, '\\');
    base = base ? base + 1 : fileU8;
    time_t t = time(NULL);
    struct tm tm;
    localtime_r(&t, &tm);
    pthread_mutex_lock(&f->lock);
    if (f->maxSize && (unsigned long long)ftell(f->fp) > f->maxSize) {
        fclose(f->fp);
        f->fp = fopen(f->path, "w");
    }
    if (f->fp) {
        fprintf(f->fp, "%04d-%02d-%02d %02d:%02d:%02d [%s] %s%s%s:%u %s\n", tm.tm_year + 1900, tm.tm_mon + 1,
                tm.tm_mday, tm.tm_hour, tm.tm_min, tm.tm_sec, level, g_module, *g_module ? " " : "", base, line, msgU8);
        fflush(f->fp);
    }
    pthread_mutex_unlock(&f->lock);
    free(msgU8);
}

int QELInitialize(const char *logPath, const uint16_t *moduleName, unsigned long long maxSize)
{
    if (g_main) return 1;
    u16_to_utf8(moduleName, g_module, sizeof g_module);
    g_main = open_log(logPath, maxSize);
    return g_main ? 1 : 0;
}

void QELUninitialize(void)
{
    if (!g_main) return;
    fclose(g_main->fp);
    free(g_main);
    g_main = NULL;
}

void QELEnable(int bEnable) { g_enabled = bEnable; }

#define MAIN_TRACE(name, level) \
    void name(const uint16_t *file, unsigned line, const uint16_t *log) { if (g_enabled) write_line(g_main, level, file, line, log); }
MAIN_TRACE(QELTrace, "TRACE")
MAIN_TRACE(QELInfoTrace, "INFO")
MAIN_TRACE(QELWarningTrace, "WARNING")
MAIN_TRACE(QELErrorTrace, "ERROR")
MAIN_TRACE(QELFatalTrace, "FATAL")

void *QELOpenLogFile(const char *fileName, unsigned long long maxSize) { return open_log(fileName, maxSize); }
void QELLogFileEnable(void *h, int bEnable) { if (h) ((LOG_FILE *)h)->enabled = bEnable; }

#define FILE_TRACE(name, level) \
    void name(void *h, const uint16_t *file, unsigned line, const uint16_t *log) { write_line((LOG_FILE *)h, level, file, line, log); }
FILE_TRACE(QELLogFileTrace, "TRACE")
FILE_TRACE(QELLogFileInfoTrace, "INFO")
FILE_TRACE(QELLogFileWarningTrace, "WARNING")
FILE_TRACE(QELLogFileErrorTrace, "ERROR")
FILE_TRACE(QELLogFileFatalTrace, "FATAL")

void QELCloseLogFile(void *h)
{
    LOG_FILE *f = h;
    if (!f) return;
    if (f->fp) fclose(f->fp);
    free(f);
}
