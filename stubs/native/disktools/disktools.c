/* Stand-in for DiskTools.dll, the storage-card driver helper behind DiskToolsWrapper. On this
 * machine a storage device is a folder: a device name such as "SD Card" or "\SD Card" names that
 * folder (backslashes taken as '/', a relative name from the working directory). Format empties the
 * folder, ScanFat reads the whole tree, Dismount/Mount take the device out of use and back, and the
 * FAT version and sectors per cluster are worked out from the folder's file system (statvfs: the
 * cluster count decides FAT12/16/32, a 512-byte sector). The device names are the CE folder names
 * the programs use. Strings are UTF-16. Returns: non-zero = success. */
#define _GNU_SOURCE
#include <errno.h>
#include <ftw.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>

#define MAX_DISMOUNTED 16

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int progress;
static char completion[256];
static char *dismounted[MAX_DISMOUNTED];

/* A UTF-16 device name as a new UTF-8 folder path ('/' separators, no trailing '/'). */
static char *folder(const uint16_t *w)
{
    size_t n = 0, len;
    char *out, *o;
    if (!w) return NULL;
    while (w[n]) n++;
    out = o = malloc(n * 3 + 2);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c == '\\') c = '/';
        if (c < 0x80) *o++ = c;
        else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | (c >> 18); *o++ = 0x80 | ((c >> 12) & 0x3F); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    len = strlen(out);
    while (len > 1 && out[len - 1] == '/') out[--len] = 0;
    return out;
}

static int put_name(uint16_t *buf, int length, const char *name)
{
    int i = 0;
    if (!buf || length <= 0) return 0;
    for (; name[i] && i < length - 1; i++) buf[i] = (unsigned char)name[i];
    buf[i] = 0;
    return name[i] == 0;
}

static void finish(int percent, const char *fmt, const char *name)
{
    pthread_mutex_lock(&lock);
    progress = percent;
    snprintf(completion, sizeof completion, fmt, name);
    pthread_mutex_unlock(&lock);
}

static int is_dismounted(const char *path)
{
    int r = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_DISMOUNTED; i++) if (dismounted[i] && strcasecmp(dismounted[i], path) == 0) r = 1;
    pthread_mutex_unlock(&lock);
    return r;
}

static int exists(const char *path)
{
    struct stat st;
    return path && !is_dismounted(path) && stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

int DiskExists(const uint16_t *name)
{
    char *p = folder(name);
    int r = exists(p);
    free(p);
    return r;
}

/* The device of a path is its first folder ("\SD Card\x\y" -> "/SD Card"). */
int DiskExistsForPath(const uint16_t *name)
{
    char *p = folder(name), *slash;
    int r;
    if (!p) return 0;
    slash = strchr(p + (p[0] == '/'), '/');
    if (slash) *slash = 0;
    r = exists(p);
    free(p);
    return r;
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    (void)st; (void)flag;
    if (ftw->level == 0) return 0;
    return remove(path) == 0 ? 0 : -1;
}

int Format(const uint16_t *name)
{
    char *p = folder(name);
    int r = 0;
    finish(0, "Formatting %s", p ? p : "");
    if (exists(p)) r = nftw(p, remove_entry, 32, FTW_DEPTH | FTW_PHYS) == 0;
    finish(r ? 100 : 0, r ? "Format of %s completed" : "Format of %s failed", p ? p : "");
    free(p);
    return r;
}

int FormatStorageDevice(const uint16_t *name, int *notSupported)
{
    if (notSupported) *notSupported = 0;
    return Format(name);
}

int ResetStorageDevice(const uint16_t *name, int *needsManualRemoveInsert)
{
    char *p = folder(name);
    int r = exists(p);
    if (needsManualRemoveInsert) *needsManualRemoveInsert = 0;
    free(p);
    return r;
}

int WaitForStorageDevice(const uint16_t *name, int seconds)
{
    char *p = folder(name);
    int r = exists(p);
    for (int i = 0; !r && i < seconds * 10; i++) { usleep(100000); r = exists(p); }
    free(p);
    return r;
}

static int read_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    (void)path; (void)st; (void)ftw;
    return flag == FTW_NS || flag == FTW_DNR ? -1 : 0;
}

int ScanFat(const uint16_t *name, int fatToUse)
{
    char *p = folder(name);
    int r = 0;
    (void)fatToUse;
    finish(0, "Scanning %s", p ? p : "");
    if (exists(p)) r = nftw(p, read_entry, 32, FTW_PHYS) == 0;
    finish(r ? 100 : 0, r ? "Scan of %s completed" : "Scan of %s failed", p ? p : "");
    free(p);
    return r;
}

int CheckDiskFormat(const uint16_t *name, int *formatOk)
{
    char *p = folder(name);
    int r = exists(p);
    if (formatOk) *formatOk = r && access(p, R_OK | W_OK | X_OK) == 0;
    free(p);
    return r;
}

int GetProgress(void)
{
    int r;
    pthread_mutex_lock(&lock);
    r = progress;
    pthread_mutex_unlock(&lock);
    return r;
}

int GetCompletionMessage(uint16_t *str, int length)
{
    int r;
    pthread_mutex_lock(&lock);
    r = put_name(str, length, completion);
    pthread_mutex_unlock(&lock);
    return r;
}

int GetSdName(uint16_t *str, int length) { return put_name(str, length, "SD Card"); }
int GetSdTopName(uint16_t *str, int length) { return put_name(str, length, ""); }
int GetSdBottomName(uint16_t *str, int length) { return put_name(str, length, ""); }
int GetCfName(uint16_t *str, int length) { return put_name(str, length, "Storage Card"); }
int GetUsbDiskName(uint16_t *str, int length) { return put_name(str, length, "Hard Disk"); }
int GetInternalFlashDiskName(uint16_t *str, int length) { return put_name(str, length, "Flash Disk"); }

static int volume(const uint16_t *name, struct statvfs *v)
{
    char *p = folder(name);
    int r = exists(p) && statvfs(p, v) == 0;
    free(p);
    return r;
}

int GetSectorsPerCluster(const uint16_t *logicName, int *sectorsPerCluster)
{
    struct statvfs v;
    if (!volume(logicName, &v)) return 0;
    *sectorsPerCluster = (int)(v.f_bsize / 512);
    return 1;
}

int GetFatVersion(const uint16_t *logicName, int *fatVersion)
{
    struct statvfs v;
    unsigned long long clusters;
    if (!volume(logicName, &v)) return 0;
    clusters = (unsigned long long)v.f_blocks * v.f_frsize / v.f_bsize;
    *fatVersion = clusters < 4085 ? 12 : clusters < 65525 ? 16 : 32;
    return 1;
}

int Dismount(const uint16_t *name)
{
    char *p = folder(name);
    int r = exists(p);
    pthread_mutex_lock(&lock);
    for (int i = 0; r && i < MAX_DISMOUNTED; i++) if (!dismounted[i]) { dismounted[i] = p; p = NULL; break; }
    pthread_mutex_unlock(&lock);
    free(p);
    return r;
}

int Mount(const uint16_t *name)
{
    char *p = folder(name);
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_DISMOUNTED; i++)
        if (dismounted[i] && strcasecmp(dismounted[i], p) == 0) { free(dismounted[i]); dismounted[i] = NULL; }
    pthread_mutex_unlock(&lock);
    int r = exists(p);
    free(p);
    return r;
}
