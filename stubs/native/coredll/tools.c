/* Stand-in for the coredll.dll calls of the self-test GUI and library that the power
 * code and the boot keys share: touch calibration, KernelIoControl,
 * SetSystemPowerState, and the waveOut sound output of the headphone test.
 * - TouchCalibrate: the pointer of this machine is a mouse, which needs no calibration: success.
 * - KernelIoControl keeps the OEM settings it is given (power-off flag, external power, on/off
 *   timeouts) and reports this machine's start: no boot key was held, the power-up was no RTC
 *   alarm, and the wake cause is 0 until a suspend, after which it is the power button (the
 *   suspend returns as soon as it is asked, as if the user pressed it). IOCTL_HAL_REBOOT restarts
 *   the instrument: on this machine the calling program ends, as every program does on a reboot.
 *   Other codes fail with ERROR_NOT_SUPPORTED.
 * - SetSystemPowerState: a forced OFF with the power-off flag set, or RESET, switches the
 *   instrument off: the calling program ends. OFF without the flag (suspend) and the other states
 *   return at once, as after a resume.
 * - waveOut*: a wave output device that keeps its format, the queued headers, pause state and the
 *   device volume (left word low, right word high); queued data is played by the clock: a header
 *   is done when its playing time has passed, a looped one only on waveOutReset. Nothing is heard.
 * Each request that ends the program is written to stderr first. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

void stub_set_last_error(int e);

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_SUPPORTED 50

#define IOCTL_HAL_REBOOT 0x101003C
#define IOCTL_OEM_EXT_POWER 0x1011F98
#define IOCTL_OEM_SET_POWEROFFFLAG 0x1011FA4
#define IOCTL_OEM_SET_OFFTIMEOUT 0x1011FA8
#define IOCTL_OEM_SET_ONTIMEOUT 0x1011FB0
#define IOCTL_OEM_GET_BOOTKEYS 0x1011FE0
#define IOCTL_OEM_GET_WAKE_CAUSE 0x1011FF0
#define IOCTL_OEM_GET_POWER_UP_MASK 0x1011FF4
#define WAKE_CAUSE_POWER_BUTTON 1

#define POWER_STATE_ON 0x10000
#define POWER_STATE_OFF 0x20000
#define POWER_STATE_RESET 0x800000

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int poweroff_flag, ext_power, off_timeout, on_timeout, wake_cause;

int TouchCalibrate(void)
{
    return 1;
}

static int read_int(const void *in, int size, int *value)
{
    if (!in || size < (int)sizeof(int)) { stub_set_last_error(ERROR_INVALID_PARAMETER); return 0; }
    pthread_mutex_lock(&lock);
    memcpy(value, in, sizeof(int));
    pthread_mutex_unlock(&lock);
    return 1;
}

static int write_int(void *out, int size, int *bytesReturned, int value)
{
    if (!out || size < (int)sizeof(int)) { stub_set_last_error(ERROR_INVALID_PARAMETER); return 0; }
    memcpy(out, &value, sizeof(int));
    if (bytesReturned) *bytesReturned = sizeof(int);
    return 1;
}

int KernelIoControl(int code, void *in, int inSize, void *out, int outSize, int *bytesReturned)
{
    if (bytesReturned) *bytesReturned = 0;
    switch (code) {
    case IOCTL_HAL_REBOOT:
        fprintf(stderr, "coredll: KernelIoControl(IOCTL_HAL_REBOOT): the instrument restarts, the program ends\n");
        fflush(NULL);
        _exit(0);
    case IOCTL_OEM_SET_POWEROFFFLAG: return read_int(in, inSize, &poweroff_flag);
    case IOCTL_OEM_EXT_POWER: return read_int(in, inSize, &ext_power);
    case IOCTL_OEM_SET_OFFTIMEOUT: return read_int(in, inSize, &off_timeout);
    case IOCTL_OEM_SET_ONTIMEOUT: return read_int(in, inSize, &on_timeout);
    case IOCTL_OEM_GET_BOOTKEYS: return write_int(out, outSize, bytesReturned, 0);
    case IOCTL_OEM_GET_POWER_UP_MASK: return write_int(out, outSize, bytesReturned, 0);
    case IOCTL_OEM_GET_WAKE_CAUSE: return write_int(out, outSize, bytesReturned, wake_cause);
    default:
        stub_set_last_error(ERROR_NOT_SUPPORTED);
        return 0;
    }
}

int SetSystemPowerState(const void *state, int flags, int options)
{
    int off;
    (void)state; (void)options;
    pthread_mutex_lock(&lock);
    off = (flags & POWER_STATE_RESET) || ((flags & POWER_STATE_OFF) && poweroff_flag);
    if (flags & POWER_STATE_OFF) wake_cause = WAKE_CAUSE_POWER_BUTTON;
    pthread_mutex_unlock(&lock);
    if (off) {
        fprintf(stderr, "coredll: SetSystemPowerState(0x%x): the instrument switches off, the program ends\n", flags);
        fflush(NULL);
        _exit(0);
    }
    return ERROR_SUCCESS;
}

/* ---- waveOut ---- */

#define MMSYSERR_NOERROR 0
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_INVALPARAM 11
#define WAVERR_BADFORMAT 32
#define WAVERR_UNPREPARED 34
#define WHDR_DONE 0x1
#define WHDR_PREPARED 0x2
#define WHDR_BEGINLOOP 0x4
#define WHDR_INQUEUE 0x10
#define MAX_QUEUE 64

typedef struct {
    uint16_t wFormatTag, nChannels;
    uint32_t nSamplesPerSec, nAvgBytesPerSec;
    uint16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;

typedef struct wavehdr {
    char *lpData;
    uint32_t dwBufferLength, dwBytesRecorded;
    uintptr_t dwUser;
    uint32_t dwFlags, dwLoops;
    struct wavehdr *lpNext;
    uintptr_t reserved;
} WAVEHDR;

struct waveout {
    WAVEFORMATEX fmt;
    int paused;
    double played;              /* seconds of data played before the last start */
    double started;             /* clock when playing last started, 0 while paused */
    WAVEHDR *queue[MAX_QUEUE];
    int count;
};

static uint32_t device_volume = 0xFFFFFFFF;

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

/* Marks the queued headers whose data has been played by now as done. */
static void advance(struct waveout *w)
{
    double t = w->played + (w->started ? now() - w->started : 0), end = 0;
    int keep = 0;
    for (int i = 0; i < w->count; i++) {
        WAVEHDR *h = w->queue[i];
        end += (double)h->dwBufferLength / w->fmt.nAvgBytesPerSec;
        if (!(h->dwFlags & WHDR_BEGINLOOP) && end <= t) { h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE; continue; }
        w->queue[keep++] = h;
    }
    w->count = keep;
}

int waveOutOpen(struct waveout **phwo, unsigned id, const WAVEFORMATEX *fmt, void *cb, void *inst, unsigned flags)
{
    struct waveout *w;
    (void)id; (void)cb; (void)inst; (void)flags;
    if (!phwo || !fmt) return MMSYSERR_INVALPARAM;
    if (fmt->wFormatTag != 1 || !fmt->nAvgBytesPerSec || !fmt->nChannels) return WAVERR_BADFORMAT;
    w = calloc(1, sizeof *w);
    w->fmt = *fmt;
    w->started = now();
    *phwo = w;
    return MMSYSERR_NOERROR;
}

int waveOutPrepareHeader(struct waveout *w, WAVEHDR *h, unsigned size)
{
    (void)size;
    if (!w) return MMSYSERR_INVALHANDLE;
    if (!h) return MMSYSERR_INVALPARAM;
    h->dwFlags = (h->dwFlags | WHDR_PREPARED) & ~WHDR_DONE;
    return MMSYSERR_NOERROR;
}

int waveOutUnprepareHeader(struct waveout *w, WAVEHDR *h, unsigned size)
{
    (void)size;
    if (!w) return MMSYSERR_INVALHANDLE;
    if (!h) return MMSYSERR_INVALPARAM;
    h->dwFlags &= ~WHDR_PREPARED;
    return MMSYSERR_NOERROR;
}

int waveOutWrite(struct waveout *w, WAVEHDR *h, unsigned size)
{
    (void)size;
    if (!w) return MMSYSERR_INVALHANDLE;
    if (!h) return MMSYSERR_INVALPARAM;
    if (!(h->dwFlags & WHDR_PREPARED)) return WAVERR_UNPREPARED;
    pthread_mutex_lock(&lock);
    advance(w);
    if (w->count == MAX_QUEUE) { pthread_mutex_unlock(&lock); return MMSYSERR_INVALPARAM; }
    h->dwFlags = (h->dwFlags | WHDR_INQUEUE) & ~WHDR_DONE;
    w->queue[w->count++] = h;
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}

int waveOutPause(struct waveout *w)
{
    if (!w) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&lock);
    if (w->started) { w->played += now() - w->started; w->started = 0; }
    w->paused = 1;
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}

int waveOutRestart(struct waveout *w)
{
    if (!w) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&lock);
    if (!w->started) w->started = now();
    w->paused = 0;
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}

int waveOutReset(struct waveout *w)
{
    if (!w) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < w->count; i++) w->queue[i]->dwFlags = (w->queue[i]->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
    w->count = 0;
    w->played = 0;
    w->started = w->paused ? 0 : now();
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}

int waveOutClose(struct waveout *w)
{
    if (!w) return MMSYSERR_INVALHANDLE;
    waveOutReset(w);
    free(w);
    return MMSYSERR_NOERROR;
}

int waveOutGetVolume(struct waveout *w, uint32_t *volume)
{
    (void)w;
    if (!volume) return MMSYSERR_INVALPARAM;
    pthread_mutex_lock(&lock);
    *volume = device_volume;
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}

int waveOutSetVolume(struct waveout *w, uint32_t volume)
{
    (void)w;
    pthread_mutex_lock(&lock);
    device_volume = volume;
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}
