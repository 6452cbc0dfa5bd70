/* Stand-in for the coredll.dll calls of PDA-Test that no other file of this folder has:
 * - GetSystemInfo describes this machine: page size and processor count from sysconf, the processor
 *   from uname (x86-64, x86 or ARM) with level and revision from /proc/cpuinfo (x86: cpu family and
 *   model; ARM: CPU architecture and CPU revision).
 * - SipGetInfo/SipSetInfo keep the soft input panel's place. It starts as a 240x80 panel at the
 *   bottom of the 240x320 screen the program's forms are laid out for; SipSetInfo moves it.
 * - FindWindow: this machine runs no CE shell, so no window of another program is found.
 * - GetDC/ReleaseDC/GetPixel/SetPixel: a device context on the X display of this machine (libX11,
 *   loaded when first needed). GetDC(NULL) is the whole screen: pixels are set and read on the root
 *   window over all windows, as the screen DC does on the device. Without a display GetDC gives
 *   NULL and the pixel calls give CLR_INVALID. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>
#include <unistd.h>

void stub_set_last_error(int e);

#define ERROR_INVALID_PARAMETER 87
#define ERROR_FILE_NOT_FOUND 2

#define PROCESSOR_ARCHITECTURE_INTEL 0
#define PROCESSOR_ARCHITECTURE_ARM 5
#define PROCESSOR_ARCHITECTURE_AMD64 9
#define PROCESSOR_INTEL_PENTIUM 586
#define PROCESSOR_AMD_X8664 8664

typedef struct {
    uint16_t wProcessorArchitecture, wReserved;
    uint32_t dwPageSize;
    void *lpMinimumApplicationAddress, *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors, dwProcessorType, dwAllocationGranularity;
    uint16_t wProcessorLevel, wProcessorRevision;
} SYSTEM_INFO;

/* The number after "key<spaces>:" of the first matching line of /proc/cpuinfo, or 0. */
static int cpuinfo_value(const char *key)
{
    char line[256];
    size_t n = strlen(key);
    int v = 0;
    FILE *f = fopen("/proc/cpuinfo", "r");
    if (!f) return 0;
    while (fgets(line, sizeof line, f)) {
        char *c = strchr(line, ':');
        size_t k = strcspn(line, "\t:");
        if (c && k == n && strncmp(line, key, n) == 0) { v = (int)strtol(c + 1, NULL, 0); break; }
    }
    fclose(f);
    return v;
}

void GetSystemInfo(SYSTEM_INFO *si)
{
    struct utsname u;
    long cpus = sysconf(_SC_NPROCESSORS_ONLN);
    if (!si) return;
    memset(si, 0, sizeof *si);
    si->dwPageSize = (uint32_t)sysconf(_SC_PAGESIZE);
    si->dwAllocationGranularity = 64 * 1024;
    si->lpMinimumApplicationAddress = (void *)(uintptr_t)si->dwPageSize;
    si->lpMaximumApplicationAddress = (void *)(uintptr_t)0x7FFEFFFF;
    si->dwNumberOfProcessors = cpus > 0 ? (uint32_t)cpus : 1;
    si->dwActiveProcessorMask = si->dwNumberOfProcessors >= 8 * sizeof(uintptr_t) ? ~(uintptr_t)0 : ((uintptr_t)1 << si->dwNumberOfProcessors) - 1;
    if (uname(&u) != 0) return;
    if (strcmp(u.machine, "x86_64") == 0 || (u.machine[0] == 'i' && strstr(u.machine, "86"))) {
        int x64 = u.machine[0] == 'x';
        si->wProcessorArchitecture = x64 ? PROCESSOR_ARCHITECTURE_AMD64 : PROCESSOR_ARCHITECTURE_INTEL;
        si->dwProcessorType = x64 ? PROCESSOR_AMD_X8664 : PROCESSOR_INTEL_PENTIUM;
        si->wProcessorLevel = (uint16_t)cpuinfo_value("cpu family");
        si->wProcessorRevision = (uint16_t)cpuinfo_value("model");
    } else if (strncmp(u.machine, "arm", 3) == 0 || strcmp(u.machine, "aarch64") == 0) {
        si->wProcessorArchitecture = PROCESSOR_ARCHITECTURE_ARM;
        si->wProcessorLevel = (uint16_t)cpuinfo_value("CPU architecture");
        si->wProcessorRevision = (uint16_t)cpuinfo_value("CPU revision");
    }
}

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct {
    uint32_t cbSize, fdwFlags;
    RECT rcVisibleDesktop, rcSipRect;
    uint32_t dwImDataSize;
    void *pvImData;
} SIPINFO;

static RECT sip_rect = { 0, 240, 240, 320 };

int SipGetInfo(SIPINFO *info)
{
    if (!info || info->cbSize != sizeof *info) { stub_set_last_error(ERROR_INVALID_PARAMETER); return 0; }
    info->fdwFlags = 0;
    info->rcSipRect = sip_rect;
    /* the desktop above the panel */
    info->rcVisibleDesktop.left = 0;
    info->rcVisibleDesktop.top = 0;
    info->rcVisibleDesktop.right = 240;
    info->rcVisibleDesktop.bottom = sip_rect.top > 0 ? sip_rect.top : 320;
    info->dwImDataSize = 0;
    info->pvImData = NULL;
    return 1;
}

int SipSetInfo(const SIPINFO *info)
{
    if (!info || info->cbSize != sizeof *info) { stub_set_last_error(ERROR_INVALID_PARAMETER); return 0; }
    sip_rect = info->rcSipRect;
    return 1;
}

void *FindWindow(const void *className, const void *windowName)
{
    (void)className; (void)windowName;
    stub_set_last_error(ERROR_FILE_NOT_FOUND);
    return NULL;
}

/* ---- device contexts on the X display ---- */

#define CLR_INVALID 0xFFFFFFFFu
#define ZPixmap 2
#define IncludeInferiors 1

typedef struct { void *ext_data; unsigned long visualid; int c_class; unsigned long red_mask, green_mask, blue_mask; } Visual;

static struct {
    int loaded;
    void *(*OpenDisplay)(const char *);
    int (*CloseDisplay)(void *);
    unsigned long (*DefaultRootWindow)(void *);
    int (*DefaultScreen)(void *);
    Visual *(*DefaultVisual)(void *, int);
    void *(*CreateGC)(void *, unsigned long, unsigned long, void *);
    int (*FreeGC)(void *, void *);
    int (*SetSubwindowMode)(void *, void *, int);
    int (*SetForeground)(void *, void *, unsigned long);
    int (*DrawPoint)(void *, unsigned long, void *, int, int);
    int (*Flush)(void *);
    void *(*GetImage)(void *, unsigned long, int, int, unsigned, unsigned, unsigned long, int);
    unsigned long (*GetPixel)(void *, int, int);
    int (*DestroyImage)(void *);
} x;

struct dc { void *display; unsigned long drawable; void *gc; Visual *visual; };

static int load_x11(void)
{
    void *lib;
    if (x.loaded) return x.loaded > 0;
    x.loaded = -1;
    if (!(lib = dlopen("libX11.so.6", RTLD_NOW))) return 0;
#define SYM(n) if (!(*(void **)&x.n = dlsym(lib, "X" #n))) return 0
    SYM(OpenDisplay); SYM(CloseDisplay); SYM(DefaultRootWindow); SYM(DefaultScreen); SYM(DefaultVisual);
    SYM(CreateGC); SYM(FreeGC); SYM(SetSubwindowMode); SYM(SetForeground); SYM(DrawPoint); SYM(Flush);
    SYM(GetImage); SYM(GetPixel); SYM(DestroyImage);
#undef SYM
    x.loaded = 1;
    return 1;
}

/* position of the lowest set bit of a colour mask */
static int shift_of(unsigned long mask) { int s = 0; while (mask && !(mask & 1)) { mask >>= 1; s++; } return s; }

static unsigned long pixel_of(Visual *v, uint32_t colorref)
{
    unsigned long r = colorref & 0xFF, g = (colorref >> 8) & 0xFF, b = (colorref >> 16) & 0xFF;
    return ((r << shift_of(v->red_mask)) & v->red_mask) | ((g << shift_of(v->green_mask)) & v->green_mask) |
           ((b << shift_of(v->blue_mask)) & v->blue_mask);
}

static uint32_t colorref_of(Visual *v, unsigned long p)
{
    uint32_t r = (p & v->red_mask) >> shift_of(v->red_mask), g = (p & v->green_mask) >> shift_of(v->green_mask),
             b = (p & v->blue_mask) >> shift_of(v->blue_mask);
    return r | (g << 8) | (b << 16);
}

void *GetDC(void *hwnd)
{
    struct dc *dc;
    void *d;
    if (!load_x11() || !(d = x.OpenDisplay(NULL))) return NULL;
    dc = calloc(1, sizeof *dc);
    dc->display = d;
    dc->drawable = hwnd ? (unsigned long)(uintptr_t)hwnd : x.DefaultRootWindow(d);
    dc->visual = x.DefaultVisual(d, x.DefaultScreen(d));
    dc->gc = x.CreateGC(d, dc->drawable, 0, NULL);
    x.SetSubwindowMode(d, dc->gc, IncludeInferiors);
    return dc;
}

int ReleaseDC(void *hwnd, void *hdc)
{
    struct dc *dc = hdc;
    (void)hwnd;
    if (!dc) return 0;
    x.FreeGC(dc->display, dc->gc);
    x.CloseDisplay(dc->display);
    free(dc);
    return 1;
}

uint32_t SetPixel(void *hdc, int px, int py, uint32_t color)
{
    struct dc *dc = hdc;
    if (!dc) return CLR_INVALID;
    x.SetForeground(dc->display, dc->gc, pixel_of(dc->visual, color));
    x.DrawPoint(dc->display, dc->drawable, dc->gc, px, py);
    x.Flush(dc->display);
    return color & 0xFFFFFF;
}

uint32_t GetPixel(void *hdc, int px, int py)
{
    struct dc *dc = hdc;
    void *img;
    uint32_t c;
    if (!dc || !(img = x.GetImage(dc->display, dc->drawable, px, py, 1, 1, ~0UL, ZPixmap))) return CLR_INVALID;
    c = colorref_of(dc->visual, x.GetPixel(img, 0, 0));
    x.DestroyImage(img);
    return c;
}
