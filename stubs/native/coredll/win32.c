/* Stand-in for the coredll.dll calls of the Win32 wrappers (PRIROLOR.Platform.Utility.Win32)
 * that the program uses: files and directory search, events, time and clock, thread times and
 * priority, memory status, debug output, power status and process end. The work is done by this
 * machine: files are files (names taken with either separator), events are pthread condition
 * variables, the clock is the system clock. (The file search is in storage.c.)
 * - Handles of files, events and message queues are small numbers (they fit in Int32, as on CE) from one
 *   table; CloseHandle (base.c) comes here through stub_handle_close, and devices of hardware.c
 *   are asked first. Events with a name are shared by name within the process, as CE shares them.
 * - SetSystemTime/SetLocalTime do not change this machine's clock (that needs root): they set an
 *   offset that every later Get*Time of this process adds, so the program sees the time it set.
 * - Local time is this machine's time zone (localtime_r).
 * - CeSetThreadQuantum keeps the value; Linux gives time slices itself. SetThreadPriority maps the
 *   CE scale (0 highest .. 7 idle, 3 normal) to nice values; above normal is not open to a normal
 *   user, such a thread runs at normal priority.
 * Win32Wrap.dll (stubs/native/win32wrap) reaches the events and file pointers through
 * stub_event_modify and stub_file_seek. */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/resource.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/syscall.h>
#include <sys/sysinfo.h>
#include <time.h>
#include <unistd.h>

void stub_set_last_error(int e);
char *stub_utf8(const void *s, int path);
void *stub_device_open(const char *name);
int stub_device_close(void *h);

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_EXISTS 183
#define ERROR_FILE_EXISTS 80

#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)
#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED (-1)
#define INFINITE (-1)

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define CREATE_NEW 1
#define CREATE_ALWAYS 2
#define OPEN_EXISTING 3
#define OPEN_ALWAYS 4
#define TRUNCATE_EXISTING 5


/* 100-ns ticks between 1601-01-01 and 1970-01-01 */
#define EPOCH_DIFF 116444736000000000LL

typedef struct { uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;
typedef struct { uint32_t dwLowDateTime, dwHighDateTime; } FILETIME;

enum kind { K_FREE, K_FILE, K_EVENT, K_MSGQ, K_NOTIFY };

struct msgqueue;

struct handle {
    enum kind kind;
    int fd;                                   /* K_FILE */
    pthread_mutex_t m; pthread_cond_t c;      /* K_EVENT */
    int manual, state, refs; char *name;
    struct msgqueue *queue; int read;         /* K_MSGQ; K_NOTIFY: the queue told of power changes */
};

#define MAX_HANDLES 1024
#define HANDLE_BASE 0x40000
static struct handle table[MAX_HANDLES];
static pthread_mutex_t table_lock = PTHREAD_MUTEX_INITIALIZER;

static void *new_handle(enum kind k, struct handle **out)
{
    pthread_mutex_lock(&table_lock);
    for (int i = 0; i < MAX_HANDLES; i++) {
        if (table[i].kind == K_FREE) {
            memset(&table[i], 0, sizeof table[i]);
            table[i].kind = k;
            *out = &table[i];
            pthread_mutex_unlock(&table_lock);
            return (void *)(intptr_t)(HANDLE_BASE + i * 4);
        }
    }
    pthread_mutex_unlock(&table_lock);
    stub_set_last_error(ERROR_NOT_ENOUGH_MEMORY);
    return NULL;
}

static struct handle *get_handle(void *h, enum kind k)
{
    intptr_t v = (intptr_t)h - HANDLE_BASE;
    if (v < 0 || v % 4 || v / 4 >= MAX_HANDLES || table[v / 4].kind != k) return NULL;
    return &table[v / 4];
}

static int errno_to_win32(int e)
{
    switch (e) {
    case ENOENT: return ERROR_FILE_NOT_FOUND;
    case ENOTDIR: return ERROR_PATH_NOT_FOUND;
    case EACCES: case EPERM: case EROFS: return ERROR_ACCESS_DENIED;
    case EEXIST: return ERROR_FILE_EXISTS;
    default: return ERROR_INVALID_PARAMETER;
    }
}

/* ---- handles ---- */

static void msgqueue_release(struct msgqueue *q);

int stub_handle_close(void *h)
{
    struct handle *p;
    if (stub_device_close(h)) return 1;
    if ((p = get_handle(h, K_FILE))) {
        close(p->fd);
    } else if ((p = get_handle(h, K_MSGQ))) {
        msgqueue_release(p->queue);
    } else if ((p = get_handle(h, K_NOTIFY))) {
        /* nothing to free */
    } else if ((p = get_handle(h, K_EVENT))) {
        pthread_mutex_lock(&table_lock);
        if (--p->refs > 0) { pthread_mutex_unlock(&table_lock); return 1; }
        pthread_mutex_unlock(&table_lock);
        pthread_mutex_destroy(&p->m); pthread_cond_destroy(&p->c); free(p->name);
    } else {
        return 1;                              /* process handles and others: nothing to free */
    }
    pthread_mutex_lock(&table_lock);
    p->kind = K_FREE;
    pthread_mutex_unlock(&table_lock);
    return 1;
}

/* ---- files ---- */

void *CreateFile(const void *name, unsigned access, int share, void *security, int creation, int flags, void *templ)
{
    char *path = stub_utf8(name, 0);
    void *dev;
    int oflags, fd;
    struct handle *p;
    void *h;
    (void)share; (void)security; (void)flags; (void)templ;
    if (!path) { stub_set_last_error(ERROR_INVALID_PARAMETER); return INVALID_HANDLE_VALUE; }
    if ((dev = stub_device_open(path))) { free(path); return dev; }
    for (char *c = path; *c; c++) if (*c == '\\') *c = '/';
    oflags = (access & GENERIC_WRITE) ? ((access & GENERIC_READ) ? O_RDWR : O_WRONLY) : O_RDONLY;
    switch (creation) {
    case CREATE_NEW: oflags |= O_CREAT | O_EXCL; break;
    case CREATE_ALWAYS: oflags |= O_CREAT | O_TRUNC; break;
    case OPEN_ALWAYS: oflags |= O_CREAT; break;
    case TRUNCATE_EXISTING: oflags |= O_TRUNC; break;
    default: break;
    }
    fd = open(path, oflags, 0666);
    free(path);
    if (fd < 0) { stub_set_last_error(errno_to_win32(errno)); return INVALID_HANDLE_VALUE; }
    h = new_handle(K_FILE, &p);
    if (!h) { close(fd); return INVALID_HANDLE_VALUE; }
    p->fd = fd;
    stub_set_last_error(0);
    return h;
}

int ReadFile(void *h, void *buf, int n, int *done, void *overlapped)
{
    struct handle *p = get_handle(h, K_FILE);
    ssize_t r;
    (void)overlapped;
    if (done) *done = 0;
    if (!p) { stub_set_last_error(ERROR_INVALID_HANDLE); return 0; }
    r = read(p->fd, buf, n);
    if (r < 0) { stub_set_last_error(errno_to_win32(errno)); return 0; }
    if (done) *done = (int)r;
    return 1;
}

int WriteFile(void *h, const void *buf, int n, int *done, void *overlapped)
{
    struct handle *p = get_handle(h, K_FILE);
    ssize_t r;
    (void)overlapped;
    if (done) *done = 0;
    if (!p) { stub_set_last_error(ERROR_INVALID_HANDLE); return 0; }
    r = write(p->fd, buf, n);
    if (r < 0) { stub_set_last_error(errno_to_win32(errno)); return 0; }
    if (done) *done = (int)r;
    return 1;
}

/* SetFilePointer of Win32Wrap: returns the low 32 bits of the new position, -1 on failure. */
int stub_file_seek(void *h, int distance, int *distanceHigh, int method)
{
    struct handle *p = get_handle(h, K_FILE);
    off_t off = distanceHigh ? (off_t)(((int64_t)*distanceHigh << 32) | (uint32_t)distance) : distance;
    off_t r;
    if (!p || method < 0 || method > 2) { stub_set_last_error(p ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE); return -1; }
    r = lseek(p->fd, off, method == 0 ? SEEK_SET : method == 1 ? SEEK_CUR : SEEK_END);
    if (r < 0) { stub_set_last_error(ERROR_INVALID_PARAMETER); return -1; }
    if (distanceHigh) *distanceHigh = (int)((int64_t)r >> 32);
    stub_set_last_error(0);
    return (int)(uint32_t)r;
}

int GetDiskFreeSpaceEx(const void *dir, int64_t *freeToCaller, int64_t *total, int64_t *totalFree)
{
    char *path = stub_utf8(dir, 1);
    struct statvfs s;
    int r = statvfs(path && *path ? path : "/", &s);
    free(path);
    if (r != 0) { stub_set_last_error(errno_to_win32(errno)); return 0; }
    if (freeToCaller) *freeToCaller = (int64_t)s.f_bavail * s.f_frsize;
    if (total) *total = (int64_t)s.f_blocks * s.f_frsize;
    if (totalFree) *totalFree = (int64_t)s.f_bfree * s.f_frsize;
    return 1;
}

/* Object store of CE: here the file system of the working directory (values clipped to 2 GB). */
int GetStoreInformation(int32_t *info)
{
    struct statvfs s;
    if (!info || statvfs(".", &s) != 0) { stub_set_last_error(ERROR_INVALID_PARAMETER); return 0; }
    uint64_t size = (uint64_t)s.f_blocks * s.f_frsize, fr = (uint64_t)s.f_bavail * s.f_frsize;
    info[0] = size > INT32_MAX ? INT32_MAX : (int32_t)size;
    info[1] = fr > INT32_MAX ? INT32_MAX : (int32_t)fr;
    return 1;
}

/* ---- events ---- */

void *CreateEvent(void *security, int manual, int initial, const void *name)
{
    char *n = name ? stub_utf8(name, 0) : NULL;
    struct handle *p;
    void *h;
    (void)security;
    if (n && *n) {
        pthread_mutex_lock(&table_lock);
        for (int i = 0; i < MAX_HANDLES; i++) {
            if (table[i].kind == K_EVENT && table[i].name && strcmp(table[i].name, n) == 0) {
                table[i].refs++;
                pthread_mutex_unlock(&table_lock);
                free(n);
                stub_set_last_error(ERROR_ALREADY_EXISTS);
                return (void *)(intptr_t)(HANDLE_BASE + i * 4);
            }
        }
        pthread_mutex_unlock(&table_lock);
    }
    h = new_handle(K_EVENT, &p);
    if (!h) { free(n); return NULL; }
    pthread_mutex_init(&p->m, NULL);
    pthread_cond_init(&p->c, NULL);
    p->manual = manual != 0;
    p->state = initial != 0;
    p->refs = 1;
    p->name = n;
    stub_set_last_error(0);
    return h;
}

/* SetEvent (op 1) and ResetEvent (op 0) of Win32Wrap. */
int stub_event_modify(void *h, int op)
{
    struct handle *p = get_handle(h, K_EVENT);
    if (!p) { stub_set_last_error(ERROR_INVALID_HANDLE); return 0; }
    pthread_mutex_lock(&p->m);
    p->state = op;
    if (op) pthread_cond_broadcast(&p->c);
    pthread_mutex_unlock(&p->m);
    return 1;
}

static int msgqueue_wait(struct handle *p, int ms);

int WaitForSingleObject(void *h, int ms)
{
    struct handle *p = get_handle(h, K_EVENT);
    struct timespec until;
    int r = 0;
    if (!p && (p = get_handle(h, K_MSGQ))) return msgqueue_wait(p, ms);
    if (!p) { stub_set_last_error(ERROR_INVALID_HANDLE); return WAIT_FAILED; }
    if (ms != INFINITE) {
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_sec += ms / 1000;
        until.tv_nsec += (long)(ms % 1000) * 1000000L;
        if (until.tv_nsec >= 1000000000L) { until.tv_sec++; until.tv_nsec -= 1000000000L; }
    }
    pthread_mutex_lock(&p->m);
    while (!p->state && r == 0)
        r = (ms == INFINITE) ? pthread_cond_wait(&p->c, &p->m) : pthread_cond_timedwait(&p->c, &p->m, &until);
    if (!p->state) { pthread_mutex_unlock(&p->m); return WAIT_TIMEOUT; }
    if (!p->manual) p->state = 0;
    pthread_mutex_unlock(&p->m);
    return WAIT_OBJECT_0;
}

/* Waits for any (or, with waitAll, each in turn) of the handles; polls every 10 ms. */
int WaitForMultipleObjects(int count, void **handles, int waitAll, int ms)
{
    struct timespec start, now;
    clock_gettime(CLOCK_MONOTONIC, &start);
    for (;;) {
        int left = ms;
        if (ms != INFINITE) {
            clock_gettime(CLOCK_MONOTONIC, &now);
            left = ms - (int)((now.tv_sec - start.tv_sec) * 1000 + (now.tv_nsec - start.tv_nsec) / 1000000);
            if (left < 0) left = 0;
        }
        if (waitAll) {
            for (int i = 0; i < count; i++) {
                int r = WaitForSingleObject(handles[i], left);
                if (r != WAIT_OBJECT_0) return r;
            }
            return WAIT_OBJECT_0;
        }
        for (int i = 0; i < count; i++) {
            int r = WaitForSingleObject(handles[i], 0);
            if (r == WAIT_OBJECT_0) return WAIT_OBJECT_0 + i;
            if (r == WAIT_FAILED) return r;
        }
        if (left == 0) return WAIT_TIMEOUT;
        usleep(10000);
    }
}

/* ---- point-to-point message queues ----
 * A queue is shared by all handles made with its name (an unnamed queue has one handle). A
 * handle reads or writes, as MSGQUEUEOPTIONS.bReadAccess says; a read handle is signalled while
 * messages wait. */

#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_TIMEOUT 1460

typedef struct { uint32_t dwSize, dwFlags, dwMaxMessages, cbMaxMessage; int32_t bReadAccess; } MSGQUEUEOPTIONS;

struct message { int size, flags; unsigned char *data; };

struct msgqueue {
    char *name; int refs, max, maxsize, head, count;
    struct message *ring;
    pthread_mutex_t m; pthread_cond_t c;
    struct msgqueue *next;
};

static struct msgqueue *queues;

static void msgqueue_release(struct msgqueue *q)
{
    struct msgqueue **pp;
    pthread_mutex_lock(&table_lock);
    if (--q->refs > 0) { pthread_mutex_unlock(&table_lock); return; }
    for (pp = &queues; *pp; pp = &(*pp)->next) if (*pp == q) { *pp = q->next; break; }
    pthread_mutex_unlock(&table_lock);
    for (int i = 0; i < q->count; i++) free(q->ring[(q->head + i) % q->max].data);
    free(q->ring); free(q->name);
    pthread_mutex_destroy(&q->m); pthread_cond_destroy(&q->c);
    free(q);
}

void *CreateMsgQueue(const void *name, const MSGQUEUEOPTIONS *options)
{
    char *n = name ? stub_utf8(name, 0) : NULL;
    struct msgqueue *q = NULL;
    struct handle *p;
    void *h;
    if (!options || options->cbMaxMessage == 0) { free(n); stub_set_last_error(ERROR_INVALID_PARAMETER); return NULL; }
    pthread_mutex_lock(&table_lock);
    if (n && *n) for (q = queues; q && strcmp(q->name ? q->name : "", n) != 0; q = q->next) ;
    if (q) { q->refs++; free(n); n = NULL; }
    pthread_mutex_unlock(&table_lock);
    if (!q) {
        q = calloc(1, sizeof *q);
        q->name = n;
        q->refs = 1;
        q->max = options->dwMaxMessages ? (int)options->dwMaxMessages : 64;
        q->maxsize = (int)options->cbMaxMessage;
        q->ring = calloc(q->max, sizeof *q->ring);
        pthread_mutex_init(&q->m, NULL);
        pthread_cond_init(&q->c, NULL);
        pthread_mutex_lock(&table_lock);
        q->next = queues;
        queues = q;
        pthread_mutex_unlock(&table_lock);
    }
    h = new_handle(K_MSGQ, &p);
    if (!h) { msgqueue_release(q); return NULL; }
    p->queue = q;
    p->read = options->bReadAccess != 0;
    return h;
}

int CloseMsgQueue(void *h)
{
    if (!get_handle(h, K_MSGQ)) { stub_set_last_error(ERROR_INVALID_HANDLE); return 0; }
    return stub_handle_close(h);
}

/* Waits until a message is there or the time is up; the queue lock is held on success. */
static int msgqueue_lock_nonempty(struct msgqueue *q, int ms)
{
    struct timespec until;
    int r = 0;
    if (ms != INFINITE) {
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_sec += ms / 1000;
        until.tv_nsec += (long)(ms % 1000) * 1000000L;
        if (until.tv_nsec >= 1000000000L) { until.tv_sec++; until.tv_nsec -= 1000000000L; }
    }
    pthread_mutex_lock(&q->m);
    while (q->count == 0 && r == 0)
        r = (ms == INFINITE) ? pthread_cond_wait(&q->c, &q->m) : pthread_cond_timedwait(&q->c, &q->m, &until);
    if (q->count == 0) { pthread_mutex_unlock(&q->m); return 0; }
    return 1;
}

static int msgqueue_wait(struct handle *p, int ms)
{
    if (!p->read) { stub_set_last_error(ERROR_INVALID_HANDLE); return WAIT_FAILED; }
    if (!msgqueue_lock_nonempty(p->queue, ms)) return WAIT_TIMEOUT;
    pthread_mutex_unlock(&p->queue->m);
    return WAIT_OBJECT_0;
}

int ReadMsgQueue(void *h, void *buffer, int size, int *read, int timeout, int *flags)
{
    struct handle *p = get_handle(h, K_MSGQ);
    struct message *msg;
    if (read) *read = 0;
    if (!p || !p->read) { stub_set_last_error(ERROR_INVALID_HANDLE); return 0; }
    if (!msgqueue_lock_nonempty(p->queue, timeout)) { stub_set_last_error(ERROR_TIMEOUT); return 0; }
    msg = &p->queue->ring[p->queue->head];
    if (msg->size > size) {
        pthread_mutex_unlock(&p->queue->m);
        stub_set_last_error(ERROR_INSUFFICIENT_BUFFER);
        return 0;
    }
    memcpy(buffer, msg->data, msg->size);
    if (read) *read = msg->size;
    if (flags) *flags = msg->flags;
    free(msg->data);
    p->queue->head = (p->queue->head + 1) % p->queue->max;
    p->queue->count--;
    pthread_cond_broadcast(&p->queue->c);
    pthread_mutex_unlock(&p->queue->m);
    return 1;
}

int WriteMsgQueue(void *h, const void *buffer, int size, int timeout, int flags)
{
    struct handle *p = get_handle(h, K_MSGQ);
    struct msgqueue *q;
    struct timespec until;
    int r = 0;
    if (!p || p->read) { stub_set_last_error(ERROR_INVALID_HANDLE); return 0; }
    q = p->queue;
    if (size > q->maxsize) { stub_set_last_error(ERROR_INSUFFICIENT_BUFFER); return 0; }
    if (timeout != INFINITE) {
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_sec += timeout / 1000;
        until.tv_nsec += (long)(timeout % 1000) * 1000000L;
        if (until.tv_nsec >= 1000000000L) { until.tv_sec++; until.tv_nsec -= 1000000000L; }
    }
    pthread_mutex_lock(&q->m);
    while (q->count == q->max && r == 0)
        r = (timeout == INFINITE) ? pthread_cond_wait(&q->c, &q->m) : pthread_cond_timedwait(&q->c, &q->m, &until);
    if (q->count == q->max) { pthread_mutex_unlock(&q->m); stub_set_last_error(ERROR_TIMEOUT); return 0; }
    struct message *msg = &q->ring[(q->head + q->count) % q->max];
    msg->data = malloc(size ? size : 1);
    memcpy(msg->data, buffer, size);
    msg->size = size;
    msg->flags = flags;
    q->count++;
    pthread_cond_broadcast(&q->c);
    pthread_mutex_unlock(&q->m);
    return 1;
}

/* Power notifications go to the given queue when the power state changes. The power state of
 * this machine does not change under the program, so none are sent. */
void *RequestPowerNotifications(void *queue, int flags)
{
    struct handle *p, *q = get_handle(queue, K_MSGQ);
    void *h;
    (void)flags;
    if (!q) { stub_set_last_error(ERROR_INVALID_HANDLE); return NULL; }
    h = new_handle(K_NOTIFY, &p);
    if (h) p->queue = q->queue;
    return h;
}

int StopPowerNotifications(void *h)
{
    if (!get_handle(h, K_NOTIFY)) { stub_set_last_error(ERROR_INVALID_HANDLE); return 0; }
    return stub_handle_close(h);
}

/* ---- time ---- */

static int64_t clock_offset;                   /* 100-ns ticks added by SetSystemTime/SetLocalTime */

static int64_t now_ticks(void)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    return (int64_t)t.tv_sec * 10000000LL + t.tv_nsec / 100 + EPOCH_DIFF + clock_offset;
}

/* Offset of local time to UTC in 100-ns ticks at the given UTC tick count. */
static int64_t local_offset(int64_t utc)
{
    time_t t = (time_t)((utc - EPOCH_DIFF) / 10000000LL);
    struct tm tm;
    localtime_r(&t, &tm);
    return (int64_t)tm.tm_gmtoff * 10000000LL;
}

/* Offset to subtract from a local tick count to get UTC. */
static int64_t local_offset_of_local(int64_t local)
{
    int64_t off = local_offset(local);
    return local_offset(local - off);
}

static int ticks_to_systemtime(int64_t v, SYSTEMTIME *st)
{
    time_t t;
    struct tm tm;
    if (v < 0 || !st) return 0;
    t = (time_t)((v - EPOCH_DIFF) / 10000000LL - ((v - EPOCH_DIFF) % 10000000LL < 0 ? 1 : 0));
    if (!gmtime_r(&t, &tm)) return 0;
    st->wYear = tm.tm_year + 1900; st->wMonth = tm.tm_mon + 1; st->wDayOfWeek = tm.tm_wday;
    st->wDay = tm.tm_mday; st->wHour = tm.tm_hour; st->wMinute = tm.tm_min; st->wSecond = tm.tm_sec;
    st->wMilliseconds = (uint16_t)(((v - EPOCH_DIFF) % 10000000LL + 10000000LL) % 10000000LL / 10000);
    return 1;
}

static int systemtime_to_ticks(const SYSTEMTIME *st, int64_t *v)
{
    struct tm tm;
    time_t t;
    if (!st || st->wMonth < 1 || st->wMonth > 12 || st->wDay < 1 || st->wDay > 31 || st->wHour > 23 ||
        st->wMinute > 59 || st->wSecond > 59 || st->wMilliseconds > 999 || st->wYear < 1601) return 0;
    memset(&tm, 0, sizeof tm);
    tm.tm_year = st->wYear - 1900; tm.tm_mon = st->wMonth - 1; tm.tm_mday = st->wDay;
    tm.tm_hour = st->wHour; tm.tm_min = st->wMinute; tm.tm_sec = st->wSecond;
    t = timegm(&tm);
    *v = (int64_t)t * 10000000LL + st->wMilliseconds * 10000LL + EPOCH_DIFF;
    return 1;
}

static int64_t ft_get(const FILETIME *f) { return (int64_t)(((uint64_t)f->dwHighDateTime << 32) | f->dwLowDateTime); }
static void ft_set(FILETIME *f, int64_t v) { f->dwLowDateTime = (uint32_t)v; f->dwHighDateTime = (uint32_t)((uint64_t)v >> 32); }

void GetSystemTime(SYSTEMTIME *st) { ticks_to_systemtime(now_ticks(), st); }

void GetLocalTime(SYSTEMTIME *st)
{
    int64_t v = now_ticks();
    ticks_to_systemtime(v + local_offset(v), st);
}

int SetSystemTime(const SYSTEMTIME *st)
{
    int64_t v;
    if (!systemtime_to_ticks(st, &v)) { stub_set_last_error(ERROR_INVALID_PARAMETER); return 0; }
    clock_offset += v - now_ticks();
    return 1;
}

int SetLocalTime(const SYSTEMTIME *st)
{
    int64_t v;
    if (!systemtime_to_ticks(st, &v)) { stub_set_last_error(ERROR_INVALID_PARAMETER); return 0; }
    clock_offset += v - local_offset_of_local(v) - now_ticks();
    return 1;
}

int SystemTimeToFileTime(const SYSTEMTIME *st, FILETIME *ft)
{
    int64_t v;
    if (!ft || !systemtime_to_ticks(st, &v)) { stub_set_last_error(ERROR_INVALID_PARAMETER); return 0; }
    ft_set(ft, v);
    return 1;
}

int FileTimeToSystemTime(const FILETIME *ft, SYSTEMTIME *st)
{
    if (!ft || !ticks_to_systemtime(ft_get(ft), st)) { stub_set_last_error(ERROR_INVALID_PARAMETER); return 0; }
    return 1;
}

int FileTimeToLocalFileTime(const FILETIME *ft, FILETIME *local)
{
    if (!ft || !local) { stub_set_last_error(ERROR_INVALID_PARAMETER); return 0; }
    ft_set(local, ft_get(ft) + local_offset(ft_get(ft)));
    return 1;
}

int LocalFileTimeToFileTime(const FILETIME *local, FILETIME *ft)
{
    if (!ft || !local) { stub_set_last_error(ERROR_INVALID_PARAMETER); return 0; }
    ft_set(ft, ft_get(local) - local_offset_of_local(ft_get(local)));
    return 1;
}

#define PERFORMANCE_FREQUENCY 10000000LL

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec t;
    if (!count) return 0;
    clock_gettime(CLOCK_MONOTONIC, &t);
    *count = (int64_t)t.tv_sec * PERFORMANCE_FREQUENCY + t.tv_nsec / (1000000000LL / PERFORMANCE_FREQUENCY);
    return 1;
}

int QueryPerformanceFrequency(int64_t *freq)
{
    if (!freq) return 0;
    *freq = PERFORMANCE_FREQUENCY;
    return 1;
}

/* ---- threads and process ---- */

/* Thread handles are thread ids (as GetCurrentThreadId gives them). Times in 100-ns ticks. */
int GetThreadTimes(void *thread, int64_t *creation, int64_t *exitTime, int64_t *kernel, int64_t *user)
{
    char path[64], buf[1024], *p;
    unsigned long long ut, st, start;
    long hz = sysconf(_SC_CLK_TCK);
    FILE *f;
    snprintf(path, sizeof path, "/proc/self/task/%d/stat", (int)(intptr_t)thread);
    f = fopen(path, "r");
    if (!f) { stub_set_last_error(ERROR_INVALID_HANDLE); return 0; }
    p = fgets(buf, sizeof buf, f);
    fclose(f);
    if (!p || !(p = strrchr(buf, ')'))) { stub_set_last_error(ERROR_INVALID_HANDLE); return 0; }
    /* fields after the name: state(3) ... utime(14) stime(15) ... starttime(22) */
    if (sscanf(p + 2, "%*c %*d %*d %*d %*d %*d %*u %*u %*u %*u %*u %llu %llu %*d %*d %*d %*d %*d %*d %llu",
               &ut, &st, &start) != 3) { stub_set_last_error(ERROR_INVALID_HANDLE); return 0; }
    if (user) *user = (int64_t)(ut * 10000000ULL / hz);
    if (kernel) *kernel = (int64_t)(st * 10000000ULL / hz);
    if (exitTime) *exitTime = 0;
    if (creation) {
        struct sysinfo si;
        sysinfo(&si);
        *creation = now_ticks() - (int64_t)si.uptime * 10000000LL + (int64_t)(start * 10000000ULL / hz);
    }
    return 1;
}

int CeSetThreadQuantum(void *thread, unsigned ms)
{
    (void)thread; (void)ms;
    return 1;
}

int SetThreadPriority(void *thread, int priority)
{
    static const int nice_of[8] = { -15, -10, -5, 0, 5, 10, 15, 19 };
    int tid = (int)(intptr_t)thread, cur, want;
    if (priority < 0 || priority > 7) { stub_set_last_error(ERROR_INVALID_PARAMETER); return 0; }
    errno = 0;
    cur = getpriority(PRIO_PROCESS, tid);
    if (cur == -1 && errno) { stub_set_last_error(ERROR_INVALID_HANDLE); return 0; }
    want = nice_of[priority];
    if (setpriority(PRIO_PROCESS, tid, want) != 0 && want < cur) {
        /* raising is refused to a normal user: the thread stays at the best priority it may have */
        setpriority(PRIO_PROCESS, tid, 0);
    }
    return 1;
}

/* Process handles are process ids (see CreateProcess in base.c); CURRENT_PROCESS is the pseudo
 * handle that GetCurrentProcess of Win32Wrap gives, as on CE. */
#define CURRENT_PROCESS 0x42

void *OpenProcess(int access, int inherit, int pid)
{
    (void)access; (void)inherit;
    if (pid <= 0 || kill(pid, 0) != 0) { stub_set_last_error(ERROR_INVALID_PARAMETER); return NULL; }
    return (void *)(intptr_t)pid;
}

int TerminateProcess(void *process, int code)
{
    intptr_t pid = (intptr_t)process;
    if (pid == CURRENT_PROCESS || pid == getpid()) {
        fflush(NULL);
        _exit(code);
    }
    if (pid <= 0 || kill((pid_t)pid, SIGKILL) != 0) { stub_set_last_error(ERROR_INVALID_HANDLE); return 0; }
    return 1;
}

/* ---- memory, debug output, power ---- */

typedef struct {
    uint32_t dwLength, dwMemoryLoad, dwTotalPhys, dwAvailPhys, dwTotalPageFile, dwAvailPageFile, dwTotalVirtual, dwAvailVirtual;
} MEMORYSTATUS;

static uint32_t clip(uint64_t v) { return v > INT32_MAX ? INT32_MAX : (uint32_t)v; }

void GlobalMemoryStatus(MEMORYSTATUS *ms)
{
    struct sysinfo si;
    uint64_t total, avail;
    if (!ms || sysinfo(&si) != 0) return;
    total = (uint64_t)si.totalram * si.mem_unit;
    avail = (uint64_t)(si.freeram + si.bufferram) * si.mem_unit;
    ms->dwLength = sizeof *ms;
    ms->dwMemoryLoad = total ? (uint32_t)(100 - avail * 100 / total) : 0;
    ms->dwTotalPhys = clip(total);
    ms->dwAvailPhys = clip(avail);
    ms->dwTotalPageFile = clip((uint64_t)si.totalswap * si.mem_unit);
    ms->dwAvailPageFile = clip((uint64_t)si.freeswap * si.mem_unit);
    ms->dwTotalVirtual = clip(total + (uint64_t)si.totalswap * si.mem_unit);
    ms->dwAvailVirtual = clip(avail + (uint64_t)si.freeswap * si.mem_unit);
}

/* The text (UTF-16) goes to stderr as it is; it is not used as a format. */
void NKDbgPrintfW(const uint16_t *text)
{
    char *s = stub_utf8(text, 0);
    if (!s) return;
    fputs(s, stderr);
    fflush(stderr);
    free(s);
}

/* Registry changes of this program are kept by Mono's registry, which writes them at once. */
int RegFlushKey(void *key)
{
    (void)key;
    return 0;
}

#define AC_LINE_OFFLINE 0
#define AC_LINE_ONLINE 1
#define BATTERY_FLAG_HIGH 0x01
#define BATTERY_FLAG_LOW 0x02
#define BATTERY_FLAG_CRITICAL 0x04
#define BATTERY_FLAG_CHARGING 0x08
#define BATTERY_FLAG_NO_BATTERY 0x80
#define BATTERY_PERCENTAGE_UNKNOWN 0xFF
#define BATTERY_LIFE_UNKNOWN 0xFFFFFFFFu

#pragma pack(push, 4)
typedef struct {
    uint8_t ACLineStatus, BatteryFlag, BatteryLifePercent, Reserved1;
    uint32_t BatteryLifeTime, BatteryFullLifeTime;
    uint8_t Reserved2, BackupBatteryFlag, BackupBatteryLifePercent, Reserved3;
    uint32_t BackupBatteryLifeTime, BackupBatteryFullLifeTime;
    uint32_t BatteryVoltage, BatteryCurrent, BatteryAverageCurrent, BatteryAverageInterval, BatterymAHourConsumed, BatteryTemperature, BackupBatteryVoltage;
    uint8_t BatteryChemistry;
} SYSTEM_POWER_STATUS_EX2;
#pragma pack(pop)

static int read_sys(const char *dir, const char *name, char *buf, int n)
{
    char path[512];
    FILE *f;
    int ok;
    snprintf(path, sizeof path, "%s/%s", dir, name);
    if (!(f = fopen(path, "r"))) return 0;
    ok = fgets(buf, n, f) != NULL;
    fclose(f);
    if (ok) buf[strcspn(buf, "\n")] = 0;
    return ok;
}

/* Battery and mains state of this machine from /sys/class/power_supply; a machine without
 * battery reports mains power and no battery. */
int GetSystemPowerStatusEx2(SYSTEM_POWER_STATUS_EX2 *ps, int len, int update)
{
    DIR *d;
    struct dirent *e;
    int haveAc = 0, acOnline = 0, haveBat = 0;
    (void)update;
    if (!ps || len < (int)sizeof *ps) { stub_set_last_error(ERROR_INVALID_PARAMETER); return 0; }
    memset(ps, 0, sizeof *ps);
    ps->BatteryFlag = BATTERY_FLAG_NO_BATTERY;
    ps->BatteryLifePercent = BATTERY_PERCENTAGE_UNKNOWN;
    ps->BatteryLifeTime = ps->BatteryFullLifeTime = BATTERY_LIFE_UNKNOWN;
    ps->BackupBatteryFlag = BATTERY_FLAG_NO_BATTERY;
    ps->BackupBatteryLifePercent = BATTERY_PERCENTAGE_UNKNOWN;
    ps->BackupBatteryLifeTime = ps->BackupBatteryFullLifeTime = BATTERY_LIFE_UNKNOWN;
    if ((d = opendir("/sys/class/power_supply"))) {
        while ((e = readdir(d))) {
            char dir[400], buf[64];
            if (e->d_name[0] == '.') continue;
            snprintf(dir, sizeof dir, "/sys/class/power_supply/%s", e->d_name);
            if (!read_sys(dir, "type", buf, sizeof buf)) continue;
            if (strcmp(buf, "Mains") == 0) {
                haveAc = 1;
                if (read_sys(dir, "online", buf, sizeof buf) && atoi(buf)) acOnline = 1;
            } else if (strcmp(buf, "Battery") == 0 && !haveBat) {
                int cap = -1;
                haveBat = 1;
                if (read_sys(dir, "capacity", buf, sizeof buf)) cap = atoi(buf);
                ps->BatteryLifePercent = cap < 0 ? BATTERY_PERCENTAGE_UNKNOWN : (uint8_t)cap;
                ps->BatteryFlag = cap < 0 ? 0 : cap > 66 ? BATTERY_FLAG_HIGH : cap > 10 ? BATTERY_FLAG_LOW : BATTERY_FLAG_CRITICAL;
                if (read_sys(dir, "status", buf, sizeof buf) && strcmp(buf, "Charging") == 0) ps->BatteryFlag |= BATTERY_FLAG_CHARGING;
                if (read_sys(dir, "voltage_now", buf, sizeof buf)) ps->BatteryVoltage = (uint32_t)(atol(buf) / 1000);
                if (read_sys(dir, "current_now", buf, sizeof buf)) ps->BatteryCurrent = (uint32_t)(atol(buf) / 1000);
            }
        }
        closedir(d);
    }
    ps->ACLineStatus = (acOnline || !haveAc || !haveBat) ? AC_LINE_ONLINE : AC_LINE_OFFLINE;
    return (int)sizeof *ps;
}

#define POWER_STATE_ON 0x00010000

/* This machine is running: state "on". */
int GetSystemPowerState(uint16_t *buffer, int length, int *flags)
{
    static const char name[] = "on";
    for (int i = 0; buffer && i < length && i < (int)sizeof name; i++) buffer[i] = (uint16_t)name[i];
    if (flags) *flags = POWER_STATE_ON;
    return 0;
}
