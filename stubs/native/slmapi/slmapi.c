/* Stand-in for slmapi.dll, the system API of 22x1 (generation G4) instruments: boot options and
 * board identification, traffic-light intensity, the application-ready signal
 * and the location text. This machine has no boot keys and no identification EEPROMs: boot
 * options are none and every board read fails; the intensity, ready flag and location are kept in
 * memory. */
#include <stdint.h>
#include <string.h>

enum { INTENSITY_OFF, INTENSITY_LOW, INTENSITY_NORM, INTENSITY_HIGH };

static int intensity = INTENSITY_OFF;
static int application_ready;
static char location[65];

int SystemGetBootOptions(void)
{
    return 0;
}

/* PCB_INFORMATION of PcbInfo2271 (88 bytes). Returns 0: no board record can be read. */
int SystemGetPcbInformation(int pcb, void *info)
{
    (void)pcb;
    if (info) memset(info, 0, 88);
    return 0;
}

int TraficLightIntensityOff(void) { intensity = INTENSITY_OFF; return 0; }
int TraficLightIntensityLow(void) { intensity = INTENSITY_LOW; return 0; }
int TraficLightIntensityNorm(void) { intensity = INTENSITY_NORM; return 0; }
int TraficLightIntensityHigh(void) { intensity = INTENSITY_HIGH; return 0; }

int SystemApplicationReady(int ready)
{
    application_ready = ready;
    return 1;
}

/* The location arrives as a UTF-8 string (default marshalling under Mono). */
int SystemSetLocation(const char *text)
{
    if (!text) return 0;
    strncpy(location, text, sizeof location - 1);
    location[sizeof location - 1] = 0;
    return 1;
}
