/* Stand-in for the Windows API under Mono: the functions only the shell components (007_LogicNP,
   008_App) call. Not part of the product. SHFileOperation copies, moves, renames and deletes on
   the Linux file system; GetLastInputInfo reads the X server's idle time; Shell_NotifyIcon keeps
   the tray icons of this process and tells their windows when a balloon shows; FindWindow finds a
   top-level window by its X title; LoadCursor hands out plain cursor handles; SHAppBarMessage
   reports the panel that reserves a screen edge, when the X desktop has one. */
#include <dlfcn.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <glob.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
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

/* ---- Shell_NotifyIcon: the tray icons of this process ---- */

#define NIM_ADD 0
#define NIM_MODIFY 1
#define NIM_DELETE 2
#define NIF_MESSAGE 0x1
#define NIF_ICON 0x2
#define NIF_INFO 0x10
#define NIN_BALLOONSHOW 0x402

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
        memcpy(icon->tip, data->szTip, sizeof icon->tip);
        callback = icon->message;
        balloon = (data->uFlags & NIF_INFO) && data->szInfo[0];
    }
    pthread_mutex_unlock(&tray_lock);
    if (balloon && callback)
        win32_mono_post(data->hWnd, callback, data->uID, NIN_BALLOONSHOW);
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
