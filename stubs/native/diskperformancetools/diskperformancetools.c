/* Stand-in for DiskPerformanceTools.dll, the native half of the DiskPerformance console program
 *. Log lines are echoed to the console (stdout) and collected; SaveResults appends the
 * collected lines to the log file set by ChangeLogParameters. The log mask selects the detail
 * lines: bit 0x1 the speed of every single write (LogWriteSpeed), bit 0x2 buffer dumps
 * (LogBufferContents); all other lines are always logged. WriteUntillDiskFull does the "Win32"
 * test with plain POSIX files: it writes <path>Win32.N files until the requested share of the free
 * space of the volume is used, timing every write. Volume sizes come from statvfs of the folder.
 * TerminatedByUser reports a key (a byte) waiting on the console input. Strings come in as UTF-16;
 * backslashes in paths are taken as '/'. */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/statvfs.h>
#include <time.h>
#include <unistd.h>

#define MASK_WRITE_SPEED 0x1
#define MASK_BUFFER_CONTENTS 0x2

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char log_name[4096] = "/Flash Disk/DiskPerfGlobal.log";
static int log_mask;
static char *pending;
static size_t pending_len, pending_cap;

/* A UTF-16 string as a new UTF-8 string; with path != 0 backslashes become '/'. */
static char *utf8(const uint16_t *w, int path)
{
    size_t n = 0;
    char *out, *o;
    if (!w) return NULL;
    while (w[n]) n++;
    out = o = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (path && c == '\\') c = '/';
        if (c < 0x80) *o++ = c;
        else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | (c >> 18); *o++ = 0x80 | ((c >> 12) & 0x3F); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return out;
}

static void logf_(const char *fmt, ...)
{
    char line[8192];
    va_list ap;
    int n;
    va_start(ap, fmt);
    n = vsnprintf(line, sizeof line, fmt, ap);
    va_end(ap);
    if (n < 0) return;
    if ((size_t)n >= sizeof line) n = sizeof line - 1;
    pthread_mutex_lock(&lock);
    fwrite(line, 1, n, stdout);
    fflush(stdout);
    if (pending_len + n + 1 > pending_cap) {
        pending_cap = (pending_len + n + 1) * 2;
        pending = realloc(pending, pending_cap);
    }
    memcpy(pending + pending_len, line, n);
    pending_len += n;
    pthread_mutex_unlock(&lock);
}

static const char *sig(const char *s) { return s ? s : ""; }

int ChangeLogParameters(const uint16_t *logName, int logMask)
{
    char *name = utf8(logName, 1);
    pthread_mutex_lock(&lock);
    if (name) snprintf(log_name, sizeof log_name, "%s", name);
    log_mask = logMask;
    pthread_mutex_unlock(&lock);
    free(name);
    return 1;
}

void InitConsole(void)
{
    setvbuf(stdout, NULL, _IOLBF, 0);
}

void Log(const uint16_t *text)
{
    char *t = utf8(text, 0);
    logf_("%s", t ? t : "");
    free(t);
}

void SaveResults(const uint16_t *path)
{
    FILE *f;
    (void)path;
    pthread_mutex_lock(&lock);
    f = fopen(log_name, "ab");
    if (!f) {
        fprintf(stderr, "DiskPerformanceTools: cannot write log file %s: %s\n", log_name, strerror(errno));
    } else {
        fwrite(pending, 1, pending_len, f);
        fclose(f);
        pending_len = 0;
    }
    pthread_mutex_unlock(&lock);
}

static int entry_info(const char *s, const char *k, const char *p, const char *f, const char *e)
{
    logf_("%sTest=%s Function=%s(%s) Files=%s\r\n", sig(s), sig(k), sig(f), sig(e), sig(p));
    return 1;
}

int LogTestEntryInfo(const uint16_t *signature, const uint16_t *kindOfTest, const uint16_t *path,
                     const uint16_t *functionName, const uint16_t *environment)
{
    char *s = utf8(signature, 0), *k = utf8(kindOfTest, 0), *p = utf8(path, 0), *f = utf8(functionName, 0),
         *e = utf8(environment, 0);
    int r = entry_info(s, k, p, f, e);
    free(s); free(k); free(p); free(f); free(e);
    return r;
}

void LogTestParameters(const uint16_t *signature, int bufferSize, int logIntervals, int repeats, int flushAfterWrite, int split)
{
    char *s = utf8(signature, 0);
    logf_("%sBufferSize=%d LogIntervals=%d Repeats=%d FlushAfterWrite=%d Split=%d\r\n",
          sig(s), bufferSize, logIntervals, repeats, flushAfterWrite, split);
    free(s);
}

int WarnOn0Returned(const uint16_t *text, int result)
{
    if (result == 0) {
        char *t = utf8(text, 0);
        logf_("Warning: %s returned 0, error %d (%s)\r\n", sig(t), errno, strerror(errno));
        free(t);
    }
    return result;
}

void LogKBytesAvailable(const uint16_t *signature, int kbytes)
{
    char *s = utf8(signature, 0);
    logf_("%sKBytes to write=%d\r\n", sig(s), kbytes);
    free(s);
}

void logSizeTimeSpeedMBLeftHeader(const uint16_t *signature)
{
    char *s = utf8(signature, 0);
    logf_("%sSize[KB]\tTime[s]\tSpeed[KB/s]\tLeft[MB]\r\n", sig(s));
    free(s);
}

void logSizeTimeSpeedLeft(const uint16_t *signature, int bufferSize, int buffers, float totalTime, int leftInKB)
{
    char *s = utf8(signature, 0);
    double kb = (double)bufferSize * buffers / 1024.0;
    logf_("%s%.0f\t%.3f\t%.1f\t%.1f\r\n", sig(s), kb, totalTime, totalTime > 0 ? kb / totalTime : 0.0, leftInKB / 1024.0);
    free(s);
}

void LogWriteSpeed(float time, int bufferSize)
{
    if (!(log_mask & MASK_WRITE_SPEED)) return;
    logf_("Write %d bytes in %.6f s (%.1f KB/s)\r\n", bufferSize, time, time > 0 ? bufferSize / 1024.0 / time : 0.0);
}

void logTotals(const uint16_t *signature, int64_t totalSize, float totalTime)
{
    char *s = utf8(signature, 0);
    logf_("%sTotal: %lld bytes in %.3f s (%.1f KB/s)\r\n", sig(s), (long long)totalSize, totalTime,
          totalTime > 0 ? totalSize / 1024.0 / totalTime : 0.0);
    free(s);
}

void LogBufferContents(const uint16_t *signature, const unsigned char *buffer, int bufferSize)
{
    char *s;
    if (!(log_mask & MASK_BUFFER_CONTENTS)) return;
    s = utf8(signature, 0);
    for (int i = 0; i < bufferSize; i += 16) {
        char line[128];
        int o = snprintf(line, sizeof line, "%08x", i);
        for (int j = i; j < i + 16 && j < bufferSize; j++) o += snprintf(line + o, sizeof line - o, " %02x", buffer[j]);
        logf_("%s%s\r\n", sig(s), line);
    }
    free(s);
}

static int free_space(const char *path, long long *avail, long long *total, long long *free_)
{
    struct statvfs v;
    if (statvfs(path, &v) != 0) return 0;
    *avail = (long long)v.f_bavail * v.f_frsize;
    *total = (long long)v.f_blocks * v.f_frsize;
    *free_ = (long long)v.f_bfree * v.f_frsize;
    return 1;
}

int LogVolumeInformation(const uint16_t *path)
{
    char *p = utf8(path, 1);
    long long avail, total, fr;
    int ok = p && free_space(p, &avail, &total, &fr);
    if (ok)
        logf_("Volume %s: size %lld KB, free %lld KB\r\n", p, total / 1024, avail / 1024);
    else
        logf_("Volume %s is not accessible: %s\r\n", p ? p : "", strerror(errno));
    free(p);
    return ok;
}

void LogGetDiskFreeSpaceEx(const uint16_t *path)
{
    char *p = utf8(path, 1);
    long long avail, total, fr;
    if (p && free_space(p, &avail, &total, &fr))
        logf_("GetDiskFreeSpaceEx(%s): available %lld, total %lld, free %lld bytes\r\n", p, avail, total, fr);
    else
        logf_("GetDiskFreeSpaceEx(%s) failed: %s\r\n", p ? p : "", strerror(errno));
    free(p);
}

int TerminatedByUser(void)
{
    struct pollfd pfd = { 0, POLLIN, 0 };
    char c;
    if (poll(&pfd, 1, 0) == 1 && (pfd.revents & POLLIN) && read(0, &c, 1) == 1) return 1;
    return 0;
}

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static void delete_files(const char *path, int last, int log)
{
    int deleted = 0;
    char name[4200];
    for (int i = 0; i <= last; i++) {
        snprintf(name, sizeof name, "%sWin32.%d", path, i);
        if (unlink(name) == 0) deleted++;
        else if (log) logf_("Failed to delete %s\r\n", name);
    }
    logf_("Deleted %d testfiles\r\n", deleted);
}

/* Same course as DiskPerformanceToolsCs.WriteUntillDiskFull: 1 when done, 0 on any abort. */
int WriteUntillDiskFull(const uint16_t *signature, const uint16_t *kindOfTest, const uint16_t *path_,
                        int bufferSize, int logIntervals, int repeats, int flushAfterWrite, int split,
                        int waitForNextSecond, int diskUsagePercentage)
{
    char *s = utf8(signature, 0), *k = utf8(kindOfTest, 0), *path = utf8(path_, 1);
    char name[4200];
    unsigned char *buffer = NULL;
    int fd = -1, last = -1, result = 1;
    double repeatTime = 0;
    long long totalSize = 0;

    snprintf(name, sizeof name, "%sWin32.*", path ? path : "");
    if (!entry_info(s, k, name, "WriteUntillDiskFull", "Win32")) { result = 0; goto out; }
    buffer = malloc(bufferSize > 0 ? bufferSize : 1);
    if (!buffer) { logf_("Could not allocate %d bytes\r\n", bufferSize); result = 0; goto out; }
    memset(buffer, 0xAA, bufferSize);
    LogTestParameters(signature, bufferSize, logIntervals, repeats, flushAfterWrite, split);

    for (int repeat = 0; repeat < repeats && result; repeat++) {
        long long avail, total, fr, perInterval;
        double intervalTime = 0;
        if (!free_space(path, &avail, &total, &fr)) { logf_("Warning: GetDiskFreeSpaceEx returned 0\r\n"); result = 0; break; }
        avail = avail / 100 * diskUsagePercentage - 102400;
        LogKBytesAvailable(signature, (int)(avail / 1024));
        perInterval = avail / bufferSize / logIntervals;
        logSizeTimeSpeedMBLeftHeader(signature);
        for (int i = 0; i < logIntervals && result; i++) {
            if (split || i == 0) {
                snprintf(name, sizeof name, "%sWin32.%d", path, i);
                fd = open(name, O_CREAT | O_TRUNC | O_WRONLY, 0644);
                if (fd < 0) {
                    logf_("Warning: CreateFile returned 0 for %s: %s\r\n", name, strerror(errno));
                    delete_files(path, last, 1);
                    SaveResults(NULL);
                    result = 0;
                    break;
                }
                last = i;
            }
            for (long long j = 0; j < perInterval; j++) {
                double t0, t;
                ssize_t w;
                if (waitForNextSecond) {
                    struct timespec ts;
                    clock_gettime(CLOCK_REALTIME, &ts);
                    usleep((1000000000L - ts.tv_nsec) / 1000);
                }
                t0 = now();
                w = write(fd, buffer, bufferSize);
                if (w == bufferSize && flushAfterWrite) fsync(fd);
                t = now() - t0;
                if (w != bufferSize || TerminatedByUser()) {
                    if (w != bufferSize)
                        logf_("WriteFile failed in WriteUntillDiskFull: %s\r\nFailed after %d of %d loops\r\n", w < 0 ? strerror(errno) : "disk full", i, logIntervals);
                    else
                        logf_("Test terminated by user.\r\n");
                    LogGetDiskFreeSpaceEx(path_);
                    close(fd);
                    delete_files(path, last, 1);
                    SaveResults(NULL);
                    result = 0;
                    break;
                }
                LogWriteSpeed((float)t, bufferSize);
                intervalTime += t;
                totalSize += bufferSize;
            }
            if (!result) break;
            free_space(path, &avail, &total, &fr);
            if (perInterval > 0)
                logSizeTimeSpeedLeft(signature, bufferSize, (int)perInterval, (float)intervalTime, (int)(avail / 1024));
            repeatTime += intervalTime;
            intervalTime = 0;
            if (split || i == logIntervals - 1) { close(fd); fd = -1; }
        }
        if (!result) break;
        logTotals(signature, totalSize, (float)repeatTime);
        repeatTime = 0;
        totalSize = 0;
        delete_files(path, last, 0);
    }
    if (result) SaveResults(path_);
out:
    free(buffer); free(s); free(k); free(path);
    return result;
}
