/* Replacement for the equalizer curve library: the frequency response, in dB, of the equalizer's
 * bands as second-order filters (RBJ audio EQ cookbook) at the sample rate given. The points are the
 * band frequencies and spanCount points spaced evenly on a log scale between each two bands. The
 * bands arrive as the struct array marshaler writes them: an int count, then Frequency, Gain, Q and
 * band type (bypass, high pass, low pass, peak, high shelf, low shelf) each. */
#include <math.h>
#include <string.h>
#include <complex.h>
#include <stdint.h>

typedef struct { float Frequency, Gain, Q; int32_t BandType; } EQUALIZER_PARAMETER;
enum { TYPE_BYPASS, TYPE_HIGH_PASS, TYPE_LOW_PASS, TYPE_PEAK, TYPE_HIGH_SHELF, TYPE_LOW_SHELF };

int QEECInitialize(const char *logPath) { (void)logPath; return 1; }
void QEECUninitialize(void) {}

static double band_db(const EQUALIZER_PARAMETER *p, double f, double fs)
{
    double A = pow(10.0, p->Gain / 40.0), w0 = 2 * M_PI * p->Frequency / fs, c = cos(w0);
    double alpha = sin(w0) / (2 * (p->Q > 0 ? p->Q : 0.707)), s = 2 * sqrt(A) * alpha;
    double b[3], a[3];
    switch (p->BandType) {
    case TYPE_PEAK: b[0] = 1 + alpha * A; b[1] = -2 * c; b[2] = 1 - alpha * A; a[0] = 1 + alpha / A; a[1] = -2 * c; a[2] = 1 - alpha / A; break;
    case TYPE_LOW_PASS: b[0] = (1 - c) / 2; b[1] = 1 - c; b[2] = (1 - c) / 2; a[0] = 1 + alpha; a[1] = -2 * c; a[2] = 1 - alpha; break;
    case TYPE_HIGH_PASS: b[0] = (1 + c) / 2; b[1] = -(1 + c); b[2] = (1 + c) / 2; a[0] = 1 + alpha; a[1] = -2 * c; a[2] = 1 - alpha; break;
    case TYPE_LOW_SHELF:
        b[0] = A * ((A + 1) - (A - 1) * c + s); b[1] = 2 * A * ((A - 1) - (A + 1) * c); b[2] = A * ((A + 1) - (A - 1) * c - s);
        a[0] = (A + 1) + (A - 1) * c + s; a[1] = -2 * ((A - 1) + (A + 1) * c); a[2] = (A + 1) + (A - 1) * c - s; break;
    case TYPE_HIGH_SHELF:
        b[0] = A * ((A + 1) + (A - 1) * c + s); b[1] = -2 * A * ((A - 1) + (A + 1) * c); b[2] = A * ((A + 1) + (A - 1) * c - s);
        a[0] = (A + 1) - (A - 1) * c + s; a[1] = 2 * ((A - 1) - (A + 1) * c); a[2] = (A + 1) - (A - 1) * c - s; break;
    default: return 0;
    }
    double complex z = cexp(-I * 2 * M_PI * f / fs);
    double complex h = (b[0] + b[1] * z + b[2] * z * z) / (a[0] + a[1] * z + a[2] * z * z);
    return 20 * log10(cabs(h));
}

int QEECGetEQCurve(const void *userEQ, float *curvePointsX, float *curvePointsY, int bandCount, int pointCount, int spanCount, int sampleFreq, int algorithm)
{
    (void)algorithm;
    if (!userEQ || !curvePointsX || !curvePointsY || bandCount <= 0 || spanCount < 0 || sampleFreq <= 0) return 0;
    if (*(const int32_t *)userEQ < bandCount || pointCount != spanCount * (bandCount - 1) + bandCount) return 0;
    const EQUALIZER_PARAMETER *bands = (const EQUALIZER_PARAMETER *)((const char *)userEQ + sizeof(int32_t));
    int n = 0;
    for (int i = 0; i < bandCount; i++) {
        int steps = i + 1 < bandCount ? spanCount + 1 : 1;
        for (int k = 0; k < steps; k++) {
            double f0 = bands[i].Frequency, f1 = i + 1 < bandCount ? bands[i + 1].Frequency : f0;
            double f = f0 > 0 && f1 > 0 ? f0 * pow(f1 / f0, (double)k / (spanCount + 1)) : f0;
            double y = 0;
            for (int j = 0; j < bandCount; j++) y += band_db(&bands[j], f, sampleFreq);
            curvePointsX[n] = (float)f;
            curvePointsY[n++] = (float)y;
        }
    }
    return n == pointCount;
}
