/* Stand-in for the remote control library: the service listens on 127.0.0.1 at the port of its connection info (on a
 * free one when that one is taken, told through OnServicePortChanged); one peer (the phone) at a time talks to it in
 * lines of text: "PAIR <json>" hands the pair info to OnPairSuccessInfo, "<type> <json>" a message to OnMsgCallback;
 * the service's pair answer goes back as "PAIRED <json>" (then the state is PAIRED), its messages as "<type> <json>";
 * a peer that leaves a pairing makes it PAIRED_OFFLINE. No phone app is part of it. */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

typedef void (*LogProc)(void *, const uint16_t *, const uint16_t *, int);
typedef void (*PortProc)(void *, uint16_t);
typedef void (*TextProc)(void *, const uint16_t *);
typedef void (*StatusProc)(void *, int);
typedef void (*MsgProc)(void *, int, const uint16_t *);
typedef struct { LogProc OnLog; PortProc OnPortChanged; TextProc OnPairSuccessInfo; StatusProc OnPairStatusChanged; MsgProc OnMsg; } SERVICE_CALLBACKS;

enum { UNPAIR, PAIRED, PAIRED_OFFLINE };

static SERVICE_CALLBACKS g_callbacks;
static void *g_context;
static int g_listener = -1, g_peer = -1, g_paired;
static pthread_t g_thread;
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;

/* The UTF-16 copy of a UTF-8 text, as the callbacks take their strings (freed by the caller). */
static uint16_t *utf16(const char *s)
{
    size_t n = strlen(s), o = 0;
    uint16_t *out = malloc((n + 1) * sizeof(uint16_t));
    for (const unsigned char *p = (const unsigned char *)s; *p;) {
        uint32_t c = *p++;
        if (c >= 0xF0 && p[0] && p[1] && p[2]) { c = ((c & 7) << 18) | ((p[0] & 0x3F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F); p += 3; }
        else if (c >= 0xE0 && p[0] && p[1]) { c = ((c & 0xF) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0 && p[0]) { c = ((c & 0x1F) << 6) | (p[0] & 0x3F); p += 1; }
        if (c >= 0x10000) { c -= 0x10000; out[o++] = 0xD800 + (c >> 10); c = 0xDC00 + (c & 0x3FF); }
        out[o++] = (uint16_t)c;
    }
    out[o] = 0;
    return out;
}

static int send_line(const char *head, const char *data)
{
    pthread_mutex_lock(&g_lock);
    int ok = g_peer >= 0;
    if (ok) {
        size_t n = strlen(head) + strlen(data) + 3;
        char *line = malloc(n);
        snprintf(line, n, "%s %s\n", head, data);
        ok = send(g_peer, line, strlen(line), MSG_NOSIGNAL) == (ssize_t)strlen(line);
        free(line);
    }
    pthread_mutex_unlock(&g_lock);
    return ok;
}

static void on_line(char *line)
{
    char *space = strchr(line, ' ');
    const char *data = space ? space + 1 : "";
    if (space) *space = 0;
    uint16_t *text = utf16(data);
    if (strcmp(line, "PAIR") == 0) {
        if (g_callbacks.OnPairSuccessInfo) g_callbacks.OnPairSuccessInfo(g_context, text);
    } else if (g_callbacks.OnMsg) {
        g_callbacks.OnMsg(g_context, atoi(line), text);
    }
    free(text);
}

static void *serve(void *arg)
{
    (void)arg;
    for (;;) {
        int peer = accept(g_listener, NULL, NULL);
        if (peer < 0) return NULL;
        pthread_mutex_lock(&g_lock);
        g_peer = peer;
        pthread_mutex_unlock(&g_lock);
        char buffer[65536];
        size_t used = 0;
        ssize_t got;
        while ((got = recv(peer, buffer + used, sizeof(buffer) - 1 - used, 0)) > 0) {
            used += (size_t)got;
            buffer[used] = 0;
            char *start = buffer, *end;
            while ((end = strchr(start, '\n')) != NULL) {
                *end = 0;
                on_line(start);
                start = end + 1;
            }
            used -= (size_t)(start - buffer);
            memmove(buffer, start, used);
            if (used == sizeof(buffer) - 1) used = 0; /* a line too long is dropped */
        }
        pthread_mutex_lock(&g_lock);
        int paired = g_paired;
        if (g_peer == peer) { close(peer); g_peer = -1; }
        g_paired = 0;
        pthread_mutex_unlock(&g_lock);
        if (paired && g_callbacks.OnPairStatusChanged) g_callbacks.OnPairStatusChanged(g_context, PAIRED_OFFLINE);
    }
}

static int listen_on(uint16_t port)
{
    struct sockaddr_in address = { .sin_family = AF_INET, .sin_port = htons(port), .sin_addr.s_addr = htonl(INADDR_LOOPBACK) };
    int s = socket(AF_INET, SOCK_STREAM, 0);
    if (s < 0) return -1;
    if (bind(s, (struct sockaddr *)&address, sizeof(address)) != 0 || listen(s, 1) != 0) { close(s); return -1; }
    return s;
}

int QERCInitialize(const char *logPath) { (void)logPath; return 1; }
void QERCUninitialize(void) {}
const char *QERCGetVersion(void) { return "1,0,0,0"; }

int QERCCreateService(const char *connectionInfo, const SERVICE_CALLBACKS *callbacks, void *context)
{
    if (g_listener >= 0 || !callbacks) return 0;
    const char *port = connectionInfo ? strstr(connectionInfo, "\"Port\":") : NULL;
    uint16_t wanted = port ? (uint16_t)atoi(port + 7) : 0;
    g_callbacks = *callbacks;
    g_context = context;
    g_listener = listen_on(wanted);
    if (g_listener < 0) g_listener = listen_on(0);
    if (g_listener < 0) return 0;
    struct sockaddr_in bound;
    socklen_t length = sizeof(bound);
    getsockname(g_listener, (struct sockaddr *)&bound, &length);
    if (ntohs(bound.sin_port) != wanted && g_callbacks.OnPortChanged) g_callbacks.OnPortChanged(g_context, ntohs(bound.sin_port));
    pthread_create(&g_thread, NULL, serve, NULL);
    return 1;
}

void QERCDestroyService(void)
{
    if (g_listener < 0) return;
    shutdown(g_listener, SHUT_RDWR);
    close(g_listener);
    pthread_mutex_lock(&g_lock);
    if (g_peer >= 0) shutdown(g_peer, SHUT_RDWR);
    g_paired = 0;
    pthread_mutex_unlock(&g_lock);
    pthread_join(g_thread, NULL);
    g_listener = -1;
}

/* The phone's side of the library: not used by the program. */
int QERCConnect(const char *connectionInfo, const void *callbacks, void *context) { (void)connectionInfo; (void)callbacks; (void)context; return 0; }

void QERCDisconnect(int bUnpair)
{
    (void)bUnpair;
    pthread_mutex_lock(&g_lock);
    g_paired = 0;
    if (g_peer >= 0) shutdown(g_peer, SHUT_RDWR);
    pthread_mutex_unlock(&g_lock);
}

int QERCGetConnectionStatus(void) { return g_peer >= 0; }

int QERCSendData(int msgType, const char *data)
{
    char head[16];
    snprintf(head, sizeof(head), "%d", msgType);
    return send_line(head, data ? data : "");
}

int QERCResponsePairInfo(const char *data)
{
    if (!send_line("PAIRED", data ? data : "")) return 0;
    pthread_mutex_lock(&g_lock);
    g_paired = 1;
    pthread_mutex_unlock(&g_lock);
    if (g_callbacks.OnPairStatusChanged) g_callbacks.OnPairStatusChanged(g_context, PAIRED);
    return 1;
}
