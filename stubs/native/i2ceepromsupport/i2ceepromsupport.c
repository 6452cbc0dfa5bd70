/* Stand-in for I2CEEPROMSupport.dll, the I2C EEPROM of generation G0-G3 instruments that holds
 * moved licences (025 LicenseMemoryG0G1G2G3), and its microphone power switch (064). The EEPROM
 * here is blank and write-protected: every read returns erased bytes (0xFF) and every write is
 * refused, so it never holds licence data. */
#include <string.h>

#define EEPROM_SIZE 4096
#define ERASED 0xFF

static int opened;
static int mic_power;

int InitI2CEEPROM(void)
{
    opened = 1;
    return 1;
}

int ExitI2CEEPROM(void)
{
    if (!opened) return 0;
    opened = 0;
    return 1;
}

int ReadDataFromI2CEEPROM(int start, unsigned char *buf, int *length)
{
    if (!opened || !buf || !length || start < 0 || *length < 0 || start + *length > EEPROM_SIZE) return 0;
    memset(buf, ERASED, (size_t)*length);
    return 1;
}

int WriteDataToI2CEEPROM(int start, unsigned char *buf, int length)
{
    (void)start; (void)buf; (void)length;
    return 0;
}

int MicPower(int on)
{
    mic_power = on;
    return 1;
}
