/* Stand-in for the StateUI engine: registers classes and states, creates objects and their children,
 * enters and leaves states with their parameters, runs timers and placer animations on its own thread
 * and calls the code back; it draws nothing. It keeps what the code sets on its objects (text, position,
 * opacity, colours, bound values) for the getters, and writes each state entered and each value set
 * into the log file that QESUIInitialize names, so that a run can read them back. */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <pthread.h>
#include <time.h>
#include <dlfcn.h>
#include <libgen.h>
#include <sys/stat.h>
#include "common.h"

#define INVALID_ID 0xffffffffu
#define MAX_PROPS 32

typedef void (*ParamCleaner)(intptr_t param);
typedef intptr_t (*ICreateObject)(intptr_t engineContext, intptr_t hWindow, intptr_t hObject);
typedef void (*IDestroyObject)(intptr_t context);
typedef void (*ISetInt32)(intptr_t context, uint32_t index, int32_t value);
typedef void (*ISetUint32)(intptr_t context, uint32_t index, uint32_t value);
typedef void (*ISetFloat32)(intptr_t context, uint32_t index, float value);
typedef int32_t (*IGetInt32)(intptr_t context, uint32_t index);
typedef uint32_t (*IGetUint32)(intptr_t context, uint32_t index);
typedef float (*IGetFloat32)(intptr_t context, uint32_t index);
typedef void (*ISetColor)(intptr_t context, uint32_t index, uint32_t value);
typedef uint32_t (*IGetColor)(intptr_t context, uint32_t index);
typedef intptr_t (*ICreateState)(intptr_t hState, intptr_t objectContext, intptr_t param);
typedef void (*IStateCall)(intptr_t context);
typedef void (*OnStateEntered)(intptr_t context, intptr_t hTarget, uint32_t stateEnteredID, intptr_t param);
typedef void (*OnCallMethod)(intptr_t context, intptr_t param);
typedef intptr_t (*TextBoxMapText)(intptr_t context, const uint16_t *text);
typedef struct { TextBoxMapText MapText; } TEXT_BOX_TEXT_MAPPER;
typedef uint16_t *(*IOnDynamicTextUpdate)(intptr_t context, const uint16_t *text, const TEXT_BOX_TEXT_MAPPER *mapper, intptr_t mapperContext);

typedef struct {
    ICreateObject CreateObject; IDestroyObject DestroyObject;
    ISetInt32 SetInt32; ISetUint32 SetUint32; ISetFloat32 SetFloat32;
    IGetInt32 GetInt32; IGetUint32 GetUint32; IGetFloat32 GetFloat32;
    ISetColor SetColor; IGetColor GetColor;
} CLASS_CALLBACKS;
typedef struct { ICreateState CreateState; IStateCall OnStateProcess, OnStateBreak, DestroyState; } STATE_CALLBACKS;
typedef struct { IStateCall OnFinished; } FINISH_CALLBACKS; /* PLACER_CALLBACKS, TIMER_CALLBACKS */
typedef struct { OnStateEntered OnEntered; } OBJECT_CALLBACKS;
/* ANIMATION_* and MULTI_ANIMATION_*: every value is 32 bits wide, the items follow at offset 16 */
typedef struct { uint32_t End; float EndPos; void *Easing; } ANIM_ITEM;
typedef struct { float BeginPos; uint32_t ItemCount; uint32_t Begin; uint32_t Pad; ANIM_ITEM Items[]; } ANIM;
typedef struct { const uint16_t *FontName; uint32_t StyleFlag; uint32_t Size; } FONT;
typedef struct { const uint16_t *Key; const uint16_t *Value; } DYNAMIC_TEXT_MAP_ITEM;

typedef struct { char *name; char *construct; CLASS_CALLBACKS cb; int live; } ClassDef;
typedef struct { uint32_t cls; char *name; STATE_CALLBACKS cb; int finished; int live; } StateDef;
typedef struct { const char *name; char type; uint32_t raw; } Prop;
typedef struct { struct Node *target; unsigned tid; uint32_t listen; OnStateEntered cb; } Binding;

enum { N_OBJECT = 1, N_STATE, N_WINDOW, N_PLACER, N_IMAGE, N_GIF, N_GRAPHRES };

typedef struct Engine Engine;
typedef struct Node {
    int kind;
    const char *type;
    unsigned id;
    Engine *eng;
    struct Node *owner, *prev, *next;
    intptr_t ctx;
    int dying;
    /* object */
    uint32_t cls;
    struct Node *window, *cur, *graph;
    /* state */
    uint32_t sid;
    struct Node *obj;
    uint32_t timerSpan, timerCount;
    int timerOnce;
    IStateCall timerCb;
    Binding *binds;
    int nbinds;
    /* placer */
    struct Node *res;
    uint32_t animLeft;
    IStateCall finishCb;
    Prop props[MAX_PROPS];
    int nprops;
    uint16_t *text16;
    char *shown;
    int dynamic;
    IOnDynamicTextUpdate textCb;
    intptr_t textCbCtx;
    /* window */
    struct Node *root;
    char **mapKey, **mapValue;
    int nmap;
    int x, y, shownWindow;
    uint32_t width, height;
    /* image */
    char *path;
    float imgW, imgH;
} Node;

typedef struct Op {
    int enter;
    Node *target;
    unsigned tid;
    uint32_t sid;
    OnCallMethod cb;
    intptr_t param;
    struct Op *next;
} Op;

struct Engine {
    intptr_t ctx;
    ParamCleaner cleaner;
    ClassDef *classes;
    uint32_t nclasses;
    StateDef *states;
    uint32_t nstates;
    Node *root;
    uint32_t rate;
    int running;
    pthread_t thread;
};

static pthread_mutex_t g_lock;
static pthread_once_t g_once = PTHREAD_ONCE_INIT;
static pthread_mutex_t g_qlock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_qcond = PTHREAD_COND_INITIALIZER;
static Op *g_qhead, *g_qtail;
static Node *g_nodes;
static unsigned g_nextId = 1;
static FILE *g_log;

static void init_lock(void)
{
    pthread_mutexattr_t a;
    pthread_mutexattr_init(&a);
    pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&g_lock, &a);
}
static void lock(void) { pthread_once(&g_once, init_lock); pthread_mutex_lock(&g_lock); }
static void unlock(void) { pthread_mutex_unlock(&g_lock); }

static void trace(const char *fmt, ...)
{
    if (!g_log) return;
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    struct tm tm;
    localtime_r(&ts.tv_sec, &tm);
    va_list ap;
    va_start(ap, fmt);
    fprintf(g_log, "%02d:%02d:%02d.%03ld ", tm.tm_hour, tm.tm_min, tm.tm_sec, ts.tv_nsec / 1000000);
    vfprintf(g_log, fmt, ap);
    fputc('\n', g_log);
    fflush(g_log);
    va_end(ap);
}

static char *u8dup(const uint16_t *s)
{
    size_t n = u16_len(s) * 4 + 1;
    char *o = malloc(n);
    return u16_to_utf8(s, o, n);
}

static uint16_t *u16dup(const uint16_t *s)
{
    size_t n = u16_len(s);
    uint16_t *o = malloc((n + 1) * sizeof(uint16_t));
    memcpy(o, s ? s : (const uint16_t *)u"", n * sizeof(uint16_t));
    o[n] = 0;
    return o;
}

/* UTF-8 to UTF-16 into a buffer of n units */
static uint16_t *utf8_to_u16(const char *s, uint16_t *out, size_t n)
{
    size_t o = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (p && *p && o + 2 < n) {
        uint32_t c = *p++;
        if (c >= 0xF0) { c = ((c & 7) << 18) | ((p[0] & 0x3F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F); p += 3; }
        else if (c >= 0xE0) { c = ((c & 15) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0) { c = ((c & 31) << 6) | (p[0] & 0x3F); p += 1; }
        if (c >= 0x10000) { c -= 0x10000; out[o++] = 0xD800 | (c >> 10); out[o++] = 0xDC00 | (c & 0x3FF); }
        else out[o++] = (uint16_t)c;
    }
    out[o] = 0;
    return out;
}

/* ---- nodes ---------------------------------------------------------------------------------- */
static Node *node_new(int kind, const char *type, Engine *e, Node *owner, intptr_t ctx)
{
    Node *n = calloc(1, sizeof(Node));
    n->kind = kind;
    n->type = type;
    n->id = g_nextId++;
    n->eng = e;
    n->owner = owner;
    n->ctx = ctx;
    n->next = g_nodes;
    if (g_nodes) g_nodes->prev = n;
    g_nodes = n;
    return n;
}

static void node_free(Node *n)
{
    if (n->prev) n->prev->next = n->next; else g_nodes = n->next;
    if (n->next) n->next->prev = n->prev;
    free(n->binds);
    free(n->text16);
    free(n->shown);
    free(n->path);
    for (int i = 0; i < n->nmap; i++) { free(n->mapKey[i]); free(n->mapValue[i]); }
    free(n->mapKey);
    free(n->mapValue);
    free(n);
}

static int alive(Node *n, unsigned id)
{
    for (Node *p = g_nodes; p; p = p->next)
        if (p == n && p->id == id) return 1;
    return 0;
}

static ClassDef *class_def(Engine *e, uint32_t cls) { return e && cls < e->nclasses && e->classes[cls].live ? &e->classes[cls] : NULL; }
static StateDef *state_def(Engine *e, uint32_t sid) { return e && sid < e->nstates && e->states[sid].live ? &e->states[sid] : NULL; }

static void clean(Engine *e, intptr_t param) { if (param && e && e->cleaner) e->cleaner(param); }

/* "Class/State" of the state or window that holds a node, for the trace */
static const char *where(Node *n, char *buf, size_t size)
{
    Node *o = n->owner;
    if (o && o->kind == N_STATE && class_def(o->eng, o->obj->cls) && state_def(o->eng, o->sid))
        snprintf(buf, size, "%s/%s", class_def(o->eng, o->obj->cls)->name, state_def(o->eng, o->sid)->name);
    else if (o && o->kind == N_WINDOW)
        snprintf(buf, size, "window#%u", o->id);
    else
        snprintf(buf, size, "engine");
    return buf;
}

static Node *node_window(Node *n)
{
    for (Node *p = n; p; p = p->kind == N_STATE ? p->obj : p->owner) {
        if (p->kind == N_WINDOW) return p;
        if (p->kind == N_OBJECT && p->window) return p->window;
    }
    return NULL;
}

static void object_destroy(Node *o);
static void state_leave(Node *s);

/* destroys what a state, window or object holds */
static void destroy_owned(Node *owner)
{
    for (int again = 1; again;) {
        again = 0;
        for (Node *p = g_nodes; p; p = p->next) {
            if (p->owner != owner || p->dying) continue;
            if (p->kind == N_OBJECT) object_destroy(p);
            else if (p->kind == N_STATE) continue;
            else { destroy_owned(p); node_free(p); }
            again = 1;
            break;
        }
    }
}

static void unbind_target(Node *o)
{
    for (Node *p = g_nodes; p; p = p->next)
        for (int i = p->nbinds - 1; i >= 0; i--)
            if (p->binds[i].target == o) p->binds[i] = p->binds[--p->nbinds];
}

/* ---- states and objects ----------------------------------------------------------------------- */
static void notify_entered(Node *o, uint32_t sid, int finished, intptr_t param)
{
    struct { Node *s; unsigned id; Binding b; } list[64];
    int n = 0;
    for (Node *p = g_nodes; p && n < 64; p = p->next)
        for (int i = 0; i < p->nbinds && n < 64; i++) {
            Binding *b = &p->binds[i];
            if (b->target == o && b->tid == o->id && (b->listen == sid || (b->listen == INVALID_ID && finished))) {
                list[n].s = p; list[n].id = p->id; list[n].b = *b; n++;
            }
        }
    for (int i = 0; i < n; i++)
        if (alive(list[i].s, list[i].id) && list[i].s->ctx)
            list[i].b.cb(list[i].s->ctx, (intptr_t)o, list[i].b.listen, param);
}

static void state_leave(Node *s)
{
    Node *o = s->obj;
    StateDef *sd = state_def(s->eng, s->sid);
    s->dying = 1;
    trace("leave %s %s", class_def(s->eng, o->cls)->name, sd ? sd->name : "?");
    if (s->ctx && sd) sd->cb.DestroyState(s->ctx);
    destroy_owned(s);
    if (o->cur == s) o->cur = NULL;
    node_free(s);
}

static int state_enter(Node *o, uint32_t sid, intptr_t param)
{
    Engine *e = o->eng;
    StateDef *sd = state_def(e, sid);
    if (!sd || sd->cls != o->cls) {
        trace("enter %s: no state %u", class_def(e, o->cls)->name, sid);
        clean(e, param);
        return 0;
    }
    if (o->cur) state_leave(o->cur);
    Node *s = node_new(N_STATE, "State", e, o, 0);
    s->obj = o;
    s->sid = sid;
    o->cur = s;
    trace("enter %s %s", class_def(e, o->cls)->name, sd->name);
    s->ctx = sd->cb.CreateState((intptr_t)s, o->ctx, param);
    if (!s->ctx) {
        trace("enter %s %s failed", class_def(e, o->cls)->name, sd->name);
        s->dying = 1;
        destroy_owned(s);
        if (o->cur == s) o->cur = NULL;
        node_free(s);
        clean(e, param);
        return 0;
    }
    notify_entered(o, sid, sd->finished, param);
    clean(e, param);
    return 1;
}

static Node *object_create(Engine *e, uint32_t cls, Node *owner, Node *window, intptr_t param)
{
    ClassDef *c = class_def(e, cls);
    if (!c) { clean(e, param); return NULL; }
    Node *o = node_new(N_OBJECT, "Object", e, owner, 0);
    o->cls = cls;
    o->window = window;
    trace("create %s", c->name);
    o->ctx = c->cb.CreateObject(e->ctx, (intptr_t)window, (intptr_t)o);
    if (o->ctx && window && owner == window && !window->root) window->root = o;
    if (!o->ctx) {
        trace("create %s failed", c->name);
        node_free(o);
        clean(e, param);
        return NULL;
    }
    uint32_t sid = INVALID_ID;
    for (uint32_t i = 0; i < e->nstates; i++)
        if (e->states[i].live && e->states[i].cls == cls && !strcmp(e->states[i].name, c->construct)) sid = i;
    if (!state_enter(o, sid, param)) {
        object_destroy(o);
        return NULL;
    }
    return o;
}

static void object_destroy(Node *o)
{
    if (o->dying) return;
    o->dying = 1;
    Engine *e = o->eng;
    ClassDef *c = class_def(e, o->cls);
    if (o->cur) state_leave(o->cur);
    trace("destroy %s", c ? c->name : "?");
    if (c && o->ctx) c->cb.DestroyObject(o->ctx);
    destroy_owned(o);
    unbind_target(o);
    if (e && e->root == o) e->root = NULL;
    if (o->window && o->window->root == o) o->window->root = NULL;
    node_free(o);
}

/* ---- queue of state changes and method calls, run on the engine thread ----------------------- */
static void enqueue(Op *op)
{
    pthread_mutex_lock(&g_qlock);
    if (g_qtail) g_qtail->next = op; else g_qhead = op;
    g_qtail = op;
    pthread_cond_signal(&g_qcond);
    pthread_mutex_unlock(&g_qlock);
}

static Op *dequeue(void)
{
    pthread_mutex_lock(&g_qlock);
    Op *op = g_qhead;
    if (op) { g_qhead = op->next; if (!g_qhead) g_qtail = NULL; }
    pthread_mutex_unlock(&g_qlock);
    return op;
}

static void process_queue(Engine *e)
{
    for (Op *op; (op = dequeue()); free(op)) {
        int ok = alive(op->target, op->tid) && !op->target->dying;
        if (op->enter) {
            if (ok) state_enter(op->target, op->sid, op->param);
            else clean(e, op->param);
        } else {
            if (ok && op->target->ctx) op->cb(op->target->ctx, op->param);
            clean(e, op->param);
        }
    }
}

static void advance_frame(Engine *e)
{
    struct { Node *n; unsigned id; IStateCall cb; } fire[256];
    int n = 0;
    for (Node *p = g_nodes; p && n < 256; p = p->next) {
        if (p->kind == N_STATE && p->timerCb && !p->dying && ++p->timerCount >= p->timerSpan) {
            p->timerCount = 0;
            fire[n].n = p; fire[n].id = p->id; fire[n].cb = p->timerCb; n++;
            if (p->timerOnce) p->timerCb = NULL;
        } else if (p->kind == N_PLACER && p->animLeft && --p->animLeft == 0 && p->finishCb) {
            fire[n].n = p; fire[n].id = p->id; fire[n].cb = p->finishCb; n++;
        }
    }
    for (int i = 0; i < n; i++)
        if (alive(fire[i].n, fire[i].id) && !fire[i].n->dying) {
            fire[i].cb(fire[i].n->ctx);
            process_queue(e);
        }
}

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
}

static void *engine_main(void *arg)
{
    Engine *e = arg;
    long long last = now_ms();
    for (;;) {
        pthread_mutex_lock(&g_qlock);
        if (e->running && !g_qhead) {
            struct timespec ts;
            clock_gettime(CLOCK_REALTIME, &ts);
            ts.tv_nsec += (long)e->rate * 1000000L;
            ts.tv_sec += ts.tv_nsec / 1000000000L;
            ts.tv_nsec %= 1000000000L;
            pthread_cond_timedwait(&g_qcond, &g_qlock, &ts);
        }
        int running = e->running;
        pthread_mutex_unlock(&g_qlock);
        if (!running) break;
        lock();
        process_queue(e);
        long long now = now_ms();
        for (int frames = 0; now - last >= e->rate && frames < 100; frames++) {
            last += e->rate;
            advance_frame(e);
        }
        if (now - last >= e->rate) last = now;
        unlock();
    }
    return NULL;
}

/* ---- engine ---------------------------------------------------------------------------------- */
int QESUIInitialize(const char *logPath)
{
    lock();
    if (!g_log && logPath && *logPath) {
        char dir[1024];
        snprintf(dir, sizeof dir, "%s", logPath);
        for (char *p = dir + 1; *p; p++)
            if (*p == '/') { *p = 0; mkdir(dir, 0755); *p = '/'; }
        g_log = fopen(logPath, "a");
    }
    trace("initialize");
    unlock();
    return 1;
}

void QESUIUninitialize(void)
{
    lock();
    if (g_log) fclose(g_log);
    g_log = NULL;
    unlock();
}

void *QESUICreateEngine(intptr_t context, ParamCleaner cleaner)
{
    Engine *e = calloc(1, sizeof(Engine));
    e->ctx = context;
    e->cleaner = cleaner;
    return e;
}

uint32_t QESUIRegisterClass(Engine *e, const uint16_t *name, const uint16_t *constructState, const CLASS_CALLBACKS *cb)
{
    if (!e || !cb) return INVALID_ID;
    lock();
    e->classes = realloc(e->classes, (e->nclasses + 1) * sizeof(ClassDef));
    ClassDef *c = &e->classes[e->nclasses];
    c->name = u8dup(name);
    c->construct = u8dup(constructState);
    c->cb = *cb;
    c->live = 1;
    uint32_t id = e->nclasses++;
    unlock();
    return id;
}

uint32_t QESUIRegisterState(Engine *e, uint32_t cls, const uint16_t *name, const STATE_CALLBACKS *cb, int bFinished,
                            uint32_t waitForBreakTimeout, int bKillWhenTimeout)
{
    if (!class_def(e, cls) || !cb) return INVALID_ID;
    lock();
    e->states = realloc(e->states, (e->nstates + 1) * sizeof(StateDef));
    StateDef *s = &e->states[e->nstates];
    s->cls = cls;
    s->name = u8dup(name);
    s->cb = *cb;
    s->finished = bFinished;
    s->live = 1;
    uint32_t id = e->nstates++;
    unlock();
    return id;
}

int QESUIUnregisterState(Engine *e, uint32_t cls, uint32_t sid)
{
    StateDef *s = state_def(e, sid);
    if (!s || s->cls != cls) return 0;
    s->live = 0;
    return 1;
}

int QESUIUnregisterClass(Engine *e, uint32_t cls)
{
    ClassDef *c = class_def(e, cls);
    if (!c) return 0;
    c->live = 0;
    return 1;
}

int QESUIStartEngine(Engine *e, uint32_t rate, uint32_t rootClassID, intptr_t constructParam, int bTask, uint32_t stackLength)
{
    if (!e || e->running || !rate) return 0;
    lock();
    e->rate = rate;
    e->root = object_create(e, rootClassID, NULL, NULL, constructParam);
    int ok = e->root != NULL;
    if (ok) {
        e->running = 1;
        pthread_create(&e->thread, NULL, engine_main, e);
    }
    unlock();
    return ok;
}

int QESUIStopEngine(Engine *e)
{
    if (!e) return 0;
    pthread_mutex_lock(&g_qlock);
    int running = e->running;
    e->running = 0;
    pthread_cond_broadcast(&g_qcond);
    pthread_mutex_unlock(&g_qlock);
    if (running && !pthread_equal(pthread_self(), e->thread)) pthread_join(e->thread, NULL);
    lock();
    if (e->root) object_destroy(e->root);
    for (Op *op; (op = dequeue()); free(op)) clean(e, op->param);
    unlock();
    return 1;
}

int QESUIDestroyEngine(Engine *e)
{
    if (!e) return 0;
    lock();
    for (Node *p = g_nodes, *next; p; p = next) {
        next = p->next;
        if (p->eng == e) node_free(p);
    }
    for (uint32_t i = 0; i < e->nclasses; i++) { free(e->classes[i].name); free(e->classes[i].construct); }
    for (uint32_t i = 0; i < e->nstates; i++) free(e->states[i].name);
    free(e->classes);
    free(e->states);
    free(e);
    unlock();
    return 1;
}

intptr_t QESUIGetRootObjectContext(Engine *e) { return e && e->root ? e->root->ctx : 0; }

/* ---- objects --------------------------------------------------------------------------------- */
Node *QESUICreateObject(Engine *e, uint32_t cls, intptr_t param)
{
    lock();
    Node *o = object_create(e, cls, NULL, NULL, param);
    unlock();
    return o;
}

int QESUIDestroyObject(Engine *e, Node *o)
{
    if (!o || o->kind != N_OBJECT) return 0;
    lock();
    object_destroy(o);
    unlock();
    return 1;
}

int QESUIEnterState(Node *o, uint32_t sid, intptr_t param)
{
    if (!o || o->kind != N_OBJECT || !state_def(o->eng, sid)) return 0;
    Op *op = calloc(1, sizeof(Op));
    op->enter = 1;
    op->target = o;
    op->tid = o->id;
    op->sid = sid;
    op->param = param;
    enqueue(op);
    return 1;
}

intptr_t QESUIGetCurStateContext(Node *o) { return o && o->cur ? o->cur->ctx : 0; }
intptr_t QESUIGetObjectContext(Node *o) { return o ? o->ctx : 0; }

intptr_t QESUIGetParent(Node *o, uint32_t parentID)
{
    lock();
    intptr_t ctx = 0;
    for (Node *p = o ? o->owner : NULL; p && !ctx; p = p->kind == N_STATE ? p->obj : (p->kind == N_WINDOW ? NULL : p->owner))
        if (p->kind == N_OBJECT && p->cls == parentID) ctx = p->ctx;
    unlock();
    return ctx;
}

Node *QESUIGetGraphRes(Node *o)
{
    if (!o) return NULL;
    lock();
    if (!o->graph) {
        o->graph = node_new(N_GRAPHRES, "Graph", o->eng, o, 0);
        o->graph->obj = o;
    }
    unlock();
    return o->graph;
}

intptr_t QESUIGetClassFromGraphRes(Node *r) { return r && r->kind == N_GRAPHRES ? r->obj->ctx : 0; }

#define CLASS_PARAM(Name, T, Field, GetField)                                                        \
    int QESUISetClass##Name(Node *o, uint32_t index, T value)                                          \
    {                                                                                                  \
        ClassDef *c = o ? class_def(o->eng, o->cls) : NULL;                                            \
        if (!c) return 0;                                                                              \
        c->cb.Field(o->ctx, index, value);                                                             \
        return 1;                                                                                      \
    }                                                                                                  \
    T QESUIGetClass##Name(Node *o, uint32_t index)                                                     \
    {                                                                                                  \
        ClassDef *c = o ? class_def(o->eng, o->cls) : NULL;                                            \
        return c ? c->cb.GetField(o->ctx, index) : (T)0;                                               \
    }                                                                                                  \
    int QESUIBindClass##Name(Node *o, uint32_t index, const ANIM *a)                                   \
    {                                                                                                  \
        if (!a || !a->ItemCount) return 0;                                                             \
        T value;                                                                                       \
        memcpy(&value, &a->Items[a->ItemCount - 1].End, sizeof value);                                 \
        return QESUISetClass##Name(o, index, value);                                                   \
    }
CLASS_PARAM(Int32, int32_t, SetInt32, GetInt32)
CLASS_PARAM(Uint32, uint32_t, SetUint32, GetUint32)
CLASS_PARAM(Float32, float, SetFloat32, GetFloat32)
CLASS_PARAM(Color, uint32_t, SetColor, GetColor)

/* ---- states ---------------------------------------------------------------------------------- */
Node *QESUICreateObjectWithinState(Node *s, uint32_t cls, intptr_t param)
{
    if (!s || s->kind != N_STATE) return NULL;
    lock();
    Node *o = object_create(s->eng, cls, s, s->obj->window, param);
    unlock();
    return o;
}

int QESUIReleaseObject(Node *s, Node *o) { return QESUIDestroyObject(NULL, o); }

int QESUICallMethod(Node *s, OnCallMethod cb, intptr_t param)
{
    if (!s || s->kind != N_STATE || !cb) return 0;
    Op *op = calloc(1, sizeof(Op));
    op->target = s;
    op->tid = s->id;
    op->cb = cb;
    op->param = param;
    enqueue(op);
    return 1;
}

int QESUIAttachObject(Node *s, Node *o)
{
    if (!s || !o) return 0;
    trace("attach %s to %s", class_def(o->eng, o->cls)->name, state_def(s->eng, s->sid)->name);
    return 1;
}

int QESUIDetachObject(Node *s, Node *o) { return s && o ? 1 : 0; }

int QESUIBindObject(Node *s, Node *o, uint32_t listen, const OBJECT_CALLBACKS *cb)
{
    if (!s || s->kind != N_STATE || !o || !cb || !cb->OnEntered) return 0;
    lock();
    s->binds = realloc(s->binds, (s->nbinds + 1) * sizeof(Binding));
    s->binds[s->nbinds++] = (Binding){ o, o->id, listen, cb->OnEntered };
    unlock();
    return 1;
}

int QESUIUnbindObject(Node *s, Node *o)
{
    if (!s || s->kind != N_STATE) return 0;
    lock();
    for (int i = s->nbinds - 1; i >= 0; i--)
        if (s->binds[i].target == o) s->binds[i] = s->binds[--s->nbinds];
    unlock();
    return 1;
}

int QESUIBindTimer(Node *s, uint32_t span, int bOnce, const FINISH_CALLBACKS *cb)
{
    if (!s || s->kind != N_STATE || !cb) return 0;
    lock();
    s->timerSpan = span;
    s->timerCount = 0;
    s->timerOnce = bOnce;
    s->timerCb = cb->OnFinished;
    unlock();
    return 1;
}

int QESUIUnbindTimer(Node *s)
{
    if (!s || s->kind != N_STATE) return 0;
    lock();
    s->timerCb = NULL;
    unlock();
    return 1;
}

/* ---- placers --------------------------------------------------------------------------------- */
static Node *placer_new(const char *type, Node *owner, intptr_t ctx)
{
    if (!owner) return NULL;
    lock();
    Node *p = node_new(N_PLACER, type, owner->eng, owner, ctx);
    unlock();
    return p;
}

#define PLACER_KIND(Kind)                                                                            \
    Node *QESUICreate##Kind##WithinState(Node *s, intptr_t ctx) { return placer_new(#Kind, s, ctx); } \
    Node *QESUICreate##Kind(Node *w, intptr_t ctx) { return placer_new(#Kind, w, ctx); }
PLACER_KIND(Locator)
PLACER_KIND(View)
PLACER_KIND(PathView)
PLACER_KIND(OpacityStylist)
PLACER_KIND(TextBox)
PLACER_KIND(Rect)
PLACER_KIND(RoundRect)
PLACER_KIND(Ellipse)
PLACER_KIND(Arc)
PLACER_KIND(Line)
PLACER_KIND(Path)

static int placer_release(Node *p)
{
    if (!p || p->kind != N_PLACER) return 0;
    lock();
    destroy_owned(p);
    node_free(p);
    unlock();
    return 1;
}

int QESUIReleasePlacer(Node *s, Node *p) { return placer_release(p); }
int QESUIDestroyPlacer(Node *w, Node *p) { return placer_release(p); }

int QESUIBindPlacer(Node *s, Node *p, uint32_t animationLength, const FINISH_CALLBACKS *cb)
{
    if (!p || p->kind != N_PLACER) return 0;
    lock();
    p->finishCb = cb ? cb->OnFinished : NULL;
    p->animLeft = p->finishCb && !animationLength ? 1 : animationLength;
    unlock();
    return 1;
}

int QESUIUnbindPlacer(Node *s, Node *p)
{
    if (!p || p->kind != N_PLACER) return 0;
    lock();
    p->finishCb = NULL;
    p->animLeft = 0;
    unlock();
    return 1;
}

/* ---- values kept on the placers ---------------------------------------------------------------- */
static Prop *prop_find(Node *h, const char *name, int add)
{
    for (int i = 0; i < h->nprops; i++)
        if (!strcmp(h->props[i].name, name)) return &h->props[i];
    if (!add || h->nprops == MAX_PROPS) return NULL;
    h->props[h->nprops].name = name;
    return &h->props[h->nprops++];
}

static int prop_set(Node *h, const char *name, char type, uint32_t raw)
{
    if (!h) return 0;
    lock();
    Prop *p = prop_find(h, name, 1);
    if (p) { p->type = type; p->raw = raw; }
    char at[512];
    where(h, at, sizeof at);
    float f;
    memcpy(&f, &raw, sizeof f);
    switch (type) {
    case 'f': trace("set %s %s#%u %s=%g", at, h->type, h->id, name, f); break;
    case 'c': trace("set %s %s#%u %s=#%08X", at, h->type, h->id, name, raw); break;
    case 'i': trace("set %s %s#%u %s=%d", at, h->type, h->id, name, (int32_t)raw); break;
    default: trace("set %s %s#%u %s=%u", at, h->type, h->id, name, raw); break;
    }
    unlock();
    return 1;
}

static uint32_t prop_get(Node *h, const char *name)
{
    if (!h) return 0;
    lock();
    Prop *p = prop_find(h, name, 0);
    uint32_t raw = p ? p->raw : 0;
    unlock();
    return raw;
}

static int prop_bind(Node *h, const char *name, char type, const ANIM *a)
{
    if (!a || !a->ItemCount) return 0;
    return prop_set(h, name, type, a->Items[a->ItemCount - 1].End);
}


#define PROP(Kind, Name, T, type)                                                                    \
    int QESUISet##Kind##Name(Node *h, T v) { uint32_t raw; memcpy(&raw, &v, sizeof raw); return prop_set(h, #Name, type, raw); } \
    T QESUIGet##Kind##Name(Node *h) { uint32_t raw = prop_get(h, #Name); T v; memcpy(&v, &raw, sizeof v); return v; }
#define BIND(Kind, Name, type) \
    int QESUIBind##Kind##Name(Node *h, const ANIM *a) { return prop_bind(h, #Name, type, a); }
#define PROP_F(Kind, Name) PROP(Kind, Name, float, 'f') BIND(Kind, Name, 'f')
#define PROP_U(Kind, Name) PROP(Kind, Name, uint32_t, 'u') BIND(Kind, Name, 'u')
#define PROP_C(Kind, Name) PROP(Kind, Name, uint32_t, 'c') BIND(Kind, Name, 'c')
#define PROP_E(Kind, Name) PROP(Kind, Name, int32_t, 'i')

PROP_F(Locator, X) PROP_F(Locator, Y) PROP_F(Locator, Scale) PROP_F(Locator, ScaleX) PROP_F(Locator, ScaleY)
PROP_F(Locator, Angle) PROP_F(Locator, Shear) PROP_F(Locator, ShearX) PROP_F(Locator, ShearY)
PROP_F(View, X) PROP_F(View, Y) PROP_F(View, Width) PROP_F(View, Height) PROP_F(View, OffsetX) PROP_F(View, OffsetY)
PROP_F(OpacityStylist, Opacity)
PROP_U(TextBox, FontSize) PROP_F(TextBox, X) PROP_F(TextBox, Y) PROP_F(TextBox, Width) PROP_F(TextBox, Height)
PROP_C(TextBox, TextColor) PROP_C(TextBox, FillColor)
PROP_E(TextBox, VerticalTextAlignment) PROP_E(TextBox, HorizontalTextAlignment) PROP_E(TextBox, LineBreakMode)
PROP_F(Rect, X) PROP_F(Rect, Y) PROP_F(Rect, Width) PROP_F(Rect, Height)
PROP_U(Rect, BorderWidth) PROP_C(Rect, BorderColor) PROP_C(Rect, FillColor)
PROP_F(RoundRect, X) PROP_F(RoundRect, Y) PROP_F(RoundRect, Width) PROP_F(RoundRect, Height) PROP_F(RoundRect, CornerRadius)
PROP_U(RoundRect, BorderWidth) PROP_C(RoundRect, BorderColor) PROP_C(RoundRect, FillColor)
PROP_F(Ellipse, X) PROP_F(Ellipse, Y) PROP_F(Ellipse, Radius) PROP_F(Ellipse, RadiusX) PROP_F(Ellipse, RadiusY)
PROP_U(Ellipse, BorderWidth) PROP_C(Ellipse, BorderColor) PROP_C(Ellipse, FillColor)
PROP_F(Arc, X) PROP_F(Arc, Y) PROP_F(Arc, Width) PROP_F(Arc, Height) PROP_U(Arc, BorderWidth) PROP_C(Arc, BorderColor)
PROP_F(Arc, StartAngle) PROP_F(Arc, SweepAngle) PROP_E(Arc, LineCap) PROP_E(Arc, LineJoin)
PROP_F(Line, BeginX) PROP_F(Line, BeginY) PROP(Line, EndX, float, 'f') PROP(Line, EndY, float, 'f')
PROP(Line, BorderWidth, uint32_t, 'u') PROP_C(Line, BorderColor) PROP_E(Line, LineCap) PROP_E(Line, LineJoin)
PROP_U(Path, BorderWidth) PROP_C(Path, BorderColor) PROP_C(Path, FillColor) PROP_E(Path, LineCap) PROP_E(Path, LineJoin)

int QESUIEnablePlacer(Node *p, int bEnable) { return prop_set(p, "Enabled", 'i', bEnable ? 1 : 0); }
int QESUIIsPlacerEnabled(Node *p)
{
    if (!p) return 0;
    lock();
    Prop *e = prop_find(p, "Enabled", 0);
    int enabled = e ? (int)e->raw : 1;
    unlock();
    return enabled;
}

/* resources shown by a placer: an image, a GIF or an object */
static int set_res(Node *h, Node *r, const char *name)
{
    if (!h) return 0;
    lock();
    h->res = r;
    char at[512];
    where(h, at, sizeof at);
    if (!r) trace("set %s %s#%u %s=none", at, h->type, h->id, name);
    else if (r->kind == N_GRAPHRES) trace("set %s %s#%u %s=%s", at, h->type, h->id, name, class_def(r->eng, r->obj->cls)->name);
    else trace("set %s %s#%u %s=%s#%u %s", at, h->type, h->id, name, r->type, r->id, r->path ? r->path : "");
    unlock();
    return 1;
}
#define RESOURCE(Kind, Name) \
    int QESUISet##Kind##Name(Node *h, Node *r) { return set_res(h, r, #Name); } \
    Node *QESUIGet##Kind##Name(Node *h) { return h ? h->res : NULL; }
RESOURCE(Locator, Resource)
RESOURCE(View, Resource)
RESOURCE(PathView, Resource)
RESOURCE(OpacityStylist, Resource)
RESOURCE(PathView, Element)

int QESUIAddPathElement(Node *path, Node *element)
{
    if (!path || !element) return 0;
    char at[512];
    lock();
    trace("set %s %s#%u Element+=%s#%u", where(path, at, sizeof at), path->type, path->id, element->type, element->id);
    unlock();
    return 1;
}

int QESUIClearPathElements(Node *path) { return path ? 1 : 0; }

/* ---- text ------------------------------------------------------------------------------------ */
static const char *map_lookup(Node *w, const char *key)
{
    for (int i = 0; w && i < w->nmap; i++)
        if (!strcmp(w->mapKey[i], key)) return w->mapValue[i];
    return NULL;
}

static intptr_t map_text(intptr_t context, const uint16_t *text)
{
    static __thread uint16_t buf[4096];
    char key[4096];
    const char *value = map_lookup(node_window((Node *)context), u16_to_utf8(text, key, sizeof key));
    return value ? (intptr_t)utf8_to_u16(value, buf, 4096) : 0;
}

/* works out the text that the box shows: its own, the dynamic text map's or the callback's */
static void textbox_update(Node *t)
{
    char *shown;
    if (t->textCb) {
        TEXT_BOX_TEXT_MAPPER mapper = { map_text };
        uint16_t *r = t->textCb(t->textCbCtx, t->text16 ? t->text16 : (uint16_t *)u"", &mapper, (intptr_t)t);
        shown = u8dup(r);
        free(r);
    } else {
        shown = u8dup(t->text16);
        const char *mapped = t->dynamic ? map_lookup(node_window(t), shown) : NULL;
        if (mapped) { free(shown); shown = strdup(mapped); }
    }
    if (t->shown && !strcmp(t->shown, shown)) { free(shown); return; }
    free(t->shown);
    t->shown = shown;
    char at[512];
    trace("text %s %s#%u \"%s\"", where(t, at, sizeof at), t->type, t->id, shown);
}

int QESUISetTextBoxText(Node *t, const uint16_t *text, int bDynamic)
{
    if (!t) return 0;
    lock();
    free(t->text16);
    t->text16 = u16dup(text);
    t->dynamic = bDynamic;
    textbox_update(t);
    unlock();
    return 1;
}

const uint16_t *QESUIGetTextBoxText(Node *t) { return t ? t->text16 : NULL; }

int QESUISetTextBoxTextCB(Node *t, IOnDynamicTextUpdate cb, intptr_t context)
{
    if (!t) return 0;
    lock();
    clean(t->eng, t->textCbCtx);
    t->textCb = cb;
    t->textCbCtx = context;
    textbox_update(t);
    unlock();
    return 1;
}

int QESUISetTextBoxFont(Node *t, const FONT *font, int bDynamic)
{
    if (!t || !font) return 0;
    char name[256], at[512];
    lock();
    prop_find(t, "FontSize", 1)->raw = font->Size;
    trace("set %s %s#%u Font=%s %u", where(t, at, sizeof at), t->type, t->id, u16_to_utf8(font->FontName, name, sizeof name), font->Size);
    unlock();
    return 1;
}

/* ---- windows --------------------------------------------------------------------------------- */
Node *QESUICreateWindow(Engine *e, intptr_t nativeWindow, uint32_t cls, intptr_t param)
{
    if (!e) return NULL;
    lock();
    Node *w = node_new(N_WINDOW, "Window", e, NULL, nativeWindow);
    trace("window#%u create", w->id);
    w->root = object_create(e, cls, w, w, param);
    if (!w->root) { node_free(w); w = NULL; }
    unlock();
    return w;
}

void QESUIDestroyWindow(Node *w)
{
    if (!w || w->kind != N_WINDOW) return;
    lock();
    trace("window#%u destroy", w->id);
    w->dying = 1;
    if (w->root) object_destroy(w->root); /* the root first: it destroys what it created */
    destroy_owned(w);
    node_free(w);
    unlock();
}

intptr_t QESUIGetWindowRootObjectContext(Node *w) { return w && w->root ? w->root->ctx : 0; }

Node *QESUICreateObjectGDI(Node *w, uint32_t cls, intptr_t param)
{
    if (!w || w->kind != N_WINDOW) return NULL;
    lock();
    Node *o = object_create(w->eng, cls, w, w, param);
    unlock();
    return o;
}

int QESUIDestroyObjectGDI(Node *w, Node *o) { return QESUIDestroyObject(NULL, o); }

void QESUIEnableMouseThrough(Node *w, int bEnable) { (void)w; (void)bEnable; }

int QESUIGetWindowPos(Node *w, int *x, int *y, uint32_t *width, uint32_t *height)
{
    if (!w) return 0;
    *x = w->x; *y = w->y; *width = w->width; *height = w->height;
    return 1;
}

void QESUIMoveWindow(Node *w, int x, int y, uint32_t width, uint32_t height)
{
    if (!w) return;
    lock();
    w->x = x; w->y = y; w->width = width; w->height = height;
    trace("window#%u move %d %d %u %u", w->id, x, y, width, height);
    unlock();
}

int QESUIShowWindow(Node *w, int bShow)
{
    if (!w) return 0;
    lock();
    w->shownWindow = bShow;
    trace("window#%u %s", w->id, bShow ? "show" : "hide");
    unlock();
    return 1;
}

void QESUIRefreshWindow(Node *w) { (void)w; }

int QESUISwitchDynamicText(Node *w, uint32_t count, const DYNAMIC_TEXT_MAP_ITEM *items)
{
    if (!w || w->kind != N_WINDOW) return 0;
    lock();
    for (int i = 0; i < w->nmap; i++) { free(w->mapKey[i]); free(w->mapValue[i]); }
    w->mapKey = realloc(w->mapKey, (count + 1) * sizeof(char *));
    w->mapValue = realloc(w->mapValue, (count + 1) * sizeof(char *));
    for (uint32_t i = 0; i < count; i++) {
        w->mapKey[i] = u8dup(items[i].Key);
        w->mapValue[i] = u8dup(items[i].Value);
    }
    w->nmap = count;
    trace("window#%u dynamic text %u items", w->id, count);
    for (Node *p = g_nodes; p; p = p->next)
        if (p->kind == N_PLACER && p->text16 && node_window(p) == w) textbox_update(p);
    unlock();
    return 1;
}

/* an estimate: the stand-in has no fonts */
int QESUIMeasureString(Node *w, const uint16_t *text, const FONT *font, float *width, float *height)
{
    uint32_t size = font && font->Size ? font->Size : 16;
    *width = 0.6f * size * (float)u16_len(text);
    *height = 1.25f * size;
    return 1;
}

/* ---- images ---------------------------------------------------------------------------------- */
/* opens a resource relative to the current folder or to the folder of this library (the program's) */
static FILE *open_res(const char *path, char *found, size_t size)
{
    snprintf(found, size, "%s", path);
    FILE *f = fopen(found, "rb");
    Dl_info info;
    if (!f && path[0] != '/' && dladdr((void *)open_res, &info) && info.dli_fname) {
        char lib[1024];
        snprintf(lib, sizeof lib, "%s", info.dli_fname);
        snprintf(found, size, "%s/%s", dirname(lib), path);
        f = fopen(found, "rb");
    }
    return f;
}

static Node *image_load(int kind, Node *owner, const uint16_t *path16)
{
    if (!owner) return NULL;
    char path[1024], found[2048];
    u16_to_utf8(path16, path, sizeof path);
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
    FILE *f = open_res(path, found, sizeof found);
    if (!f) { lock(); trace("load %s failed", path); unlock(); return NULL; }
    unsigned char h[32] = { 0 };
    size_t n = fread(h, 1, sizeof h, f);
    fclose(f);
    lock();
    Node *img = node_new(kind, kind == N_GIF ? "GIF" : "Image", owner->eng, owner, 0);
    img->path = strdup(path);
    if (n >= 24 && !memcmp(h + 1, "PNG", 3)) {
        img->imgW = (float)((h[16] << 24) | (h[17] << 16) | (h[18] << 8) | h[19]);
        img->imgH = (float)((h[20] << 24) | (h[21] << 16) | (h[22] << 8) | h[23]);
    } else if (n >= 10 && !memcmp(h, "GIF", 3)) {
        img->imgW = (float)(h[6] | (h[7] << 8));
        img->imgH = (float)(h[8] | (h[9] << 8));
    }
    unlock();
    return img;
}

Node *QESUILoadImage(Node *w, const uint16_t *path, float cx, float cy) { return image_load(N_IMAGE, w, path); }
Node *QESUILoadImageWithinState(Node *s, const uint16_t *path, float cx, float cy) { return image_load(N_IMAGE, s, path); }
Node *QESUILoadGIF(Node *w, const uint16_t *path, float cx, float cy) { return image_load(N_GIF, w, path); }
Node *QESUILoadGIFWithinState(Node *s, const uint16_t *path, float cx, float cy) { return image_load(N_GIF, s, path); }

static int image_release(Node *img)
{
    if (!img || (img->kind != N_IMAGE && img->kind != N_GIF)) return 0;
    lock();
    node_free(img);
    unlock();
    return 1;
}
int QESUIUnloadImage(Node *w, Node *img) { return image_release(img); }
int QESUIReleaseImage(Node *s, Node *img) { return image_release(img); }
int QESUIUnloadGIF(Node *w, Node *gif) { return image_release(gif); }
int QESUIReleaseGIF(Node *s, Node *gif) { return image_release(gif); }

float QESUIGetImageWidth(Node *img) { return img ? img->imgW : 0; }
float QESUIGetImageHeight(Node *img) { return img ? img->imgH : 0; }
float QESUIGetGIFWidth(Node *gif) { return gif ? gif->imgW : 0; }
float QESUIGetGIFHeight(Node *gif) { return gif ? gif->imgH : 0; }
int QESUIPlayGIF(Node *gif) { return gif ? 1 : 0; }
int QESUIPauseGIF(Node *gif) { return gif ? 1 : 0; }
int QESUISetGIFFrameIndex(Node *gif, uint32_t index) { return gif && index == 0; }
uint32_t QESUIGetGIFFrameIndex(Node *gif) { return 0; }
uint32_t QESUIGetGIFFrameCount(Node *gif) { return 1; }
