/* Stand-in for the IPC library: a service and its clients exchange messages over 127.0.0.1 TCP,
 * on named channels, with synchronous requests, consistent messages and reference counted targets. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <errno.h>
#include <time.h>
#include <unistd.h>
#include <pthread.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <sys/socket.h>
#include "common.h"

#define HM_TRUE 1
#define HM_FALSE 0

enum { F_HELLO = 1, F_OPEN, F_CLOSE, F_MSG, F_REPLY, F_RESEND };

typedef struct { uint32_t type, chan, len; } FRAME;   /* followed by len bytes */
typedef struct { uint32_t MsgID, Length; } IPC_MSG;   /* Length counts the header too */

typedef void (*ClientConnectedProc)(void *ctx, const uint16_t *id, const uint16_t *info);
typedef void (*ClientMessageProc)(void *ctx, void *hTarget, void *msg);
typedef void (*ServiceStateProc)(void *ctx);
typedef void (*ServiceMessageProc)(void *ctx, void *msg);

typedef struct { ClientConnectedProc OnClientConnected, OnClientDisconnected; } SERVICE_CALLBACKS;
typedef struct { ClientMessageProc OnClientMessage; } SERVICE_IPC_CALLBACKS;
typedef struct { ServiceStateProc OnServiceConnected, OnServiceDisconnected; } CLIENT_CALLBACKS;
typedef struct { ServiceMessageProc OnServiceMessage; } CLIENT_IPC_CALLBACKS;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_cond = PTHREAD_COND_INITIALIZER;
static FILE *g_log;

static void ipc_log(const char *fmt, ...)
{
    if (!g_log) return;
    va_list ap;
    va_start(ap, fmt);
    pthread_mutex_lock(&g_lock);
    vfprintf(g_log, fmt, ap);
    fputc('\n', g_log);
    fflush(g_log);
    pthread_mutex_unlock(&g_lock);
    va_end(ap);
}

static uint16_t *u16_dup(const uint16_t *s)
{
    size_t n = u16_len(s);
    uint16_t *d = malloc((n + 1) * 2);
    if (n) memcpy(d, s, n * 2);
    d[n] = 0;
    return d;
}

static int u16_eq(const uint16_t *a, const uint16_t *b)
{
    size_t n = u16_len(a);
    return n == u16_len(b) && memcmp(a, b, n * 2) == 0;
}

static int write_all(int fd, const void *p, size_t n)
{
    const char *c = p;
    while (n) {
        ssize_t w = send(fd, c, n, MSG_NOSIGNAL);
        if (w < 0 && errno == EINTR) continue;
        if (w <= 0) return 0;
        c += w; n -= (size_t)w;
    }
    return 1;
}

static int read_all(int fd, void *p, size_t n)
{
    char *c = p;
    while (n) {
        ssize_t r = recv(fd, c, n, 0);
        if (r < 0 && errno == EINTR) continue;
        if (r <= 0) return 0;
        c += r; n -= (size_t)r;
    }
    return 1;
}

static int write_frame(int fd, uint32_t type, uint32_t chan, const void *a, uint32_t alen, const void *b, uint32_t blen)
{
    FRAME f = { type, chan, alen + blen };
    return fd >= 0 && write_all(fd, &f, sizeof f) && (!alen || write_all(fd, a, alen)) && (!blen || write_all(fd, b, blen));
}

/* Sends one frame; wlock serialises the writers of one socket and guards its closing. */
static int send_frame(const int *fd, pthread_mutex_t *wlock, uint32_t type, uint32_t chan, const void *a, uint32_t alen, const void *b, uint32_t blen)
{
    pthread_mutex_lock(wlock);
    int ok = write_frame(*fd, type, chan, a, alen, b, blen);
    pthread_mutex_unlock(wlock);
    return ok;
}

static void close_socket(int *fd, pthread_mutex_t *wlock)
{
    pthread_mutex_lock(wlock);
    close(*fd);
    *fd = -1;
    pthread_mutex_unlock(wlock);
}

static void *read_frame(int fd, FRAME *f)
{
    if (!read_all(fd, f, sizeof *f) || f->len > (64u << 20)) return NULL;
    char *p = malloc(f->len + 2);
    if (f->len && !read_all(fd, p, f->len)) { free(p); return NULL; }
    p[f->len] = p[f->len + 1] = 0;
    return p;
}

static uint32_t msg_len(const void *msg)
{
    uint32_t n = ((const IPC_MSG *)msg)->Length;
    return n < sizeof(IPC_MSG) ? (uint32_t)sizeof(IPC_MSG) : n;
}

/* ------------------------------------------------------------------ service side */

typedef struct SERVICE SERVICE;
typedef struct SIPC SIPC;

typedef struct CHAN {   /* a channel that the client opened: its id on the connection and its name */
    uint32_t id;
    uint16_t *name;
    struct CHAN *next;
} CHAN;

typedef struct CONN {
    SERVICE *service;
    int fd;
    int alive, hello;
    int refs;
    uint16_t *id, *info;
    pthread_mutex_t wlock;
    CHAN *chans;
    struct CONN *next;
} CONN;

typedef struct TARGET {
    CONN *conn;
    uint32_t chan;
    int refs;
    struct TARGET *next;
} TARGET;

struct SIPC {
    SERVICE *service;
    uint16_t *name;
    void *ctx;
    SERVICE_IPC_CALLBACKS cb;
    int autoRelease, closed, busy;
    SIPC *next;
};

struct SERVICE {
    int fd;
    void *ctx;
    SERVICE_CALLBACKS cb;
    int stopping, readers;
    pthread_t acceptThread;
    CONN *conns;
    SIPC *ipcs;
    TARGET *targets;
};

static __thread void *t_dispatching;   /* the channel whose callback runs on this thread */

static void conn_release(CONN *c)   /* g_lock held */
{
    if (--c->refs > 0) return;
    for (CONN **pp = &c->service->conns; *pp; pp = &(*pp)->next)
        if (*pp == c) { *pp = c->next; break; }
    while (c->chans) { CHAN *h = c->chans; c->chans = h->next; free(h->name); free(h); }
    free(c->id); free(c->info);
    pthread_mutex_destroy(&c->wlock);
    free(c);
}

static TARGET *target_get(CONN *c, uint32_t chan)   /* g_lock held; returns a new reference */
{
    TARGET *t;
    for (t = c->service->targets; t; t = t->next)
        if (t->conn == c && t->chan == chan) break;
    if (!t) {
        t = calloc(1, sizeof *t);
        t->conn = c; t->chan = chan; t->refs = 1;   /* the reference of the list */
        c->refs++;
        t->next = c->service->targets;
        c->service->targets = t;
    }
    t->refs++;
    return t;
}

static void target_release(TARGET *t)   /* g_lock held */
{
    if (--t->refs > 0) return;
    SERVICE *s = t->conn->service;
    for (TARGET **pp = &s->targets; *pp; pp = &(*pp)->next)
        if (*pp == t) { *pp = t->next; break; }
    conn_release(t->conn);
    free(t);
}

static CHAN **find_chan(CONN *c, uint32_t id)   /* g_lock held */
{
    CHAN **pp = &c->chans;
    while (*pp && (*pp)->id != id) pp = &(*pp)->next;
    return pp;
}

static SIPC *find_sipc(SERVICE *s, const uint16_t *name)
{
    for (SIPC *i = s->ipcs; i; i = i->next)
        if (!i->closed && name && u16_eq(i->name, name)) return i;
    return NULL;
}

static void *conn_reader(void *arg)
{
    CONN *c = arg;
    SERVICE *s = c->service;
    FRAME f;
    char *p;
    while ((p = read_frame(c->fd, &f))) {
        if (f.type == F_HELLO) {
            uint16_t *id = (uint16_t *)p, *info = id + u16_len(id) + 1;
            pthread_mutex_lock(&g_lock);
            c->id = u16_dup(id); c->info = u16_dup(info); c->hello = 1;
            pthread_mutex_unlock(&g_lock);
            if (s->cb.OnClientConnected) s->cb.OnClientConnected(s->ctx, c->id, c->info);
            free(p);
        } else if (f.type == F_OPEN) {
            pthread_mutex_lock(&g_lock);
            CHAN **pp = find_chan(c, f.chan);
            if (!*pp) { *pp = calloc(1, sizeof **pp); (*pp)->id = f.chan; }
            free((*pp)->name);
            (*pp)->name = u16_dup((uint16_t *)p);
            pthread_mutex_unlock(&g_lock);
            free(p);
        } else if (f.type == F_CLOSE) {
            pthread_mutex_lock(&g_lock);
            CHAN **pp = find_chan(c, f.chan), *h = *pp;
            if (h) { *pp = h->next; free(h->name); free(h); }
            for (TARGET *t = s->targets; t; t = t->next)
                if (t->conn == c && t->chan == f.chan) { t->chan = 0xFFFFFFFF; target_release(t); break; }
            pthread_mutex_unlock(&g_lock);
            free(p);
        } else if (f.type == F_MSG && f.len >= sizeof(IPC_MSG)) {
            pthread_mutex_lock(&g_lock);
            CHAN *h = *find_chan(c, f.chan);
            SIPC *ipc = h ? find_sipc(s, h->name) : NULL;
            TARGET *t = NULL;
            if (ipc) { ipc->busy++; t = target_get(c, f.chan); }
            pthread_mutex_unlock(&g_lock);
            if (!ipc) { ipc_log("no service channel for message %u", ((IPC_MSG *)p)->MsgID); free(p); continue; }
            void *prev = t_dispatching;
            t_dispatching = ipc;
            ipc->cb.OnClientMessage(ipc->ctx, t, p);
            t_dispatching = prev;
            int autoRelease = ipc->autoRelease;
            pthread_mutex_lock(&g_lock);
            target_release(t);
            ipc->busy--;
            pthread_cond_broadcast(&g_cond);
            pthread_mutex_unlock(&g_lock);
            if (autoRelease) free(p);
        } else {
            free(p);
        }
    }
    pthread_mutex_lock(&g_lock);
    c->alive = 0;
    pthread_mutex_unlock(&g_lock);
    if (c->hello && s->cb.OnClientDisconnected) s->cb.OnClientDisconnected(s->ctx, c->id, c->info);
    close_socket(&c->fd, &c->wlock);
    pthread_mutex_lock(&g_lock);
    for (TARGET *t = s->targets, *n; t; t = n) {   /* drop the list's references of this client */
        n = t->next;
        if (t->conn == c && t->chan != 0xFFFFFFFF) { t->chan = 0xFFFFFFFF; target_release(t); }
    }
    conn_release(c);
    s->readers--;
    pthread_cond_broadcast(&g_cond);
    pthread_mutex_unlock(&g_lock);
    return NULL;
}

static void *accept_loop(void *arg)
{
    SERVICE *s = arg;
    for (;;) {
        int fd = accept(s->fd, NULL, NULL);
        if (fd < 0) {
            if (errno == EINTR || errno == ECONNABORTED) continue;
            break;
        }
        pthread_mutex_lock(&g_lock);
        if (s->stopping) { pthread_mutex_unlock(&g_lock); close(fd); break; }
        int one = 1;
        setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
        CONN *c = calloc(1, sizeof *c);
        c->service = s; c->fd = fd; c->alive = 1; c->refs = 1;
        pthread_mutex_init(&c->wlock, NULL);
        c->next = s->conns;
        s->conns = c;
        s->readers++;
        pthread_t th;
        pthread_create(&th, NULL, conn_reader, c);
        pthread_detach(th);
        pthread_mutex_unlock(&g_lock);
    }
    return NULL;
}

int QEIInitialize(const char *logPath)
{
    pthread_mutex_lock(&g_lock);
    if (!g_log && logPath && *logPath) g_log = fopen(logPath, "a");
    pthread_mutex_unlock(&g_lock);
    return HM_TRUE;
}

void QEIUninitialize(void)
{
    pthread_mutex_lock(&g_lock);
    if (g_log) fclose(g_log);
    g_log = NULL;
    pthread_mutex_unlock(&g_lock);
}

static int listen_on(uint16_t port)
{
    int fd = socket(AF_INET, SOCK_STREAM, 0), one = 1;
    struct sockaddr_in a = { .sin_family = AF_INET, .sin_port = htons(port), .sin_addr.s_addr = htonl(INADDR_LOOPBACK) };
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (bind(fd, (struct sockaddr *)&a, sizeof a) < 0 || listen(fd, 64) < 0) { close(fd); return -1; }
    return fd;
}

/* Listens on *port (on another free port when it is taken) and writes the port used back. */
void *QEIRegisterAsService(uint16_t *port, void *ctx, const SERVICE_CALLBACKS *cb)
{
    int fd = listen_on(*port);
    if (fd < 0) fd = listen_on(0);
    if (fd < 0) { ipc_log("service: listen failed on %u", *port); return NULL; }
    struct sockaddr_in a;
    socklen_t n = sizeof a;
    getsockname(fd, (struct sockaddr *)&a, &n);
    *port = ntohs(a.sin_port);
    SERVICE *s = calloc(1, sizeof *s);
    s->fd = fd; s->ctx = ctx;
    if (cb) s->cb = *cb;
    pthread_create(&s->acceptThread, NULL, accept_loop, s);
    ipc_log("service listening on %u", *port);
    return s;
}

int QEIUnregisterService(void *h)
{
    SERVICE *s = h;
    if (!s) return HM_FALSE;
    pthread_mutex_lock(&g_lock);
    s->stopping = 1;
    pthread_mutex_unlock(&g_lock);
    shutdown(s->fd, SHUT_RDWR);
    close(s->fd);
    pthread_join(s->acceptThread, NULL);
    pthread_mutex_lock(&g_lock);
    for (CONN *c = s->conns; c; c = c->next)
        if (c->fd >= 0) shutdown(c->fd, SHUT_RDWR);
    while (s->readers > 0) pthread_cond_wait(&g_cond, &g_lock);
    int targetsLeft = s->targets != NULL;   /* targets still held by the caller keep the service */
    while (!targetsLeft && s->ipcs) { SIPC *i = s->ipcs; s->ipcs = i->next; free(i->name); free(i); }
    pthread_mutex_unlock(&g_lock);
    if (!targetsLeft) free(s);
    return HM_TRUE;
}

static int send_to_target(TARGET *t, uint32_t type, const void *msg);

void *QEIStartIPC(void *hService, const uint16_t *name, void *ctx, const SERVICE_IPC_CALLBACKS *cb, int autoRelease)
{
    SERVICE *s = hService;
    if (!s || !name || !cb || !cb->OnClientMessage) return NULL;
    pthread_mutex_lock(&g_lock);
    if (find_sipc(s, name)) { pthread_mutex_unlock(&g_lock); return NULL; }
    SIPC *i = calloc(1, sizeof *i);
    i->service = s; i->name = u16_dup(name); i->ctx = ctx; i->cb = *cb; i->autoRelease = autoRelease;
    i->next = s->ipcs;
    s->ipcs = i;
    TARGET *list[1024];   /* the clients that opened the channel before it started send their consistent messages again */
    int n = 0;
    for (CONN *c = s->conns; c; c = c->next)
        for (CHAN *h = c->chans; h && c->alive && n < 1024; h = h->next)
            if (u16_eq(h->name, name)) list[n++] = target_get(c, h->id);
    pthread_mutex_unlock(&g_lock);
    static const IPC_MSG none;
    for (int k = 0; k < n; k++) send_to_target(list[k], F_RESEND, &none);
    pthread_mutex_lock(&g_lock);
    for (int k = 0; k < n; k++) target_release(list[k]);
    pthread_mutex_unlock(&g_lock);
    return i;
}

/* Closes a channel; waits for its running callbacks unless called from one of them. */
int QEICloseServiceIPC(void *h)
{
    SIPC *i = h;
    if (!i) return HM_FALSE;
    pthread_mutex_lock(&g_lock);
    i->closed = 1;
    while (i->busy > (t_dispatching == i ? 1 : 0)) pthread_cond_wait(&g_cond, &g_lock);
    pthread_mutex_unlock(&g_lock);
    return HM_TRUE;   /* kept until the service goes: late callbacks may still name it */
}

static int send_to_target(TARGET *t, uint32_t type, const void *msg)
{
    if (!t || !msg) return HM_FALSE;
    pthread_mutex_lock(&g_lock);
    uint32_t chan = t->conn->alive ? t->chan : 0xFFFFFFFF;
    pthread_mutex_unlock(&g_lock);
    if (chan == 0xFFFFFFFF) return HM_FALSE;
    return send_frame(&t->conn->fd, &t->conn->wlock, type, chan, msg, msg_len(msg), NULL, 0) ? HM_TRUE : HM_FALSE;
}

int QEISendMsgToTarget(void *hTarget, const void *msg) { return send_to_target(hTarget, F_MSG, msg); }
int QEISendMsgToTargetByteArray(void *hTarget, const void *msg) { return send_to_target(hTarget, F_MSG, msg); }
int QEIReplyMsgToTarget(void *hTarget, const void *msg) { return send_to_target(hTarget, F_REPLY, msg); }
int QEIReplyMsgToTargetByteArray(void *hTarget, const void *msg) { return send_to_target(hTarget, F_REPLY, msg); }

/* Sends to every client that has the channel open. */
int QEISendMsgToClient(void *hIPC, const void *msg)
{
    SIPC *i = hIPC;
    if (!i || !msg) return HM_FALSE;
    TARGET *list[1024];
    int n = 0;
    pthread_mutex_lock(&g_lock);
    for (CONN *c = i->service->conns; c; c = c->next)
        for (CHAN *h = c->chans; h && c->alive && n < 1024; h = h->next)
            if (u16_eq(h->name, i->name)) list[n++] = target_get(c, h->id);
    pthread_mutex_unlock(&g_lock);
    for (int k = 0; k < n; k++) send_to_target(list[k], F_MSG, msg);
    pthread_mutex_lock(&g_lock);
    for (int k = 0; k < n; k++) target_release(list[k]);
    pthread_mutex_unlock(&g_lock);
    return HM_TRUE;
}
int QEISendMsgToClientByteArray(void *hIPC, const void *msg) { return QEISendMsgToClient(hIPC, msg); }

int QEIReleaseClientMsg(void *hIPC, void *msg)
{
    (void)hIPC;
    free(msg);
    return HM_TRUE;
}

int QEIReferClientTarget(void *hTarget)
{
    if (!hTarget) return HM_FALSE;
    pthread_mutex_lock(&g_lock);
    ((TARGET *)hTarget)->refs++;
    pthread_mutex_unlock(&g_lock);
    return HM_TRUE;
}

int QEIReleaseClientTarget(void *hTarget)
{
    if (!hTarget) return HM_FALSE;
    pthread_mutex_lock(&g_lock);
    target_release(hTarget);
    pthread_mutex_unlock(&g_lock);
    return HM_TRUE;
}

const uint16_t *QEIGetClientID(void *hTarget)
{
    static const uint16_t empty[1];
    TARGET *t = hTarget;
    return t && t->conn->id ? t->conn->id : empty;
}

int QEIIsClientValid(void *hTarget)
{
    TARGET *t = hTarget;
    if (!t) return HM_FALSE;
    pthread_mutex_lock(&g_lock);
    int ok = t->conn->alive && t->chan != 0xFFFFFFFF;
    pthread_mutex_unlock(&g_lock);
    return ok ? HM_TRUE : HM_FALSE;
}

/* ------------------------------------------------------------------ client side */

typedef struct CLIENT CLIENT;

typedef struct CMSG {   /* consistent message: sent again after each reconnection */
    struct CIPC *ipc;
    void *msg;
    struct CMSG *next;
} CMSG;

typedef struct CIPC {
    CLIENT *client;
    uint32_t chan;
    uint16_t *name;
    void *ctx;
    CLIENT_IPC_CALLBACKS cb;
    int autoRelease, closed, busy;
    uint32_t waitID;      /* expected reply of the pending synchronous request, or 0 */
    int waiting;
    void *reply;
    struct CIPC *next;
} CIPC;

typedef struct QITEM { CIPC *ipc; void *msg; struct QITEM *next; } QITEM;

struct CLIENT {
    uint16_t port;
    uint16_t *id, *info;
    void *ctx;
    CLIENT_CALLBACKS cb;
    int hasCallbacks;
    int fd, connected, stopping;
    uint32_t nextChan;
    pthread_mutex_t wlock;
    pthread_t reader, dispatcher;
    CIPC *ipcs;
    CMSG *cmsgs;
    QITEM *qhead, *qtail;
};

static void client_queue(CLIENT *c, CIPC *ipc, void *msg)   /* g_lock held */
{
    QITEM *q = calloc(1, sizeof *q);
    q->ipc = ipc; q->msg = msg;
    if (c->qtail) c->qtail->next = q; else c->qhead = q;
    c->qtail = q;
    ipc->busy++;
    pthread_cond_broadcast(&g_cond);
}

/* Runs the message callbacks of one client in order, apart from its socket reader. */
static void *client_dispatcher(void *arg)
{
    CLIENT *c = arg;
    pthread_mutex_lock(&g_lock);
    for (;;) {
        while (!c->qhead && !c->stopping) pthread_cond_wait(&g_cond, &g_lock);
        if (!c->qhead) break;
        QITEM *q = c->qhead;
        c->qhead = q->next;
        if (!c->qhead) c->qtail = NULL;
        CIPC *ipc = q->ipc;
        int run = !ipc->closed;
        pthread_mutex_unlock(&g_lock);
        if (run) {
            void *prev = t_dispatching;
            t_dispatching = ipc;
            ipc->cb.OnServiceMessage(ipc->ctx, q->msg);
            t_dispatching = prev;
        }
        if (!run || ipc->autoRelease) free(q->msg);
        free(q);
        pthread_mutex_lock(&g_lock);
        ipc->busy--;
        pthread_cond_broadcast(&g_cond);
    }
    pthread_mutex_unlock(&g_lock);
    return NULL;
}

static int client_connect(CLIENT *c)
{
    int fd = socket(AF_INET, SOCK_STREAM, 0), one = 1;
    struct sockaddr_in a = { .sin_family = AF_INET, .sin_port = htons(c->port), .sin_addr.s_addr = htonl(INADDR_LOOPBACK) };
    if (connect(fd, (struct sockaddr *)&a, sizeof a) < 0) { close(fd); return -1; }
    setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
    return fd;
}

/* Sends the client's hello, its open channels and its consistent messages on a new connection. */
static void client_introduce(CLIENT *c, int fd)
{
    size_t ni = u16_len(c->id) + 1, nf = u16_len(c->info) + 1;
    typedef struct { uint32_t type, chan; void *data; uint32_t len; } OUT;
    OUT out[1024];
    int n = 0;
    pthread_mutex_lock(&c->wlock);
    c->fd = fd;
    write_frame(fd, F_HELLO, 0, c->id, (uint32_t)ni * 2, c->info, (uint32_t)nf * 2);
    pthread_mutex_lock(&g_lock);
    c->connected = 1;   /* from here QEIConnectIPC sends its own open */
    for (CIPC *i = c->ipcs; i && n < 512; i = i->next)
        if (!i->closed) out[n++] = (OUT){ F_OPEN, i->chan, u16_dup(i->name), (uint32_t)(u16_len(i->name) + 1) * 2 };
    int first = n;
    for (CMSG *m = c->cmsgs; m && n < 1024; m = m->next)
        if (!m->ipc->closed) {
            out[n] = (OUT){ F_MSG, m->ipc->chan, malloc(msg_len(m->msg)), msg_len(m->msg) };
            memcpy(out[n++].data, m->msg, msg_len(m->msg));
        }
    pthread_cond_broadcast(&g_cond);
    pthread_mutex_unlock(&g_lock);
    for (int k = 0; k < first; k++) write_frame(fd, out[k].type, out[k].chan, out[k].data, out[k].len, NULL, 0);
    for (int k = n - 1; k >= first; k--) write_frame(fd, out[k].type, out[k].chan, out[k].data, out[k].len, NULL, 0);   /* oldest first */
    pthread_mutex_unlock(&c->wlock);
    for (int k = 0; k < n; k++) free(out[k].data);
}

/* Sends the consistent messages of one channel again, oldest first: the service side of the channel has just started. */
static void client_resend(CLIENT *c, uint32_t chan)
{
    void *out[256];
    int n = 0;
    pthread_mutex_lock(&g_lock);
    for (CMSG *m = c->cmsgs; m && n < 256; m = m->next)
        if (m->ipc->chan == chan && !m->ipc->closed) {
            out[n] = malloc(msg_len(m->msg));
            memcpy(out[n++], m->msg, msg_len(m->msg));
        }
    pthread_mutex_unlock(&g_lock);
    while (n-- > 0) { send_frame(&c->fd, &c->wlock, F_MSG, chan, out[n], msg_len(out[n]), NULL, 0); free(out[n]); }
}

static void *client_reader(void *arg)
{
    CLIENT *c = arg;
    while (1) {
        pthread_mutex_lock(&g_lock);
        int stop = c->stopping;
        pthread_mutex_unlock(&g_lock);
        if (stop) break;
        int fd = client_connect(c);
        if (fd < 0) { usleep(100 * 1000); continue; }
        pthread_mutex_lock(&g_lock);
        stop = c->stopping;
        pthread_mutex_unlock(&g_lock);
        if (stop) { close(fd); break; }
        client_introduce(c, fd);
        if (c->hasCallbacks && c->cb.OnServiceConnected) c->cb.OnServiceConnected(c->ctx);
        FRAME f;
        char *p;
        while ((p = read_frame(fd, &f))) {
            if (f.type == F_RESEND) { free(p); client_resend(c, f.chan); continue; }
            if ((f.type != F_MSG && f.type != F_REPLY) || f.len < sizeof(IPC_MSG)) { free(p); continue; }
            pthread_mutex_lock(&g_lock);
            CIPC *ipc = c->ipcs;
            while (ipc && ipc->chan != f.chan) ipc = ipc->next;
            if (!ipc || ipc->closed) free(p);
            else if (f.type == F_REPLY && ipc->waiting && !ipc->reply && ((IPC_MSG *)p)->MsgID == ipc->waitID) {
                ipc->reply = p;
                pthread_cond_broadcast(&g_cond);
            } else client_queue(c, ipc, p);
            pthread_mutex_unlock(&g_lock);
        }
        pthread_mutex_lock(&g_lock);
        c->connected = 0;
        pthread_mutex_unlock(&g_lock);
        close_socket(&c->fd, &c->wlock);
        pthread_mutex_lock(&g_lock);
        stop = c->stopping;
        pthread_cond_broadcast(&g_cond);
        pthread_mutex_unlock(&g_lock);
        if (c->hasCallbacks && c->cb.OnServiceDisconnected) c->cb.OnServiceDisconnected(c->ctx);
        if (stop) break;
        usleep(100 * 1000);
    }
    return NULL;
}

/* Registers a client of the service on the port; it connects (and reconnects) in the background. */
void *QEIRegisterAsClient(uint16_t port, const uint16_t *id, const uint16_t *info, void *ctx, const CLIENT_CALLBACKS *cb)
{
    CLIENT *c = calloc(1, sizeof *c);
    c->port = port; c->id = u16_dup(id); c->info = u16_dup(info); c->ctx = ctx; c->fd = -1; c->nextChan = 1;
    if (cb) { c->cb = *cb; c->hasCallbacks = 1; }
    pthread_mutex_init(&c->wlock, NULL);
    pthread_create(&c->dispatcher, NULL, client_dispatcher, c);
    pthread_create(&c->reader, NULL, client_reader, c);
    /* give a running service the chance to be reached before the first message */
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    ts.tv_sec += 1;
    pthread_mutex_lock(&g_lock);
    while (!c->connected && pthread_cond_timedwait(&g_cond, &g_lock, &ts) == 0) {}
    pthread_mutex_unlock(&g_lock);
    return c;
}

int QEIUnregisterClient(void *h)
{
    CLIENT *c = h;
    if (!c) return HM_FALSE;
    pthread_mutex_lock(&g_lock);
    c->stopping = 1;
    pthread_cond_broadcast(&g_cond);
    pthread_mutex_unlock(&g_lock);
    pthread_mutex_lock(&c->wlock);
    if (c->fd >= 0) shutdown(c->fd, SHUT_RDWR);
    pthread_mutex_unlock(&c->wlock);
    pthread_join(c->reader, NULL);
    if (pthread_equal(pthread_self(), c->dispatcher)) { pthread_detach(c->dispatcher); return HM_TRUE; }
    pthread_join(c->dispatcher, NULL);
    while (c->cmsgs) { CMSG *m = c->cmsgs; c->cmsgs = m->next; free(m->msg); free(m); }
    while (c->ipcs) { CIPC *i = c->ipcs; c->ipcs = i->next; free(i->name); free(i->reply); free(i); }
    free(c->id); free(c->info);
    free(c);
    return HM_TRUE;
}

void *QEIConnectIPC(void *hClient, const uint16_t *name, void *ctx, const CLIENT_IPC_CALLBACKS *cb, int autoRelease)
{
    CLIENT *c = hClient;
    if (!c || !name || !cb || !cb->OnServiceMessage) return NULL;
    pthread_mutex_lock(&g_lock);
    CIPC *i = calloc(1, sizeof *i);
    i->client = c; i->chan = c->nextChan++; i->name = u16_dup(name); i->ctx = ctx; i->cb = *cb; i->autoRelease = autoRelease;
    i->next = c->ipcs;
    c->ipcs = i;
    int connected = c->connected;
    pthread_mutex_unlock(&g_lock);
    if (connected) send_frame(&c->fd, &c->wlock, F_OPEN, i->chan, i->name, (uint32_t)(u16_len(i->name) + 1) * 2, NULL, 0);
    return i;
}

int QEICloseClientIPC(void *h)
{
    CIPC *i = h;
    if (!i) return HM_FALSE;
    CLIENT *c = i->client;
    pthread_mutex_lock(&g_lock);
    i->closed = 1;
    int connected = c->connected;
    pthread_mutex_unlock(&g_lock);
    if (connected) send_frame(&c->fd, &c->wlock, F_CLOSE, i->chan, NULL, 0, NULL, 0);
    pthread_mutex_lock(&g_lock);
    while (i->busy > (t_dispatching == i ? 1 : 0)) pthread_cond_wait(&g_cond, &g_lock);
    pthread_mutex_unlock(&g_lock);
    return HM_TRUE;   /* kept until the client goes */
}

static int client_send(CIPC *i, const void *msg)
{
    if (!i || !msg || i->closed) return HM_FALSE;
    CLIENT *c = i->client;
    pthread_mutex_lock(&g_lock);
    int connected = c->connected;
    pthread_mutex_unlock(&g_lock);
    if (!connected) return HM_FALSE;
    return send_frame(&c->fd, &c->wlock, F_MSG, i->chan, msg, msg_len(msg), NULL, 0) ? HM_TRUE : HM_FALSE;
}

int QEISendMsgToService(void *hIPC, const void *msg) { return client_send(hIPC, msg); }
int QEISendMsgToServiceByteArray(void *hIPC, const void *msg) { return client_send(hIPC, msg); }

/* Sends msg and waits up to timeout ms for the reply with expectedID; release it with QEIReleaseServiceMsg. */
void *QEISendSyncMsgToService(void *hIPC, const void *msg, uint32_t expectedID, uint32_t timeout)
{
    CIPC *i = hIPC;
    if (!i || !msg) return NULL;
    pthread_mutex_lock(&g_lock);
    while (i->waiting) pthread_cond_wait(&g_cond, &g_lock);   /* one request at a time a channel */
    i->waiting = 1; i->waitID = expectedID; i->reply = NULL;
    pthread_mutex_unlock(&g_lock);
    void *reply = NULL;
    if (client_send(i, msg)) {
        struct timespec ts;
        clock_gettime(CLOCK_REALTIME, &ts);
        ts.tv_sec += timeout / 1000;
        ts.tv_nsec += (long)(timeout % 1000) * 1000000L;
        if (ts.tv_nsec >= 1000000000L) { ts.tv_sec++; ts.tv_nsec -= 1000000000L; }
        pthread_mutex_lock(&g_lock);
        while (!i->reply && i->client->connected) {
            if (timeout == 0xFFFFFFFF) pthread_cond_wait(&g_cond, &g_lock);
            else if (pthread_cond_timedwait(&g_cond, &g_lock, &ts) != 0) break;
        }
        pthread_mutex_unlock(&g_lock);
    }
    pthread_mutex_lock(&g_lock);
    reply = i->reply;
    i->reply = NULL; i->waiting = 0;
    pthread_cond_broadcast(&g_cond);
    pthread_mutex_unlock(&g_lock);
    return reply;
}
void *QEISendSyncMsgToServiceByteArray(void *hIPC, const void *msg, uint32_t expectedID, uint32_t timeout)
{
    return QEISendSyncMsgToService(hIPC, msg, expectedID, timeout);
}

int QEIReleaseServiceMsg(void *hIPC, void *msg)
{
    (void)hIPC;
    free(msg);
    return HM_TRUE;
}

/* Sends msg now and again each time the client reconnects, until it is destroyed. */
void *QEICreateConsistentMsg(void *hIPC, const void *msg)
{
    CIPC *i = hIPC;
    if (!i || !msg || i->closed) return NULL;
    CMSG *m = calloc(1, sizeof *m);
    m->ipc = i;
    m->msg = malloc(msg_len(msg));
    memcpy(m->msg, msg, msg_len(msg));
    pthread_mutex_lock(&g_lock);
    m->next = i->client->cmsgs;
    i->client->cmsgs = m;
    pthread_mutex_unlock(&g_lock);
    client_send(i, msg);
    return m;
}
void *QEICreateConsistentMsgByteArray(void *hIPC, const void *msg) { return QEICreateConsistentMsg(hIPC, msg); }

int QEIDestroyConsistentMsg(void *h)
{
    CMSG *m = h;
    if (!m) return HM_FALSE;
    pthread_mutex_lock(&g_lock);
    for (CMSG **pp = &m->ipc->client->cmsgs; *pp; pp = &(*pp)->next)
        if (*pp == m) { *pp = m->next; break; }
    pthread_mutex_unlock(&g_lock);
    free(m->msg);
    free(m);
    return HM_TRUE;
}
