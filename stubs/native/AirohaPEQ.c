/* Stand-in for the PEQ library: computes no filter; the PEQ data it hands back is the bands of the
 * setting (frequency, gain, Q as floats, after a band count byte), kept until the next call. */
#include <stdint.h>
#include <string.h>

typedef struct { double Frequency, Gain, Q; uint8_t BandType; } EQ_PARAMETER;
typedef struct { int32_t BandCount, SampleRate, Index; double Calibration, LeftGain, RightGain; EQ_PARAMETER Parameters[10]; } EQ_PAYLOAD;
typedef struct { int32_t CategoryId, Status; EQ_PAYLOAD Payload; } EQ_SETTINGS;

static uint8_t g_data[1 + 10 * 3 * sizeof(float)];

int GetPEQDataEx(const EQ_SETTINGS *settings, const uint8_t *design, int designLength, uint8_t **peqData, int *peqDataCount, int peqType)
{
    (void)design; (void)designLength; (void)peqType;
    int n = settings->Payload.BandCount;
    if (n < 0 || n > 10) return 0;
    g_data[0] = (uint8_t)n;
    for (int i = 0; i < n; i++) {
        float v[3] = { (float)settings->Payload.Parameters[i].Frequency, (float)settings->Payload.Parameters[i].Gain, (float)settings->Payload.Parameters[i].Q };
        memcpy(g_data + 1 + i * sizeof v, v, sizeof v);
    }
    *peqData = g_data;
    *peqDataCount = 1 + n * (int)(3 * sizeof(float));
    return 1;
}
