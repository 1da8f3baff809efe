/* Stand-in for the sound effect engine (equalizers, spatial sound, mic DSP, spectrum, FFT in the audio
 * path): it creates the effects that the callers ask for and keeps whether each is enabled and the
 * parameters set on it. No audio runs through it, so no spectrum or FFT data is ever reported and a
 * client's processor leaves the samples as they are. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "common.h"

typedef struct { int kind, enabled; void *parent; int params; } EFFECT;
typedef struct {
    int (*BeginProcess)(void *context, const void *inputFormat, const void *outputFormat);
    int (*Process)(void *context, void *const *pInputData, void *pOutputData);
    void (*EndProcess)(void *context);
} QE_SOUND_EFFECT_PROCESSOR;

static int g_initialized;

static void *create(int kind, void *parent)
{
    if (!g_initialized || (kind != 0 && !parent)) return NULL;
    EFFECT *e = calloc(1, sizeof *e);
    e->kind = kind;
    e->parent = parent;
    return e;
}

int QESEInitialize(const char *logPath) { (void)logPath; g_initialized = 1; return 1; }
void QESEUninitialize(void) { g_initialized = 0; }

void *QESEStartService(void *hService, const uint16_t *audioEffectPath) { (void)hService; (void)audioEffectPath; return create(0, NULL); }
void QESEStopService(void *service) { free(service); }

void *QESECreateRenderEQ(void *sp, uint32_t bandCount, const void *pBandFreq) { (void)pBandFreq; return bandCount ? create(1, sp) : NULL; }
void *QESECreateCaptureEQ(void *sp, uint32_t bandCount, const void *pBandFreq) { (void)pBandFreq; return bandCount ? create(2, sp) : NULL; }
void *QESECreateHX3D(void *sp, const void *info) { (void)info; return create(3, sp); }
void *QESECreateHX3DAndDTS(void *sp, const void *info) { (void)info; return create(4, sp); }
void *QESECreateAEDSP(void *sp) { return create(5, sp); }
void *QESECreateAEMicDSP(void *sp) { return create(6, sp); }
void *QESECreateAESpectrum(void *sp, void *context, void *callback, uint32_t interval) { (void)context; (void)interval; return callback ? create(7, sp) : NULL; }
void *QESECreateFFT(void *sp, void *context, void *callback, uint32_t interval, uint32_t bandCount, uint32_t channelTypes, float sensitivity)
{
    (void)context; (void)interval; (void)channelTypes; (void)sensitivity;
    return callback && bandCount ? create(8, sp) : NULL;
}

void *QESECreateAELimiter(void *sp, const void *info) { return info ? create(9, sp) : NULL; }
void *QESECreateAEFootStep(void *sp, const void *info) { return info ? create(10, sp) : NULL; }

int QESEEnableEffect(void *processor, int bEnabled) { if (!processor) return 0; ((EFFECT *)processor)->enabled = bEnabled != 0; return 1; }
int QESESetEffectParam(void *processor, int paramID, void *value) { (void)paramID; if (!processor || !value) return 0; ((EFFECT *)processor)->params++; return 1; }
void QESEDestroySoundEffect(void *processor) { free(processor); }

/* Nothing has passed through the effect: the dump file is empty. */
void QESEDumpAudio(void *processor, const char *dumpFileName)
{
    FILE *f = processor && dumpFileName ? fopen(dumpFileName, "wb") : NULL;
    if (f) fclose(f);
}

void *QESEStartClient(void *hClient, const uint16_t *audioEffectPath, uint32_t cbDataSize, void *pbyData, int bExistDTS)
{
    (void)audioEffectPath; (void)cbDataSize; (void)pbyData; (void)bExistDTS;
    return hClient ? create(9, hClient) : NULL;
}

static int begin(void *context, const void *in, const void *out) { (void)context; (void)in; (void)out; return 1; }
static int process(void *context, void *const *in, void *out) { (void)context; (void)in; (void)out; return 1; }
static void end(void *context) { (void)context; }

void *QESEGetSoundEffect(void *hClient, QE_SOUND_EFFECT_PROCESSOR *ppAudioEffect)
{
    if (!hClient || !ppAudioEffect) return NULL;
    ppAudioEffect->BeginProcess = begin;
    ppAudioEffect->Process = process;
    ppAudioEffect->EndProcess = end;
    return hClient;
}

void QESEStopClient(void *hClient) { (void)hClient; }
