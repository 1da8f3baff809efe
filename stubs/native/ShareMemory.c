/* Stand-in for the shared memory library: named memory that processes share through a file under /dev/shm
   (named /qe_<name>, or /qe_<scope>_<name> when the setting QE_SHM_SCOPE is set). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <fcntl.h>
#include <unistd.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include "common.h"

#define HM_TRUE 1
#define HM_FALSE 0

typedef struct { void *base; uint32_t size; } SHM;

static void shm_name(const uint16_t *name, char *out, size_t n)
{
    char u8[512];
    u16_to_utf8(name, u8, sizeof u8);
    for (char *p = u8; *p; p++)
        if (*p == '/' || *p == '\\') *p = '_';
    const char *scope = getenv("QE_SHM_SCOPE");
    if (scope && *scope) snprintf(out, n, "/qe_%s_%s", scope, u8);
    else snprintf(out, n, "/qe_%s", u8);
}

static SHM *map(int fd, uint32_t size)
{
    void *base = mmap(NULL, size, PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
    close(fd);
    if (base == MAP_FAILED) return NULL;
    SHM *s = malloc(sizeof *s);
    s->base = base;
    s->size = size;
    return s;
}

int QESHMInitialize(const char *logPath) { (void)logPath; return HM_TRUE; }
void QESHMUninitialize(void) {}

/* Creates (or takes over) the named memory with at least size bytes. */
void *QESHMCreate(uint32_t size, const uint16_t *name)
{
    char n[600];
    shm_name(name, n, sizeof n);
    int fd = shm_open(n, O_RDWR | O_CREAT, 0666);
    if (fd < 0) return NULL;
    struct stat st;
    if (fstat(fd, &st) < 0 || ((uint64_t)st.st_size < size && ftruncate(fd, size) < 0)) { close(fd); return NULL; }
    return map(fd, size);
}

/* Opens named memory that a process created; fails when there is none. */
void *QESHMOpen(uint32_t size, const uint16_t *name)
{
    char n[600];
    shm_name(name, n, sizeof n);
    int fd = shm_open(n, O_RDWR, 0);
    if (fd < 0) return NULL;
    struct stat st;
    if (fstat(fd, &st) < 0 || (uint64_t)st.st_size < size) { close(fd); return NULL; }
    return map(fd, size);
}

void QESHMClose(void *h)
{
    SHM *s = h;
    if (!s) return;
    munmap(s->base, s->size);
    free(s);
}

int QESHMRead(void *h, void *buffer, uint32_t size)
{
    SHM *s = h;
    if (!s || !buffer || size > s->size) return HM_FALSE;
    __sync_synchronize();
    memcpy(buffer, s->base, size);
    return HM_TRUE;
}

int QESHMWrite(void *h, const void *buffer, uint32_t size)
{
    SHM *s = h;
    if (!s || !buffer || size > s->size) return HM_FALSE;
    memcpy(s->base, buffer, size);
    __sync_synchronize();
    return HM_TRUE;
}
