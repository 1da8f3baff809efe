/* Stand-in for the Windows user32 calls of the control program: no window system runs here; the
 * window that has the focus is the one of the process whose id stands in the file that the environment
 * variable USER32_FOREGROUND names (none when it names none, or the file is empty); the input that the code injects (SendInput) is kept, one line an event, in
 * the file that the environment variable USER32_INPUT_LOG names, and so is a system setting that the code applies
 * (SystemParametersInfoW, e.g. the cursors reset). */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>
#include <pthread.h>

typedef struct { int32_t dx, dy; uint32_t mouseData, dwFlags, time; uintptr_t extra; } MOUSEINPUT;
typedef struct { uint16_t wVk, wScan; uint32_t dwFlags, time; uintptr_t extra; } KEYBDINPUT;
typedef struct { uint32_t type; union { MOUSEINPUT mi; KEYBDINPUT ki; } u; } INPUT;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;

/* A window handle here is the id of the process that owns it. */
void *GetForegroundWindow(void)
{
    const char *path = getenv("USER32_FOREGROUND");
    FILE *f = path && *path ? fopen(path, "r") : NULL;
    unsigned long pid = 0;
    if (f) { if (fscanf(f, "%lu", &pid) != 1) pid = 0; fclose(f); }
    return (void *)(uintptr_t)pid;
}

uint32_t GetWindowThreadProcessId(void *hWnd, uint32_t *processId)
{
    if (processId) *processId = (uint32_t)(uintptr_t)hWnd;
    return hWnd ? 1 : 0;
}

uint32_t SendInput(uint32_t count, const INPUT *inputs, int size)
{
    if (!inputs || size != (int)sizeof(INPUT)) return 0;
    const char *path = getenv("USER32_INPUT_LOG");
    pthread_mutex_lock(&g_lock);
    FILE *f = path && *path ? fopen(path, "a") : NULL;
    for (uint32_t i = 0; f && i < count; i++) {
        if (inputs[i].type == 1)
            fprintf(f, "key vk=0x%02X %s\n", inputs[i].u.ki.wVk, inputs[i].u.ki.dwFlags & 2 ? "up" : "down");
        else if (inputs[i].type == 0)
            fprintf(f, "mouse flags=0x%04X data=%d\n", inputs[i].u.mi.dwFlags, (int32_t)inputs[i].u.mi.mouseData);
    }
    if (f) fclose(f);
    pthread_mutex_unlock(&g_lock);
    return count;
}

int SystemParametersInfoW(uint32_t action, uint32_t param, void *pvParam, uint32_t winIni)
{
    (void)pvParam; (void)winIni;
    const char *path = getenv("USER32_INPUT_LOG");
    pthread_mutex_lock(&g_lock);
    FILE *f = path && *path ? fopen(path, "a") : NULL;
    if (f) { fprintf(f, "spi action=0x%04X param=%u\n", action, param); fclose(f); }
    pthread_mutex_unlock(&g_lock);
    return 1;
}
