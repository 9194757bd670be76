/* Stand-in for the Windows API under Mono (kernel32.dll): not part of the product.
   Only the functions the project's code calls, as far as its callers need: errors, strings,
   memory blocks, files and folders, events and semaphores, atoms. Strings handed in through
   Auto/Ansi imports are UTF-8 (Mono's ANSI); wide strings are UTF-16. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <errno.h>
#include <ctype.h>
#include <dirent.h>
#include <fcntl.h>
#include <fnmatch.h>
#include <poll.h>
#include <pthread.h>
#include <unistd.h>
#include <dlfcn.h>
#include <malloc.h>
#include <sys/stat.h>
#include <sys/inotify.h>
#include "win32.h"

static __thread uint32_t last_error;

uint32_t GetLastError(void) { return last_error; }
void SetLastError(uint32_t e) { last_error = e; }

uint32_t win32_error_from_errno(int e)
{
    uint32_t w;
    switch (e) {
    case 0: w = 0; break;
    case ENOENT: w = 2; break;              /* ERROR_FILE_NOT_FOUND */
    case ENOTDIR: w = 3; break;             /* ERROR_PATH_NOT_FOUND */
    case EACCES: case EPERM: case EROFS: w = 5; break; /* ERROR_ACCESS_DENIED */
    case ENOMEM: w = 8; break;
    case EXDEV: w = 17; break;              /* ERROR_NOT_SAME_DEVICE */
    case EINVAL: w = 87; break;             /* ERROR_INVALID_PARAMETER */
    case ENOSPC: w = 112; break;            /* ERROR_DISK_FULL */
    case ENOTEMPTY: w = 145; break;         /* ERROR_DIR_NOT_EMPTY */
    case EEXIST: w = 183; break;            /* ERROR_ALREADY_EXISTS */
    case ENAMETOOLONG: w = 206; break;      /* ERROR_FILENAME_EXCED_RANGE */
    case EBUSY: w = 32; break;              /* ERROR_SHARING_VIOLATION */
    default: w = 31; break;                 /* ERROR_GEN_FAILURE */
    }
    last_error = w;
    return w;
}

uint32_t GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)(ts.tv_sec * 1000u + ts.tv_nsec / 1000000u);
}

/* ---- strings ---- */

size_t win32_wlen(const WCHAR *w)
{
    size_t n = 0;
    if (w)
        while (w[n])
            n++;
    return n;
}

/* Decodes UTF-16 (n units, or to the NUL when n < 0) into UTF-8 written to out (cap bytes, may
   be 0 to measure); returns the bytes needed without the NUL. */
static size_t utf8_encode(const WCHAR *w, long n, char *out, size_t cap)
{
    size_t len = 0;
    for (long i = 0; n < 0 ? w[i] != 0 : i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && (n < 0 || i + 1 < n) && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (w[i + 1] - 0xDC00);
            i++;
        }
        char b[4];
        int k;
        if (c < 0x80) { b[0] = (char)c; k = 1; }
        else if (c < 0x800) { b[0] = (char)(0xC0 | (c >> 6)); b[1] = (char)(0x80 | (c & 0x3F)); k = 2; }
        else if (c < 0x10000) { b[0] = (char)(0xE0 | (c >> 12)); b[1] = (char)(0x80 | ((c >> 6) & 0x3F)); b[2] = (char)(0x80 | (c & 0x3F)); k = 3; }
        else { b[0] = (char)(0xF0 | (c >> 18)); b[1] = (char)(0x80 | ((c >> 12) & 0x3F)); b[2] = (char)(0x80 | ((c >> 6) & 0x3F)); b[3] = (char)(0x80 | (c & 0x3F)); k = 4; }
        for (int j = 0; j < k; j++, len++)
            if (out && len < cap)
                out[len] = b[j];
    }
    return len;
}

/* Decodes UTF-8 (n bytes, or to the NUL when n < 0) into UTF-16; returns the units needed. */
static size_t utf16_encode(const char *s, long n, WCHAR *out, size_t cap)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t len = 0;
    long i = 0;
    while (n < 0 ? p[i] != 0 : i < n) {
        uint32_t c = p[i++];
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra)
            c &= 0x3F >> extra;
        while (extra-- > 0 && (n < 0 ? p[i] != 0 : i < n) && (p[i] & 0xC0) == 0x80)
            c = (c << 6) | (p[i++] & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            if (out && len < cap)
                out[len] = (WCHAR)(0xD800 + (c >> 10));
            len++;
            c = 0xDC00 + (c & 0x3FF);
        }
        if (out && len < cap)
            out[len] = (WCHAR)c;
        len++;
    }
    return len;
}

char *win32_utf8_from_wide(const WCHAR *w, int n)
{
    if (!w)
        return NULL;
    size_t len = utf8_encode(w, n, NULL, 0);
    char *s = malloc(len + 1);
    utf8_encode(w, n, s, len);
    s[len] = 0;
    return s;
}

WCHAR *win32_wide_from_utf8(const char *s)
{
    if (!s)
        return NULL;
    size_t len = utf16_encode(s, -1, NULL, 0);
    WCHAR *w = malloc((len + 1) * 2);
    utf16_encode(s, -1, w, len);
    w[len] = 0;
    return w;
}

char *win32_unix_path(const char *p)
{
    if (!p)
        return NULL;
    size_t n = strlen(p);
    char *out = malloc(n + 2);
    size_t o = 0;
    for (size_t i = 0; i < n; i++) {
        char c = p[i] == '\\' ? '/' : p[i];
        if (c == '/' && o > 0 && out[o - 1] == '/')
            continue;
        out[o++] = c;
    }
    while (o > 1 && out[o - 1] == '/')
        o--;
    out[o] = 0;
    return out;
}

/* cchWideChar counts include the NUL when cbMultiByte is -1, as in Windows. */
int MultiByteToWideChar(uint32_t cp, uint32_t flags, const char *src, int n, WCHAR *dst, int cap)
{
    if (!src) {
        SetLastError(87);
        return 0;
    }
    long len = n < 0 ? (long)strlen(src) + 1 : n;
    size_t need = utf16_encode(src, len, NULL, 0);
    if (cap == 0)
        return (int)need;
    if (need > (size_t)cap) {
        utf16_encode(src, len, dst, (size_t)cap);
        SetLastError(122); /* ERROR_INSUFFICIENT_BUFFER */
        return 0;
    }
    utf16_encode(src, len, dst, need);
    return (int)need;
}

int WideCharToMultiByte(uint32_t cp, uint32_t flags, const WCHAR *src, int n, char *dst, int cap, const char *defchar, int *useddef)
{
    if (!src) {
        SetLastError(87);
        return 0;
    }
    long len = n < 0 ? (long)win32_wlen(src) + 1 : n;
    if (useddef)
        *useddef = 0;
    size_t need = utf8_encode(src, len, NULL, 0);
    if (cap == 0)
        return (int)need;
    if (need > (size_t)cap) {
        utf8_encode(src, len, dst, (size_t)cap);
        SetLastError(122);
        return 0;
    }
    utf8_encode(src, len, dst, need);
    return (int)need;
}

int lstrlen(const char *s) { return s ? (int)strlen(s) : 0; }
char *lstrcpy(char *d, const char *s) { return strcpy(d, s ? s : ""); }
char *lstrcpyA(char *d, const char *s) { return lstrcpy(d, s); }
WCHAR *lstrcpyW(WCHAR *d, const WCHAR *s)
{
    size_t n = win32_wlen(s);
    memmove(d, s ? s : d, n * 2);
    d[n] = 0;
    return d;
}
char *lstrcpynA(char *d, const char *s, int n)
{
    if (!d || n <= 0)
        return d;
    int i = 0;
    for (; s && i < n - 1 && s[i]; i++)
        d[i] = s[i];
    d[i] = 0;
    return d;
}
WCHAR *lstrcpynW(WCHAR *d, const WCHAR *s, int n)
{
    if (!d || n <= 0)
        return d;
    int i = 0;
    for (; s && i < n - 1 && s[i]; i++)
        d[i] = s[i];
    d[i] = 0;
    return d;
}
char *lstrcat(char *d, const char *s) { return strcat(d, s ? s : ""); }
int lstrcmp(const char *a, const char *b) { int r = strcmp(a ? a : "", b ? b : ""); return r < 0 ? -1 : r > 0; }
int lstrcmpi(const char *a, const char *b) { int r = strcasecmp(a ? a : "", b ? b : ""); return r < 0 ? -1 : r > 0; }

void RtlMoveMemory(void *d, const void *s, size_t n) { memmove(d, s, (size_t)(uint32_t)n); }
void RtlZeroMemory(void *d, size_t n) { memset(d, 0, n); }
void RtlFillMemory(void *d, size_t n, uint8_t c) { memset(d, c, n); }

/* ---- global memory: a fixed block's HGLOBAL is the block itself (malloc'd, as
   Marshal.AllocHGlobal's); a GMEM_MOVEABLE block's HGLOBAL is its record, which keeps its value
   when GlobalReAlloc moves the block, as callers that pass the handle on by value expect
   (GlobalLock gives the block). The sizes asked for are kept so that GlobalSize answers them. ---- */

typedef struct gsize { void *p; size_t n; int moveable; struct gsize *next; } gsize;
static gsize *gsizes;
static pthread_mutex_t glock = PTHREAD_MUTEX_INITIALIZER;

/* The record of h (a moveable block's handle, or a fixed block); NULL for any other. Under glock. */
static gsize *gsize_find(void *h)
{
    for (gsize *g = gsizes; g; g = g->next)
        if (g->moveable ? (void *)g == h : g->p == h)
            return g;
    return NULL;
}

#define GMEM_MOVEABLE 0x2
#define GMEM_ZEROINIT 0x40
void *GlobalAlloc(uint32_t flags, int32_t n)
{
    size_t size = (size_t)(uint32_t)n;
    void *p = (flags & GMEM_ZEROINIT) ? calloc(1, size ? size : 1) : malloc(size ? size : 1);
    if (!p) {
        SetLastError(8);
        return NULL;
    }
    gsize *g = malloc(sizeof *g);
    g->p = p;
    g->n = size;
    g->moveable = (flags & GMEM_MOVEABLE) != 0;
    pthread_mutex_lock(&glock);
    g->next = gsizes;
    gsizes = g;
    pthread_mutex_unlock(&glock);
    return g->moveable ? (void *)g : p;
}
void *GlobalReAlloc(void *h, int32_t n, uint32_t flags)
{
    size_t size = (size_t)(uint32_t)n;
    pthread_mutex_lock(&glock);
    gsize *g = gsize_find(h);
    void *p = realloc(g ? g->p : h, size ? size : 1);
    if (p && !g) {
        g = malloc(sizeof *g);
        g->moveable = 0;
        g->next = gsizes;
        gsizes = g;
    }
    if (p) {
        g->p = p;
        g->n = size;
    }
    pthread_mutex_unlock(&glock);
    return !p ? NULL : g->moveable ? h : p;
}
void *GlobalFree(void *h)
{
    if (!h)
        return NULL;
    pthread_mutex_lock(&glock);
    gsize *g = gsize_find(h);
    if (g)
        for (gsize **at = &gsizes; *at; at = &(*at)->next)
            if (*at == g) {
                *at = g->next;
                break;
            }
    pthread_mutex_unlock(&glock);
    free(g ? g->p : h);
    free(g);
    return NULL;
}
void *GlobalLock(void *h)
{
    pthread_mutex_lock(&glock);
    gsize *g = h ? gsize_find(h) : NULL;
    void *p = g ? g->p : h;
    pthread_mutex_unlock(&glock);
    return p;
}
int GlobalUnlock(void *h) { return 0; }
size_t GlobalSize(void *h)
{
    if (!h)
        return 0;
    pthread_mutex_lock(&glock);
    gsize *g = gsize_find(h);
    size_t n = g ? g->n : malloc_usable_size(h);
    pthread_mutex_unlock(&glock);
    return n;
}

/* ---- kernel objects behind HANDLEs ---- */

enum { H_EVENT = 1, H_SEMAPHORE, H_FIND, H_CHANGE, H_FILE, H_THREAD };
typedef struct {
    int type, refs;
    pthread_mutex_t mu;
    pthread_cond_t cv;
    int manual, count, max;          /* events: count = signalled; semaphores: count */
    int fd;                          /* files, change notifications */
    char **names;                    /* find: matches */
    int nnames, pos;
    char *dir;
    pthread_t thread;
} kobj;

static kobj *kobj_new(int type)
{
    kobj *k = calloc(1, sizeof *k);
    k->type = type;
    k->refs = 1;
    k->fd = -1;
    pthread_mutex_init(&k->mu, NULL);
    pthread_cond_init(&k->cv, NULL);
    return k;
}

static void kobj_free(kobj *k)
{
    if (k->fd >= 0)
        close(k->fd);
    for (int i = 0; i < k->nnames; i++)
        free(k->names[i]);
    free(k->names);
    free(k->dir);
    free(k);
}

int CloseHandle(kobj *k)
{
    if (!k || k == (kobj *)(intptr_t)-1) {
        SetLastError(6); /* ERROR_INVALID_HANDLE */
        return 0;
    }
    if (__sync_sub_and_fetch(&k->refs, 1) == 0) {
        if (k->type == H_THREAD)
            pthread_detach(k->thread);
        kobj_free(k);
    }
    return 1;
}

void *GetCurrentProcess(void) { return (void *)(intptr_t)-1; }

int DuplicateHandle(void *sp, kobj *src, void *tp, kobj **dst, uint32_t access, int inherit, uint32_t options)
{
    if (!src || !dst)
        return 0;
    if (src != (kobj *)(intptr_t)-1)
        __sync_add_and_fetch(&src->refs, 1);
    *dst = src;
    if ((options & 1) && src != (kobj *)(intptr_t)-1) /* DUPLICATE_CLOSE_SOURCE */
        CloseHandle(src);
    return 1;
}

void *CreateEvent(void *attrs, int manual, int initial, const char *name)
{
    kobj *k = kobj_new(H_EVENT);
    k->manual = manual;
    k->count = initial != 0;
    return k;
}
int SetEvent(kobj *k)
{
    if (!k)
        return 0;
    pthread_mutex_lock(&k->mu);
    k->count = 1;
    pthread_cond_broadcast(&k->cv);
    pthread_mutex_unlock(&k->mu);
    return 1;
}
int ResetEvent(kobj *k)
{
    if (!k)
        return 0;
    pthread_mutex_lock(&k->mu);
    k->count = 0;
    pthread_mutex_unlock(&k->mu);
    return 1;
}

void *CreateSemaphore(void *attrs, int initial, int max, const char *name)
{
    kobj *k = kobj_new(H_SEMAPHORE);
    k->count = initial;
    k->max = max;
    return k;
}
intptr_t ReleaseSemaphore(kobj *k, int n, int *previous)
{
    if (!k)
        return 0;
    pthread_mutex_lock(&k->mu);
    if (previous)
        *previous = k->count;
    int ok = k->count + n <= k->max;
    if (ok) {
        k->count += n;
        pthread_cond_broadcast(&k->cv);
    } else
        SetLastError(298); /* ERROR_TOO_MANY_POSTS */
    pthread_mutex_unlock(&k->mu);
    return ok;
}

/* A change notification is signalled while inotify has events pending for it. */
static int kobj_try(kobj *k)
{
    int got = 0;
    pthread_mutex_lock(&k->mu);
    if (k->type == H_CHANGE) {
        struct pollfd pfd = { k->fd, POLLIN, 0 };
        got = poll(&pfd, 1, 0) > 0;
    } else if (k->count > 0) {
        got = 1;
        if (k->type == H_SEMAPHORE || (k->type == H_EVENT && !k->manual))
            k->count--;
    }
    pthread_mutex_unlock(&k->mu);
    return got;
}

#define WAIT_TIMEOUT 258
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu

static uint32_t wait_many(uint32_t n, kobj **hs, int all, uint32_t ms)
{
    if (n == 0 || !hs)
        return WAIT_FAILED;
    uint32_t start = GetTickCount();
    for (;;) {
        if (all) {
            uint32_t ready = 0;
            for (uint32_t i = 0; i < n; i++) {
                pthread_mutex_lock(&hs[i]->mu);
                ready += hs[i]->type == H_CHANGE ? 0 : hs[i]->count > 0;
                pthread_mutex_unlock(&hs[i]->mu);
            }
            if (ready == n) {
                for (uint32_t i = 0; i < n; i++)
                    kobj_try(hs[i]);
                return 0;
            }
        } else
            for (uint32_t i = 0; i < n; i++)
                if (hs[i] && kobj_try(hs[i]))
                    return i;
        if (ms != INFINITE && GetTickCount() - start >= ms)
            return WAIT_TIMEOUT;
        usleep(2000);
    }
}

uint32_t WaitForSingleObject(kobj *k, uint32_t ms)
{
    if (!k)
        return WAIT_FAILED;
    if (k->type == H_THREAD) {
        if (ms == INFINITE) {
            pthread_mutex_lock(&k->mu);
            while (!k->count)
                pthread_cond_wait(&k->cv, &k->mu);
            pthread_mutex_unlock(&k->mu);
            return 0;
        }
    }
    if (k->type == H_THREAD) {
        uint32_t start = GetTickCount();
        for (;;) {
            pthread_mutex_lock(&k->mu);
            int done = k->count;
            pthread_mutex_unlock(&k->mu);
            if (done)
                return 0;
            if (GetTickCount() - start >= ms)
                return WAIT_TIMEOUT;
            usleep(2000);
        }
    }
    return wait_many(1, &k, 0, ms);
}
uint32_t WaitForMultipleObjects(uint32_t n, kobj **hs, int all, uint32_t ms) { return wait_many(n, hs, all, ms); }

/* Threads: the start routine is a managed delegate; Mono attaches the thread when it enters it. */
typedef uint32_t (*thread_proc)(void *);
typedef struct { kobj *k; thread_proc fn; void *arg; } thread_start;
static void *thread_main(void *p)
{
    thread_start s = *(thread_start *)p;
    free(p);
    s.fn(s.arg);
    pthread_mutex_lock(&s.k->mu);
    s.k->count = 1;
    pthread_cond_broadcast(&s.k->cv);
    pthread_mutex_unlock(&s.k->mu);
    CloseHandle(s.k);
    return NULL;
}
void *CreateThread(void *attrs, size_t stack, thread_proc fn, void *arg, uint32_t flags, uint32_t *tid)
{
    kobj *k = kobj_new(H_THREAD);
    k->refs = 2; /* the caller's handle and the running thread */
    thread_start *s = malloc(sizeof *s);
    s->k = k;
    s->fn = fn;
    s->arg = arg;
    if (pthread_create(&k->thread, NULL, thread_main, s) != 0) {
        free(s);
        kobj_free(k);
        return NULL;
    }
    if (tid)
        *tid = (uint32_t)(uintptr_t)k;
    return k;
}

/* ---- files and folders ---- */

#define FILE_ATTRIBUTE_READONLY 0x1
#define FILE_ATTRIBUTE_HIDDEN 0x2
#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_NORMAL 0x80
#define FILE_ATTRIBUTE_REPARSE_POINT 0x400
#define INVALID_HANDLE ((void *)(intptr_t)-1)

static uint32_t attributes_of(const char *path, const struct stat *st, int is_link)
{
    uint32_t a = 0;
    const char *base = strrchr(path, '/');
    base = base ? base + 1 : path;
    if (S_ISDIR(st->st_mode))
        a |= FILE_ATTRIBUTE_DIRECTORY;
    if (base[0] == '.' && strcmp(base, ".") && strcmp(base, ".."))
        a |= FILE_ATTRIBUTE_HIDDEN;
    if (access(path, W_OK) != 0 && errno == EACCES)
        a |= FILE_ATTRIBUTE_READONLY;
    if (is_link)
        a |= FILE_ATTRIBUTE_REPARSE_POINT;
    return a ? a : FILE_ATTRIBUTE_NORMAL;
}

int32_t GetFileAttributes(const char *name)
{
    char *p = win32_unix_path(name);
    struct stat st, lst;
    int r = p ? stat(p, &st) : -1;
    if (r != 0) {
        win32_error_from_errno(p ? errno : EINVAL);
        free(p);
        return -1; /* INVALID_FILE_ATTRIBUTES */
    }
    int is_link = lstat(p, &lst) == 0 && S_ISLNK(lst.st_mode);
    uint32_t a = attributes_of(p, &st, is_link);
    free(p);
    return (int32_t)a;
}

int CreateDirectory(const char *name, void *sec)
{
    char *p = win32_unix_path(name);
    int r = p ? mkdir(p, 0777) : -1;
    if (r != 0)
        win32_error_from_errno(p ? errno : EINVAL);
    free(p);
    return r == 0;
}

int CopyFile(const char *src, const char *dst, int fail_if_exists)
{
    char *s = win32_unix_path(src), *d = win32_unix_path(dst);
    int ok = 0, in = -1, out = -1;
    struct stat st;
    if (!s || !d || (in = open(s, O_RDONLY)) < 0 || fstat(in, &st) != 0)
        goto done;
    if (S_ISDIR(st.st_mode)) {
        errno = EACCES;
        goto done;
    }
    out = open(d, O_WRONLY | O_CREAT | O_TRUNC | (fail_if_exists ? O_EXCL : 0), st.st_mode & 0777);
    if (out < 0)
        goto done;
    char buf[65536];
    ssize_t n;
    while ((n = read(in, buf, sizeof buf)) > 0)
        if (write(out, buf, (size_t)n) != n)
            goto done;
    ok = n == 0;
done:
    if (!ok)
        win32_error_from_errno(errno);
    if (in >= 0)
        close(in);
    if (out >= 0 && close(out) != 0)
        ok = 0;
    free(s);
    free(d);
    return ok;
}

/* DRIVE_FIXED (3) for a path that exists, DRIVE_NO_ROOT_DIR (1) for one that does not. */
int GetDriveType(const char *root)
{
    char *p = win32_unix_path(root && *root ? root : "/");
    struct stat st;
    int r = p && stat(p, &st) == 0 && S_ISDIR(st.st_mode) ? 3 : 1;
    free(p);
    return r;
}

/* WIN32_FIND_DATAA: attributes, three FILETIMEs, size high/low, two reserved, cFileName[260],
   cAlternateFileName[14]. FILETIME: 100 ns units since 1601-01-01 UTC. */
#pragma pack(push, 4)
typedef struct {
    uint32_t attrs;
    uint32_t created[2], accessed[2], written[2];
    uint32_t size_high, size_low, r0, r1;
    char name[260];
    char alt[14];
} FIND_DATA;
#pragma pack(pop)

static void filetime(time_t t, long ns, uint32_t ft[2])
{
    uint64_t v = ((uint64_t)t + 11644473600ull) * 10000000ull + (uint64_t)ns / 100;
    ft[0] = (uint32_t)v;
    ft[1] = (uint32_t)(v >> 32);
}

static int fill_find(kobj *k, FIND_DATA *fd)
{
    while (k->pos < k->nnames) {
        const char *name = k->names[k->pos++];
        size_t n = strlen(k->dir) + strlen(name) + 2;
        char *full = malloc(n);
        snprintf(full, n, "%s%s%s", k->dir, strcmp(k->dir, "/") ? "/" : "", name);
        struct stat st, lst;
        int ok = stat(full, &st) == 0 || lstat(full, &st) == 0;
        int is_link = lstat(full, &lst) == 0 && S_ISLNK(lst.st_mode);
        if (!ok) {
            free(full);
            continue;
        }
        memset(fd, 0, sizeof *fd);
        fd->attrs = attributes_of(full, &st, is_link);
        filetime(st.st_ctim.tv_sec, st.st_ctim.tv_nsec, fd->created);
        filetime(st.st_atim.tv_sec, st.st_atim.tv_nsec, fd->accessed);
        filetime(st.st_mtim.tv_sec, st.st_mtim.tv_nsec, fd->written);
        if (!S_ISDIR(st.st_mode)) {
            fd->size_high = (uint32_t)((uint64_t)st.st_size >> 32);
            fd->size_low = (uint32_t)st.st_size;
        }
        snprintf(fd->name, sizeof fd->name, "%s", name);
        free(full);
        return 1;
    }
    return 0;
}

/* The WIN32_FIND_DATA of one path (SHGetDataFromIDList). */
int win32_find_data(const char *path, void *out)
{
    const char *slash = strrchr(path, '/');
    kobj k = { 0 };
    char *name = strdup(slash && slash[1] ? slash + 1 : path);
    k.dir = slash && slash != path ? strndup(path, (size_t)(slash - path)) : strdup("/");
    k.names = &name;
    k.nnames = 1;
    int ok = fill_find(&k, out);
    free(name);
    free(k.dir);
    return ok;
}

static int name_cmp(const void *a, const void *b) { return strcmp(*(char *const *)a, *(char *const *)b); }

/* A folder and a mask (with a backslash or a slash before it) or a plain path; the mask "*.*" matches every
   name, as on Windows. */
void *FindFirstFile(const char *pattern, FIND_DATA *fd)
{
    char *p = win32_unix_path(pattern);
    if (!p || !*p) {
        free(p);
        SetLastError(2);
        return INVALID_HANDLE;
    }
    char *slash = strrchr(p, '/');
    const char *mask = slash ? slash + 1 : p;
    char *dir = slash ? (slash == p ? strdup("/") : strndup(p, (size_t)(slash - p))) : strdup(".");
    kobj *k = kobj_new(H_FIND);
    k->dir = dir;
    DIR *d = opendir(dir);
    if (!d) {
        win32_error_from_errno(errno == ENOENT ? ENOTDIR : errno);
        kobj_free(k);
        free(p);
        return INVALID_HANDLE;
    }
    int all = strcmp(mask, "*.*") == 0 || strcmp(mask, "*") == 0;
    struct dirent *e;
    while ((e = readdir(d))) {
        if (!all && fnmatch(mask, e->d_name, FNM_CASEFOLD) != 0)
            continue;
        k->names = realloc(k->names, sizeof(char *) * (size_t)(k->nnames + 1));
        k->names[k->nnames++] = strdup(e->d_name);
    }
    closedir(d);
    free(p);
    qsort(k->names, (size_t)k->nnames, sizeof(char *), name_cmp);
    if (!fill_find(k, fd)) {
        kobj_free(k);
        SetLastError(2);
        return INVALID_HANDLE;
    }
    return k;
}
int FindNextFile(kobj *k, FIND_DATA *fd)
{
    if (!k || k == INVALID_HANDLE || k->type != H_FIND)
        return 0;
    if (fill_find(k, fd))
        return 1;
    SetLastError(18); /* ERROR_NO_MORE_FILES */
    return 0;
}
int FindClose(kobj *k)
{
    if (!k || k == INVALID_HANDLE)
        return 0;
    return CloseHandle(k);
}

/* Change notifications over inotify: signalled while events are pending. */
void *FindFirstChangeNotification(const char *path, int subtree, uint32_t filter)
{
    char *p = win32_unix_path(path);
    kobj *k = kobj_new(H_CHANGE);
    k->fd = inotify_init1(IN_NONBLOCK | IN_CLOEXEC);
    if (k->fd < 0 || !p || inotify_add_watch(k->fd, p, IN_CREATE | IN_DELETE | IN_MOVED_FROM | IN_MOVED_TO | IN_MODIFY | IN_ATTRIB) < 0) {
        win32_error_from_errno(p ? errno : EINVAL);
        kobj_free(k);
        free(p);
        return INVALID_HANDLE;
    }
    free(p);
    return k;
}
int FindNextChangeNotification(kobj *k)
{
    if (!k || k == INVALID_HANDLE || k->type != H_CHANGE)
        return 0;
    char buf[4096];
    while (read(k->fd, buf, sizeof buf) > 0)
        ;
    return 1;
}
int FindCloseChangeNotification(kobj *k) { return FindClose(k); }

void *CreateFile(const char *name, uint32_t access, uint32_t share, void *sec, uint32_t disp, uint32_t flags, void *tmpl)
{
    char *p = win32_unix_path(name);
    int mode = (access & 0x40000000) ? ((access & 0x80000000) ? O_RDWR : O_WRONLY) : O_RDONLY;
    static const int disps[] = { 0, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC };
    int fd = p && disp >= 1 && disp <= 5 ? open(p, mode | disps[disp] | O_CLOEXEC, 0666) : -1;
    if (fd < 0) {
        win32_error_from_errno(p ? errno : EINVAL);
        free(p);
        return INVALID_HANDLE;
    }
    free(p);
    kobj *k = kobj_new(H_FILE);
    k->fd = fd;
    return k;
}
int WriteFile(kobj *k, const void *buf, uint32_t n, uint32_t *written, void *overlapped)
{
    if (!k || k == INVALID_HANDLE || k->type != H_FILE)
        return 0;
    ssize_t w = write(k->fd, buf, n);
    if (written)
        *written = w > 0 ? (uint32_t)w : 0;
    if (w < 0)
        win32_error_from_errno(errno);
    return w >= 0;
}

/* FILETIME and SYSTEMTIME */
typedef struct { uint16_t year, month, dow, day, hour, minute, second, ms; } SYSTEMTIME;
int FileTimeToLocalFileTime(const uint32_t ft[2], uint32_t out[2])
{
    uint64_t v = ((uint64_t)ft[1] << 32) | ft[0];
    time_t t = (time_t)(v / 10000000ull) - (time_t)11644473600ll;
    struct tm tm;
    localtime_r(&t, &tm);
    v += (uint64_t)((int64_t)tm.tm_gmtoff * 10000000ll);
    out[0] = (uint32_t)v;
    out[1] = (uint32_t)(v >> 32);
    return 1;
}
int FileTimeToSystemTime(const uint32_t ft[2], SYSTEMTIME *st)
{
    uint64_t v = ((uint64_t)ft[1] << 32) | ft[0];
    time_t t = (time_t)(v / 10000000ull) - (time_t)11644473600ll;
    struct tm tm;
    gmtime_r(&t, &tm);
    st->year = (uint16_t)(tm.tm_year + 1900);
    st->month = (uint16_t)(tm.tm_mon + 1);
    st->dow = (uint16_t)tm.tm_wday;
    st->day = (uint16_t)tm.tm_mday;
    st->hour = (uint16_t)tm.tm_hour;
    st->minute = (uint16_t)tm.tm_min;
    st->second = (uint16_t)tm.tm_sec;
    st->ms = (uint16_t)((v / 10000ull) % 1000);
    return 1;
}

/* Windows date/time pictures (d dd ddd dddd M MM MMM MMMM y yy yyyy h hh H HH m mm s ss t tt). */
static int format_time(const SYSTEMTIME *st, const char *fmt, char *out, int cap)
{
    static const char *days[] = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
    static const char *months[] = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
    char buf[256];
    size_t o = 0;
    for (const char *f = fmt; *f && o < sizeof buf - 16;) {
        char c = *f;
        int n = 1;
        while (f[n] == c)
            n++;
        char tmp[32] = "";
        int mon = st->month >= 1 && st->month <= 12 ? st->month - 1 : 0;
        if (c == '\'') {
            const char *e = strchr(f + 1, '\'');
            size_t len = e ? (size_t)(e - f - 1) : strlen(f + 1);
            if (len > sizeof tmp - 1)
                len = sizeof tmp - 1;
            memcpy(tmp, f + 1, len);
            tmp[len] = 0;
            n = (int)len + (e ? 2 : 1);
        } else if (c == 'd')
            n >= 4 ? snprintf(tmp, sizeof tmp, "%s", days[st->dow % 7]) : n == 3 ? snprintf(tmp, sizeof tmp, "%.3s", days[st->dow % 7]) : snprintf(tmp, sizeof tmp, n == 2 ? "%02d" : "%d", st->day);
        else if (c == 'M')
            n >= 4 ? snprintf(tmp, sizeof tmp, "%s", months[mon]) : n == 3 ? snprintf(tmp, sizeof tmp, "%.3s", months[mon]) : snprintf(tmp, sizeof tmp, n == 2 ? "%02d" : "%d", st->month);
        else if (c == 'y')
            n >= 3 ? snprintf(tmp, sizeof tmp, "%d", st->year) : snprintf(tmp, sizeof tmp, n == 2 ? "%02d" : "%d", st->year % 100);
        else if (c == 'h')
            snprintf(tmp, sizeof tmp, n >= 2 ? "%02d" : "%d", st->hour % 12 ? st->hour % 12 : 12);
        else if (c == 'H')
            snprintf(tmp, sizeof tmp, n >= 2 ? "%02d" : "%d", st->hour);
        else if (c == 'm')
            snprintf(tmp, sizeof tmp, n >= 2 ? "%02d" : "%d", st->minute);
        else if (c == 's')
            snprintf(tmp, sizeof tmp, n >= 2 ? "%02d" : "%d", st->second);
        else if (c == 't')
            snprintf(tmp, sizeof tmp, "%.*s", n >= 2 ? 2 : 1, st->hour < 12 ? "AM" : "PM");
        else {
            memset(tmp, c, (size_t)(n < 31 ? n : 31));
            tmp[n < 31 ? n : 31] = 0;
        }
        size_t len = strlen(tmp);
        if (o + len >= sizeof buf)
            break;
        memcpy(buf + o, tmp, len);
        o += len;
        f += n;
    }
    buf[o] = 0;
    if (cap == 0)
        return (int)o + 1;
    if ((int)o + 1 > cap) {
        SetLastError(122);
        return 0;
    }
    memcpy(out, buf, o + 1);
    return (int)o + 1;
}
/* The local time now, for a date or time format call given no time. */
static const SYSTEMTIME *local_now(SYSTEMTIME *now)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    uint32_t ft[2], lft[2];
    filetime(ts.tv_sec, ts.tv_nsec, ft);
    FileTimeToLocalFileTime(ft, lft);
    FileTimeToSystemTime(lft, now);
    return now;
}
int GetDateFormat(int locale, uint32_t flags, const SYSTEMTIME *st, const char *fmt, char *out, int cap)
{
    SYSTEMTIME now;
    if (!st)
        st = local_now(&now);
    return format_time(st, fmt ? fmt : (flags & 2) ? "dddd, MMMM d, yyyy" : "yyyy-MM-dd", out, cap);
}
int GetTimeFormat(int locale, uint32_t flags, const SYSTEMTIME *st, const char *fmt, char *out, int cap)
{
    SYSTEMTIME now;
    if (!st)
        st = local_now(&now);
    return format_time(st, fmt ? fmt : (flags & 2) ? "HH:mm" : "HH:mm:ss", out, cap); /* TIME_NOSECONDS */
}

/* %NAME% from the environment; names the environment lacks stay as they are, as on Windows. */
int ExpandEnvironmentStrings(const char *src, char *dst, int cap)
{
    if (!src)
        return 0;
    size_t o = 0, size = strlen(src) + 1;
    char *buf = malloc(size);
    for (const char *s = src; *s;) {
        const char *e = *s == '%' ? strchr(s + 1, '%') : NULL;
        const char *val = NULL;
        size_t n = 1;
        if (e) {
            char name[256];
            size_t len = (size_t)(e - s - 1);
            if (len < sizeof name) {
                memcpy(name, s + 1, len);
                name[len] = 0;
                val = getenv(name);
                if (!val && (!strcasecmp(name, "USERPROFILE") || !strcasecmp(name, "HOMEPATH")))
                    val = getenv("HOME");
                if (!val && (!strcasecmp(name, "TEMP") || !strcasecmp(name, "TMP")))
                    val = getenv("TMPDIR") ? getenv("TMPDIR") : "/tmp";
            }
            if (val)
                n = len + 2;
        }
        const char *piece = val ? val : s;
        size_t plen = val ? strlen(val) : 1;
        size += plen;
        buf = realloc(buf, size);
        memcpy(buf + o, piece, plen);
        o += plen;
        s += n;
    }
    buf[o] = 0;
    int need = (int)o + 1;
    if (dst && cap >= need)
        memcpy(dst, buf, (size_t)need);
    free(buf);
    return need;
}

/* The Windows directory does not exist on this host. */
int GetWindowsDirectory(char *buf, int n)
{
    SetLastError(3);
    return 0;
}

/* OSVERSIONINFOA: the API level this stand-in serves (Windows 7, NT platform). */
typedef struct { uint32_t size, major, minor, build, platform; char csd[128]; } OSVERSIONINFO;
int GetVersionEx(OSVERSIONINFO *v)
{
    if (!v)
        return 0;
    v->major = 6;
    v->minor = 1;
    v->build = 7601;
    v->platform = 2;
    v->csd[0] = 0;
    return 1;
}

/* Modules: the Windows DLL names the code loads map to this stand-in itself. */
static void *self_module(void)
{
    Dl_info info;
    if (!dladdr((void *)self_module, &info) || !info.dli_fname)
        return NULL;
    return dlopen(info.dli_fname, RTLD_NOW | RTLD_NOLOAD);
}
void *LoadLibrary(const char *name)
{
    void *h = name ? self_module() : NULL;
    if (!h)
        SetLastError(126); /* ERROR_MOD_NOT_FOUND */
    return h;
}
void *GetModuleHandle(const char *name) { return name ? self_module() : dlopen(NULL, RTLD_NOW); }
void *GetProcAddress(void *module, const char *name)
{
    void *p = module && name ? dlsym(module, name) : NULL;
    if (!p)
        SetLastError(127); /* ERROR_PROC_NOT_FOUND */
    return p;
}

/* Atoms: one table for AddAtom, RegisterWindowMessage and RegisterClipboardFormat, whose ids
   share the range 0xC000-0xFFFF on Windows. Names compare case-insensitively. */
static char *atoms[0x4000];
static int natoms;
static pthread_mutex_t alock = PTHREAD_MUTEX_INITIALIZER;
uint16_t win32_atom(const char *name, int add)
{
    if (!name || !*name)
        return 0;
    pthread_mutex_lock(&alock);
    uint16_t id = 0;
    for (int i = 0; i < natoms && !id; i++)
        if (!strcasecmp(atoms[i], name))
            id = (uint16_t)(0xC000 + i);
    if (!id && add && natoms < 0x4000) {
        atoms[natoms] = strdup(name);
        id = (uint16_t)(0xC000 + natoms++);
    }
    pthread_mutex_unlock(&alock);
    return id;
}
uint16_t AddAtom(const char *name) { return win32_atom(name, 1); }
uint16_t FindAtom(const char *name) { return win32_atom(name, 0); }
