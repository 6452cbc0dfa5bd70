/* Stand-in for the coredll.dll version resource calls of the NMT streamer (VersionInfo):
 * GetFileVersionInfoSize, GetFileVersionInfo and VerQueryValue. The version resource
 * (RT_VERSION) is read from the PE file named, as the compilers put it into every .NET assembly;
 * VerQueryValue answers the root block "\" with the VS_FIXEDFILEINFO of that resource. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_RESOURCE_TYPE_NOT_FOUND 1813
#define RT_VERSION 16

char *stub_utf8(const void *s, int path);
void stub_set_last_error(int e);

static uint16_t u16(const unsigned char *p) { return (uint16_t)(p[0] | p[1] << 8); }
static uint32_t u32(const unsigned char *p) { return (uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24; }

/* The whole file, or NULL. */
static unsigned char *read_file(const void *name, long *size)
{
    char *path = stub_utf8(name, 1);
    FILE *f = path ? fopen(path, "rb") : NULL;
    unsigned char *data = NULL;
    free(path);
    if (!f) return NULL;
    if (fseek(f, 0, SEEK_END) == 0 && (*size = ftell(f)) > 0 && fseek(f, 0, SEEK_SET) == 0) {
        data = malloc(*size);
        if (data && fread(data, 1, *size, f) != (size_t)*size) { free(data); data = NULL; }
    }
    fclose(f);
    return data;
}

/* File offset of the version resource data and its size; 0 when there is none. */
static long find_version(const unsigned char *d, long size, uint32_t *len)
{
    if (size < 0x40 || d[0] != 'M' || d[1] != 'Z') return 0;
    uint32_t pe = u32(d + 0x3C);
    if (pe + 24 > (uint32_t)size || memcmp(d + pe, "PE\0\0", 4) != 0) return 0;
    uint16_t sections = u16(d + pe + 6), optSize = u16(d + pe + 20);
    const unsigned char *opt = d + pe + 24;
    uint32_t dirs = u16(opt) == 0x20b ? 112 : 96;
    if (pe + 24 + dirs + 24 > (uint32_t)size) return 0;
    uint32_t resRva = u32(opt + dirs + 16);
    const unsigned char *sec = opt + optSize;
    long resOff = -1, delta = 0;
    for (int i = 0; i < sections && sec + 40 <= d + size; i++, sec += 40) {
        uint32_t va = u32(sec + 12), vsize = u32(sec + 8), raw = u32(sec + 20);
        if (resRva >= va && resRva < va + vsize) { delta = (long)raw - (long)va; resOff = resRva + delta; break; }
    }
    if (resOff < 0 || resOff + 16 > size) return 0;
    /* type -> name -> language -> data entry */
    long dir = resOff;
    uint32_t want = RT_VERSION;
    for (int level = 0; level < 3; level++) {
        if (dir + 16 > size) return 0;
        int named = u16(d + dir + 12), ids = u16(d + dir + 14);
        uint32_t next = 0;
        int found = 0;
        for (int e = 0; e < named + ids && dir + 16 + 8 * e + 8 <= size; e++) {
            const unsigned char *ent = d + dir + 16 + 8 * e;
            if (level == 0 && (e < named || u32(ent) != want)) continue;
            next = u32(ent + 4);
            found = 1;
            break;
        }
        if (!found) return 0;
        if (level < 2) {
            if (!(next & 0x80000000u)) return 0;
            dir = resOff + (next & 0x7FFFFFFFu);
        } else {
            if (next & 0x80000000u) return 0;
            long entry = resOff + next;
            if (entry + 8 > size) return 0;
            long off = (long)u32(d + entry) + delta;
            *len = u32(d + entry + 4);
            if (off < 0 || off + (long)*len > size) return 0;
            return off;
        }
    }
    return 0;
}

int GetFileVersionInfoSize(const void *fileName, int *handle)
{
    long size = 0;
    uint32_t len = 0;
    unsigned char *d = read_file(fileName, &size);
    if (handle) *handle = 0;
    if (!d) { stub_set_last_error(ERROR_FILE_NOT_FOUND); return 0; }
    if (!find_version(d, size, &len)) { stub_set_last_error(ERROR_RESOURCE_TYPE_NOT_FOUND); len = 0; }
    free(d);
    return (int)len;
}

int GetFileVersionInfo(const void *fileName, int handle, int len, void *buffer)
{
    long size = 0;
    uint32_t vlen = 0;
    unsigned char *d = read_file(fileName, &size);
    long off;
    (void)handle;
    if (!d) { stub_set_last_error(ERROR_FILE_NOT_FOUND); return 0; }
    off = find_version(d, size, &vlen);
    if (off) memcpy(buffer, d + off, (uint32_t)len < vlen ? (uint32_t)len : vlen);
    else stub_set_last_error(ERROR_RESOURCE_TYPE_NOT_FOUND);
    free(d);
    return off != 0;
}

/* Only the root block "\": VS_VERSIONINFO is wLength, wValueLength, wType, L"VS_VERSION_INFO",
 * padding to 32 bits, then the VS_FIXEDFILEINFO (signature 0xFEEF04BD). The block name comes as
 * UTF-8 (the declaration has no CharSet): "\" is 5C 00, and nothing past its end is read. */
int VerQueryValue(const void *block, const void *subBlock, void **buffer, int *len)
{
    const unsigned char *b = block, *s = subBlock;
    int root = s && s[0] == '\\' && s[1] == 0;
    if (!b || !root || u16(b + 2) < 52 || u32(b + 40) != 0xFEEF04BDu) return 0;
    *buffer = (void *)(b + 40);
    *len = u16(b + 2);
    return 1;
}
