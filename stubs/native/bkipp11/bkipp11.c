/* Stand-in for BKIpp11.dll, the signal processing primitives that FunctionsImpl calls
 * (16-bit fixed point, in the manner of the ipps functions of the same names). All three do the
 * arithmetic here and return 0 (no error). */
#include <stdint.h>

static int16_t saturate16(int64_t v)
{
    if (v > 32767)
        return 32767;
    if (v < -32768)
        return -32768;
    return (int16_t)v;
}

static int32_t saturate32(int64_t v)
{
    if (v > INT32_MAX)
        return INT32_MAX;
    if (v < INT32_MIN)
        return INT32_MIN;
    return (int32_t)v;
}

/* Direct form FIR, Q15 taps. The delay line holds 2 * order samples: each new sample is stored
 * at *delayIndex and at *delayIndex + order, so the last order samples are always found together
 * in pDelayLine[*delayIndex + 1 .. *delayIndex + order]. The index carries over between calls. */
int BK_ippsFIR_Direct_16s(const int16_t *pSrc, int16_t *pDst, int length, const int16_t *pTaps,
                          int order, int16_t *pDelayLine, int *delayIndex)
{
    int n, k;
    int index = *delayIndex;

    for (n = 0; n < length; n++) {
        int64_t sum = 0;
        pDelayLine[index] = pSrc[n];
        pDelayLine[index + order] = pSrc[n];
        /* tap k weighs the sample k steps back */
        for (k = 0; k < order; k++)
            sum += (int64_t)pTaps[k] * pDelayLine[index + order - k];
        pDst[n] = saturate16((sum + (1 << 14)) >> 15);
        index++;
        if (index >= order)
            index = 0;
    }
    *delayIndex = index;
    return 0;
}

/* Cascade of biquads, 6 taps each: b0 b1 b2, scale factor, a1 a2, with the coefficients scaled by
 * 2^scale factor. Transposed direct form II with two 32-bit delay values per biquad:
 *   y = (b0*x + d1) >> scale,  d1 = b1*x - a1*y + d2,  d2 = b2*x - a2*y  (rounded, saturated). */
int BK_ippsIIR_BiQuadDirect_16s(const int16_t *pSrc, int16_t *pDst, int length, const int16_t *pTaps,
                                int numBiQuad, int32_t *pDelayLine)
{
    int n, q;

    for (n = 0; n < length; n++) {
        int16_t x = pSrc[n];
        for (q = 0; q < numBiQuad; q++) {
            const int16_t *t = pTaps + 6 * q;
            int32_t *d = pDelayLine + 2 * q;
            int scale = t[3];
            int64_t acc = (int64_t)t[0] * x + d[0];
            int16_t y = saturate16(scale > 0 ? (acc + ((int64_t)1 << (scale - 1))) >> scale : acc);
            d[0] = saturate32((int64_t)t[1] * x - (int64_t)t[4] * y + d[1]);
            d[1] = saturate32((int64_t)t[2] * x - (int64_t)t[5] * y);
            x = y;
        }
        pDst[n] = x;
    }
    return 0;
}

/* pDst = pSrc1 + pSrc2, saturated. */
int BK_ippsAdd_16s(const int16_t *pSrc1, const int16_t *pSrc2, int16_t *pDst, int len)
{
    int n;
    for (n = 0; n < len; n++)
        pDst[n] = saturate16((int64_t)pSrc1[n] + pSrc2[n]);
    return 0;
}
