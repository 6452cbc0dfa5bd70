/* Stand-in for the AC'97 codec driver AC97.dll (a device): a register file of 16-bit registers
 * held in memory per device, so that a written value reads back. All registers start at 0.
 * The codec's ADC (control 0x66, result 0x68) converts at once when its start bit 0x80 is
 * written: the result reads "valid" (0x8000) with a value of 0, as with nothing connected. */
#define AC97_REGS 0x80
static unsigned short regs[8][AC97_REGS / 2];
static int opened[8];

static int valid(int dev) { return dev >= 0 && dev < 8; }

int AC97Init(int dev)
{
    if (!valid(dev)) return 0;
    opened[dev] = 1;
    return 1;
}

int AC97Deinit(int dev)
{
    if (!valid(dev)) return 0;
    opened[dev] = 0;
    return 1;
}

int AC97RegisterRead(int offset, int *data, int dev)
{
    if (!valid(dev) || offset < 0 || offset >= AC97_REGS || (offset & 1)) return 0;
    *data = regs[dev][offset / 2];
    return 1;
}

int AC97RegisterWrite(int offset, int data, int dev)
{
    if (!valid(dev) || offset < 0 || offset >= AC97_REGS || (offset & 1)) return 0;
    regs[dev][offset / 2] = (unsigned short)data;
    if (offset == 0x66 && (data & 0x80)) regs[dev][0x68 / 2] = 0x8000;
    return 1;
}
