/* Stand-in for SoundCardWin32.dll, the sound card wrapper used by WaveInOut (WaveIn/WaveOut).
 * There is no sound card here: a device plays the queued buffers in real time at its sampling
 * frequency (the samples go nowhere) and records silence (zeros) in real time into the queued
 * buffers. Released hands back finished buffers in queue order. Counts are in samples per
 * channel. Return codes are those of WaveInOut.ReturnCode. Handles are slot numbers + 1, so a
 * handle used after Close is rejected instead of touching freed memory. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <errno.h>

#define RC_OK 0
#define RC_BAD_DEVICE_ID 2
#define RC_INVALID_HANDLE 5
#define RC_NO_MEMORY 7
#define RC_FORMAT_NOT_SUPPORTED 32

#define MAX_DEVICES 64

typedef struct buffer {
    void *data;
    int samples;
    int64_t done_ns;        /* when the buffer is finished (played or recorded) */
    struct buffer *next;
} buffer;

typedef struct {
    int used;
    int output;
    int sampling_frequency;
    int channels;
    int bytes_per_sample;
    int64_t end_ns;         /* when the last queued buffer is finished */
    buffer *head, *tail;
    int queued;
} device;

static device devices[MAX_DEVICES];
static int next_slot;       /* slots are handed out in turn, so a closed handle is not reused soon */
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;

static int64_t now_ns(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    return (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
}

static int format_ok(int sampling_frequency, int channels, int bytes_per_sample)
{
    return sampling_frequency > 0 && (channels == 1 || channels == 2)
        && bytes_per_sample >= 1 && bytes_per_sample <= 4;
}

static device *get(intptr_t handle)
{
    if (handle < 1 || handle > MAX_DEVICES || !devices[handle - 1].used)
        return NULL;
    return &devices[handle - 1];
}

int Query(int asOutput, int samplingFrequency, int channels, int bytesPerSample)
{
    (void)asOutput;
    return format_ok(samplingFrequency, channels, bytesPerSample) ? RC_OK : RC_FORMAT_NOT_SUPPORTED;
}

/* One device only: id 0. */
int QueryDevice(int asOutput, int samplingFrequency, int channels, int deviceId, int bytesPerSample)
{
    if (deviceId != 0)
        return RC_BAD_DEVICE_ID;
    return Query(asOutput, samplingFrequency, channels, bytesPerSample);
}

intptr_t Open(int asOutput, int samplingFrequency, int channels, int bytesPerSample)
{
    intptr_t handle = 0;
    int i;
    if (!format_ok(samplingFrequency, channels, bytesPerSample))
        return 0;
    pthread_mutex_lock(&lock);
    for (int n = 0; n < MAX_DEVICES; n++) {
        i = (next_slot + n) % MAX_DEVICES;
        if (!devices[i].used) {
            next_slot = i + 1;
            memset(&devices[i], 0, sizeof(device));
            devices[i].used = 1;
            devices[i].output = asOutput != 0;
            devices[i].sampling_frequency = samplingFrequency;
            devices[i].channels = channels;
            devices[i].bytes_per_sample = bytesPerSample;
            handle = i + 1;
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return handle;
}

/* The device id form opens 16-bit samples. */
intptr_t OpenDevice(int asOutput, int samplingFrequency, int channels, int deviceId)
{
    if (deviceId != 0)
        return 0;
    return Open(asOutput, samplingFrequency, channels, 2);
}

/* Queues a buffer; returns the negated number of queued buffers, or a (positive) error code. */
int NewBuffer(intptr_t handle, void *data, int samples)
{
    device *d;
    buffer *b;
    int64_t start, duration;
    int result;

    pthread_mutex_lock(&lock);
    d = get(handle);
    if (d == NULL) {
        pthread_mutex_unlock(&lock);
        return RC_INVALID_HANDLE;
    }
    b = malloc(sizeof(buffer));
    if (b == NULL) {
        pthread_mutex_unlock(&lock);
        return RC_NO_MEMORY;
    }
    start = now_ns();
    if (d->queued > 0 && d->end_ns > start)
        start = d->end_ns;
    duration = (int64_t)samples * 1000000000 / d->sampling_frequency;
    b->data = data;
    b->samples = samples;
    b->done_ns = start + duration;
    b->next = NULL;
    if (!d->output && data != NULL && samples > 0)
        memset(data, 0, (size_t)samples * d->channels * d->bytes_per_sample);   /* silence */
    if (d->tail)
        d->tail->next = b;
    else
        d->head = b;
    d->tail = b;
    d->end_ns = b->done_ns;
    d->queued++;
    result = -d->queued;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return result;
}

/* Ends pending IO: every queued buffer is finished now. */
int Stop(intptr_t handle)
{
    device *d;
    buffer *b;
    int64_t t = now_ns();

    pthread_mutex_lock(&lock);
    d = get(handle);
    if (d == NULL) {
        pthread_mutex_unlock(&lock);
        return RC_INVALID_HANDLE;
    }
    for (b = d->head; b != NULL; b = b->next) {
        if (b->done_ns > t) {
            /* a recording buffer stopped early holds the samples recorded until now */
            if (!d->output) {
                int64_t start = b->done_ns - (int64_t)b->samples * 1000000000 / d->sampling_frequency;
                int recorded = start < t ? (int)((t - start) * d->sampling_frequency / 1000000000) : 0;
                b->samples = recorded < b->samples ? recorded : b->samples;
            }
            b->done_ns = t;
        }
    }
    d->end_ns = t;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return RC_OK;
}

/* Hands back the finished buffers: returns their samples (0 when none is finished and wait is
 * false), with receivedSamples the samples recorded into them (0 for output); -1 for a closed or
 * unknown handle. With wait, blocks until a buffer is finished or the device is closed. */
int Released(intptr_t handle, int wait, int *receivedSamples)
{
    device *d;
    int released = 0, received = 0;

    *receivedSamples = 0;
    pthread_mutex_lock(&lock);
    for (;;) {
        int64_t t;
        d = get(handle);
        if (d == NULL) {
            pthread_mutex_unlock(&lock);
            return -1;
        }
        t = now_ns();
        while (d->head != NULL && d->head->done_ns <= t) {
            buffer *b = d->head;
            d->head = b->next;
            if (d->head == NULL)
                d->tail = NULL;
            d->queued--;
            released += b->samples;
            if (!d->output)
                received += b->samples;
            free(b);
        }
        if (released > 0 || !wait)
            break;
        if (d->head == NULL) {
            pthread_cond_wait(&changed, &lock);
        } else {
            struct timespec until;
            until.tv_sec = d->head->done_ns / 1000000000;
            until.tv_nsec = d->head->done_ns % 1000000000;
            pthread_cond_timedwait(&changed, &lock, &until);
        }
    }
    pthread_mutex_unlock(&lock);
    *receivedSamples = received;
    return released;
}

void Close(intptr_t handle)
{
    device *d;
    pthread_mutex_lock(&lock);
    d = get(handle);
    if (d != NULL) {
        while (d->head != NULL) {
            buffer *b = d->head;
            d->head = b->next;
            free(b);
        }
        d->tail = NULL;
        d->queued = 0;
        d->used = 0;
    }
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
}
