/* Stand-in for the audio device library: the audio devices are the render, capture and aux lines of the
 * device list (devlist.h), by their path as device id; the default ones carry default=1. A device keeps
 * the volume, mute and format written to it (format attributes channels=, rate=, bits= give the first
 * one) and tells its other handles of a change. No sound flows: playback is taken and dropped, recording
 * and levels are silence, and a file playback or recording finishes when it is stopped. */
#include "devlist.h"

typedef struct {
    void (*OnMuteChanged)(void *context, int muted);
    void (*OnVolumeChanged)(void *context, float volume);
    void (*OnDeviceFormatChanged)(void *context);
    void (*OnPropertyValueChanged)(void *context);
    void (*OnDefaultDeviceChanged)(void *context, int bDefault);
} DEVICE_CALLBACKS;
typedef struct {
    void (*OnPlaybackFinish)(void *context, uint32_t data);
    void (*OnRecordFinish)(void *context, uint32_t data);
} AUDIO_CALLBACKS;
typedef struct { uint32_t ChannelNum, SampleRate, AvgBytesPerSec, BlockAlign, BitsPerSample; } AUDIO_DEVICE_FORMAT;

typedef struct {
    char id[512];
    uint16_t *name;
    float volume;
    int muted, hasFormat, isDefault[3];
    AUDIO_DEVICE_FORMAT format;
} AUDIO_STATE;

typedef struct { AUDIO_STATE *state; DEVICE_CALLBACKS callbacks; void *context; int registered; } AUDIO_HANDLE;

typedef struct {
    AUDIO_CALLBACKS callbacks;
    void *context;
    int record, fileBased;
    uint32_t frameBytes;
    uint8_t *buffer;
    uint32_t bufferFrames;
} STREAM;

static AUDIO_STATE *g_states[DL_MAX];
static int g_stateCount;
static AUDIO_HANDLE *g_handles[256];
static int g_handleCount;
static pthread_mutex_t g_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

static int is_audio(const DL_ENTRY *e) { return !strcmp(e->kind, "render") || !strcmp(e->kind, "capture") || !strcmp(e->kind, "aux"); }

/* The state of a listed, present device (id NULL: the default render or capture device). */
static AUDIO_STATE *find_state(const char *id, int capture)
{
    AUDIO_STATE *found = NULL;
    char v[512];
    dl_reload();
    pthread_mutex_lock(&g_dlLock);
    for (int i = 0; i < g_dlCount && !found; i++) {
        const DL_ENTRY *e = &g_dl[i];
        if (!e->present || !is_audio(e)) continue;
        int isCapture = !strcmp(e->kind, "capture") || (!strcmp(e->kind, "aux") && dl_attr_num(e, "capture", 0));
        if (id ? strcmp(e->path, id) : (isCapture != capture || !dl_attr_num(e, "default", 0))) continue;
        for (int j = 0; j < g_stateCount && !found; j++)
            if (!strcmp(g_states[j]->id, e->path)) found = g_states[j];
        if (!found && g_stateCount < DL_MAX) {
            found = calloc(1, sizeof *found);
            snprintf(found->id, sizeof found->id, "%s", e->path);
            found->name = dl_u16(dl_attr(e, "name", v, sizeof v) ? v : e->path);
            found->volume = (float)dl_attr_num(e, "volume", 100) / 100.0f;
            found->isDefault[0] = found->isDefault[1] = found->isDefault[2] = (int)dl_attr_num(e, "default", 0);
            found->format.ChannelNum = (uint32_t)dl_attr_num(e, "channels", 0);
            found->format.SampleRate = (uint32_t)dl_attr_num(e, "rate", 0);
            found->format.BitsPerSample = (uint32_t)dl_attr_num(e, "bits", 0);
            found->format.BlockAlign = found->format.ChannelNum * found->format.BitsPerSample / 8;
            found->format.AvgBytesPerSec = found->format.BlockAlign * found->format.SampleRate;
            found->hasFormat = found->format.ChannelNum && found->format.SampleRate;
            g_states[g_stateCount++] = found;
        }
    }
    pthread_mutex_unlock(&g_dlLock);
    return found;
}

static void *open_state(AUDIO_STATE *s)
{
    if (!s) return NULL;
    AUDIO_HANDLE *h = calloc(1, sizeof *h);
    h->state = s;
    pthread_mutex_lock(&g_lock);
    if (g_handleCount < 256) g_handles[g_handleCount++] = h;
    pthread_mutex_unlock(&g_lock);
    return h;
}

typedef struct { AUDIO_HANDLE *h; int what; } CHANGE;

static void tell(void *arg)
{
    CHANGE *c = arg;
    AUDIO_HANDLE *h = c->h;
    if (h->registered) {
        if (c->what == 0) h->callbacks.OnVolumeChanged(h->context, h->state->volume);
        else if (c->what == 1) h->callbacks.OnMuteChanged(h->context, h->state->muted);
        else if (c->what == 2) h->callbacks.OnDeviceFormatChanged(h->context);
        else h->callbacks.OnDefaultDeviceChanged(h->context, h->state->isDefault[0]);
    }
    free(c);
}

/* Tells the registered handles of the device, the writer's own too, as the system does. */
static void changed(AUDIO_STATE *s, int what)
{
    pthread_mutex_lock(&g_lock);
    for (int i = 0; i < g_handleCount; i++)
        if (g_handles[i]->state == s && g_handles[i]->registered) {
            CHANGE *c = malloc(sizeof *c);
            c->h = g_handles[i];
            c->what = what;
            dl_post(tell, c);
        }
    pthread_mutex_unlock(&g_lock);
}

int QEADInitialize(const char *logPath) { (void)logPath; dl_listen(NULL); return 1; }
void QEADUninitialize(void) {}

void *QEADOpenAudioDevice(const uint16_t *deviceID)
{
    char id[512];
    return deviceID ? open_state(find_state(u16_to_utf8(deviceID, id, sizeof id), 0)) : NULL;
}
void *QEADOpenDefaultPlayback(void) { return open_state(find_state(NULL, 0)); }
void *QEADOpenDefaultCapture(void) { return open_state(find_state(NULL, 1)); }

int QEADRegisterAudioCallback(void *hDevice, const DEVICE_CALLBACKS *callbacks, void *context)
{
    AUDIO_HANDLE *h = hDevice;
    if (!h || !callbacks) return 0;
    h->callbacks = *callbacks;
    h->context = context;
    h->registered = 1;
    return 1;
}
int QEADUnregisterAudioCallback(void *hDevice) { if (!hDevice) return 0; ((AUDIO_HANDLE *)hDevice)->registered = 0; return 1; }

int QEADSetVolume(void *hDevice, float volume)
{
    AUDIO_HANDLE *h = hDevice;
    if (!h || volume < 0 || volume > 1) return 0;
    h->state->volume = volume;
    changed(h->state, 0);
    return 1;
}
int QEADGetVolume(void *hDevice, float *volume) { if (!hDevice) return 0; *volume = ((AUDIO_HANDLE *)hDevice)->state->volume; return 1; }

/* Volume in dB over the range -65.25 dB .. 0 dB, linear in the scalar as the system's slider. */
int QEADGetVolumeDB(void *hDevice, float *volumeDB) { if (!hDevice) return 0; *volumeDB = -65.25f * (1.0f - ((AUDIO_HANDLE *)hDevice)->state->volume); return 1; }
int QEADSetVolumeDB(void *hDevice, float volumeDB) { return volumeDB <= 0 && volumeDB >= -65.25f && QEADSetVolume(hDevice, 1.0f + volumeDB / 65.25f); }

int QEADGetLevel(void *hDevice, float *level) { if (!hDevice) return 0; *level = 0; return 1; }

int QEADSetMute(void *hDevice, int bMuted)
{
    AUDIO_HANDLE *h = hDevice;
    if (!h) return 0;
    h->state->muted = bMuted != 0;
    changed(h->state, 1);
    return 1;
}
int QEADGetMute(void *hDevice, int *bMuted) { if (!hDevice) return 0; *bMuted = ((AUDIO_HANDLE *)hDevice)->state->muted; return 1; }

int QEADGetDefaultFormat(void *hDevice, AUDIO_DEVICE_FORMAT *format)
{
    AUDIO_HANDLE *h = hDevice;
    if (!h || !h->state->hasFormat) return 0;
    *format = h->state->format;
    return 1;
}
int QEADSetDefaultFormat(void *hDevice, const AUDIO_DEVICE_FORMAT *format)
{
    AUDIO_HANDLE *h = hDevice;
    if (!h || !format || !format->ChannelNum || !format->SampleRate || !format->BitsPerSample) return 0;
    h->state->format = *format;
    h->state->format.BlockAlign = format->ChannelNum * format->BitsPerSample / 8;
    h->state->format.AvgBytesPerSec = h->state->format.BlockAlign * format->SampleRate;
    h->state->hasFormat = 1;
    changed(h->state, 2);
    return 1;
}

void *QEADGetFriendlyName(void *hDevice) { return hDevice ? ((AUDIO_HANDLE *)hDevice)->state->name : NULL; }
int QEADIsDefaultDevice(void *hDevice) { return hDevice && ((AUDIO_HANDLE *)hDevice)->state->isDefault[0]; }

int QEADSetAsDefaultDevice(void *hDevice, int type)
{
    AUDIO_HANDLE *h = hDevice;
    if (!h || type < 0 || type > 2) return 0;
    for (int i = 0; i < g_stateCount; i++) g_states[i]->isDefault[type] = g_states[i] == h->state;
    changed(h->state, 3);
    return 1;
}

int QEADCloseAudioDevice(void *hDevice) { if (!hDevice) return 0; ((AUDIO_HANDLE *)hDevice)->registered = 0; return 1; }

static STREAM *new_stream(const uint16_t *deviceID, int record, int format, uint32_t channels, const AUDIO_CALLBACKS *callbacks, void *context)
{
    char id[512];
    static const uint32_t bytes[] = { 0, 1, 2, 3, 4, 4, 0 };
    if (!deviceID || !find_state(u16_to_utf8(deviceID, id, sizeof id), record)) return NULL;
    STREAM *s = calloc(1, sizeof *s);
    s->record = record;
    s->frameBytes = (format > 0 && format < 6 ? bytes[format] : 2) * (channels ? channels : 2);
    if (callbacks) { s->callbacks = *callbacks; s->context = context; s->fileBased = 1; }
    return s;
}

static int stop_stream(void *h)
{
    STREAM *s = h;
    if (!s) return 0;
    if (s->fileBased) {
        if (s->record && s->callbacks.OnRecordFinish) s->callbacks.OnRecordFinish(s->context, 0);
        if (!s->record && s->callbacks.OnPlaybackFinish) s->callbacks.OnPlaybackFinish(s->context, 0);
    }
    free(s->buffer);
    free(s);
    return 1;
}

void *QEADStartPlaybackFile(const uint16_t *deviceID, const uint16_t *audioFile, const AUDIO_CALLBACKS *callbacks, void *context)
{
    char path[1024];
    FILE *f = audioFile ? fopen(u16_to_utf8(audioFile, path, sizeof path), "rb") : NULL;
    if (!f) return NULL;
    fclose(f);
    return new_stream(deviceID, 0, 2, 2, callbacks, context);
}
int QEADPausePlaybackFile(void *h) { return h != NULL; }
int QEADResumePlaybackFile(void *h) { return h != NULL; }
int QEADStopPlaybackFile(void *h) { return stop_stream(h); }

void *QEADStartPlayback(const uint16_t *deviceID, int format, uint32_t channelCount, uint32_t sampleRate, uint32_t bufferDuration)
{
    (void)sampleRate; (void)bufferDuration;
    return new_stream(deviceID, 0, format, channelCount, NULL, NULL);
}

static int lock_buffer(STREAM *s, void **ppBuffer, uint32_t *frames)
{
    if (!s || !ppBuffer || !frames) return 0;
    if (*frames > s->bufferFrames) { s->buffer = realloc(s->buffer, (size_t)*frames * s->frameBytes); s->bufferFrames = *frames; }
    memset(s->buffer, 0, (size_t)*frames * s->frameBytes);
    *ppBuffer = s->buffer;
    return 1;
}

int QEADLockWrite(void *h, void **ppBuffer, uint32_t *pNumFramesRequested) { return lock_buffer(h, ppBuffer, pNumFramesRequested); }
int QEADUnlockWrite(void *h, uint32_t numFramesWritten) { (void)numFramesWritten; return h != NULL; }
int QEADWrite(void *h, void *pBuffer, uint32_t numFramesRequested) { (void)pBuffer; (void)numFramesRequested; return h != NULL; }
int QEADPreStopPlayback(void *h) { return h != NULL; }
int QEADStopPlayback(void *h) { return stop_stream(h); }

/* A recording file gets what the device hears: nothing, a WAV header with no samples. */
static void *record_file(const uint16_t *deviceID, const uint16_t *audioFile, int format, uint32_t channels, uint32_t rate, const AUDIO_CALLBACKS *callbacks, void *context)
{
    char path[1024];
    STREAM *s = new_stream(deviceID, 1, format, channels, callbacks, context);
    FILE *f = s && audioFile ? fopen(u16_to_utf8(audioFile, path, sizeof path), "wb") : NULL;
    if (!f) { free(s); return NULL; }
    uint32_t byteRate = rate * s->frameBytes, riff = 36, fmtLen = 16, zero = 0;
    uint16_t pcm = format == 5 ? 3 : 1, ch = (uint16_t)(channels ? channels : 2), align = (uint16_t)s->frameBytes, bits = (uint16_t)(s->frameBytes / ch * 8);
    fwrite("RIFF", 1, 4, f); fwrite(&riff, 4, 1, f); fwrite("WAVEfmt ", 1, 8, f); fwrite(&fmtLen, 4, 1, f);
    fwrite(&pcm, 2, 1, f); fwrite(&ch, 2, 1, f); fwrite(&rate, 4, 1, f); fwrite(&byteRate, 4, 1, f);
    fwrite(&align, 2, 1, f); fwrite(&bits, 2, 1, f); fwrite("data", 1, 4, f); fwrite(&zero, 4, 1, f);
    fclose(f);
    return s;
}

void *QEADStartRecordFile(const uint16_t *deviceID, const uint16_t *audioFile, const AUDIO_CALLBACKS *callbacks, void *context)
{
    return record_file(deviceID, audioFile, 2, 2, 48000, callbacks, context);
}
void *QEADStartRecordFileWithFormat(const uint16_t *deviceID, const uint16_t *audioFile, int format, uint32_t channelCount, uint32_t sampleRate, uint32_t bufferDuration, const AUDIO_CALLBACKS *callbacks, void *context)
{
    (void)bufferDuration;
    return record_file(deviceID, audioFile, format, channelCount, sampleRate, callbacks, context);
}
int QEADPauseRecordFile(void *h) { return h != NULL; }
int QEADResumeRecordFile(void *h) { return h != NULL; }
int QEADStopRecordFile(void *h) { return stop_stream(h); }

void *QEADStartRecord(const uint16_t *deviceID, int format, uint32_t channelCount, uint32_t sampleRate, uint32_t bufferDuration)
{
    (void)sampleRate; (void)bufferDuration;
    return new_stream(deviceID, 1, format, channelCount, NULL, NULL);
}
int QEADLockRead(void *h, void **ppBuffer, uint32_t *pNumFramesToRead) { return lock_buffer(h, ppBuffer, pNumFramesToRead); }
int QEADUnlockRead(void *h, uint32_t numFramesRead) { (void)numFramesRead; return h != NULL; }
int QEADRead(void *h, void *pBuffer, uint32_t *pNumFramesToRead)
{
    STREAM *s = h;
    if (!s || !pBuffer || !pNumFramesToRead) return 0;
    memset(pBuffer, 0, (size_t)*pNumFramesToRead * s->frameBytes);
    return 1;
}
int QEADPreStopRecord(void *h) { return h != NULL; }
int QEADStopRecord(void *h) { return stop_stream(h); }
