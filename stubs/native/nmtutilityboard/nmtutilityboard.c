/* Stand-in for NmtUtilityBoard.dll, the driver of the noise-monitoring utility board
 * (UtilityBoard: supply voltages, temperature, door/heater state, GPS/modem/weather-station power,
 * watchdog, ID and config PROMs). No utility board is attached to this machine: opening fails with
 * NMTUB_NOT_FOUND, every call on a handle reports the same, and the error text says so. */
#include <stdio.h>
#include <string.h>

#define NMTUB_OK 0
#define NMTUB_NOT_FOUND 2

static const char *message(int code)
{
    switch (code) {
    case NMTUB_OK: return "The operation completed successfully.";
    case NMTUB_NOT_FOUND: return "The utility board was not found.";
    default: return "Unknown utility board error.";
    }
}

int NMTUB_Open(int *handle)
{
    if (handle) *handle = 0;
    return NMTUB_NOT_FOUND;
}

int NMTUB_Init(int handle) { (void)handle; return NMTUB_NOT_FOUND; }
int NMTUB_Close(int handle) { (void)handle; return NMTUB_NOT_FOUND; }

static int no_float(float *v) { if (v) *v = 0; return NMTUB_NOT_FOUND; }
static int no_bool(int *v) { if (v) *v = 0; return NMTUB_NOT_FOUND; }

int NMTUB_GetMainsVoltage(int handle, float *v) { (void)handle; return no_float(v); }
int NMTUB_GetDcVoltage(int handle, float *v) { (void)handle; return no_float(v); }
int NMTUB_GetBatteryVoltage(int handle, float *v) { (void)handle; return no_float(v); }
int NMTUB_GetTemperature(int handle, float *v) { (void)handle; return no_float(v); }
int NMTUB_GetDoorOpenState(int handle, int *v) { (void)handle; return no_bool(v); }
int NMTUB_GetHeatOnState(int handle, int *v) { (void)handle; return no_bool(v); }
int NMTUB_GetPowerOnState(int handle, int *v) { (void)handle; return no_bool(v); }
int NMTUB_GetRS232Reset(int handle, int *v) { (void)handle; return no_bool(v); }
int NMTUB_GetGpsPower(int handle, int *v) { (void)handle; return no_bool(v); }
int NMTUB_GetWSPower(int handle, int *v) { (void)handle; return no_bool(v); }
int NMTUB_GetModemPower(int handle, int *v) { (void)handle; return no_bool(v); }
int NMTUB_GetDebugLed(int handle, int *v) { (void)handle; return no_bool(v); }
int NMTUB_GetWatchDog280Seconds(int handle, int *v) { (void)handle; return no_bool(v); }

int NMTUB_SetRS232Reset(int handle, int on) { (void)handle; (void)on; return NMTUB_NOT_FOUND; }
int NMTUB_SetGpsPower(int handle, int on) { (void)handle; (void)on; return NMTUB_NOT_FOUND; }
int NMTUB_SetWSPower(int handle, int on) { (void)handle; (void)on; return NMTUB_NOT_FOUND; }
int NMTUB_SetModemPower(int handle, int on) { (void)handle; (void)on; return NMTUB_NOT_FOUND; }
int NMTUB_SetDebugLed(int handle, int on) { (void)handle; (void)on; return NMTUB_NOT_FOUND; }
int NMTUB_SetWatchDog280Seconds(int handle, int on) { (void)handle; (void)on; return NMTUB_NOT_FOUND; }
int NMTUB_SetWatchDogEnable(int handle, int on) { (void)handle; (void)on; return NMTUB_NOT_FOUND; }

int NMTUB_ReadIdProm(int handle, int address, unsigned char *value, int length)
{
    (void)handle; (void)address;
    if (value && length > 0) memset(value, 0, (size_t)length);
    return NMTUB_NOT_FOUND;
}

int NMTUB_WriteIdProm(int handle, int address, unsigned char *value, int length)
{
    (void)handle; (void)address; (void)value; (void)length;
    return NMTUB_NOT_FOUND;
}

int NMTUB_ReadConfigProm(int handle, int address, short *value)
{
    (void)handle; (void)address;
    if (value) *value = 0;
    return NMTUB_NOT_FOUND;
}

/* The text goes into an 8-bit buffer of the given capacity (a StringBuilder marshalled as Ansi). */
int NMTUB_GetErrorCodeString(const char *language, int code, char *buffer, int capacity)
{
    (void)language;
    if (!buffer || capacity <= 0) return 1;
    snprintf(buffer, (size_t)capacity, "%s", message(code));
    return NMTUB_OK;
}

/* The USB power switch sits on the utility board too. */
int NMTUB_SetUsbPower(int on)
{
    (void)on;
    return 0;
}
