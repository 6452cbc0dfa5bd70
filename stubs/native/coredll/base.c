/* Stand-in for the Windows CE system library coredll.dll: the process, module, handle, error and
 * local-memory calls of the launchers and the tools. CE is Unicode-only, so strings that
 * come back to the caller are UTF-16; strings passed in are read as UTF-16 or, from a DllImport that
 * marshals Ansi under Mono, as UTF-8 (stub_utf8). Paths are given back with backslashes, as on the
 * device, and taken in with either separator. Other pieces of coredll live in the other .c files of
 * this folder, built into the same libcoredll.so. */
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <strings.h>
#include <limits.h>

#define ERROR_FILE_NOT_FOUND 2

static __thread int last_error;

/* Mono's Marshal.GetLastWin32Error reads errno on Linux, so the error is kept there too. */
void stub_set_last_error(int e) { last_error = e; errno = e; }

int GetLastError(void) { return last_error; }
void SetLastError(int e) { stub_set_last_error(e); }

/* A string from managed code as a new UTF-8 string with '/' separators when path != 0. */
char *stub_utf8(const void *s, int path)
{
    const unsigned char *b = s;
    char *out;
    size_t n = 0;
    if (!s) return NULL;
    if (b[0] && !b[1]) {                       /* UTF-16 */
        const uint16_t *w = s;
        while (w[n]) n++;
        out = malloc(n * 3 + 1);
        char *o = out;
        for (size_t i = 0; i < n; i++) {
            uint32_t c = w[i];
            if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) { c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00); }
            if (c < 0x80) *o++ = c;
            else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 0x3F); }
            else if (c < 0x10000) { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
            else { *o++ = 0xF0 | (c >> 18); *o++ = 0x80 | ((c >> 12) & 0x3F); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        }
        *o = 0;
    } else {
        out = strdup((const char *)s);
    }
    if (path)
        for (char *p = out; *p; p++) if (*p == '\\') *p = '/';
    return out;
}

/* Writes UTF-8 text as UTF-16 into a buffer of n characters; returns the characters written. */
int stub_put_utf16(uint16_t *buf, int n, const char *s, int to_backslash)
{
    int i = 0;
    if (!buf || n <= 0) return 0;
    while (*s && i < n - 1) {
        unsigned char c = *s++;
        uint32_t u = c;
        if (c >= 0xF0) { u = (c & 7) << 18; u |= (*s++ & 0x3F) << 12; u |= (*s++ & 0x3F) << 6; u |= (*s++ & 0x3F); }
        else if (c >= 0xE0) { u = (c & 15) << 12; u |= (*s++ & 0x3F) << 6; u |= (*s++ & 0x3F); }
        else if (c >= 0xC0) { u = (c & 31) << 6; u |= (*s++ & 0x3F); }
        if (to_backslash && u == '/') u = '\\';
        if (u >= 0x10000 && i < n - 2) { u -= 0x10000; buf[i++] = 0xD800 + (u >> 10); buf[i++] = 0xDC00 + (u & 0x3FF); }
        else buf[i++] = (uint16_t)u;
    }
    buf[i] = 0;
    return i;
}

/* The assembly that the running mono process was started with (its first argument ending in .exe). */
static int module_path(char *out, size_t n)
{
    char cmd[4096];
    FILE *f;
    size_t len, i = 0;
    out[0] = 0;
    f = fopen("/proc/self/cmdline", "rb");
    if (!f) return 0;
    len = fread(cmd, 1, sizeof cmd - 1, f);
    fclose(f);
    cmd[len] = 0;
    while (i < len) {
        const char *a = cmd + i;
        size_t al = strlen(a);
        if (al > 4 && strcasecmp(a + al - 4, ".exe") == 0) {
            if (!realpath(a, out)) { strncpy(out, a, n - 1); out[n - 1] = 0; }
            return 1;
        }
        i += al + 1;
    }
    if (readlink("/proc/self/exe", out, n - 1) > 0) return 1;
    return 0;
}

int GetModuleFileName(void *module, uint16_t *buf, int n)
{
    char path[4096];
    (void)module;
    if (!module_path(path, sizeof path)) { last_error = ERROR_FILE_NOT_FOUND; return 0; }
    return stub_put_utf16(buf, n, path, 1);
}

/* PROCESS_INFORMATION as the device lays it out: four 32-bit values. */
struct process_information32 { int32_t hProcess, hThread, dwProcessId, dwThreadId; };

/* Starts the named program on this machine: a .exe through mono, anything else directly. */
int CreateProcess(const void *image, const void *cmdline, void *psaProcess, void *psaThread, int inherit,
                  int flags, void *env, void *curdir, void *startinfo, struct process_information32 *pi)
{
    char *path = stub_utf8(image, 1), *args = stub_utf8(cmdline, 0);
    char *argv[66];
    int argc = 0;
    size_t pl;
    pid_t pid;
    (void)psaProcess; (void)psaThread; (void)inherit; (void)flags; (void)env; (void)curdir; (void)startinfo;
    if (!path || access(path, R_OK) != 0) {
        last_error = ERROR_FILE_NOT_FOUND;
        free(path); free(args);
        return 0;
    }
    pl = strlen(path);
    if (pl > 4 && strcasecmp(path + pl - 4, ".exe") == 0) argv[argc++] = "mono";
    argv[argc++] = path;
    for (char *t = args ? strtok(args, " ") : NULL; t && argc < 65; t = strtok(NULL, " ")) argv[argc++] = t;
    argv[argc] = NULL;
    pid = fork();
    if (pid < 0) { last_error = errno; free(path); free(args); return 0; }
    if (pid == 0) {
        setsid();
        execvp(argv[0], argv);
        _exit(127);
    }
    if (pi) { pi->hProcess = pid; pi->hThread = pid; pi->dwProcessId = pid; pi->dwThreadId = pid; }
    free(path); free(args);
    return 1;
}

/* Handles of other kinds (files, events ...) are closed by the .c file that made them, through
 * stub_handle_close (defined once in this folder, if at all); process handles need no closing. */
__attribute__((weak)) int stub_handle_close(void *h);

int CloseHandle(void *h)
{
    if (stub_handle_close) return stub_handle_close(h);
    return 1;
}

#define LMEM_ZEROINIT 0x40

void *LocalAlloc(int flags, int bytes)
{
    return (flags & LMEM_ZEROINIT) ? calloc(1, bytes ? bytes : 1) : malloc(bytes ? bytes : 1);
}

void *LocalFree(void *p)
{
    free(p);
    return NULL;
}
