/* Stand-in for the Windows CE device drivers that the instrument opens by name through coredll
 * CreateFile and drives with DeviceIoControl: the watchdog "DOG1:" (Watchdog) and the LED
 * driver "LED1:" (LedDevice). The watchdog keeps its enabled state and the time of the last
 * kick; it never resets this machine. The LED driver keeps the last settings given per LED.
 *
 * CreateFile (in another file of this folder) hands a device name to stub_device_open first and
 * opens a file only when that returns NULL; stub_handle_close (likewise) hands a handle to
 * stub_device_close first. Names are UTF-8, already converted by stub_utf8. */
#include <stdint.h>
#include <string.h>
#include <strings.h>
#include <time.h>

void stub_set_last_error(int e);

#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_SUPPORTED 50

#define IOCTL_WATCHDOG_KICK 0x01011FB8
#define IOCTL_WATCHDOG_DISABLE 0x01011FBC
#define IOCTL_LED_SETTINGS 2

#define NO_OF_LEDS 8

/* SettingsInfo of LedDevice.cs: seven 32-bit values. */
struct led_settings { uint32_t LedNum; int32_t OffOnBlink, TotalCycleTime, OnTime, OffTime, MetaCycleOn, MetaCycleOff; };

struct device {
    const char *name;
    int open;
};

static struct device watchdog = { "DOG1:", 0 };
static struct device leds = { "LED1:", 0 };

static int watchdog_enabled;
static struct timespec watchdog_last_kick;
static struct led_settings led_state[NO_OF_LEDS];

/* Returns the handle of the named device, or NULL when the name is no device of this file. */
void *stub_device_open(const char *name)
{
    struct device *d = NULL;
    if (!name) return NULL;
    if (strcasecmp(name, watchdog.name) == 0) d = &watchdog;
    else if (strcasecmp(name, leds.name) == 0) d = &leds;
    if (!d) return NULL;
    d->open = 1;
    if (d == &watchdog) {
        /* Opening starts the watchdog, as on the device. */
        watchdog_enabled = 1;
        clock_gettime(CLOCK_MONOTONIC, &watchdog_last_kick);
    }
    return d;
}

/* Closes a device handle: 1 when h was one, 0 when h is no device handle of this file. */
int stub_device_close(void *h)
{
    if (h != &watchdog && h != &leds) return 0;
    ((struct device *)h)->open = 0;
    return 1;
}

int DeviceIoControl(void *h, int code, void *in, int inSize, void *out, int outSize, int *bytesReturned, void *overlapped)
{
    (void)out; (void)outSize; (void)overlapped;
    if (bytesReturned) *bytesReturned = 0;
    if ((h != &watchdog && h != &leds) || !((struct device *)h)->open) {
        stub_set_last_error(ERROR_INVALID_HANDLE);
        return 0;
    }
    if (h == &watchdog) {
        switch (code) {
        case IOCTL_WATCHDOG_KICK:
            clock_gettime(CLOCK_MONOTONIC, &watchdog_last_kick);
            return 1;
        case IOCTL_WATCHDOG_DISABLE:
            watchdog_enabled = 0;
            return 1;
        default:
            stub_set_last_error(ERROR_NOT_SUPPORTED);
            return 0;
        }
    }
    if (code != IOCTL_LED_SETTINGS) {
        stub_set_last_error(ERROR_NOT_SUPPORTED);
        return 0;
    }
    if (!in || inSize < (int)sizeof(struct led_settings)) {
        stub_set_last_error(ERROR_INVALID_PARAMETER);
        return 0;
    }
    {
        const struct led_settings *s = in;
        if (s->LedNum >= NO_OF_LEDS) {
            stub_set_last_error(ERROR_INVALID_PARAMETER);
            return 0;
        }
        led_state[s->LedNum] = *s;
    }
    return 1;
}
