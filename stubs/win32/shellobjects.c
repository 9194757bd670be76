/* Stand-in for the Windows API under Mono: the functions only the shell components (007_LogicNP,
   008_App) call. Not part of the product. SHFileOperation copies, moves, renames and deletes on
   the Linux file system; GetLastInputInfo reads the X server's idle time; Shell_NotifyIcon keeps
   the tray icons of this process and tells their windows when a balloon shows and when it times
   out; FindWindow finds a top-level window by its X title, FindWindowEx a child window too
   (GetDesktopWindow is the X root); LoadCursor hands out plain cursor handles; SHAppBarMessage
   reports the panel that reserves a screen edge, when the X desktop has one; the desktop's
   wallpaper is a path kept here; PickIconDlg is a plain icon picker and ExtractIcon gives an
   icon file's images. */
#include <dlfcn.h>
#include <stddef.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <glob.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <strings.h>
#include <unistd.h>
#include "win32.h"

uint32_t GetTickCount(void);

/* ---- SHFileOperation ---- */

#define FO_MOVE 1
#define FO_COPY 2
#define FO_DELETE 3
#define FO_RENAME 4
#define FOF_MULTIDESTFILES 0x1
#define FOF_RENAMEONCOLLISION 0x8
#define FOF_FILESONLY 0x80
#define FOF_NORECURSION 0x1000
#define SHCNE_RENAMEITEM 0x1
#define SHCNE_CREATE 0x2
#define SHCNE_DELETE 0x4
#define SHCNE_MKDIR 0x8
#define SHCNE_RMDIR 0x10

typedef struct {
    HWND hwnd;
    uint32_t wFunc;
    const char *pFrom;
    const char *pTo;
    uint16_t fFlags;
    int32_t fAnyOperationsAborted;
    void *hNameMappings;
    const char *lpszProgressTitle;
} SHFILEOPSTRUCT;

typedef struct { char **items; int count, cap; } list;

static void list_add(list *l, char *s)
{
    if (l->count == l->cap) {
        l->cap = l->cap ? l->cap * 2 : 8;
        l->items = realloc(l->items, (size_t)l->cap * sizeof(char *));
    }
    l->items[l->count++] = s;
}

static void list_free(list *l)
{
    for (int i = 0; i < l->count; i++)
        free(l->items[i]);
    free(l->items);
}

/* A double-NUL-terminated path list; wildcards in a source name expand to the matching items. */
static void parse_paths(const char *p, int expand, list *out)
{
    for (; p && *p; p += strlen(p) + 1) {
        char *path = win32_unix_path(p);
        if (expand && strpbrk(path, "*?")) {
            glob_t g;
            if (glob(path, 0, NULL, &g) == 0)
                for (size_t i = 0; i < g.gl_pathc; i++)
                    list_add(out, strdup(g.gl_pathv[i]));
            globfree(&g);
            free(path);
        } else
            list_add(out, path);
    }
}

static char *join(const char *dir, const char *name)
{
    size_t n = strlen(dir);
    char *r = malloc(n + strlen(name) + 2);
    strcpy(r, dir);
    if (n && dir[n - 1] != '/')
        strcat(r, "/");
    strcat(r, name);
    return r;
}

static const char *base_name(const char *path)
{
    const char *s = strrchr(path, '/');
    return s && s[1] ? s + 1 : path;
}

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static int exists(const char *path)
{
    struct stat st;
    return lstat(path, &st) == 0;
}

/* A UTF-16 copy of a UTF-8 string from the task allocator, as COM hands strings out. */
static WCHAR *co_wide(const char *s)
{
    WCHAR *w = win32_wide_from_utf8(s);
    size_t n = (win32_wlen(w) + 1) * 2;
    WCHAR *copy = win32_alloc(n);
    memcpy(copy, w, n);
    free(w);
    return copy;
}

/* "Copy of name", "Copy (2) of name" ... beside the collision. */
static char *collision_name(const char *target)
{
    const char *name = base_name(target);
    size_t dirlen = (size_t)(name - target);
    for (int i = 1;; i++) {
        char prefix[32];
        if (i == 1)
            strcpy(prefix, "Copy of ");
        else
            snprintf(prefix, sizeof prefix, "Copy (%d) of ", i);
        char *r = malloc(dirlen + strlen(prefix) + strlen(name) + 1);
        memcpy(r, target, dirlen);
        strcpy(r + dirlen, prefix);
        strcat(r, name);
        if (!exists(r))
            return r;
        free(r);
    }
}

static int copy_file(const char *from, const char *to)
{
    int in = open(from, O_RDONLY);
    if (in < 0)
        return errno;
    struct stat st;
    fstat(in, &st);
    int out = open(to, O_WRONLY | O_CREAT | O_TRUNC, st.st_mode & 0777);
    if (out < 0) {
        int e = errno;
        close(in);
        return e;
    }
    char buf[65536];
    ssize_t n;
    int e = 0;
    while ((n = read(in, buf, sizeof buf)) > 0)
        if (write(out, buf, (size_t)n) != n) {
            e = errno;
            break;
        }
    if (n < 0)
        e = errno;
    close(in);
    close(out);
    if (!e)
        win32_shell_notify(SHCNE_CREATE, to, NULL);
    return e;
}

static int copy_tree(const char *from, const char *to, int recurse)
{
    if (!is_dir(from))
        return copy_file(from, to);
    if (mkdir(to, 0777) != 0 && errno != EEXIST)
        return errno;
    win32_shell_notify(SHCNE_MKDIR, to, NULL);
    DIR *d = opendir(from);
    if (!d)
        return errno;
    struct dirent *ent;
    int e = 0;
    while (!e && (ent = readdir(d))) {
        if (!strcmp(ent->d_name, ".") || !strcmp(ent->d_name, ".."))
            continue;
        char *a = join(from, ent->d_name), *b = join(to, ent->d_name);
        if (recurse || !is_dir(a))
            e = copy_tree(a, b, recurse);
        free(a);
        free(b);
    }
    closedir(d);
    return e;
}

static int delete_tree(const char *path)
{
    struct stat st;
    if (lstat(path, &st) != 0)
        return errno;
    if (S_ISDIR(st.st_mode)) {
        DIR *d = opendir(path);
        if (!d)
            return errno;
        struct dirent *ent;
        int e = 0;
        while (!e && (ent = readdir(d))) {
            if (!strcmp(ent->d_name, ".") || !strcmp(ent->d_name, ".."))
                continue;
            char *a = join(path, ent->d_name);
            e = delete_tree(a);
            free(a);
        }
        closedir(d);
        if (e)
            return e;
        if (rmdir(path) != 0)
            return errno;
        win32_shell_notify(SHCNE_RMDIR, path, NULL);
        return 0;
    }
    if (unlink(path) != 0)
        return errno;
    win32_shell_notify(SHCNE_DELETE, path, NULL);
    return 0;
}

static int move_tree(const char *from, const char *to)
{
    if (rename(from, to) == 0) {
        win32_shell_notify(SHCNE_RENAMEITEM, from, to);
        return 0;
    }
    if (errno != EXDEV)
        return errno;
    int e = copy_tree(from, to, 1);
    return e ? e : delete_tree(from);
}

/* Where one source goes: its own destination, or the destination folder, or the destination
   name itself when one item is copied or moved to a path that is not a folder. */
static char *target_of(SHFILEOPSTRUCT *op, list *dest, int index, int sources, const char *source)
{
    if (op->wFunc == FO_RENAME || (op->fFlags & FOF_MULTIDESTFILES) || dest->count > 1)
        return index < dest->count ? strdup(dest->items[index]) : NULL;
    if (dest->count == 0)
        return NULL;
    const char *d = dest->items[0];
    if (is_dir(d))
        return join(d, base_name(source));
    if (sources > 1) {
        if (mkdir(d, 0777) != 0)
            return NULL;
        win32_shell_notify(SHCNE_MKDIR, d, NULL);
        return join(d, base_name(source));
    }
    return strdup(d);
}

int SHFileOperation(SHFILEOPSTRUCT *op)
{
    if (!op || op->wFunc < FO_MOVE || op->wFunc > FO_RENAME)
        return 87; /* ERROR_INVALID_PARAMETER */
    op->fAnyOperationsAborted = 0;
    list src = { 0 }, dest = { 0 };
    parse_paths(op->pFrom, op->wFunc != FO_RENAME, &src);
    if (op->wFunc != FO_DELETE)
        parse_paths(op->pTo, 0, &dest);
    int e = src.count ? 0 : ENOENT;
    for (int i = 0; !e && i < src.count; i++) {
        const char *from = src.items[i];
        if (!exists(from)) {
            e = ENOENT;
            break;
        }
        if ((op->fFlags & FOF_FILESONLY) && is_dir(from) && op->wFunc != FO_RENAME)
            continue;
        if (op->wFunc == FO_DELETE) {
            e = delete_tree(from);
            continue;
        }
        char *to = target_of(op, &dest, i, src.count, from);
        if (!to) {
            e = errno ? errno : ENOENT;
            break;
        }
        if (op->wFunc == FO_RENAME && exists(to))
            e = EEXIST;
        else {
            if (exists(to) && ((op->fFlags & FOF_RENAMEONCOLLISION) || !strcmp(to, from))) {
                char *other = collision_name(to);
                free(to);
                to = other;
            } else if (exists(to) && is_dir(to) != is_dir(from))
                e = EEXIST;
            else if (exists(to) && op->wFunc == FO_MOVE && !is_dir(to))
                unlink(to);
            if (!e)
                e = op->wFunc == FO_COPY ? copy_tree(from, to, !(op->fFlags & FOF_NORECURSION)) : move_tree(from, to);
        }
        free(to);
    }
    list_free(&src);
    list_free(&dest);
    if (!e)
        return 0;
    return (int)win32_error_from_errno(e);
}
int SHFileOperationA(SHFILEOPSTRUCT *op) { return SHFileOperation(op); }

/* ---- X11, loaded when first needed ---- */

typedef unsigned long XID;
typedef struct { XID window; int state, kind; unsigned long til_or_since, idle, event_mask; } XScreenSaverInfo;
static void *display;
static XID (*x_root)(void *, int);
static int (*x_default_screen)(void *);
static int (*x_query_tree)(void *, XID, XID *, XID *, XID **, unsigned int *);
static int (*x_fetch_name)(void *, XID, char **);
static int (*x_free)(void *);
static XID (*x_intern_atom)(void *, const char *, int);
static int (*x_get_property)(void *, XID, XID, long, long, int, XID, XID *, int *, unsigned long *, unsigned long *, unsigned char **);
static int (*x_display_width)(void *, int);
static int (*x_display_height)(void *, int);
static int (*x_get_screensaver)(void *, int *, int *, int *, int *);
static int (*x_set_screensaver)(void *, int, int, int, int);
static int (*x_flush)(void *);
static XScreenSaverInfo *(*xss_alloc)(void);
static int (*xss_query)(void *, XID, XScreenSaverInfo *);
static pthread_mutex_t x_lock = PTHREAD_MUTEX_INITIALIZER;

static int open_x(void)
{
    pthread_mutex_lock(&x_lock);
    if (!display) {
        void *x11 = dlopen("libX11.so.6", RTLD_NOW | RTLD_GLOBAL);
        void *(*open_display)(const char *) = x11 ? (void *(*)(const char *))dlsym(x11, "XOpenDisplay") : NULL;
        if (open_display) {
            x_root = (XID (*)(void *, int))dlsym(x11, "XRootWindow");
            x_default_screen = (int (*)(void *))dlsym(x11, "XDefaultScreen");
            x_query_tree = (int (*)(void *, XID, XID *, XID *, XID **, unsigned int *))dlsym(x11, "XQueryTree");
            x_fetch_name = (int (*)(void *, XID, char **))dlsym(x11, "XFetchName");
            x_free = (int (*)(void *))dlsym(x11, "XFree");
            x_intern_atom = (XID (*)(void *, const char *, int))dlsym(x11, "XInternAtom");
            x_get_property = (int (*)(void *, XID, XID, long, long, int, XID, XID *, int *, unsigned long *, unsigned long *, unsigned char **))dlsym(x11, "XGetWindowProperty");
            x_display_width = (int (*)(void *, int))dlsym(x11, "XDisplayWidth");
            x_display_height = (int (*)(void *, int))dlsym(x11, "XDisplayHeight");
            x_get_screensaver = (int (*)(void *, int *, int *, int *, int *))dlsym(x11, "XGetScreenSaver");
            x_set_screensaver = (int (*)(void *, int, int, int, int))dlsym(x11, "XSetScreenSaver");
            x_flush = (int (*)(void *))dlsym(x11, "XFlush");
            void *xss = dlopen("libXss.so.1", RTLD_NOW);
            if (xss) {
                xss_alloc = (XScreenSaverInfo *(*)(void))dlsym(xss, "XScreenSaverAllocInfo");
                xss_query = (int (*)(void *, XID, XScreenSaverInfo *))dlsym(xss, "XScreenSaverQueryInfo");
            }
            display = open_display(NULL);
        }
    }
    pthread_mutex_unlock(&x_lock);
    return display != NULL;
}

static XID root_window(void) { return x_root(display, x_default_screen(display)); }

/* ---- GetLastInputInfo: now minus the X server's idle time ---- */

typedef struct { uint32_t cbSize; uint32_t dwTime; } LASTINPUTINFO;

int GetLastInputInfo(LASTINPUTINFO *info)
{
    if (!info || info->cbSize != sizeof(LASTINPUTINFO)) {
        SetLastError(87);
        return 0;
    }
    if (!open_x() || !xss_alloc || !xss_query) {
        SetLastError(120); /* ERROR_CALL_NOT_IMPLEMENTED */
        return 0;
    }
    XScreenSaverInfo *si = xss_alloc();
    pthread_mutex_lock(&x_lock);
    int ok = si && xss_query(display, root_window(), si);
    pthread_mutex_unlock(&x_lock);
    if (ok)
        info->dwTime = GetTickCount() - (uint32_t)si->idle;
    if (si)
        x_free(si);
    if (!ok)
        SetLastError(31); /* ERROR_GEN_FAILURE */
    return ok;
}

/* ---- SystemParametersInfo, the screen saver actions: the X server's screen saver. Turning it off
   sets its timeout to 0; turning it on again brings back the timeout it had. ---- */

#define SPI_GETSCREENSAVETIMEOUT 14
#define SPI_SETSCREENSAVETIMEOUT 15
#define SPI_GETSCREENSAVEACTIVE 16
#define SPI_SETSCREENSAVEACTIVE 17
#define SPI_GETSCREENSAVERRUNNING 114
static int saved_timeout = 600;

static int screensaver_spi(uint32_t action, uint32_t param, void *pv, uint32_t ini, int *result)
{
    if (action != SPI_GETSCREENSAVETIMEOUT && action != SPI_SETSCREENSAVETIMEOUT && action != SPI_GETSCREENSAVEACTIVE
        && action != SPI_SETSCREENSAVEACTIVE && action != SPI_GETSCREENSAVERRUNNING)
        return 0;
    *result = 0;
    if (!open_x() || !x_get_screensaver || !x_set_screensaver)
        return 1;
    pthread_mutex_lock(&x_lock);
    int timeout, interval, blanking, exposures;
    x_get_screensaver(display, &timeout, &interval, &blanking, &exposures);
    if (action == SPI_GETSCREENSAVETIMEOUT && pv) {
        *(int *)pv = timeout ? timeout : saved_timeout;
        *result = 1;
    } else if (action == SPI_GETSCREENSAVEACTIVE && pv) {
        *(int *)pv = timeout != 0;
        *result = 1;
    } else if (action == SPI_SETSCREENSAVETIMEOUT && (int)param > 0) {
        saved_timeout = (int)param;
        if (timeout)
            x_set_screensaver(display, (int)param, interval, blanking, exposures);
        *result = 1;
    } else if (action == SPI_SETSCREENSAVEACTIVE) {
        if (!param && timeout)
            saved_timeout = timeout;
        x_set_screensaver(display, param ? saved_timeout : 0, interval, blanking, exposures);
        *result = 1;
    } else if (action == SPI_GETSCREENSAVERRUNNING && pv && xss_alloc && xss_query) {
        XScreenSaverInfo *si = xss_alloc();
        if (si && xss_query(display, root_window(), si)) {
            *(int *)pv = si->state == 1; /* ScreenSaverOn */
            *result = 1;
        }
        if (si)
            x_free(si);
    }
    if (x_flush)
        x_flush(display);
    pthread_mutex_unlock(&x_lock);
    return 1;
}

/* ---- SystemParametersInfo, the desktop wallpaper: the path set is this desktop's state (nothing
   shows it); "" or no path takes the wallpaper away. ---- */

#define SPI_SETDESKWALLPAPER 20
#define SPI_GETDESKWALLPAPER 115
static char *wallpaper;
static pthread_mutex_t wallpaper_lock = PTHREAD_MUTEX_INITIALIZER;

static int wallpaper_spi(uint32_t action, uint32_t param, void *pv, uint32_t ini, int *result)
{
    if (action != SPI_SETDESKWALLPAPER && action != SPI_GETDESKWALLPAPER)
        return 0;
    pthread_mutex_lock(&wallpaper_lock);
    if (action == SPI_SETDESKWALLPAPER) {
        free(wallpaper);
        wallpaper = strdup(pv ? (const char *)pv : "");
    } else if (pv && param)
        snprintf(pv, param, "%s", wallpaper ? wallpaper : "");
    pthread_mutex_unlock(&wallpaper_lock);
    *result = action == SPI_SETDESKWALLPAPER || (pv && param);
    if (!*result)
        SetLastError(87); /* ERROR_INVALID_PARAMETER: no buffer for the path */
    return 1;
}

/* ---- FindWindow: a top-level X window by title, as Mono's handle ---- */

static void *(*m_name_new)(const char *);
static void *(*m_loaded)(void *);
static void *(*m_image)(void *);
static void *(*m_class)(void *, const char *, const char *);
static void *(*m_method)(void *, const char *, int);
static void *(*m_invoke)(void *, void *, void **, void **);
static void *(*m_unbox)(void *);
static void *(*m_attach)(void *);
static void *(*m_domain)(void);
static void *(*m_domain_get)(void);
static void *handle_from_window;

/* Hwnd.GetHandleFromWindow: the Mono handle of an X window, zero when Mono has none in the
   calling thread's application domain. */
static HWND mono_handle(XID window)
{
    if (!handle_from_window) {
        m_name_new = (void *(*)(const char *))dlsym(RTLD_DEFAULT, "mono_assembly_name_new");
        m_loaded = (void *(*)(void *))dlsym(RTLD_DEFAULT, "mono_assembly_loaded");
        m_image = (void *(*)(void *))dlsym(RTLD_DEFAULT, "mono_assembly_get_image");
        m_class = (void *(*)(void *, const char *, const char *))dlsym(RTLD_DEFAULT, "mono_class_from_name");
        m_method = (void *(*)(void *, const char *, int))dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
        m_invoke = (void *(*)(void *, void *, void **, void **))dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
        m_unbox = (void *(*)(void *))dlsym(RTLD_DEFAULT, "mono_object_unbox");
        m_attach = (void *(*)(void *))dlsym(RTLD_DEFAULT, "mono_thread_attach");
        m_domain = (void *(*)(void))dlsym(RTLD_DEFAULT, "mono_get_root_domain");
        m_domain_get = (void *(*)(void))dlsym(RTLD_DEFAULT, "mono_domain_get");
        if (!m_name_new || !m_loaded || !m_image || !m_class || !m_method || !m_invoke || !m_unbox || !m_attach || !m_domain || !m_domain_get)
            return NULL;
        void *assembly = m_loaded(m_name_new("System.Windows.Forms"));
        void *klass = assembly ? m_class(m_image(assembly), "System.Windows.Forms", "Hwnd") : NULL;
        handle_from_window = klass ? m_method(klass, "GetHandleFromWindow", 1) : NULL;
        if (!handle_from_window)
            return NULL;
    }
    /* A thread of managed code stays in its own application domain, where its windows are. */
    if (!m_domain_get())
        m_attach(m_domain());
    void *exc = NULL;
    void *args[1] = { &window };
    void *boxed = m_invoke(handle_from_window, NULL, args, &exc);
    return exc || !boxed ? NULL : *(HWND *)m_unbox(boxed);
}

static XID find_titled(XID window, const char *title, int depth)
{
    char *name = NULL;
    if (x_fetch_name(display, window, &name) && name) {
        int match = !strcmp(name, title);
        x_free(name);
        if (match)
            return window;
    }
    if (depth == 0)
        return 0;
    XID root, parent, *children = NULL, found = 0;
    unsigned int n = 0;
    if (x_query_tree(display, window, &root, &parent, &children, &n)) {
        for (unsigned int i = 0; i < n && !found; i++)
            found = find_titled(children[i], title, depth - 1);
        if (children)
            x_free(children);
    }
    return found;
}

/* Only the window title is matched; the class names are Windows classes X does not keep. */
HWND FindWindow(const char *klass, const char *title)
{
    if (!title || !open_x())
        return NULL;
    pthread_mutex_lock(&x_lock);
    XID found = find_titled(root_window(), title, 2);
    pthread_mutex_unlock(&x_lock);
    return found ? mono_handle(found) : NULL;
}
HWND FindWindowA(const char *klass, const char *title) { return FindWindow(klass, title); }

/* The desktop is the X root window; Mono has no window object for it. */
HWND GetDesktopWindow(void) { return open_x() ? (HWND)root_window() : NULL; }

/* The windows below 'window' whose title matches, in X's stacking order. */
static int find_all_titled(XID window, const char *title, int depth, XID *out, int n, int cap)
{
    char *name = NULL;
    if (n < cap && x_fetch_name(display, window, &name) && name) {
        if (!strcmp(name, title))
            out[n++] = window;
        x_free(name);
    }
    XID root, parent, *children = NULL;
    unsigned int count = 0;
    if (depth > 0 && x_query_tree(display, window, &root, &parent, &children, &count)) {
        for (unsigned int i = 0; i < count; i++)
            n = find_all_titled(children[i], title, depth - 1, out, n, cap);
        if (children)
            x_free(children);
    }
    return n;
}

/* FindWindowEx: a child of parent (NULL or the desktop: a top-level window) after the child
   'after', matched by title as FindWindow does (a Mono window's children are in its X window,
   whose id is its handle). */
HWND FindWindowEx(HWND parent, HWND after, const char *klass, const char *title)
{
    if (!title || !open_x())
        return NULL;
    XID found[64];
    pthread_mutex_lock(&x_lock);
    XID top = root_window(), base = parent ? (XID)parent : top;
    int n = 0;
    if (base == top) {
        n = find_all_titled(top, title, 2, found, 0, 64);
    } else {
        XID root, up, *children = NULL;
        unsigned int count = 0;
        if (x_query_tree(display, base, &root, &up, &children, &count)) {
            for (unsigned int i = 0; i < count; i++)
                n = find_all_titled(children[i], title, 0, found, n, 64);
            if (children)
                x_free(children);
        }
    }
    pthread_mutex_unlock(&x_lock);
    int past = after == NULL;
    for (int i = 0; i < n; i++) {
        HWND h = mono_handle(found[i]);
        if (past && h)
            return h;
        past = past || h == after;
    }
    return NULL;
}

/* ---- Shell_NotifyIcon: the tray icons of this process ---- */

#define NIM_ADD 0
#define NIM_MODIFY 1
#define NIM_DELETE 2
#define NIF_MESSAGE 0x1
#define NIF_ICON 0x2
#define NIF_TIP 0x4
#define NIF_INFO 0x10
#define NIN_BALLOONSHOW 0x402
#define NIN_BALLOONTIMEOUT 0x404

typedef struct {
    uint32_t cbSize;
    HWND hWnd;
    uint32_t uID;
    uint32_t uFlags;
    uint32_t uCallbackMessage;
    void *hIcon;
    char szTip[128];
    uint32_t dwState, dwStateMask;
    char szInfo[256];
    uint32_t uTimeoutOrVersion;
    char szInfoTitle[64];
    uint32_t dwInfoFlags;
} NOTIFYICONDATA;

typedef struct { HWND hwnd; uint32_t id, message; void *icon; char tip[128]; int used; } tray_icon;
static tray_icon tray[64];
static pthread_mutex_t tray_lock = PTHREAD_MUTEX_INITIALIZER;

static tray_icon *tray_find(HWND hwnd, uint32_t id)
{
    for (int i = 0; i < 64; i++)
        if (tray[i].used && tray[i].hwnd == hwnd && tray[i].id == id)
            return &tray[i];
    return NULL;
}

/* A balloon nobody clicks closes when its timeout has passed, as the shell's does. */
typedef struct { HWND hwnd; uint32_t id, message, ms; int domain; } balloon_tip;

static void *balloon_timeout(void *arg)
{
    balloon_tip b = *(balloon_tip *)arg;
    free(arg);
    usleep(b.ms * 1000);
    pthread_mutex_lock(&tray_lock);
    int shown = tray_find(b.hwnd, b.id) != NULL;
    pthread_mutex_unlock(&tray_lock);
    if (shown && win32_mono_enter_domain(b.domain))
        win32_mono_post(b.hwnd, b.message, b.id, NIN_BALLOONTIMEOUT);
    return NULL;
}

int Shell_NotifyIcon(uint32_t message, NOTIFYICONDATA *data)
{
    if (!data)
        return 0;
    pthread_mutex_lock(&tray_lock);
    tray_icon *icon = tray_find(data->hWnd, data->uID);
    int ok = 1;
    if (message == NIM_ADD) {
        if (icon)
            ok = 0;
        else {
            for (int i = 0; i < 64 && !icon; i++)
                if (!tray[i].used)
                    icon = &tray[i];
            if (icon) {
                memset(icon, 0, sizeof *icon);
                icon->used = 1;
                icon->hwnd = data->hWnd;
                icon->id = data->uID;
            } else
                ok = 0;
        }
    } else if (message == NIM_MODIFY)
        ok = icon != NULL;
    else if (message == NIM_DELETE) {
        if (icon)
            icon->used = 0;
        ok = icon != NULL;
        icon = NULL;
    } else
        ok = 0;
    uint32_t callback = 0;
    int balloon = 0;
    if (ok && icon) {
        if (data->uFlags & NIF_MESSAGE)
            icon->message = data->uCallbackMessage;
        if (data->uFlags & NIF_ICON)
            icon->icon = data->hIcon;
        if (data->uFlags & NIF_TIP)
            memcpy(icon->tip, data->szTip, sizeof icon->tip);
        callback = icon->message;
        balloon = (data->uFlags & NIF_INFO) && data->szInfo[0];
    }
    pthread_mutex_unlock(&tray_lock);
    if (balloon && callback && win32_mono_post(data->hWnd, callback, data->uID, NIN_BALLOONSHOW)) {
        balloon_tip *b = malloc(sizeof *b);
        *b = (balloon_tip){ data->hWnd, data->uID, callback, data->uTimeoutOrVersion, win32_mono_domain() };
        pthread_t thread;
        if (pthread_create(&thread, NULL, balloon_timeout, b) == 0)
            pthread_detach(thread);
        else
            free(b);
    }
    return ok;
}
int Shell_NotifyIconA(uint32_t message, NOTIFYICONDATA *data) { return Shell_NotifyIcon(message, data); }

/* ---- LoadCursor: one plain cursor handle per system cursor id ---- */

static struct { uintptr_t id; void *handle; } cursors[32];
static pthread_mutex_t cursor_lock = PTHREAD_MUTEX_INITIALIZER;

void *LoadCursor(void *instance, const char *name)
{
    uintptr_t id = (uintptr_t)name;
    if (instance || id > 0xFFFF) {
        SetLastError(1812); /* ERROR_RESOURCE_DATA_NOT_FOUND: no cursor resources in modules */
        return NULL;
    }
    void *handle = NULL;
    pthread_mutex_lock(&cursor_lock);
    for (int i = 0; i < 32 && !handle; i++) {
        if (cursors[i].id == id)
            handle = cursors[i].handle;
        else if (!cursors[i].id) {
            cursors[i].id = id;
            handle = cursors[i].handle = win32_icon_create(32, 32);
        }
    }
    pthread_mutex_unlock(&cursor_lock);
    return handle;
}
void *LoadCursorA(void *instance, const char *name) { return LoadCursor(instance, name); }

/* ---- SHAppBarMessage(ABM_GETTASKBARPOS): the panel that _NET_WORKAREA leaves out ---- */

#define ABM_GETTASKBARPOS 5
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { uint32_t cbSize; HWND hWnd; uint32_t uCallbackMessage; uint32_t uEdge; RECT rc; intptr_t lParam; } APPBARDATA;

uintptr_t SHAppBarMessage(uint32_t message, APPBARDATA *data)
{
    if (message != ABM_GETTASKBARPOS || !data || !open_x())
        return 0;
    pthread_mutex_lock(&x_lock);
    int screen = x_default_screen(display);
    int width = x_display_width(display, screen), height = x_display_height(display, screen);
    XID type = 0;
    int format = 0;
    unsigned long count = 0, after = 0;
    unsigned char *value = NULL;
    XID atom = x_intern_atom(display, "_NET_WORKAREA", 1);
    int got = atom && x_get_property(display, root_window(), atom, 0, 4, 0, 6 /* XA_CARDINAL */, &type, &format, &count, &after, &value) == 0
        && value && format == 32 && count >= 4;
    long area[4] = { 0, 0, 0, 0 };
    if (got)
        memcpy(area, value, sizeof area);
    if (value)
        x_free(value);
    pthread_mutex_unlock(&x_lock);
    if (!got)
        return 0;
    /* The edge with the widest strip outside the work area holds the panel. */
    long gaps[4] = { area[0], area[1], width - (area[0] + area[2]), height - (area[1] + area[3]) };
    int edge = 0;
    for (int i = 1; i < 4; i++)
        if (gaps[i] > gaps[edge])
            edge = i;
    if (gaps[edge] <= 0)
        return 0;
    RECT rc = { 0, 0, width, height };
    if (edge == 0) rc.right = (int32_t)gaps[0];
    else if (edge == 1) rc.bottom = (int32_t)gaps[1];
    else if (edge == 2) rc.left = width - (int32_t)gaps[2];
    else rc.top = height - (int32_t)gaps[3];
    data->uEdge = (uint32_t)edge; /* ABE_LEFT, ABE_TOP, ABE_RIGHT, ABE_BOTTOM */
    data->rc = rc;
    return 1;
}

/* ---- The shell link (.lnk) and internet shortcut (.url) objects ----
   Registered for CoCreateInstance. A .lnk is written in the shell link
   binary format (header, string data, the target path in an environment variable data block); a
   .url is the [InternetShortcut] text file. */

const GUID CLSID_ShellLink = { 0x00021401, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID CLSID_InternetShortcut = { 0xFBF23B40, 0xE3F0, 0x101B, { 0x84, 0x88, 0x00, 0xAA, 0x00, 0x3E, 0x56, 0xF8 } };
const GUID IID_IShellLinkA = { 0x000214EE, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IPersist = { 0x0000010C, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
const GUID IID_IPersistFile = { 0x0000010B, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IPropertySetStorage = { 0x0000013A, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IPropertyStorage = { 0x00000138, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID FMTID_Intshcut = { 0x000214A0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
#define STG_E_FILENOTFOUND ((HRESULT)0x80030002)
#define STG_E_INVALIDHEADER ((HRESULT)0x800300FB)

enum { S_PATH, S_DESCRIPTION, S_WORKDIR, S_ARGS, S_ICON, S_RELATIVE, S_WHATSNEW, S_AUTHOR, S_COMMENT, S_COUNT };

typedef struct shelllink {
    const void *link_vtbl;    /* IShellLinkA */
    const void *persist_vtbl; /* IPersistFile */
    const void *setstg_vtbl;  /* IPropertySetStorage (internet shortcut) */
    const void *propstg_vtbl; /* IPropertyStorage (internet shortcut) */
    volatile int refs;
    int url;                  /* an internet shortcut */
    char *s[S_COUNT];
    uint8_t *pidl;
    int icon_index, show_cmd, dirty;
    uint16_t hotkey;
    char *file;
} shelllink;

#define FROM(p, member) ((shelllink *)((char *)(p) - offsetof(shelllink, member)))

static void set_str(shelllink *l, int i, const char *v)
{
    free(l->s[i]);
    l->s[i] = strdup(v ? v : "");
    l->dirty = 1;
}

static HRESULT get_str(const char *v, char *buf, int cch)
{
    if (!buf || cch <= 0)
        return E_INVALIDARG;
    size_t n = strlen(v ? v : "");
    if (n >= (size_t)cch)
        n = (size_t)cch - 1;
    memcpy(buf, v ? v : "", n);
    buf[n] = 0;
    return S_OK;
}

static HRESULT l_qi(shelllink *l, const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    *ppv = NULL;
    if (win32_guid_eq(iid, &IID_IUnknown) || win32_guid_eq(iid, &IID_IShellLinkA))
        *ppv = &l->link_vtbl;
    else if (win32_guid_eq(iid, &IID_IPersistFile) || win32_guid_eq(iid, &IID_IPersist))
        *ppv = &l->persist_vtbl;
    else if (l->url && win32_guid_eq(iid, &IID_IPropertySetStorage))
        *ppv = &l->setstg_vtbl;
    else if (l->url && win32_guid_eq(iid, &IID_IPropertyStorage))
        *ppv = &l->propstg_vtbl;
    else
        return E_NOINTERFACE;
    __sync_add_and_fetch(&l->refs, 1);
    return S_OK;
}

static uint32_t l_addref(shelllink *l) { return (uint32_t)__sync_add_and_fetch(&l->refs, 1); }

static uint32_t l_release(shelllink *l)
{
    int r = __sync_sub_and_fetch(&l->refs, 1);
    if (r == 0) {
        for (int i = 0; i < S_COUNT; i++)
            free(l->s[i]);
        free(l->pidl);
        free(l->file);
        free(l);
    }
    return (uint32_t)r;
}

/* IShellLinkA */
static HRESULT sl_qi(void *p, const GUID *iid, void **ppv) { return l_qi(FROM(p, link_vtbl), iid, ppv); }
static uint32_t sl_addref(void *p) { return l_addref(FROM(p, link_vtbl)); }
static uint32_t sl_release(void *p) { return l_release(FROM(p, link_vtbl)); }

static HRESULT sl_getpath(void *p, char *buf, int cch, void *find_data, uint32_t flags)
{
    shelllink *l = FROM(p, link_vtbl);
    if (find_data)
        memset(find_data, 0, 320); /* WIN32_FIND_DATAA: nothing is looked up */
    char *path = l->s[S_PATH] && *l->s[S_PATH] ? strdup(l->s[S_PATH]) : l->pidl ? win32_pidl_path(NULL, l->pidl) : strdup("");
    HRESULT hr = get_str(path, buf, cch);
    if (hr == S_OK && !*path)
        hr = S_FALSE;
    free(path);
    return hr;
}

static HRESULT sl_getidlist(void *p, uint8_t **ppidl)
{
    shelllink *l = FROM(p, link_vtbl);
    if (!ppidl)
        return E_POINTER;
    *ppidl = NULL;
    if (l->pidl) {
        size_t n = win32_pidl_size(l->pidl);
        *ppidl = win32_alloc(n);
        memcpy(*ppidl, l->pidl, n);
    } else if (l->s[S_PATH] && *l->s[S_PATH])
        *ppidl = win32_pidl_from_path(l->s[S_PATH]);
    return *ppidl ? S_OK : S_FALSE;
}

static HRESULT sl_setidlist(void *p, const uint8_t *pidl)
{
    shelllink *l = FROM(p, link_vtbl);
    if (!pidl)
        return E_INVALIDARG;
    size_t n = win32_pidl_size(pidl);
    free(l->pidl);
    l->pidl = malloc(n);
    memcpy(l->pidl, pidl, n);
    char *path = win32_pidl_path(NULL, pidl);
    set_str(l, S_PATH, path);
    free(path);
    return S_OK;
}

static HRESULT sl_getdesc(void *p, char *buf, int cch) { return get_str(FROM(p, link_vtbl)->s[S_DESCRIPTION], buf, cch); }
static HRESULT sl_setdesc(void *p, const char *v) { set_str(FROM(p, link_vtbl), S_DESCRIPTION, v); return S_OK; }
static HRESULT sl_getwd(void *p, char *buf, int cch) { return get_str(FROM(p, link_vtbl)->s[S_WORKDIR], buf, cch); }
static HRESULT sl_setwd(void *p, const char *v) { set_str(FROM(p, link_vtbl), S_WORKDIR, v); return S_OK; }
static HRESULT sl_getargs(void *p, char *buf, int cch) { return get_str(FROM(p, link_vtbl)->s[S_ARGS], buf, cch); }
static HRESULT sl_setargs(void *p, const char *v) { set_str(FROM(p, link_vtbl), S_ARGS, v); return S_OK; }

static HRESULT sl_gethotkey(void *p, uint16_t *v)
{
    if (!v)
        return E_POINTER;
    *v = FROM(p, link_vtbl)->hotkey;
    return S_OK;
}
static HRESULT sl_sethotkey(void *p, uint16_t v) { shelllink *l = FROM(p, link_vtbl); l->hotkey = v; l->dirty = 1; return S_OK; }

static HRESULT sl_getshow(void *p, int *v)
{
    if (!v)
        return E_POINTER;
    *v = FROM(p, link_vtbl)->show_cmd;
    return S_OK;
}
static HRESULT sl_setshow(void *p, int v) { shelllink *l = FROM(p, link_vtbl); l->show_cmd = v; l->dirty = 1; return S_OK; }

static HRESULT sl_geticon(void *p, char *buf, int cch, int *index)
{
    shelllink *l = FROM(p, link_vtbl);
    if (index)
        *index = l->icon_index;
    return get_str(l->s[S_ICON], buf, cch);
}

static HRESULT sl_seticon(void *p, const char *v, int index)
{
    shelllink *l = FROM(p, link_vtbl);
    set_str(l, S_ICON, v);
    l->icon_index = index;
    return S_OK;
}

static HRESULT sl_setrelative(void *p, const char *v, uint32_t reserved) { set_str(FROM(p, link_vtbl), S_RELATIVE, v); return S_OK; }

/* The target is found when it exists; a link without a target cannot be resolved. */
static HRESULT sl_resolve(void *p, HWND hwnd, uint32_t flags)
{
    shelllink *l = FROM(p, link_vtbl);
    if (l->url)
        return S_OK;
    char *path = l->s[S_PATH] && *l->s[S_PATH] ? win32_unix_path(l->s[S_PATH]) : l->pidl ? win32_pidl_path(NULL, l->pidl) : NULL;
    HRESULT hr = !path || !*path ? E_FAIL : exists(path) ? S_OK : S_FALSE;
    free(path);
    return hr;
}

static HRESULT sl_setpath(void *p, const char *v)
{
    shelllink *l = FROM(p, link_vtbl);
    if (!v)
        return E_INVALIDARG;
    free(l->pidl);
    l->pidl = NULL;
    set_str(l, S_PATH, v);
    return S_OK;
}

static const void *shelllink_vtbl[] = { sl_qi, sl_addref, sl_release, sl_getpath, sl_getidlist, sl_setidlist, sl_getdesc,
    sl_setdesc, sl_getwd, sl_setwd, sl_getargs, sl_setargs, sl_gethotkey, sl_sethotkey, sl_getshow, sl_setshow,
    sl_geticon, sl_seticon, sl_setrelative, sl_resolve, sl_setpath };

/* .lnk: the shell link binary format */

#define LNK_HEADER 0x4C
#define HAS_NAME 0x4
#define HAS_RELATIVE 0x8
#define HAS_WORKDIR 0x10
#define HAS_ARGS 0x20
#define HAS_ICON 0x40
#define IS_UNICODE 0x80
#define HAS_EXP_STRING 0x200
#define HAS_IDLIST 0x1
#define HAS_LINKINFO 0x2
#define ENV_BLOCK 0xA0000001u

static void put16(FILE *f, uint16_t v) { fwrite(&v, 2, 1, f); }
static void put32(FILE *f, uint32_t v) { fwrite(&v, 4, 1, f); }

static void put_string(FILE *f, const char *s)
{
    WCHAR *w = win32_wide_from_utf8(s);
    size_t n = win32_wlen(w);
    put16(f, (uint16_t)n);
    fwrite(w, 2, n, f);
    free(w);
}

static int save_lnk(shelllink *l, const char *file)
{
    FILE *f = fopen(file, "wb");
    if (!f)
        return 0;
    uint32_t flags = IS_UNICODE | HAS_EXP_STRING;
    const int order[5] = { S_DESCRIPTION, S_RELATIVE, S_WORKDIR, S_ARGS, S_ICON };
    const uint32_t bits[5] = { HAS_NAME, HAS_RELATIVE, HAS_WORKDIR, HAS_ARGS, HAS_ICON };
    for (int i = 0; i < 5; i++)
        if (l->s[order[i]] && *l->s[order[i]])
            flags |= bits[i];
    put32(f, LNK_HEADER);
    fwrite(&CLSID_ShellLink, sizeof(GUID), 1, f);
    put32(f, flags);
    char *path = l->s[S_PATH] && *l->s[S_PATH] ? strdup(l->s[S_PATH]) : l->pidl ? win32_pidl_path(NULL, l->pidl) : strdup("");
    char *unix_path = win32_unix_path(path);
    struct stat st;
    int found = stat(unix_path, &st) == 0;
    put32(f, found && S_ISDIR(st.st_mode) ? 0x10 : 0x80); /* FILE_ATTRIBUTE_DIRECTORY or NORMAL */
    uint8_t times[24] = { 0 };
    fwrite(times, 1, 24, f);
    put32(f, found ? (uint32_t)st.st_size : 0);
    put32(f, (uint32_t)l->icon_index);
    put32(f, (uint32_t)l->show_cmd);
    put16(f, l->hotkey);
    uint8_t reserved[10] = { 0 };
    fwrite(reserved, 1, 10, f);
    for (int i = 0; i < 5; i++)
        if (flags & bits[i])
            put_string(f, l->s[order[i]]);
    /* EnvironmentVariableDataBlock: the target path, ANSI (260 bytes) and Unicode (520 bytes). */
    put32(f, 0x314);
    put32(f, ENV_BLOCK);
    char ansi[260] = { 0 };
    strncpy(ansi, path, 259);
    fwrite(ansi, 1, 260, f);
    WCHAR wide[260] = { 0 };
    WCHAR *w = win32_wide_from_utf8(path);
    size_t wn = win32_wlen(w);
    memcpy(wide, w, (wn < 259 ? wn : 259) * 2);
    free(w);
    fwrite(wide, 2, 260, f);
    put32(f, 0); /* terminal block */
    free(path);
    free(unix_path);
    int ok = !ferror(f);
    return fclose(f) == 0 && ok;
}

static int get16(FILE *f, uint16_t *v) { return fread(v, 2, 1, f) == 1; }
static int get32(FILE *f, uint32_t *v) { return fread(v, 4, 1, f) == 1; }

static char *get_string(FILE *f, int unicode)
{
    uint16_t n;
    if (!get16(f, &n))
        return NULL;
    if (!unicode) {
        char *s = calloc(n + 1u, 1);
        if (fread(s, 1, n, f) != n) {
            free(s);
            return NULL;
        }
        return s;
    }
    WCHAR *w = calloc(n + 1u, 2);
    if (fread(w, 2, n, f) != n) {
        free(w);
        return NULL;
    }
    char *s = win32_utf8_from_wide(w, n);
    free(w);
    return s;
}

static HRESULT load_lnk(shelllink *l, const char *file)
{
    FILE *f = fopen(file, "rb");
    if (!f)
        return STG_E_FILENOTFOUND;
    uint32_t size = 0, flags = 0, attrs, filesize, icon, show;
    GUID clsid;
    uint16_t hotkey, skip;
    uint8_t buf[24];
    HRESULT hr = STG_E_INVALIDHEADER;
    if (!get32(f, &size) || size != LNK_HEADER || fread(&clsid, sizeof clsid, 1, f) != 1 || !win32_guid_eq(&clsid, &CLSID_ShellLink)
        || !get32(f, &flags) || !get32(f, &attrs) || fread(buf, 1, 24, f) != 24 || !get32(f, &filesize) || !get32(f, &icon)
        || !get32(f, &show) || !get16(f, &hotkey) || fread(buf, 1, 10, f) != 10)
        goto done;
    l->icon_index = (int)icon;
    l->show_cmd = (int)show;
    l->hotkey = hotkey;
    if (flags & HAS_IDLIST) {
        if (!get16(f, &skip))
            goto done;
        uint8_t *pidl = malloc(skip);
        if (fread(pidl, 1, skip, f) != skip) {
            free(pidl);
            goto done;
        }
        free(l->pidl);
        l->pidl = pidl;
    }
    if (flags & HAS_LINKINFO) {
        uint32_t info;
        if (!get32(f, &info) || info < 4 || fseek(f, (long)info - 4, SEEK_CUR) != 0)
            goto done;
    }
    const int order[5] = { S_DESCRIPTION, S_RELATIVE, S_WORKDIR, S_ARGS, S_ICON };
    const uint32_t bits[5] = { HAS_NAME, HAS_RELATIVE, HAS_WORKDIR, HAS_ARGS, HAS_ICON };
    for (int i = 0; i < 5; i++)
        if (flags & bits[i]) {
            char *s = get_string(f, (flags & IS_UNICODE) != 0);
            if (!s)
                goto done;
            free(l->s[order[i]]);
            l->s[order[i]] = s;
        }
    uint32_t block, sig;
    while (get32(f, &block) && block >= 8 && get32(f, &sig)) {
        if (sig == ENV_BLOCK && block == 0x314) {
            char ansi[261] = { 0 };
            WCHAR wide[261] = { 0 };
            if (fread(ansi, 1, 260, f) != 260 || fread(wide, 2, 260, f) != 260)
                goto done;
            char *path = wide[0] ? win32_utf8_from_wide(wide, -1) : strdup(ansi);
            free(l->s[S_PATH]);
            l->s[S_PATH] = path;
        } else if (fseek(f, (long)block - 8, SEEK_CUR) != 0)
            goto done;
    }
    if ((!l->s[S_PATH] || !*l->s[S_PATH]) && l->pidl) {
        free(l->s[S_PATH]);
        l->s[S_PATH] = win32_pidl_path(NULL, l->pidl);
    }
    hr = S_OK;
done:
    fclose(f);
    return hr;
}

/* .url: the [InternetShortcut] text file; the other properties in the format id's section. */

static const char *url_keys[S_COUNT] = { "URL", NULL, "WorkingDirectory", NULL, "IconFile", NULL, NULL, NULL, NULL };
#define URL_PROPS "[{000214A0-0000-0000-C000-000000000046}]"

static int save_url(shelllink *l, const char *file)
{
    FILE *f = fopen(file, "w");
    if (!f)
        return 0;
    fprintf(f, "[InternetShortcut]\r\nURL=%s\r\n", l->s[S_PATH] ? l->s[S_PATH] : "");
    if (l->s[S_WORKDIR] && *l->s[S_WORKDIR])
        fprintf(f, "WorkingDirectory=%s\r\n", l->s[S_WORKDIR]);
    if (l->hotkey)
        fprintf(f, "HotKey=%u\r\n", l->hotkey);
    fprintf(f, "ShowCommand=%d\r\n", l->show_cmd);
    if (l->s[S_ICON] && *l->s[S_ICON])
        fprintf(f, "IconIndex=%d\r\nIconFile=%s\r\n", l->icon_index, l->s[S_ICON]);
    const int props[4] = { S_WHATSNEW, S_AUTHOR, S_DESCRIPTION, S_COMMENT };
    int any = 0;
    for (int i = 0; i < 4; i++)
        if (l->s[props[i]] && *l->s[props[i]]) {
            if (!any++)
                fprintf(f, "%s\r\n", URL_PROPS);
            fprintf(f, "Prop%d=%s\r\n", 10 + i, l->s[props[i]]);
        }
    int ok = !ferror(f);
    return fclose(f) == 0 && ok;
}

static HRESULT load_url(shelllink *l, const char *file)
{
    FILE *f = fopen(file, "r");
    if (!f)
        return STG_E_FILENOTFOUND;
    char line[4096];
    int section = 0, seen = 0; /* 1: [InternetShortcut], 2: the properties */
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == '[') {
            section = !strcasecmp(line, "[InternetShortcut]") ? 1 : !strcasecmp(line, URL_PROPS) ? 2 : 0;
            seen |= section == 1;
            continue;
        }
        char *eq = strchr(line, '=');
        if (!eq || !section)
            continue;
        *eq = 0;
        const char *key = line, *value = eq + 1;
        if (section == 2) {
            int prop = !strncasecmp(key, "Prop", 4) ? atoi(key + 4) : 0;
            const int props[4] = { S_WHATSNEW, S_AUTHOR, S_DESCRIPTION, S_COMMENT };
            if (prop >= 10 && prop <= 13)
                set_str(l, props[prop - 10], value);
            continue;
        }
        for (int i = 0; i < S_COUNT; i++)
            if (url_keys[i] && !strcasecmp(key, url_keys[i]))
                set_str(l, i, value);
        if (!strcasecmp(key, "HotKey"))
            l->hotkey = (uint16_t)atoi(value);
        else if (!strcasecmp(key, "ShowCommand"))
            l->show_cmd = atoi(value);
        else if (!strcasecmp(key, "IconIndex"))
            l->icon_index = atoi(value);
    }
    fclose(f);
    return seen ? S_OK : STG_E_INVALIDHEADER;
}

/* IPersistFile */
static HRESULT pf_qi(void *p, const GUID *iid, void **ppv) { return l_qi(FROM(p, persist_vtbl), iid, ppv); }
static uint32_t pf_addref(void *p) { return l_addref(FROM(p, persist_vtbl)); }
static uint32_t pf_release(void *p) { return l_release(FROM(p, persist_vtbl)); }

static HRESULT pf_getclassid(void *p, GUID *clsid)
{
    if (!clsid)
        return E_POINTER;
    *clsid = FROM(p, persist_vtbl)->url ? CLSID_InternetShortcut : CLSID_ShellLink;
    return S_OK;
}

static HRESULT pf_isdirty(void *p) { return FROM(p, persist_vtbl)->dirty ? S_OK : S_FALSE; }

static HRESULT pf_load(void *p, const WCHAR *name, uint32_t mode)
{
    shelllink *l = FROM(p, persist_vtbl);
    if (!name)
        return E_INVALIDARG;
    char *utf8 = win32_utf8_from_wide(name, -1);
    char *file = win32_unix_path(utf8);
    free(utf8);
    HRESULT hr = l->url ? load_url(l, file) : load_lnk(l, file);
    if (hr == S_OK) {
        free(l->file);
        l->file = file;
        l->dirty = 0;
    } else
        free(file);
    return hr;
}

static HRESULT pf_save(void *p, const WCHAR *name, int remember)
{
    shelllink *l = FROM(p, persist_vtbl);
    char *file;
    if (name) {
        char *utf8 = win32_utf8_from_wide(name, -1);
        file = win32_unix_path(utf8);
        free(utf8);
    } else if (l->file)
        file = strdup(l->file);
    else
        return E_INVALIDARG;
    int existed = exists(file);
    if (!(l->url ? save_url(l, file) : save_lnk(l, file))) {
        HRESULT hr = (HRESULT)(0x80070000u | win32_error_from_errno(errno));
        free(file);
        return hr;
    }
    win32_shell_notify(existed ? 0x2000 /* SHCNE_UPDATEITEM */ : SHCNE_CREATE, file, NULL);
    l->dirty = 0;
    if (remember || !name) {
        free(l->file);
        l->file = file;
    } else
        free(file);
    return S_OK;
}

static HRESULT pf_savecompleted(void *p, const WCHAR *name) { return S_OK; }

static HRESULT pf_getcurfile(void *p, WCHAR **name)
{
    shelllink *l = FROM(p, persist_vtbl);
    if (!name)
        return E_POINTER;
    *name = co_wide(l->file ? l->file : "");
    return l->file ? S_OK : S_FALSE;
}

static const void *persistfile_vtbl[] = { pf_qi, pf_addref, pf_release, pf_getclassid, pf_isdirty, pf_load, pf_save,
    pf_savecompleted, pf_getcurfile };

/* IPropertySetStorage and IPropertyStorage of the internet shortcut: the FMTID_Intshcut set. */

typedef struct { uint32_t kind; uint32_t pad; uintptr_t id; } PROPSPEC;
/* The union is as wide as its counted-array members (a count and a pointer): 24 bytes on x64. */
typedef struct { uint16_t vt, r1, r2, r3; union { uint64_t u; void *p; struct { uint32_t n; void *p; } blob; } v; } PROPVARIANT;
#define VT_EMPTY 0
#define VT_I4 3
#define VT_UI2 18
#define VT_LPWSTR 31

static int prop_string(uint32_t id)
{
    switch (id) {
    case 2: return S_PATH;
    case 5: return S_WORKDIR;
    case 9: return S_ICON;
    case 10: return S_WHATSNEW;
    case 11: return S_AUTHOR;
    case 12: return S_DESCRIPTION;
    case 13: return S_COMMENT;
    }
    return -1;
}

static HRESULT ps_qi(void *p, const GUID *iid, void **ppv) { return l_qi(FROM(p, propstg_vtbl), iid, ppv); }
static uint32_t ps_addref(void *p) { return l_addref(FROM(p, propstg_vtbl)); }
static uint32_t ps_release(void *p) { return l_release(FROM(p, propstg_vtbl)); }

static HRESULT ps_read(void *p, uint32_t count, const PROPSPEC *specs, PROPVARIANT *values)
{
    shelllink *l = FROM(p, propstg_vtbl);
    if (!specs || !values)
        return E_POINTER;
    HRESULT hr = S_FALSE;
    for (uint32_t i = 0; i < count; i++) {
        PROPVARIANT *v = &values[i];
        memset(v, 0, sizeof *v);
        if (specs[i].kind != 1) /* PRSPEC_PROPID */
            continue;
        uint32_t id = (uint32_t)specs[i].id;
        int s = prop_string(id);
        if (s >= 0 && l->s[s] && *l->s[s]) {
            v->vt = VT_LPWSTR;
            v->v.p = co_wide(l->s[s]);
            hr = S_OK;
        } else if (id == 6 && l->hotkey) {
            v->vt = VT_UI2;
            v->v.u = l->hotkey;
            hr = S_OK;
        } else if (id == 7 || (id == 8 && l->s[S_ICON] && *l->s[S_ICON])) {
            v->vt = VT_I4;
            v->v.u = (uint32_t)(id == 7 ? l->show_cmd : l->icon_index);
            hr = S_OK;
        }
    }
    return hr;
}

static HRESULT ps_write(void *p, uint32_t count, const PROPSPEC *specs, const PROPVARIANT *values, uint32_t first)
{
    shelllink *l = FROM(p, propstg_vtbl);
    if (!specs || !values)
        return E_POINTER;
    for (uint32_t i = 0; i < count; i++) {
        if (specs[i].kind != 1)
            return E_INVALIDARG;
        uint32_t id = (uint32_t)specs[i].id;
        int s = prop_string(id);
        if (s >= 0 && values[i].vt == VT_LPWSTR) {
            char *utf8 = win32_utf8_from_wide(values[i].v.p, -1);
            set_str(l, s, utf8);
            free(utf8);
        } else if (id == 6)
            l->hotkey = (uint16_t)values[i].v.u;
        else if (id == 7)
            l->show_cmd = (int)(int32_t)values[i].v.u;
        else if (id == 8)
            l->icon_index = (int)(int32_t)values[i].v.u;
        else
            return E_INVALIDARG;
        l->dirty = 1;
    }
    return S_OK;
}

/* The property storage keeps no names, times or class of its own. */
static HRESULT ps_unsupported(void *p) { return E_NOTIMPL; }
static HRESULT ps_commit(void *p, uint32_t flags) { return S_OK; }

static const void *propstg_vtbl[] = { ps_qi, ps_addref, ps_release, ps_read, ps_write, ps_unsupported, ps_unsupported,
    ps_unsupported, ps_unsupported, ps_commit, ps_unsupported, ps_unsupported, ps_unsupported, ps_unsupported, ps_unsupported };

static HRESULT ss_qi(void *p, const GUID *iid, void **ppv) { return l_qi(FROM(p, setstg_vtbl), iid, ppv); }
static uint32_t ss_addref(void *p) { return l_addref(FROM(p, setstg_vtbl)); }
static uint32_t ss_release(void *p) { return l_release(FROM(p, setstg_vtbl)); }

static HRESULT ss_open(void *p, const GUID *fmtid, uint32_t mode, void **storage)
{
    shelllink *l = FROM(p, setstg_vtbl);
    if (!storage)
        return E_POINTER;
    *storage = NULL;
    if (!win32_guid_eq(fmtid, &FMTID_Intshcut))
        return STG_E_FILENOTFOUND;
    return l_qi(l, &IID_IPropertyStorage, storage);
}

static HRESULT ss_create(void *p, const GUID *fmtid, const GUID *clsid, uint32_t flags, uint32_t mode, void **storage)
{
    return ss_open(p, fmtid, mode, storage);
}

static HRESULT ss_delete(void *p, const GUID *fmtid) { return E_NOTIMPL; }
static HRESULT ss_enum(void *p, void **e) { return E_NOTIMPL; }

static const void *setstg_vtbl[] = { ss_qi, ss_addref, ss_release, ss_create, ss_open, ss_delete, ss_enum };

HRESULT PropVariantClear(PROPVARIANT *v)
{
    if (!v)
        return E_INVALIDARG;
    if (v->vt == VT_LPWSTR)
        free(v->v.p);
    memset(v, 0, sizeof *v);
    return S_OK;
}

static HRESULT create_link(int url, const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    *ppv = NULL;
    shelllink *l = calloc(1, sizeof *l);
    if (!l)
        return E_OUTOFMEMORY;
    l->link_vtbl = shelllink_vtbl;
    l->persist_vtbl = persistfile_vtbl;
    l->setstg_vtbl = setstg_vtbl;
    l->propstg_vtbl = propstg_vtbl;
    l->url = url;
    l->show_cmd = 1; /* SW_SHOWNORMAL */
    l->refs = 1;
    HRESULT hr = l_qi(l, iid, ppv);
    l_release(l);
    return hr;
}

static HRESULT create_shelllink(const GUID *iid, void **ppv) { return create_link(0, iid, ppv); }
static HRESULT create_internetshortcut(const GUID *iid, void **ppv) { return create_link(1, iid, ppv); }

/* ---- The progress dialog object: its state, shown while it is started in a plain window of
   the managed part (Progress) whose Cancel button makes HasUserCancelled true. ---- */

static const GUID CLSID_ProgressDialog = { 0xF8383852, 0xFCD3, 0x11d1, { 0xA6, 0xB9, 0x00, 0x60, 0x97, 0xDF, 0x5B, 0xD4 } };
static const GUID IID_IProgressDialog = { 0xEBBC7C04, 0x315E, 0x11d2, { 0xB6, 0x2F, 0x00, 0x60, 0x97, 0xDF, 0x5B, 0xD4 } };
static const GUID IID_IOleWindow = { 0x00000114, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

typedef struct {
    const void *vtbl;
    const void *window_vtbl;
    volatile int refs;
    int started;
    uint32_t flags, animation;
    uint64_t completed, total;
    uint32_t timer_start;
    char *title, *cancel_msg, *lines[3];
    HWND window;
} progress;

/* The title, lines and progress into the dialog's window, when it shows. */
static void progress_show(progress *d)
{
    void *args[7] = { &d->window, &d->title, &d->lines[0], &d->lines[1], &d->lines[2], &d->completed, &d->total };
    if (d->window)
        win32_managed_call("Progress", "Update", 7, args, NULL, 0);
}

static void progress_close(progress *d)
{
    void *args[1] = { &d->window };
    if (d->window)
        win32_managed_call("Progress", "Close", 1, args, NULL, 0);
    d->window = NULL;
}

static HRESULT pd_qi(progress *d, const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    *ppv = NULL;
    if (win32_guid_eq(iid, &IID_IUnknown) || win32_guid_eq(iid, &IID_IProgressDialog))
        *ppv = &d->vtbl;
    else if (win32_guid_eq(iid, &IID_IOleWindow))
        *ppv = &d->window_vtbl;
    else
        return E_NOINTERFACE;
    __sync_add_and_fetch(&d->refs, 1);
    return S_OK;
}

static uint32_t pd_release_obj(progress *d)
{
    int r = __sync_sub_and_fetch(&d->refs, 1);
    if (r == 0) {
        progress_close(d);
        free(d->title);
        free(d->cancel_msg);
        for (int i = 0; i < 3; i++)
            free(d->lines[i]);
        free(d);
    }
    return (uint32_t)r;
}

#define PD(p) ((progress *)(p))
static HRESULT pd_qi_v(void *p, const GUID *iid, void **ppv) { return pd_qi(PD(p), iid, ppv); }
static uint32_t pd_addref(void *p) { return (uint32_t)__sync_add_and_fetch(&PD(p)->refs, 1); }
static uint32_t pd_release(void *p) { return pd_release_obj(PD(p)); }

static void set_wide(char **field, const WCHAR *w)
{
    free(*field);
    *field = w ? win32_utf8_from_wide(w, -1) : strdup("");
}

static HRESULT pd_start(void *p, HWND parent, void *modeless, uint32_t flags, void *reserved)
{
    progress *d = PD(p);
    if (d->started)
        return E_FAIL;
    d->started = 1;
    d->flags = flags;
    d->timer_start = GetTickCount();
    void *args[1] = { &flags };
    win32_managed_call("Progress", "Show", 1, args, &d->window, sizeof d->window);
    progress_show(d);
    return S_OK;
}

static HRESULT pd_stop(void *p)
{
    progress *d = PD(p);
    if (!d->started)
        return E_FAIL;
    d->started = 0;
    progress_close(d);
    return S_OK;
}

static HRESULT pd_settitle(void *p, const WCHAR *title)
{
    set_wide(&PD(p)->title, title);
    progress_show(PD(p));
    return S_OK;
}
static HRESULT pd_setanimation(void *p, void *instance, uint32_t id) { PD(p)->animation = id; return instance ? S_OK : E_INVALIDARG; }
static int pd_cancelled(void *p)
{
    progress *d = PD(p);
    int cancelled = 0;
    void *args[1] = { &d->window };
    return d->window && win32_managed_call("Progress", "Cancelled", 1, args, &cancelled, sizeof cancelled) && cancelled;
}

static HRESULT pd_setprogress64(void *p, uint64_t completed, uint64_t total)
{
    progress *d = PD(p);
    if (completed > total)
        return E_INVALIDARG;
    d->completed = completed;
    d->total = total;
    progress_show(d);
    return S_OK;
}

static HRESULT pd_setprogress(void *p, uint32_t completed, uint32_t total) { return pd_setprogress64(p, completed, total); }

static HRESULT pd_setline(void *p, uint32_t line, const WCHAR *text, int compact, void *reserved)
{
    if (line < 1 || line > 3)
        return E_INVALIDARG;
    set_wide(&PD(p)->lines[line - 1], text);
    progress_show(PD(p));
    return S_OK;
}

static HRESULT pd_setcancelmsg(void *p, const WCHAR *text, void *reserved) { set_wide(&PD(p)->cancel_msg, text); return S_OK; }

static HRESULT pd_timer(void *p, uint32_t action, void *reserved)
{
    if (action != 1) /* PDTIMER_RESET */
        return E_INVALIDARG;
    PD(p)->timer_start = GetTickCount();
    return S_OK;
}

static const void *progress_vtbl[] = { pd_qi_v, pd_addref, pd_release, pd_start, pd_stop, pd_settitle, pd_setanimation,
    pd_cancelled, pd_setprogress, pd_setprogress64, pd_setline, pd_setcancelmsg, pd_timer };

/* IOleWindow: the dialog's window while it is started. */
#define PDW(p) ((progress *)((char *)(p) - offsetof(progress, window_vtbl)))
static HRESULT pw_qi(void *p, const GUID *iid, void **ppv) { return pd_qi(PDW(p), iid, ppv); }
static uint32_t pw_addref(void *p) { return (uint32_t)__sync_add_and_fetch(&PDW(p)->refs, 1); }
static uint32_t pw_release(void *p) { return pd_release_obj(PDW(p)); }

static HRESULT pw_getwindow(void *p, HWND *hwnd)
{
    if (!hwnd)
        return E_POINTER;
    *hwnd = PDW(p)->window;
    return *hwnd ? S_OK : E_FAIL;
}

static HRESULT pw_help(void *p, int enter) { return E_NOTIMPL; }

static const void *progress_window_vtbl[] = { pw_qi, pw_addref, pw_release, pw_getwindow, pw_help };

static HRESULT create_progress(const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    progress *d = calloc(1, sizeof *d);
    if (!d)
        return E_OUTOFMEMORY;
    d->vtbl = progress_vtbl;
    d->window_vtbl = progress_window_vtbl;
    d->refs = 1;
    HRESULT hr = pd_qi(d, iid, ppv);
    pd_release_obj(d);
    return hr;
}

/* ---- Task Scheduler 1.0: work items are .job files in ~/.local/share/Tasks (the scheduler's
   Tasks folder); a work item is written when its IPersistFile::Save is called, as plain text:
   its strings as Key=value lines, each trigger's TASK_TRIGGER as a Trigger= line of hex bytes.
   Nothing runs them here. ---- */

static const GUID CLSID_CTaskScheduler = { 0x148BD52A, 0xA2AB, 0x11CE, { 0xB1, 0x1F, 0x00, 0xAA, 0x00, 0x53, 0x05, 0x03 } };
static const GUID CLSID_CTask = { 0x148BD520, 0xA2AB, 0x11CE, { 0xB1, 0x1F, 0x00, 0xAA, 0x00, 0x53, 0x05, 0x03 } };
static const GUID IID_ITaskScheduler = { 0x148BD527, 0xA2AB, 0x11CE, { 0xB1, 0x1F, 0x00, 0xAA, 0x00, 0x53, 0x05, 0x03 } };
static const GUID IID_ITask = { 0x148BD524, 0xA2AB, 0x11CE, { 0xB1, 0x1F, 0x00, 0xAA, 0x00, 0x53, 0x05, 0x03 } };
static const GUID IID_IEnumWorkItems = { 0x148BD528, 0xA2AB, 0x11CE, { 0xB1, 0x1F, 0x00, 0xAA, 0x00, 0x53, 0x05, 0x03 } };
static const GUID IID_ITaskTrigger = { 0x148BD52B, 0xA2AB, 0x11CE, { 0xB1, 0x1F, 0x00, 0xAA, 0x00, 0x53, 0x05, 0x03 } };
#define HR_WIN32(e) ((HRESULT)(0x80070000u | (e)))
#define TRIGGER_SIZE 48 /* sizeof(TASK_TRIGGER) */
#define TASK_STRINGS 4

/* A scheduler, enumerator, task or trigger. A task keeps its strings and its triggers; a trigger
   is slot pos of its owner task's triggers. */
typedef struct schedobj {
    const void *vtbl;
    volatile int refs;
    char *name;
    char **names;
    int count, pos;
    const void *persist_vtbl;
    char *text[TASK_STRINGS];
    uint8_t (*triggers)[TRIGGER_SIZE];
    int ntriggers;
    struct schedobj *owner;
} schedobj;

static HRESULT so_qi_with(schedobj *o, const GUID *own, const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    *ppv = NULL;
    if (!win32_guid_eq(iid, &IID_IUnknown) && !win32_guid_eq(iid, own))
        return E_NOINTERFACE;
    __sync_add_and_fetch(&o->refs, 1);
    *ppv = o;
    return S_OK;
}

static uint32_t so_addref(void *p) { return (uint32_t)__sync_add_and_fetch(&((schedobj *)p)->refs, 1); }

static uint32_t so_release(void *p)
{
    schedobj *o = p;
    int r = __sync_sub_and_fetch(&o->refs, 1);
    if (r == 0) {
        for (int i = 0; i < o->count; i++)
            free(o->names[i]);
        for (int i = 0; i < TASK_STRINGS; i++)
            free(o->text[i]);
        if (o->owner)
            so_release(o->owner);
        free(o->triggers);
        free(o->names);
        free(o->name);
        free(o);
    }
    return (uint32_t)r;
}

static schedobj *so_new(const void *vtbl)
{
    schedobj *o = calloc(1, sizeof *o);
    if (o) {
        o->vtbl = vtbl;
        o->refs = 1;
    }
    return o;
}

static char *tasks_folder(void)
{
    const char *home = getenv("HOME");
    char *local = join(home ? home : "/tmp", ".local"), *share = join(local, "share"), *dir = join(share, "Tasks");
    mkdir(local, 0777);
    mkdir(share, 0777);
    mkdir(dir, 0777);
    free(local);
    free(share);
    return dir;
}

/* The job file of a task name, or NULL for a name that is not one file name. */
static char *job_path(const WCHAR *name)
{
    if (!name || !*name)
        return NULL;
    char *utf8 = win32_utf8_from_wide(name, -1);
    size_t n = strlen(utf8);
    if (strchr(utf8, '/') || strchr(utf8, '\\') || !strcmp(utf8, ".") || !strcmp(utf8, "..")) {
        free(utf8);
        return NULL;
    }
    char *file = malloc(n + 5);
    strcpy(file, utf8);
    if (n < 4 || strcasecmp(utf8 + n - 4, ".job"))
        strcat(file, ".job");
    free(utf8);
    char *dir = tasks_folder(), *path = join(dir, file);
    free(dir);
    free(file);
    return path;
}

/* ITaskTrigger: SetTrigger and GetTrigger copy the TASK_TRIGGER into and out of its task's slot. */
static HRESULT tt_qi(void *p, const GUID *iid, void **ppv) { return so_qi_with(p, &IID_ITaskTrigger, iid, ppv); }

static HRESULT tt_settrigger(void *p, const uint8_t *trigger)
{
    schedobj *o = p;
    if (!trigger)
        return E_POINTER;
    memcpy(o->owner->triggers[o->pos], trigger, TRIGGER_SIZE);
    return S_OK;
}

static HRESULT tt_gettrigger(void *p, uint8_t *trigger)
{
    schedobj *o = p;
    if (!trigger)
        return E_POINTER;
    memcpy(trigger, o->owner->triggers[o->pos], TRIGGER_SIZE);
    return S_OK;
}

static HRESULT task_unsupported(void *p) { return E_NOTIMPL; }
static const void *trigger_vtbl[] = { tt_qi, so_addref, so_release, tt_settrigger, tt_gettrigger, task_unsupported };

/* ITask: the work item. It keeps the strings and triggers it is given; IPersistFile::Save writes
   its job file. */
static HRESULT task_qi(void *p, const GUID *iid, void **ppv)
{
    schedobj *t = p;
    if (!ppv || !(win32_guid_eq(iid, &IID_IPersistFile) || win32_guid_eq(iid, &IID_IPersist)))
        return so_qi_with(t, &IID_ITask, iid, ppv);
    __sync_add_and_fetch(&t->refs, 1);
    *ppv = &t->persist_vtbl;
    return S_OK;
}

static HRESULT task_gettrigger(void *p, uint16_t index, void **trigger)
{
    schedobj *t = p, *o;
    if (!trigger)
        return E_POINTER;
    *trigger = NULL;
    if (index >= t->ntriggers)
        return E_INVALIDARG;
    if (!(o = so_new(trigger_vtbl)))
        return E_OUTOFMEMORY;
    o->owner = t;
    o->pos = index;
    so_addref(t);
    *trigger = o;
    return S_OK;
}

/* A new trigger slot, all zero. */
static uint8_t *task_add_trigger(schedobj *t)
{
    t->triggers = realloc(t->triggers, (size_t)(t->ntriggers + 1) * TRIGGER_SIZE);
    return memset(t->triggers[t->ntriggers++], 0, TRIGGER_SIZE);
}

static HRESULT task_createtrigger(void *p, uint16_t *index, void **trigger)
{
    schedobj *t = p;
    if (!index || !trigger)
        return E_POINTER;
    task_add_trigger(t);
    *index = (uint16_t)(t->ntriggers - 1);
    return task_gettrigger(p, *index, trigger);
}

static HRESULT task_triggercount(void *p, uint16_t *count)
{
    if (!count)
        return E_POINTER;
    *count = (uint16_t)((schedobj *)p)->ntriggers;
    return S_OK;
}

/* The comment, application name, parameters and working directory, in their job file keys. */
static const char *task_keys[TASK_STRINGS] = { "Comment", "ApplicationName", "Parameters", "WorkingDirectory" };

static HRESULT task_set(schedobj *t, int i, const WCHAR *text)
{
    free(t->text[i]);
    t->text[i] = text ? win32_utf8_from_wide(text, -1) : NULL;
    return S_OK;
}

static HRESULT task_get(schedobj *t, int i, WCHAR **text)
{
    if (!text)
        return E_POINTER;
    *text = co_wide(t->text[i] ? t->text[i] : "");
    return S_OK;
}

#define TASK_STRING(name, i) \
    static HRESULT task_set_##name(void *p, const WCHAR *text) { return task_set(p, i, text); } \
    static HRESULT task_get_##name(void *p, WCHAR **text) { return task_get(p, i, text); }
TASK_STRING(comment, 0)
TASK_STRING(application, 1)
TASK_STRING(parameters, 2)
TASK_STRING(directory, 3)

static const void *task_vtbl[44] = { task_qi, so_addref, so_release, [3] = task_createtrigger,
    [5] = task_triggercount, [6] = task_gettrigger, [18] = task_set_comment, [19] = task_get_comment,
    [32] = task_set_application, [33] = task_get_application, [34] = task_set_parameters,
    [35] = task_get_parameters, [36] = task_set_directory, [37] = task_get_directory };

/* Reads what Save wrote. */
static void task_load(schedobj *t, const char *path)
{
    FILE *f = fopen(path, "r");
    char *line = NULL;
    size_t cap = 0;
    ssize_t n;
    while (f && (n = getline(&line, &cap, f)) > 0) {
        line[strcspn(line, "\n")] = 0;
        char *value = strchr(line, '=');
        if (!value)
            continue;
        *value++ = 0;
        for (int i = 0; i < TASK_STRINGS; i++)
            if (!strcmp(line, task_keys[i])) {
                free(t->text[i]);
                t->text[i] = strdup(value);
            }
        if (!strcmp(line, "Trigger") && strlen(value) == 2 * TRIGGER_SIZE) {
            uint8_t *trigger = task_add_trigger(t);
            for (int b = 0; b < TRIGGER_SIZE; b++)
                sscanf(value + 2 * b, "%2hhx", &trigger[b]);
        }
    }
    free(line);
    if (f)
        fclose(f);
}

#define TASK_FROM(p) ((schedobj *)((char *)(p) - offsetof(schedobj, persist_vtbl)))
static HRESULT tp_qi(void *p, const GUID *iid, void **ppv) { return task_qi(TASK_FROM(p), iid, ppv); }
static uint32_t tp_addref(void *p) { return so_addref(TASK_FROM(p)); }
static uint32_t tp_release(void *p) { return so_release(TASK_FROM(p)); }

/* Save(NULL, ...) writes the task's own job file; a file name writes that file. */
static HRESULT tp_save(void *p, const WCHAR *file, int remember)
{
    schedobj *t = TASK_FROM(p);
    char *dir = tasks_folder(), *path = file ? win32_utf8_from_wide(file, -1) : join(dir, t->name);
    free(dir);
    FILE *f = fopen(path, "w");
    free(path);
    if (!f)
        return HR_WIN32(win32_error_from_errno(errno));
    fputs("[Task]\n", f);
    for (int i = 0; i < TASK_STRINGS; i++)
        if (t->text[i])
            fprintf(f, "%s=%s\n", task_keys[i], t->text[i]);
    for (int i = 0; i < t->ntriggers; i++) {
        fputs("Trigger=", f);
        for (int b = 0; b < TRIGGER_SIZE; b++)
            fprintf(f, "%02x", t->triggers[i][b]);
        fputc('\n', f);
    }
    return fclose(f) == 0 ? S_OK : HR_WIN32(win32_error_from_errno(errno));
}
static const void *task_persist_vtbl[] = { tp_qi, tp_addref, tp_release, task_unsupported, task_unsupported, task_unsupported,
    tp_save, task_unsupported, task_unsupported };

/* A work item of that name; a saved one is read from its job file. */
static HRESULT new_task(const char *name, const char *saved, const GUID *iid, void **ppv)
{
    for (int i = 3; i < 44; i++)
        if (!task_vtbl[i])
            task_vtbl[i] = task_unsupported;
    schedobj *t = so_new(task_vtbl);
    if (!t)
        return E_OUTOFMEMORY;
    t->name = strdup(name);
    t->persist_vtbl = task_persist_vtbl;
    if (saved)
        task_load(t, saved);
    HRESULT hr = so_qi_with(t, &IID_ITask, iid, ppv);
    so_release(t);
    return hr;
}

/* IEnumWorkItems over the job files found when it was made. */
static HRESULT en_qi(void *p, const GUID *iid, void **ppv) { return so_qi_with(p, &IID_IEnumWorkItems, iid, ppv); }

static HRESULT en_next(void *p, uint32_t count, WCHAR ***names, uint32_t *fetched)
{
    schedobj *e = p;
    if (!names || !fetched)
        return E_POINTER;
    uint32_t n = 0;
    *names = win32_alloc(sizeof(WCHAR *) * (count ? count : 1));
    while (n < count && e->pos < e->count)
        (*names)[n++] = co_wide(e->names[e->pos++]);
    *fetched = n;
    if (!n) {
        win32_free(*names);
        *names = NULL;
    }
    return n == count ? S_OK : S_FALSE;
}

static HRESULT en_skip(void *p, uint32_t count)
{
    schedobj *e = p;
    e->pos = e->pos + (int)count > e->count ? e->count : e->pos + (int)count;
    return e->pos < e->count ? S_OK : S_FALSE;
}

static HRESULT en_reset(void *p) { ((schedobj *)p)->pos = 0; return S_OK; }
static HRESULT en_clone(void *p, void **copy);
static const void *enum_vtbl[] = { en_qi, so_addref, so_release, en_next, en_skip, en_reset, en_clone };

static HRESULT en_clone(void *p, void **copy)
{
    schedobj *e = p, *c = so_new(enum_vtbl);
    if (!copy)
        return E_POINTER;
    if (!c)
        return E_OUTOFMEMORY;
    c->names = malloc(sizeof(char *) * (e->count ? e->count : 1));
    for (int i = 0; i < e->count; i++)
        c->names[i] = strdup(e->names[i]);
    c->count = e->count;
    c->pos = e->pos;
    *copy = c;
    return S_OK;
}

/* ITaskScheduler */
static HRESULT ts_qi(void *p, const GUID *iid, void **ppv) { return so_qi_with(p, &IID_ITaskScheduler, iid, ppv); }

/* Only this computer is served: no name, its own name, or \\its own name. */
static HRESULT ts_settarget(void *p, const WCHAR *computer)
{
    schedobj *s = p;
    char host[256] = { 0 };
    gethostname(host, sizeof host - 1);
    char *name = computer ? win32_utf8_from_wide(computer, -1) : strdup("");
    const char *bare = !strncmp(name, "\\\\", 2) ? name + 2 : name;
    int local = !*bare || !strcasecmp(bare, host);
    free(name);
    if (!local)
        return HR_WIN32(53); /* ERROR_BAD_NETPATH */
    free(s->name);
    s->name = strdup(host);
    return S_OK;
}

static HRESULT ts_gettarget(void *p, WCHAR **computer)
{
    if (!computer)
        return E_POINTER;
    char host[256] = "\\\\";
    gethostname(host + 2, sizeof host - 3);
    *computer = co_wide(host);
    return S_OK;
}

static HRESULT ts_enum(void *p, void **enumerator)
{
    if (!enumerator)
        return E_POINTER;
    schedobj *e = so_new(enum_vtbl);
    if (!e)
        return E_OUTOFMEMORY;
    char *dir = tasks_folder();
    DIR *d = opendir(dir);
    struct dirent *ent;
    int cap = 0;
    while (d && (ent = readdir(d))) {
        size_t n = strlen(ent->d_name);
        if (n <= 4 || strcasecmp(ent->d_name + n - 4, ".job"))
            continue;
        if (e->count == cap) {
            cap = cap ? cap * 2 : 8;
            e->names = realloc(e->names, sizeof(char *) * (size_t)cap);
        }
        e->names[e->count++] = strdup(ent->d_name);
    }
    if (d)
        closedir(d);
    free(dir);
    *enumerator = e;
    return S_OK;
}

static HRESULT ts_activate(void *p, const WCHAR *name, const GUID *iid, void **task)
{
    if (!task)
        return E_POINTER;
    *task = NULL;
    char *path = job_path(name);
    if (!path)
        return E_INVALIDARG;
    HRESULT hr = exists(path) ? new_task(base_name(path), path, iid, task) : HR_WIN32(2);
    free(path);
    return hr;
}

static HRESULT ts_delete(void *p, const WCHAR *name)
{
    char *path = job_path(name);
    if (!path)
        return E_INVALIDARG;
    HRESULT hr = unlink(path) == 0 ? S_OK : HR_WIN32(win32_error_from_errno(errno));
    free(path);
    return hr;
}

static HRESULT ts_newworkitem(void *p, const WCHAR *name, const GUID *clsid, const GUID *iid, void **task)
{
    if (!task)
        return E_POINTER;
    *task = NULL;
    if (!win32_guid_eq(clsid, &CLSID_CTask))
        return ((HRESULT)0x80040154) /* REGDB_E_CLASSNOTREG */;
    char *path = job_path(name);
    if (!path)
        return E_INVALIDARG;
    HRESULT hr = exists(path) ? HR_WIN32(80) /* ERROR_FILE_EXISTS */ : new_task(base_name(path), NULL, iid, task);
    free(path);
    return hr;
}

static HRESULT ts_unsupported(void *p) { return E_NOTIMPL; }
static const void *scheduler_vtbl[] = { ts_qi, so_addref, so_release, ts_settarget, ts_gettarget, ts_enum, ts_activate,
    ts_delete, ts_newworkitem, ts_unsupported, ts_unsupported };

static HRESULT create_scheduler(const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    schedobj *s = so_new(scheduler_vtbl);
    if (!s)
        return E_OUTOFMEMORY;
    HRESULT hr = so_qi_with(s, &IID_ITaskScheduler, iid, ppv);
    so_release(s);
    return hr;
}

/* ---- The taskbar list: which windows have a taskbar button, and the active one. No panel
   shows them on this host. ---- */

static const GUID CLSID_TaskbarList = { 0x56FDF344, 0xFD6D, 0x11d0, { 0x95, 0x8A, 0x00, 0x60, 0x97, 0xC9, 0xA0, 0x90 } };
static const GUID IID_ITaskbarList = { 0x56FDF342, 0xFD6D, 0x11d0, { 0x95, 0x8A, 0x00, 0x60, 0x97, 0xC9, 0xA0, 0x90 } };

typedef struct { const void *vtbl; volatile int refs; int ready, count; HWND tabs[256]; HWND active; } taskbar;

static HRESULT tb_qi(void *p, const GUID *iid, void **ppv) { return so_qi_with(p, &IID_ITaskbarList, iid, ppv); }
static uint32_t tb_addref(void *p) { return (uint32_t)__sync_add_and_fetch(&((taskbar *)p)->refs, 1); }

static uint32_t tb_release(void *p)
{
    int r = __sync_sub_and_fetch(&((taskbar *)p)->refs, 1);
    if (r == 0)
        free(p);
    return (uint32_t)r;
}

static HRESULT tb_init(void *p) { ((taskbar *)p)->ready = 1; return S_OK; }

static int tb_find(taskbar *t, HWND hwnd)
{
    for (int i = 0; i < t->count; i++)
        if (t->tabs[i] == hwnd)
            return i;
    return -1;
}

static HRESULT tb_add(void *p, HWND hwnd)
{
    taskbar *t = p;
    if (!t->ready)
        return E_FAIL;
    if (!win32_mono_hwnd(hwnd))
        return E_INVALIDARG;
    if (tb_find(t, hwnd) < 0) {
        if (t->count == 256)
            return E_OUTOFMEMORY;
        t->tabs[t->count++] = hwnd;
    }
    return S_OK;
}

static HRESULT tb_delete(void *p, HWND hwnd)
{
    taskbar *t = p;
    if (!t->ready)
        return E_FAIL;
    int i = tb_find(t, hwnd);
    if (i >= 0)
        t->tabs[i] = t->tabs[--t->count];
    if (t->active == hwnd)
        t->active = NULL;
    return S_OK;
}

static HRESULT tb_activate(void *p, HWND hwnd)
{
    taskbar *t = p;
    if (!t->ready)
        return E_FAIL;
    t->active = hwnd;
    return S_OK;
}

static HRESULT tb_setactivealt(void *p, HWND hwnd) { return tb_activate(p, hwnd); }
static const void *taskbar_vtbl[] = { tb_qi, tb_addref, tb_release, tb_init, tb_add, tb_delete, tb_activate, tb_setactivealt };

static HRESULT create_taskbar(const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    taskbar *t = calloc(1, sizeof *t);
    if (!t)
        return E_OUTOFMEMORY;
    t->vtbl = taskbar_vtbl;
    t->refs = 1;
    HRESULT hr = so_qi_with((schedobj *)t, &IID_ITaskbarList, iid, ppv);
    tb_release(t);
    return hr;
}

/* ---- Shell.Application: the desktop's windows are this display's top-level windows that Mono
   knows; minimizing, restoring, cascading and tiling act on them. The shell's own dialogs (Run,
   Shut Down, date and time, taskbar properties, help, search, control panel items) are plain: this
   host has none to show. Called through its vtable in the order ShellHelper declares, or by
   dispatch id through Invoke. ---- */

static const GUID CLSID_ShellApplication = { 0x13709620, 0xC279, 0x11CE, { 0xA4, 0x9E, 0x44, 0x45, 0x53, 0x54, 0x00, 0x00 } };
static const GUID IID_IShellDispatch = { 0xD8F015C0, 0xC278, 0x11CE, { 0xA4, 0x9E, 0x44, 0x45, 0x53, 0x54, 0x00, 0x00 } };
static const GUID IID_IShellDispatch4 = { 0xEFD84B2D, 0x4BCF, 0x4298, { 0xBE, 0x25, 0xEB, 0x54, 0x2A, 0x59, 0xFB, 0xDA } };
static const GUID IID_IDispatch = { 0x00020400, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
int MoveWindow(HWND hwnd, int x, int y, int w, int h, int repaint);
#define WM_SYSCOMMAND 0x0112
#define SC_MINIMIZE 0xF020
#define SC_RESTORE 0xF120

/* The visible top-level windows of the display that are Mono's, up to max. */
static int desktop_windows(HWND *out, int max)
{
    if (!open_x())
        return 0;
    pthread_mutex_lock(&x_lock);
    XID root, parent, *children = NULL;
    unsigned int n = 0;
    int count = 0;
    if (x_query_tree(display, root_window(), &root, &parent, &children, &n))
        for (unsigned int i = 0; i < n && count < max; i++) {
            pthread_mutex_unlock(&x_lock);
            HWND h = mono_handle(children[i]);
            int visible = 0;
            if (h)
                win32_mono_field_int(win32_mono_hwnd(h), "visible", &visible);
            pthread_mutex_lock(&x_lock);
            if (h && (visible & 0xFF))
                out[count++] = h;
        }
    if (children)
        x_free(children);
    pthread_mutex_unlock(&x_lock);
    return count;
}

typedef struct { const void *vtbl; volatile int refs; int minimized_count; HWND minimized[64]; const void *vtbl4; } shellapp;

static HRESULT sa_minimize_all(shellapp *a)
{
    HWND w[64];
    int n = desktop_windows(w, 64);
    a->minimized_count = 0;
    for (int i = 0; i < n; i++)
        if (win32_mono_post(w[i], WM_SYSCOMMAND, SC_MINIMIZE, 0))
            a->minimized[a->minimized_count++] = w[i];
    return S_OK;
}

static HRESULT sa_undo_minimize(shellapp *a)
{
    for (int i = 0; i < a->minimized_count; i++)
        win32_mono_post(a->minimized[i], WM_SYSCOMMAND, SC_RESTORE, 0);
    a->minimized_count = 0;
    return S_OK;
}

/* mode 0: cascade; 1: side by side (vertically tiled); 2: one above the other. */
static HRESULT sa_arrange(int mode)
{
    HWND w[64];
    int n = desktop_windows(w, 64);
    int32_t area[4]; /* x, y, width, height */
    if (!n || !win32_mono_static_get("System.Windows.Forms", "XplatUI", "get_WorkingArea", area, sizeof area))
        return S_OK;
    for (int i = 0; i < n; i++) {
        if (mode == 0)
            MoveWindow(w[i], area[0] + 24 * i, area[1] + 24 * i, area[2] * 2 / 3, area[3] * 2 / 3, 1);
        else if (mode == 1)
            MoveWindow(w[i], area[0] + area[2] * i / n, area[1], area[2] / n, area[3], 1);
        else
            MoveWindow(w[i], area[0], area[1] + area[3] * i / n, area[2], area[3] / n, 1);
    }
    return S_OK;
}

/* The shell's dialogs: nothing to show here. */
static HRESULT sa_dialog(void *p) { return S_OK; }
static HRESULT sa_dialog_arg(void *p, void *arg) { return S_OK; }

/* ToggleDesktop: minimizes the windows, or restores those it minimized. */
static HRESULT sa_toggle_desktop(shellapp *a) { return a->minimized_count ? sa_undo_minimize(a) : sa_minimize_all(a); }

static HRESULT sa_qi(void *p, const GUID *iid, void **ppv)
{
    if (ppv && win32_guid_eq(iid, &IID_IShellDispatch4)) {
        *ppv = &((shellapp *)p)->vtbl4;
        __sync_add_and_fetch(&((shellapp *)p)->refs, 1);
        return S_OK;
    }
    if (ppv && win32_guid_eq(iid, &IID_IDispatch)) {
        *ppv = p;
        __sync_add_and_fetch(&((shellapp *)p)->refs, 1);
        return S_OK;
    }
    return so_qi_with(p, &IID_IShellDispatch, iid, ppv);
}
static uint32_t sa_addref(void *p) { return (uint32_t)__sync_add_and_fetch(&((shellapp *)p)->refs, 1); }
static uint32_t sa_release(void *p)
{
    int r = __sync_sub_and_fetch(&((shellapp *)p)->refs, 1);
    if (r == 0)
        free(p);
    return (uint32_t)r;
}
static HRESULT sa_typeinfo_count(void *p, uint32_t *n)
{
    if (!n)
        return E_POINTER;
    *n = 0;
    return S_OK;
}
static HRESULT sa_typeinfo(void *p, uint32_t i, uint32_t lcid, void **info) { return E_NOTIMPL; }
static HRESULT sa_ids(void *p, const GUID *riid, void **names, uint32_t count, uint32_t lcid, int32_t *ids) { return E_NOTIMPL; }

static HRESULT sa_invoke(void *p, int32_t id, const GUID *riid, uint32_t lcid, uint16_t flags, void *params, void *result, void *excep, uint32_t *arg)
{
    shellapp *a = p;
    switch (id) {
    case 0x60020007: return sa_minimize_all(a);
    case 0x60020008: return sa_undo_minimize(a);
    case 0x6002000a: return sa_arrange(0);
    case 0x6002000b: return sa_arrange(1);
    case 0x6002000c: return sa_arrange(2);
    case 0x60050001: return sa_toggle_desktop(a);
    case 0x60050000: /* WindowsSecurity */
    case 0x60020009: case 0x6002000d: case 0x60020010: case 0x60020011: case 0x60020012: case 0x60020013: case 0x60020014: case 0x60020016:
        return S_OK;
    }
    return (HRESULT)0x80020003; /* DISP_E_MEMBERNOTFOUND */
}

static HRESULT sa_minimize_v(void *p) { return sa_minimize_all(p); }
static HRESULT sa_undo_v(void *p) { return sa_undo_minimize(p); }
static HRESULT sa_cascade_v(void *p) { return sa_arrange(0); }
static HRESULT sa_tile_v_v(void *p) { return sa_arrange(1); }
static HRESULT sa_tile_h_v(void *p) { return sa_arrange(2); }

static const void *shellapp_vtbl[] = { sa_qi, sa_addref, sa_release, sa_typeinfo_count, sa_typeinfo, sa_ids, sa_invoke,
    sa_minimize_v, sa_undo_v, sa_dialog /* FileRun */, sa_cascade_v, sa_tile_v_v, sa_tile_h_v, sa_dialog /* ShutdownWindows */,
    sa_dialog /* SetTime */, sa_dialog /* TrayProperties */, sa_dialog /* Help */, sa_dialog /* FindFiles */,
    sa_dialog /* FindComputer */, sa_dialog_arg /* ControlPanelItem */ };

/* IShellDispatch4 on the same object: WindowsSecurity (a dialog) and ToggleDesktop. */
#define SA4_FROM(p) ((shellapp *)((char *)(p) - offsetof(shellapp, vtbl4)))
static HRESULT sa4_qi(void *p, const GUID *iid, void **ppv) { return sa_qi(SA4_FROM(p), iid, ppv); }
static uint32_t sa4_addref(void *p) { return sa_addref(SA4_FROM(p)); }
static uint32_t sa4_release(void *p) { return sa_release(SA4_FROM(p)); }
static HRESULT sa4_invoke(void *p, int32_t id, const GUID *riid, uint32_t lcid, uint16_t flags, void *params, void *result, void *excep, uint32_t *arg)
{
    return sa_invoke(SA4_FROM(p), id, riid, lcid, flags, params, result, excep, arg);
}
static HRESULT sa4_toggle_v(void *p) { return sa_toggle_desktop(SA4_FROM(p)); }
static const void *shellapp4_vtbl[] = { sa4_qi, sa4_addref, sa4_release, sa_typeinfo_count, sa_typeinfo, sa_ids, sa4_invoke,
    sa_dialog /* WindowsSecurity */, sa4_toggle_v };

static HRESULT create_shellapp(const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    shellapp *a = calloc(1, sizeof *a);
    if (!a)
        return E_OUTOFMEMORY;
    a->vtbl = shellapp_vtbl;
    a->vtbl4 = shellapp4_vtbl;
    a->refs = 1;
    HRESULT hr = sa_qi(a, iid, ppv);
    sa_release(a);
    return hr;
}

/* An icon file's directory: its image count (0 when the file is no icon file), the file left
   open after the header for the entries that follow. */
static int icon_dir(const char *path, FILE **file)
{
    char *p = win32_unix_path(path);
    FILE *f = p ? fopen(p, "rb") : NULL;
    uint16_t head[3] = { 0 };
    int count = f && fread(head, 2, 3, f) == 3 && head[0] == 0 && head[1] == 1 ? head[2] : 0;
    free(p);
    if (f && (!count || !file))
        fclose(f);
    if (file)
        *file = count ? f : NULL;
    return count;
}

/* PickIconDlg: the shell's icon picker, a plain modal dialog of the stand-in's managed part
   (Dialogs.PickIcon) listing the file's icon indexes: an icon file's images; a Linux file holds
   no other icons. OK gives the chosen index, Cancel 0. */
int PickIconDlg(HWND owner, char *path, uint32_t cap, int *index)
{
    int count = icon_dir(path, NULL), chosen = -1;
    void *args[3] = { &owner, &count, index };
    if (!win32_managed_call("Dialogs", "PickIcon", 3, args, &chosen, sizeof chosen) || chosen < 0)
        return 0;
    *index = chosen;
    return 1;
}

/* ExtractIcon: the image at that index of an icon file as a new icon handle of its size, NULL
   when the file holds none there. The image is written out as an icon file of its own, which
   libgdiplus reads. */
void *CopyImage(void *h, int type, int cx, int cy, int flags);
int DeleteObject(void *h);
void *ExtractIcon(void *instance, char *path, uint32_t index)
{
    FILE *f = NULL;
    uint8_t entry[16];
    void *icon = NULL;
    if (index >= (uint32_t)icon_dir(path, &f) || fseek(f, 6 + 16 * index, SEEK_SET) || fread(entry, 1, 16, f) != 16) {
        if (f)
            fclose(f);
        return NULL;
    }
    uint32_t size, offset = 22;
    memcpy(&size, entry + 8, 4);
    uint8_t *data = size < (64u << 20) ? malloc(size) : NULL;
    char tmp[] = "/tmp/win32-icon-XXXXXX";
    int fd = data ? mkstemp(tmp) : -1;
    uint16_t head[3] = { 0, 1, 1 };
    if (fd >= 0) {
        uint32_t at;
        memcpy(&at, entry + 12, 4);
        memcpy(entry + 12, &offset, 4);
        if (!fseek(f, at, SEEK_SET) && fread(data, 1, size, f) == size && write(fd, head, 6) == 6
            && write(fd, entry, 16) == 16 && write(fd, data, size) == (ssize_t)size) {
            int w = entry[0] ? entry[0] : 256, h = entry[1] ? entry[1] : 256;
            void *bitmap = win32_bitmap_from_file(tmp, w, h);
            icon = bitmap ? CopyImage(bitmap, 1, w, h, 0) : NULL;
            if (bitmap)
                DeleteObject(bitmap);
        }
        close(fd);
        unlink(tmp);
    }
    free(data);
    fclose(f);
    return icon;
}

/* LoadLibraryEx: the flags (data file, no references resolved) change nothing here. */
void *LoadLibrary(const char *name);
void *LoadLibraryEx(const char *name, void *file, uint32_t flags) { return LoadLibrary(name); }

__attribute__((constructor)) static void register_shellobjects(void)
{
    win32_add_class(&CLSID_ShellLink, create_shelllink);
    win32_add_class(&CLSID_InternetShortcut, create_internetshortcut);
    win32_add_class(&CLSID_ProgressDialog, create_progress);
    win32_add_class(&CLSID_CTaskScheduler, create_scheduler);
    win32_add_class(&CLSID_TaskbarList, create_taskbar);
    win32_add_class(&CLSID_ShellApplication, create_shellapp);
    win32_add_spi(screensaver_spi);
    win32_add_spi(wallpaper_spi);
}
