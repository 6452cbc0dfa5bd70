/* Stand-in for SoundAnnotationScaling.dll, which the sound annotation player uses to turn the
 * PCM samples read from a WAV file into the 16-bit samples it plays, with its digital gain. Input
 * samples are little-endian, 8-bit unsigned or 16/24/32-bit signed; each is multiplied by the
 * scale factor and clipped to the 16-bit range. */
#include <stdint.h>

int CopyAndScaleWaveTo16Bit(const uint8_t *in, int16_t *out, int outLength, short bytesPerSample, short scaleFactor)
{
    if (!in || !out || outLength < 0 || bytesPerSample < 1 || bytesPerSample > 4)
        return 0;
    for (int i = 0; i < outLength; i++, in += bytesPerSample) {
        int64_t v; /* the sample as a 32-bit value */
        switch (bytesPerSample) {
        case 1: v = (int64_t)(in[0] - 128) << 24; break;
        case 2: v = (int64_t)(int16_t)(in[0] | in[1] << 8) << 16; break;
        case 3: v = (int64_t)(int32_t)((uint32_t)in[0] << 8 | (uint32_t)in[1] << 16 | (uint32_t)in[2] << 24); break;
        default: v = (int32_t)((uint32_t)in[0] | (uint32_t)in[1] << 8 | (uint32_t)in[2] << 16 | (uint32_t)in[3] << 24); break;
        }
        v = (v * scaleFactor) >> 16;
        out[i] = v > INT16_MAX ? INT16_MAX : v < INT16_MIN ? INT16_MIN : (int16_t)v;
    }
    return 1;
}
