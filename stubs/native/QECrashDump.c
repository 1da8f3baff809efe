/* Stand-in for the crash dump library: it keeps the callback of the module and, asked for a dump,
 * writes a small file that names the module and the time. */
#include <stdio.h>
#include <time.h>
#include "common.h"

typedef struct { void (*OnCrashed)(void *context, const uint16_t *crashInfo, const uint16_t *dumpFilePath); } CALLBACKS;
static char g_module[256];
static int g_initialized;

int QECHInitialize(const uint16_t *moduleName, void *context, const CALLBACKS *callbacks)
{
    (void)context;
    if (g_initialized || !callbacks) return 0;
    u16_to_utf8(moduleName, g_module, sizeof g_module);
    g_initialized = 1;
    return 1;
}

int QECHDump(const uint16_t *dumpFilePath)
{
    char path[1024];
    FILE *f = g_initialized && dumpFilePath ? fopen(u16_to_utf8(dumpFilePath, path, sizeof path), "w") : NULL;
    if (!f) return 0;
    fprintf(f, "module=%s time=%ld\n", g_module, (long)time(NULL));
    fclose(f);
    return 1;
}

void QECHUninitialize(void) { g_initialized = 0; }
