/* Stand-in for the Windows CE coredll.dll file search (FindFirstFile, FindNextFile, FindClose), which
 * the disk storage uses to list a folder. It lists the Linux directory of the given path (a
 * '\\' is taken as '/'), matches the last part of the path as a pattern without regard to case
 * ("*.*" matches every name, as on the device), and fills WIN32_FIND_DATA as CE lays it out:
 * attributes, creation/last access/last write FILETIMEs (UTC, 100-ns ticks since 1601), size
 * high/low, OID, then the name as UTF-16 in MAX_PATH characters. "." and ".." are listed too. */
#define _GNU_SOURCE
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <dirent.h>
#include <fnmatch.h>
#include <fcntl.h>
#include <sys/stat.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_NO_MORE_FILES 18
#define FILE_ATTRIBUTE_READONLY 0x01
#define FILE_ATTRIBUTE_HIDDEN 0x02
#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_NORMAL 0x80
#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)

void stub_set_last_error(int e);
char *stub_utf8(const void *s, int path);
int stub_put_utf16(uint16_t *buf, int n, const char *s, int to_backslash);

typedef struct { uint32_t low, high; } FILETIME_CE;

typedef struct {
    uint32_t dwFileAttributes;
    FILETIME_CE ftCreationTime;
    FILETIME_CE ftLastAccessTime;
    FILETIME_CE ftLastWriteTime;
    uint32_t nFileSizeHigh;
    uint32_t nFileSizeLow;
    uint32_t dwOID;
    uint16_t cFileName[260];
} WIN32_FIND_DATA_CE;

struct find {
    DIR *dir;
    char *folder;
    char *pattern;
};

static FILETIME_CE to_filetime(struct timespec t)
{
    uint64_t v = (uint64_t)t.tv_sec * 10000000ULL + t.tv_nsec / 100 + 116444736000000000ULL;
    FILETIME_CE f = { (uint32_t)v, (uint32_t)(v >> 32) };
    return f;
}

/* Fills data for the entry name of the find's folder; 0 when it can no longer be read. */
static int fill(struct find *f, const char *name, WIN32_FIND_DATA_CE *data)
{
    struct stat st;
    int fd = dirfd(f->dir);
    if (fstatat(fd, name, &st, 0) != 0)
        return 0;
    struct timespec created = st.st_mtim;
#ifdef STATX_BTIME
    struct statx sx;
    if (statx(fd, name, 0, STATX_BTIME, &sx) == 0 && (sx.stx_mask & STATX_BTIME)) {
        created.tv_sec = sx.stx_btime.tv_sec;
        created.tv_nsec = sx.stx_btime.tv_nsec;
    }
#endif
    memset(data, 0, sizeof *data);
    if (S_ISDIR(st.st_mode)) data->dwFileAttributes |= FILE_ATTRIBUTE_DIRECTORY;
    if (!(st.st_mode & S_IWUSR)) data->dwFileAttributes |= FILE_ATTRIBUTE_READONLY;
    if (name[0] == '.' && strcmp(name, ".") && strcmp(name, "..")) data->dwFileAttributes |= FILE_ATTRIBUTE_HIDDEN;
    if (!data->dwFileAttributes) data->dwFileAttributes = FILE_ATTRIBUTE_NORMAL;
    data->ftCreationTime = to_filetime(created);
    data->ftLastAccessTime = to_filetime(st.st_atim);
    data->ftLastWriteTime = to_filetime(st.st_mtim);
    if (!S_ISDIR(st.st_mode)) {
        data->nFileSizeHigh = (uint32_t)((uint64_t)st.st_size >> 32);
        data->nFileSizeLow = (uint32_t)st.st_size;
    }
    data->dwOID = (uint32_t)st.st_ino;
    stub_put_utf16(data->cFileName, 260, name, 0);
    return 1;
}

/* The next entry that matches the pattern; 0 at the end of the folder. */
static int next(struct find *f, WIN32_FIND_DATA_CE *data)
{
    struct dirent *e;
    while ((e = readdir(f->dir)) != NULL)
        if (fnmatch(f->pattern, e->d_name, FNM_CASEFOLD) == 0 && fill(f, e->d_name, data))
            return 1;
    return 0;
}

void *FindFirstFile(const void *fileName, WIN32_FIND_DATA_CE *data)
{
    char *path = stub_utf8(fileName, 1);
    if (!path) { stub_set_last_error(ERROR_PATH_NOT_FOUND); return INVALID_HANDLE_VALUE; }
    struct find *f = calloc(1, sizeof *f);
    char *slash = strrchr(path, '/');
    if (slash) {
        *slash = 0;
        f->folder = strdup(slash == path ? "/" : path);
        f->pattern = strdup(slash + 1);
    } else {
        f->folder = strdup(".");
        f->pattern = strdup(path);
    }
    free(path);
    if (strcmp(f->pattern, "*.*") == 0) f->pattern[1] = 0;
    f->dir = opendir(f->folder);
    if (!f->dir) {
        stub_set_last_error(ERROR_PATH_NOT_FOUND);
    } else if (next(f, data)) {
        return f;
    } else {
        stub_set_last_error(ERROR_FILE_NOT_FOUND);
        closedir(f->dir);
    }
    free(f->folder); free(f->pattern); free(f);
    return INVALID_HANDLE_VALUE;
}

int FindNextFile(void *handle, WIN32_FIND_DATA_CE *data)
{
    struct find *f = handle;
    if (!f || handle == INVALID_HANDLE_VALUE) { stub_set_last_error(ERROR_NO_MORE_FILES); return 0; }
    if (next(f, data)) return 1;
    stub_set_last_error(ERROR_NO_MORE_FILES);
    return 0;
}

int FindClose(void *handle)
{
    struct find *f = handle;
    if (!f || handle == INVALID_HANDLE_VALUE) return 0;
    closedir(f->dir);
    free(f->folder); free(f->pattern); free(f);
    return 1;
}
