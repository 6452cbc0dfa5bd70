/* Stand-in for the Windows CE ToolHelp.dll process snapshot (CreateToolhelp32Snapshot,
 * Process32First, Process32Next, CloseToolhelp32Snapshot), as ToolHelp and Process use it.
 * A snapshot lists the processes of this machine from /proc at the time it is made. The name of a
 * process is the file name of the program; for a program run by mono it is the .exe it runs, as the
 * device shows it. PROCESSENTRY32 is filled as CE lays it out (564 bytes, name as UTF-16 in
 * MAX_PATH characters). Snapshot handles are small numbers. Other snapshot kinds are not kept. */
#include <ctype.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define TH32CS_SNAPPROCESS 0x00000002
#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)
#define MAX_SNAPSHOTS 64
#define MAX_PATH 260

typedef struct {
    uint32_t dwSize, cntUsage, th32ProcessID, th32DefaultHeapID, th32ModuleID, cntThreads,
             th32ParentProcessID;
    int32_t pcPriClassBase;
    uint32_t dwFlags;
    uint16_t szExeFile[MAX_PATH];
    uint32_t th32MemoryBase, th32AccessKey;
} PROCESSENTRY32;

struct entry { int pid, ppid, threads, prio; char name[MAX_PATH]; };
struct snapshot { int used, count, next; struct entry *entries; };

static struct snapshot snapshots[MAX_SNAPSHOTS];

static const char *base_name(const char *p)
{
    const char *s = strrchr(p, '/');
    return s ? s + 1 : p;
}

/* The program name of a process: the .exe that mono runs, otherwise argv[0]. */
static void process_name(int pid, char *out, size_t n)
{
    char path[64], buf[4096];
    size_t len;
    FILE *f;
    out[0] = 0;
    snprintf(path, sizeof path, "/proc/%d/cmdline", pid);
    if ((f = fopen(path, "r"))) {
        len = fread(buf, 1, sizeof buf - 1, f);
        fclose(f);
        buf[len] = 0;
        for (size_t i = 0; i < len; i += strlen(buf + i) + 1) {
            size_t l = strlen(buf + i);
            if (l > 4 && strcasecmp(buf + i + l - 4, ".exe") == 0) { snprintf(out, n, "%.259s", base_name(buf + i)); return; }
        }
        if (len > 0) { snprintf(out, n, "%.259s", base_name(buf)); return; }
    }
    snprintf(path, sizeof path, "/proc/%d/comm", pid);
    if ((f = fopen(path, "r"))) {
        if (fgets(out, (int)n, f)) out[strcspn(out, "\n")] = 0;
        fclose(f);
    }
}

static int read_entry(int pid, struct entry *e)
{
    char path[64], buf[1024], *p;
    FILE *f;
    snprintf(path, sizeof path, "/proc/%d/stat", pid);
    if (!(f = fopen(path, "r"))) return 0;
    p = fgets(buf, sizeof buf, f);
    fclose(f);
    if (!p || !(p = strrchr(buf, ')'))) return 0;
    /* after the name: state ppid ... priority(18) nice(19) num_threads(20) */
    if (sscanf(p + 2, "%*c %d %*d %*d %*d %*d %*u %*u %*u %*u %*u %*u %*u %*d %*d %d %*d %d",
               &e->ppid, &e->prio, &e->threads) != 3) return 0;
    e->pid = pid;
    process_name(pid, e->name, sizeof e->name);
    return 1;
}

void *CreateToolhelp32Snapshot(int flags, int processId)
{
    DIR *d;
    struct dirent *de;
    int h, cap = 64;
    (void)processId;
    for (h = 0; h < MAX_SNAPSHOTS && snapshots[h].used; h++) ;
    if (h == MAX_SNAPSHOTS) return INVALID_HANDLE_VALUE;
    snapshots[h].used = 1;
    snapshots[h].count = snapshots[h].next = 0;
    snapshots[h].entries = malloc(cap * sizeof(struct entry));
    if ((flags & TH32CS_SNAPPROCESS) && (d = opendir("/proc"))) {
        while ((de = readdir(d))) {
            if (!isdigit((unsigned char)de->d_name[0])) continue;
            if (snapshots[h].count == cap) snapshots[h].entries = realloc(snapshots[h].entries, (cap *= 2) * sizeof(struct entry));
            if (read_entry(atoi(de->d_name), &snapshots[h].entries[snapshots[h].count])) snapshots[h].count++;
        }
        closedir(d);
    }
    return (void *)(intptr_t)(h + 1);
}

static struct snapshot *get_snapshot(void *handle)
{
    intptr_t h = (intptr_t)handle - 1;
    return (h >= 0 && h < MAX_SNAPSHOTS && snapshots[h].used) ? &snapshots[h] : NULL;
}

static int fill(struct snapshot *s, PROCESSENTRY32 *pe)
{
    struct entry *e;
    int i = 0;
    if (!s || !pe || s->next >= s->count) return 0;
    e = &s->entries[s->next++];
    memset(pe, 0, sizeof *pe);
    pe->dwSize = sizeof *pe;
    pe->cntUsage = 1;
    pe->th32ProcessID = e->pid;
    pe->cntThreads = e->threads;
    pe->th32ParentProcessID = e->ppid;
    pe->pcPriClassBase = e->prio;
    for (const unsigned char *c = (const unsigned char *)e->name; *c && i < MAX_PATH - 1; c++) pe->szExeFile[i++] = *c < 0x80 ? *c : '?';
    pe->szExeFile[i] = 0;
    return 1;
}

int Process32First(void *handle, PROCESSENTRY32 *pe)
{
    struct snapshot *s = get_snapshot(handle);
    if (s) s->next = 0;
    return fill(s, pe);
}

int Process32Next(void *handle, PROCESSENTRY32 *pe)
{
    return fill(get_snapshot(handle), pe);
}

int CloseToolhelp32Snapshot(void *handle)
{
    struct snapshot *s = get_snapshot(handle);
    if (!s) return 0;
    free(s->entries);
    s->entries = NULL;
    s->used = 0;
    return 1;
}
