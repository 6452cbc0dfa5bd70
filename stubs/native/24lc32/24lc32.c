/* Stand-in for 24lc32.dll, the 24LC32 I2C EEPROM of generation G4 instruments that holds moved
 * licences (025 LicenseMemoryG4). The chip here is blank and write-protected: every read returns
 * erased bytes (0xFF) and every write is refused, so it never holds licence data. */
#include <string.h>

#define EEPROM_SIZE 4096   /* 32 kbit */
#define ERASED 0xFF

static int handle_open;

int Init24LC32(void)
{
    handle_open = 1;
    return 1;
}

int Deinit24LC32(int handle)
{
    if (handle != 1 || !handle_open) return 0;
    handle_open = 0;
    return 1;
}

int ReadFrom24LC32(int handle, int i2caddr, unsigned char *buf, int length, int start)
{
    (void)i2caddr;
    if (handle != 1 || !handle_open || !buf || start < 0 || length < 0 || start + length > EEPROM_SIZE) return 0;
    memset(buf, ERASED, (size_t)length);
    return 1;
}

int WriteTo24LC32(int handle, int i2caddr, unsigned char *buf, int length, int start)
{
    (void)handle; (void)i2caddr; (void)buf; (void)length; (void)start;
    return 0;
}
