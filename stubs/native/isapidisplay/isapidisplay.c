/* Stand-in for IsapiDisplay.dll, the web server extension of older (pre-G4) instruments that
 * shows the instrument's screen on a web page (Homepage). This machine serves no such page:
 * the instrument data the program hands over (serial number, location, type, busy flag) is kept
 * in memory, and a wait for a screen-image request ends only when the extension is shut down. */
#include <pthread.h>
#include <stdint.h>
#include <string.h>

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static int initialized;
static int png_requested;
static int busy;
static uint16_t serial_number[64], location_id[65], instrument_type[64];

static void copy(uint16_t *dst, size_t cap, const uint16_t *src)
{
    size_t i = 0;
    if (src)
        for (; i + 1 < cap && src[i]; i++) dst[i] = src[i];
    dst[i] = 0;
}

int InitializeHTTPExtension(void)
{
    pthread_mutex_lock(&lock);
    initialized = 1;
    pthread_mutex_unlock(&lock);
    return 0;
}

int DeInitializeHTTPExtension(void)
{
    pthread_mutex_lock(&lock);
    initialized = 0;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Returns 0 when a web client asks for the screen image, 1 when the extension shuts down. */
int WaitForGeneratePNG(void)
{
    pthread_mutex_lock(&lock);
    while (initialized && !png_requested)
        pthread_cond_wait(&changed, &lock);
    int rc = png_requested ? 0 : 1;
    png_requested = 0;
    pthread_mutex_unlock(&lock);
    return rc;
}

int PNGGenerated(void)
{
    return 0;
}

/* The strings come as UTF-16 (CharSet.Unicode). */
int SetSerialNumber(const uint16_t *value)
{
    pthread_mutex_lock(&lock);
    copy(serial_number, 64, value);
    pthread_mutex_unlock(&lock);
    return 0;
}

int SetLocationID(const uint16_t *value)
{
    pthread_mutex_lock(&lock);
    copy(location_id, 65, value);
    pthread_mutex_unlock(&lock);
    return 0;
}

int SetInstrumentType(const uint16_t *value)
{
    pthread_mutex_lock(&lock);
    copy(instrument_type, 64, value);
    pthread_mutex_unlock(&lock);
    return 0;
}

int SetBusy(int value)
{
    pthread_mutex_lock(&lock);
    busy = value;
    pthread_mutex_unlock(&lock);
    return 0;
}
