/* Stand-in for Win32Wrap.dll, the small native library through which the Win32 wrappers
 * reach calls that CE's coredll has only as macros: GetCurrentProcess, GetCurrentThreadId,
 * SetEvent, ResetEvent, SetFilePointer (exported as BK<name>). The thread id is this machine's
 * thread id (gettid). Events and files are those of the coredll stand-in (libcoredll.so in the
 * same folder), reached through its stub_event_modify and stub_file_seek. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/syscall.h>
#include <unistd.h>

#define CURRENT_PROCESS 0x42   /* the pseudo handle of CE, known to TerminateProcess of coredll */

static void *coredll;
static pthread_once_t once = PTHREAD_ONCE_INIT;

static void open_coredll(void)
{
    Dl_info info;
    char path[4096];
    if (dladdr((void *)open_coredll, &info) && info.dli_fname) {
        const char *slash = strrchr(info.dli_fname, '/');
        if (slash) {
            snprintf(path, sizeof path, "%.*s/libcoredll.so", (int)(slash - info.dli_fname), info.dli_fname);
            coredll = dlopen(path, RTLD_NOW);
        }
    }
    if (!coredll) coredll = dlopen("libcoredll.so", RTLD_NOW);
    if (!coredll) fprintf(stderr, "Win32Wrap: libcoredll.so not found: %s\n", dlerror());
}

static void *coredll_function(const char *name)
{
    pthread_once(&once, open_coredll);
    return coredll ? dlsym(coredll, name) : NULL;
}

void *BKGetCurrentProcess(void)
{
    return (void *)(intptr_t)CURRENT_PROCESS;
}

int BKGetCurrentThreadId(void)
{
    return (int)syscall(SYS_gettid);
}

static int event_modify(void *h, int op)
{
    int (*modify)(void *, int) = (int (*)(void *, int))coredll_function("stub_event_modify");
    return modify ? modify(h, op) : 0;
}

int BKSetEvent(void *h)
{
    return event_modify(h, 1);
}

int BKResetEvent(void *h)
{
    return event_modify(h, 0);
}

int BKSetFilePointer(void *h, int distance, int *distanceHigh, int method)
{
    int (*seek)(void *, int, int *, int) = (int (*)(void *, int, int *, int))coredll_function("stub_file_seek");
    return seek ? seek(h, distance, distanceHigh, method) : -1;
}
