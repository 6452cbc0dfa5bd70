/* Stand-in for DebugPrintNative.dll, the instrument's trace output (DebugPrint). A trace line
 * is written to stderr when the environment variable DEBUGPRINT is set to anything but "0" or "";
 * otherwise it is dropped, as the device does when no debugger is attached. The file flag is only
 * kept: this stand-in writes no trace file. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static int trace_to_file;

static int enabled(void)
{
    const char *v = getenv("DEBUGPRINT");
    return v && *v && strcmp(v, "0") != 0;
}

/* Writes a UTF-16 string to f as UTF-8. */
static void put_utf16(FILE *f, const uint16_t *w)
{
    for (; w && *w; w++) {
        uint32_t c = *w;
        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000) { c = 0x10000 + ((c - 0xD800) << 10) + (w[1] - 0xDC00); w++; }
        if (c < 0x80) fputc((int)c, f);
        else if (c < 0x800) { fputc(0xC0 | (c >> 6), f); fputc(0x80 | (c & 0x3F), f); }
        else if (c < 0x10000) { fputc(0xE0 | (c >> 12), f); fputc(0x80 | ((c >> 6) & 0x3F), f); fputc(0x80 | (c & 0x3F), f); }
        else { fputc(0xF0 | (c >> 18), f); fputc(0x80 | ((c >> 12) & 0x3F), f); fputc(0x80 | ((c >> 6) & 0x3F), f); fputc(0x80 | (c & 0x3F), f); }
    }
}

void DebugTrace(const uint16_t *trace, int traceToFile)
{
    (void)traceToFile;
    if (!enabled()) return;
    flockfile(stderr);
    fputs("DebugPrint:", stderr);
    put_utf16(stderr, trace);
    fputc('\n', stderr);
    funlockfile(stderr);
}

void DebugTraceToFile(int enable)
{
    trace_to_file = enable;
}
