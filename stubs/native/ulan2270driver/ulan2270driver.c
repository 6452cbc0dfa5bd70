/* Stand-in for uLan2270Driver.dll, the micro-LAN bus driver of 22x0 instruments: board
 * identification records (PcbInfo2270) and traffic-light intensity. The bus here has no
 * boards on it: every board record comes back blank with the uLan read-error status, and the
 * traffic-light intensity is only kept in memory. */
#include <stdint.h>
#include <string.h>

/* PcbInfoStatus.uLanReadError of PcbInfoStatus.cs */
#define PCB_STATUS_ULAN_READ_ERROR 2
#define NO_OF_PCBS 8

/* The record as RawPcbInfo reads it (80 bytes, sequential). */
struct raw_pcb_info {
    int32_t status;
    int32_t manufacturer;
    uint8_t partNo[8];
    int32_t versionNoPcb;
    int32_t versionNoMount;
    int32_t programmingDate;
    int32_t oraclePONo;
    int32_t oraclePORelease;
    uint8_t supplierID[4];
    int32_t supplierBatch;
    int32_t uniquePcbNo;
    uint8_t raw[32];
};

enum { INTENSITY_OFF, INTENSITY_LOW, INTENSITY_NORM, INTENSITY_HIGH };

static struct raw_pcb_info records[NO_OF_PCBS];
static struct raw_pcb_info invalid_record;
static int opened;
static int intensity = INTENSITY_OFF;

int Init2270ulan(void)
{
    opened = 1;
    return 0;
}

int DeInit2270ulan(void)
{
    opened = 0;
    return 0;
}

/* Reads the identification record of one board; no board answers, so the record is blank. */
void *GetPcbInformation(int pcb)
{
    struct raw_pcb_info *r = (pcb >= 0 && pcb < NO_OF_PCBS) ? &records[pcb] : &invalid_record;
    memset(r, 0, sizeof *r);
    r->status = PCB_STATUS_ULAN_READ_ERROR;
    return r;
}

static int set_intensity(int value)
{
    if (!opened) return 1;
    intensity = value;
    return 0;
}

int TraficLightIntensityOff(void) { return set_intensity(INTENSITY_OFF); }
int TraficLightIntensityLow(void) { return set_intensity(INTENSITY_LOW); }
int TraficLightIntensityNorm(void) { return set_intensity(INTENSITY_NORM); }
int TraficLightIntensityHigh(void) { return set_intensity(INTENSITY_HIGH); }
