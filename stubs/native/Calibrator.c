/* Stand-in for the calibrator library (speaker calibration from recorded test tones): no sound is
 * measured here. It takes the recordings that exist, writes the calibration file naming the sides
 * measured, and finds no tone or noise in the samples that it is handed. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "common.h"

typedef struct { char dateTime[64]; uint32_t frequence; int measured[3]; } CALIBRATOR;

int QECALInitialize(const char *logPath) { (void)logPath; return 1; }
void QECALUninitialize(void) {}

static int exists(const uint16_t *path)
{
    char p[1024];
    FILE *f = path ? fopen(u16_to_utf8(path, p, sizeof p), "rb") : NULL;
    if (f) fclose(f);
    return f != NULL;
}

/* The calibration sweep file: a copy of the input file. */
int QECALGenerateCalWav(const uint16_t *inFilePath, const uint16_t *outFilePath, int side, int bBoth)
{
    char in[1024], out[1024], buf[65536];
    (void)side; (void)bBoth;
    if (!inFilePath || !outFilePath) return 0;
    FILE *fi = fopen(u16_to_utf8(inFilePath, in, sizeof in), "rb"), *fo = fi ? fopen(u16_to_utf8(outFilePath, out, sizeof out), "wb") : NULL;
    size_t n;
    while (fo && (n = fread(buf, 1, sizeof buf, fi)) > 0) fwrite(buf, 1, n, fo);
    if (fi) fclose(fi);
    if (fo) fclose(fo);
    return fo != NULL;
}

int QECALCheckTone(uint32_t frequence, double threshold, void *pData, uint32_t size) { (void)frequence; (void)threshold; (void)pData; (void)size; return 0; }

void *QECALCreateNoiseChecker(float threshold) { float *t = malloc(sizeof *t); *t = threshold; return t; }
int QECALCheckNoise(void *hNoiseChecker, void *pData, uint32_t size) { (void)pData; (void)size; return hNoiseChecker != NULL; }
void QECALDestoryNoiseChecker(void *hNoiseChecker) { free(hNoiseChecker); }

void *QECALCreateCalibrator(const uint16_t *dateTime, const uint16_t *calDataDirectory, uint32_t frequence)
{
    (void)calDataDirectory;
    CALIBRATOR *c = calloc(1, sizeof *c);
    u16_to_utf8(dateTime, c->dateTime, sizeof c->dateTime);
    c->frequence = frequence;
    return c;
}

int QECALMeasure(void *hCalibrator, const uint16_t *sampleWavFile, int side)
{
    CALIBRATOR *c = hCalibrator;
    if (!c || side < 0 || side > 2 || !exists(sampleWavFile)) return 0;
    c->measured[side] = 1;
    return 1;
}

int QECALGenerateCalFile(void *hCalibrator, const uint16_t *filePath)
{
    CALIBRATOR *c = hCalibrator;
    char p[1024];
    FILE *f = c && filePath && (c->measured[0] || c->measured[1] || c->measured[2]) ? fopen(u16_to_utf8(filePath, p, sizeof p), "w") : NULL;
    if (!f) return 0;
    fprintf(f, "date=%s frequence=%u sides=%d%d%d\n", c->dateTime, c->frequence, c->measured[0], c->measured[1], c->measured[2]);
    fclose(f);
    return 1;
}

void QECALDestoryCalibrator(void *hCalibrator) { free(hCalibrator); }
