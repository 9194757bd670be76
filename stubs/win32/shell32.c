/* Stand-in for the Windows API under Mono (shell32.dll): not part of the product.
   The shell namespace over the Linux file system: the desktop's children are the file system
   root "/" and the user's home; IShellFolder/IShellFolder2 and IEnumIDList objects are C structs
   whose first field points at their vtable, called by Mono through [ComImport] interfaces.
   Every answer comes from the file system or from what the caller handed in; changes made on
   disk reach the change notice registrations that ask for them through inotify. */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <errno.h>
#include <dirent.h>
#include <pthread.h>
#include <time.h>
#include <ctype.h>
#include <unistd.h>
#include <sys/stat.h>
#include <sys/inotify.h>
#include "win32.h"

static const GUID IID_IShellFolder = { 0x000214E6, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IShellFolder2 = { 0x93F2F68C, 0x1D1B, 0x11D3, { 0xA3, 0x0E, 0x00, 0xC0, 0x4F, 0x79, 0xAB, 0xD1 } };
static const GUID IID_IEnumIDList = { 0x000214F2, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IDataObject = { 0x0000010E, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IDropTarget = { 0x00000122, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID FMTID_Storage = { 0xB725F130, 0x47EF, 0x101A, { 0xA5, 0xF1, 0x02, 0x60, 0x8C, 0x9E, 0xEB, 0xAC } };

#define KIND_ROOT 0x1F /* a desktop child: its name is an absolute path */
#define KIND_FOLDER 0x31
#define KIND_FILE 0x32

#define SFGAO_CANCOPY 0x1u
#define SFGAO_CANMOVE 0x2u
#define SFGAO_CANLINK 0x4u
#define SFGAO_STORAGE 0x8u
#define SFGAO_CANRENAME 0x10u
#define SFGAO_CANDELETE 0x20u
#define SFGAO_HASPROPSHEET 0x40u
#define SFGAO_DROPTARGET 0x100u
#define SFGAO_GHOSTED 0x8000u
#define SFGAO_LINK 0x10000u
#define SFGAO_READONLY 0x40000u
#define SFGAO_HIDDEN 0x80000u
#define SFGAO_STREAM 0x400000u
#define SFGAO_STORAGEANCESTOR 0x800000u
#define SFGAO_FILESYSANCESTOR 0x10000000u
#define SFGAO_FOLDER 0x20000000u
#define SFGAO_FILESYSTEM 0x40000000u
#define SFGAO_HASSUBFOLDER 0x80000000u

#define SHGDN_INFOLDER 0x1
#define SHGDN_FORPARSING 0x8000

/* ---- places ---- */

static const char *home_dir(void)
{
    const char *h = getenv("HOME");
    return h && *h == '/' ? h : "/";
}

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static char *join(const char *dir, const char *name)
{
    size_t n = strlen(dir) + strlen(name) + 2;
    char *s = malloc(n);
    snprintf(s, n, "%s%s%s", dir, strcmp(dir, "/") ? "/" : "", name);
    return s;
}

/* The desktop's own directory: ~/Desktop where it exists, else the home. */
static char *desktop_dir(void)
{
    char *d = join(home_dir(), "Desktop");
    if (is_dir(d))
        return d;
    free(d);
    return strdup(home_dir());
}

static const char *base_name(const char *path)
{
    const char *s = strrchr(path, '/');
    return s && s[1] ? s + 1 : path;
}

/* ---- ITEMIDLISTs ---- */

static size_t item_cb(const uint8_t *p) { return p ? (size_t)(p[0] | (p[1] << 8)) : 0; }

size_t win32_pidl_size(const uint8_t *pidl)
{
    size_t n = 0;
    if (!pidl)
        return 0;
    while (item_cb(pidl + n) >= 2)
        n += item_cb(pidl + n);
    return n + 2;
}

/* Appends an item (kind, name) to a chain of len bytes (without terminator); returns it. */
static uint8_t *pidl_append(uint8_t *pidl, size_t *len, int kind, const char *name)
{
    size_t nl = strlen(name), cb = 3 + nl + 1;
    pidl = realloc(pidl, *len + cb + 2);
    uint8_t *p = pidl + *len;
    p[0] = (uint8_t)(cb & 0xFF);
    p[1] = (uint8_t)(cb >> 8);
    p[2] = (uint8_t)kind;
    memcpy(p + 3, name, nl + 1);
    *len += cb;
    pidl[*len] = pidl[*len + 1] = 0;
    return pidl;
}

static uint8_t *pidl_empty(void)
{
    uint8_t *p = win32_alloc(2);
    p[0] = p[1] = 0;
    return p;
}

static int kind_of(const char *path)
{
    return is_dir(path) ? KIND_FOLDER : KIND_FILE;
}

/* Splits a clean absolute path into components, resolving "." and "..". */
static int split_path(const char *path, char ***parts)
{
    char *copy = strdup(path), *save = NULL;
    int n = 0;
    *parts = NULL;
    for (char *t = strtok_r(copy, "/", &save); t; t = strtok_r(NULL, "/", &save)) {
        if (!strcmp(t, "."))
            continue;
        if (!strcmp(t, "..")) {
            if (n > 0)
                free((*parts)[--n]);
            continue;
        }
        *parts = realloc(*parts, sizeof(char *) * (size_t)(n + 1));
        (*parts)[n++] = strdup(t);
    }
    free(copy);
    return n;
}

/* Builds the chain for the components of an absolute path, starting at 'from' (0: with the
   root item "/"; k: the items below the first k components). An item's kind comes from the
   disk; an ancestor is a folder, and so is the last item when 'folder' says so (an item that is
   no longer on disk). */
static uint8_t *pidl_for_parts(char **parts, int n, int from, int folder)
{
    size_t len = 0;
    uint8_t *pidl = NULL;
    char *cur = strdup("/");
    if (from == 0)
        pidl = pidl_append(pidl, &len, KIND_ROOT, "/");
    for (int i = 0; i < n; i++) {
        char *next = join(cur, parts[i]);
        free(cur);
        cur = next;
        if (i >= from)
            pidl = pidl_append(pidl, &len, i < n - 1 || folder ? KIND_FOLDER : kind_of(cur), parts[i]);
    }
    free(cur);
    if (!pidl)
        return pidl_empty();
    /* hand it out from the task allocator (malloc), exactly sized */
    return pidl;
}
static uint8_t *pidl_from_path_kind(const char *path, int folder)
{
    char *p = win32_unix_path(path);
    if (!p || p[0] != '/') {
        free(p);
        return NULL;
    }
    char **parts;
    int n = split_path(p, &parts);
    uint8_t *pidl = pidl_for_parts(parts, n, 0, folder);
    for (int i = 0; i < n; i++)
        free(parts[i]);
    free(parts);
    free(p);
    return pidl;
}
uint8_t *win32_pidl_from_path(const char *path)
{
    return pidl_from_path_kind(path, 0);
}

char *win32_pidl_path(const char *base, const uint8_t *pidl)
{
    char *cur = strdup(base ? base : "");
    for (const uint8_t *p = pidl; p && item_cb(p) >= 3; p += item_cb(p)) {
        const char *name = (const char *)p + 3;
        char *next = (p[2] == KIND_ROOT || !*cur) ? strdup(name) : join(cur, name);
        free(cur);
        cur = next;
    }
    return cur;
}

static const uint8_t *pidl_last(const uint8_t *pidl)
{
    const uint8_t *last = NULL;
    for (const uint8_t *p = pidl; p && item_cb(p) >= 3; p += item_cb(p))
        last = p;
    return last;
}

/* ---- what the shell says about a path ---- */

static int has_subfolder(const char *path)
{
    DIR *d = opendir(path);
    if (!d)
        return 0;
    int found = 0;
    struct dirent *e;
    while (!found && (e = readdir(d))) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, ".."))
            continue;
        if (e->d_type == DT_DIR)
            found = 1;
        else if (e->d_type == DT_UNKNOWN || e->d_type == DT_LNK) {
            char *full = join(path, e->d_name);
            found = is_dir(full);
            free(full);
        }
    }
    closedir(d);
    return found;
}

static int is_link_file(const char *path)
{
    const char *dot = strrchr(base_name(path), '.');
    return dot && (!strcasecmp(dot, ".lnk") || !strcasecmp(dot, ".url"));
}

/* path "" is the desktop. want limits the costly bits (has-subfolder). */
static uint32_t attributes_of(const char *path, uint32_t want)
{
    if (!*path)
        return SFGAO_FOLDER | SFGAO_HASSUBFOLDER | SFGAO_FILESYSANCESTOR | SFGAO_STORAGEANCESTOR | SFGAO_HASPROPSHEET;
    struct stat st, lst;
    int exists = stat(path, &st) == 0;
    int linked = lstat(path, &lst) == 0 && S_ISLNK(lst.st_mode);
    if (!exists && !linked)
        return 0;
    uint32_t a = SFGAO_FILESYSTEM | SFGAO_HASPROPSHEET | SFGAO_CANCOPY | SFGAO_CANLINK;
    int top = !strcmp(path, "/") || !strcmp(path, home_dir());
    if (exists && S_ISDIR(st.st_mode)) {
        a |= SFGAO_FOLDER | SFGAO_FILESYSANCESTOR | SFGAO_STORAGEANCESTOR | SFGAO_STORAGE | SFGAO_DROPTARGET;
        if ((want & SFGAO_HASSUBFOLDER) && has_subfolder(path))
            a |= SFGAO_HASSUBFOLDER;
    } else
        a |= SFGAO_STREAM;
    if (linked || is_link_file(path))
        a |= SFGAO_LINK;
    const char *b = base_name(path);
    if (b[0] == '.' && !top)
        a |= SFGAO_HIDDEN | SFGAO_GHOSTED;
    if (access(path, W_OK) != 0 && errno == EACCES)
        a |= SFGAO_READONLY;
    char *slash = strrchr(path, '/');
    char *parent = slash && slash != path ? strndup(path, (size_t)(slash - path)) : strdup("/");
    if (!top && access(parent, W_OK) == 0)
        a |= SFGAO_CANRENAME | SFGAO_CANDELETE | SFGAO_CANMOVE;
    free(parent);
    return a;
}

/* The name shown for a path: "Desktop" for the desktop, "/" for the root, else the last part. */
static const char *display_name(const char *path)
{
    if (!*path)
        return "Desktop";
    return base_name(path);
}

/* "File folder", "TXT File", "File": from the kind and the extension. */
static void type_name(const char *path, int folder, char *out, size_t cap)
{
    if (folder) {
        snprintf(out, cap, "File folder");
        return;
    }
    const char *b = base_name(path), *dot = strrchr(b, '.');
    if (dot && dot[1]) {
        size_t o = 0;
        for (const char *c = dot + 1; *c && o + 6 < cap; c++)
            out[o++] = (char)toupper((unsigned char)*c);
        snprintf(out + o, cap - o, " File");
    } else
        snprintf(out, cap, "File");
}

static void format_size(uint64_t size, char *out, size_t cap)
{
    uint64_t kb = (size + 1023) / 1024;
    char digits[32], grouped[48];
    snprintf(digits, sizeof digits, "%llu", (unsigned long long)kb);
    size_t n = strlen(digits), o = 0;
    for (size_t i = 0; i < n; i++) {
        if (i && (n - i) % 3 == 0)
            grouped[o++] = ',';
        grouped[o++] = digits[i];
    }
    grouped[o] = 0;
    snprintf(out, cap, "%s KB", grouped);
}

/* STRRET as the managed code declares it: uType, then the union at offset 8 (pointer-aligned).
   Names go back as STRRET_WSTR, allocated with the task allocator: every caller reads that
   form and frees it through IMalloc.Free. */
typedef struct { uint32_t type; void *str; } STRRET;

static void set_strret(STRRET *sr, const char *s)
{
    sr->type = 0; /* STRRET_WSTR */
    sr->str = win32_wide_from_utf8(s);
}

/* ---- IEnumIDList ---- */

typedef struct {
    const void *vtbl;
    int refs;
    int count, pos;
    char **names;
    uint8_t *kinds;
} Enum;

static const void *enum_vtbl[];

static Enum *enum_new(void)
{
    Enum *e = calloc(1, sizeof *e);
    e->vtbl = enum_vtbl;
    e->refs = 1;
    return e;
}

static void enum_add(Enum *e, int kind, const char *name)
{
    e->names = realloc(e->names, sizeof(char *) * (size_t)(e->count + 1));
    e->kinds = realloc(e->kinds, (size_t)(e->count + 1));
    e->names[e->count] = strdup(name);
    e->kinds[e->count++] = (uint8_t)kind;
}

static HRESULT e_qi(Enum *self, const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    if (win32_guid_eq(iid, &IID_IUnknown) || win32_guid_eq(iid, &IID_IEnumIDList)) {
        __sync_add_and_fetch(&self->refs, 1);
        *ppv = self;
        return S_OK;
    }
    *ppv = NULL;
    return E_NOINTERFACE;
}
static uint32_t e_addref(Enum *self) { return (uint32_t)__sync_add_and_fetch(&self->refs, 1); }
static uint32_t e_release(Enum *self)
{
    int r = __sync_sub_and_fetch(&self->refs, 1);
    if (r == 0) {
        for (int i = 0; i < self->count; i++)
            free(self->names[i]);
        free(self->names);
        free(self->kinds);
        free(self);
    }
    return (uint32_t)r;
}
static HRESULT e_next(Enum *self, uint32_t celt, uint8_t **out, uint32_t *fetched)
{
    uint32_t n = 0;
    while (n < celt && self->pos < self->count) {
        size_t len = 0;
        out[n++] = pidl_append(NULL, &len, self->kinds[self->pos], self->names[self->pos]);
        self->pos++;
    }
    if (fetched)
        *fetched = n;
    return n == celt ? S_OK : S_FALSE;
}
static HRESULT e_skip(Enum *self, uint32_t celt)
{
    int left = self->count - self->pos;
    int n = (int)celt < left ? (int)celt : left;
    self->pos += n;
    return n == (int)celt ? S_OK : S_FALSE;
}
static HRESULT e_reset(Enum *self)
{
    self->pos = 0;
    return S_OK;
}
static HRESULT e_clone(Enum *self, Enum **out)
{
    if (!out)
        return E_POINTER;
    Enum *e = enum_new();
    for (int i = 0; i < self->count; i++)
        enum_add(e, self->kinds[i], self->names[i]);
    e->pos = self->pos;
    *out = e;
    return S_OK;
}
static const void *enum_vtbl[] = { e_qi, e_addref, e_release, e_next, e_skip, e_reset, e_clone };

/* ---- IShellFolder / IShellFolder2 ---- */

typedef struct {
    const void *vtbl;
    int refs;
    char *path; /* "" for the desktop */
} Folder;

static const void *folder_vtbl[];

static Folder *folder_new(const char *path)
{
    Folder *f = calloc(1, sizeof *f);
    f->vtbl = folder_vtbl;
    f->refs = 1;
    f->path = strdup(path);
    return f;
}

int win32_is_folder(void *obj) { return obj && *(const void **)obj == folder_vtbl; }
const char *win32_folder_path(void *obj) { return win32_is_folder(obj) ? ((Folder *)obj)->path : NULL; }

static HRESULT f_qi(Folder *self, const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    if (win32_guid_eq(iid, &IID_IUnknown) || win32_guid_eq(iid, &IID_IShellFolder) || win32_guid_eq(iid, &IID_IShellFolder2)) {
        __sync_add_and_fetch(&self->refs, 1);
        *ppv = self;
        return S_OK;
    }
    *ppv = NULL;
    return E_NOINTERFACE;
}
static uint32_t f_addref(Folder *self) { return (uint32_t)__sync_add_and_fetch(&self->refs, 1); }
static uint32_t f_release(Folder *self)
{
    int r = __sync_sub_and_fetch(&self->refs, 1);
    if (r == 0) {
        free(self->path);
        free(self);
    }
    return (uint32_t)r;
}

static HRESULT f_parse(Folder *self, HWND hwnd, void *pbc, const WCHAR *name, uint32_t *eaten, uint8_t **ppidl, uint32_t *attrs)
{
    if (!ppidl || !name)
        return E_INVALIDARG;
    *ppidl = NULL;
    char *utf8 = win32_utf8_from_wide(name, -1);
    char *p = win32_unix_path(utf8);
    free(utf8);
    const char *base = *self->path ? self->path : home_dir();
    char *abs = p[0] == '/' ? strdup(p) : join(base, p);
    free(p);
    char **parts, **bparts;
    int n = split_path(abs, &parts);
    int bn = *self->path ? split_path(self->path, &bparts) : (bparts = NULL, 0);
    HRESULT hr = S_OK;
    for (int i = 0; i < bn && hr == S_OK; i++)
        if (i >= n || strcmp(parts[i], bparts[i]))
            hr = E_INVALIDARG; /* not below this folder */
    char *clean = NULL;
    if (hr == S_OK) {
        size_t len = 2;
        for (int i = 0; i < n; i++)
            len += strlen(parts[i]) + 1;
        clean = calloc(1, len);
        strcpy(clean, "/");
        for (int i = 0; i < n; i++) {
            if (i)
                strcat(clean, "/");
            strcat(clean, parts[i]);
        }
        struct stat st;
        if (lstat(clean, &st) != 0)
            hr = HRESULT_FROM_WIN32(win32_error_from_errno(errno));
    }
    if (hr == S_OK) {
        *ppidl = pidl_for_parts(parts, n, *self->path ? bn : 0, 0);
        if (eaten)
            *eaten = (uint32_t)win32_wlen(name);
        if (attrs)
            *attrs &= attributes_of(clean, *attrs);
    }
    for (int i = 0; i < n; i++)
        free(parts[i]);
    for (int i = 0; i < bn; i++)
        free(bparts[i]);
    free(parts);
    free(bparts);
    free(clean);
    free(abs);
    return hr;
}

static int enum_cmp_names(const void *a, const void *b)
{
    const char *x = *(char *const *)a, *y = *(char *const *)b;
    int c = strcasecmp(x, y);
    return c ? c : strcmp(x, y);
}

#define SHCONTF_FOLDERS 0x20
#define SHCONTF_NONFOLDERS 0x40
#define SHCONTF_INCLUDEHIDDEN 0x80

static void watch_folder(const char *path);
static HRESULT f_enum(Folder *self, HWND hwnd, uint32_t flags, Enum **out)
{
    if (!out)
        return E_POINTER;
    *out = NULL;
    Enum *e = enum_new();
    if (!*self->path) {
        if (flags & SHCONTF_FOLDERS) {
            enum_add(e, KIND_ROOT, "/");
            if (strcmp(home_dir(), "/") && is_dir(home_dir()))
                enum_add(e, KIND_ROOT, home_dir());
        }
        *out = e;
        return S_OK;
    }
    DIR *d = opendir(self->path);
    if (!d) {
        HRESULT hr = HRESULT_FROM_WIN32(win32_error_from_errno(errno));
        e_release(e);
        return hr;
    }
    char **names = NULL;
    int n = 0;
    struct dirent *de;
    while ((de = readdir(d))) {
        if (!strcmp(de->d_name, ".") || !strcmp(de->d_name, ".."))
            continue;
        if (de->d_name[0] == '.' && !(flags & SHCONTF_INCLUDEHIDDEN))
            continue;
        names = realloc(names, sizeof(char *) * (size_t)(n + 1));
        names[n++] = strdup(de->d_name);
    }
    closedir(d);
    qsort(names, (size_t)n, sizeof(char *), enum_cmp_names);
    for (int i = 0; i < n; i++) {
        char *full = join(self->path, names[i]);
        int folder = is_dir(full);
        if (folder ? (flags & SHCONTF_FOLDERS) : (flags & SHCONTF_NONFOLDERS))
            enum_add(e, folder ? KIND_FOLDER : KIND_FILE, names[i]);
        free(full);
        free(names[i]);
    }
    free(names);
    watch_folder(self->path);
    *out = e;
    return S_OK;
}

static HRESULT f_bind(Folder *self, const uint8_t *pidl, void *pbc, const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    *ppv = NULL;
    char *path = win32_pidl_path(self->path, pidl);
    HRESULT hr;
    if (*path && !is_dir(path))
        hr = access(path, F_OK) == 0 ? E_INVALIDARG : HRESULT_FROM_WIN32(2);
    else {
        Folder *f = folder_new(path);
        hr = f_qi(f, iid, ppv);
        f_release(f);
    }
    free(path);
    return hr;
}

static HRESULT f_bind_storage(Folder *self, const uint8_t *pidl, void *pbc, const GUID *iid, void **ppv)
{
    if (ppv)
        *ppv = NULL;
    return E_NOTIMPL;
}

static int item_is_folder(const uint8_t *item) { return item[2] != KIND_FILE; }

static int cmp_column(const char *dir, const uint8_t *a, const uint8_t *b, int column)
{
    const char *na = (const char *)a + 3, *nb = (const char *)b + 3;
    int fa = item_is_folder(a), fb = item_is_folder(b);
    if (fa != fb)
        return fa ? -1 : 1;
    int c = 0;
    if (column >= 1 && column <= 3) {
        char *pa = *dir ? join(dir, na) : strdup(na), *pb = *dir ? join(dir, nb) : strdup(nb);
        struct stat sa, sb;
        int ha = stat(pa, &sa) == 0, hb = stat(pb, &sb) == 0;
        if (column == 1 && ha && hb && !fa)
            c = sa.st_size < sb.st_size ? -1 : sa.st_size > sb.st_size;
        else if (column == 2) {
            char ta[96], tb[96];
            type_name(pa, fa, ta, sizeof ta);
            type_name(pb, fb, tb, sizeof tb);
            c = strcasecmp(ta, tb);
        } else if (column == 3 && ha && hb)
            c = sa.st_mtime < sb.st_mtime ? -1 : sa.st_mtime > sb.st_mtime;
        free(pa);
        free(pb);
    }
    if (!c)
        c = strcasecmp(na, nb);
    if (!c)
        c = strcmp(na, nb);
    return c < 0 ? -1 : c > 0;
}

static HRESULT f_compare(Folder *self, int32_t lparam, const uint8_t *p1, const uint8_t *p2)
{
    int column = lparam & 0xFFFF;
    char *dir = strdup(self->path);
    int c = 0;
    for (;;) {
        int e1 = item_cb(p1) < 3, e2 = item_cb(p2) < 3;
        if (e1 || e2) {
            c = e1 && e2 ? 0 : e1 ? -1 : 1;
            break;
        }
        c = cmp_column(dir, p1, p2, column);
        if (c)
            break;
        const char *name = (const char *)p1 + 3;
        char *next = (p1[2] == KIND_ROOT || !*dir) ? strdup(name) : join(dir, name);
        free(dir);
        dir = next;
        p1 += item_cb(p1);
        p2 += item_cb(p2);
    }
    free(dir);
    return (HRESULT)(uint16_t)(int16_t)c;
}

static void *drop_target_new(const char *dir);
/* The folder's view objects: its drop target alone. */
static HRESULT f_create_view(Folder *self, HWND owner, const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    *ppv = win32_guid_eq(iid, &IID_IDropTarget) ? drop_target_new(self->path) : NULL;
    return *ppv ? S_OK : E_NOINTERFACE;
}

static HRESULT f_attributes(Folder *self, uint32_t cidl, const uint8_t **apidl, uint32_t *inout)
{
    if (!inout)
        return E_POINTER;
    uint32_t want = *inout, common = 0xFFFFFFFFu;
    if (cidl == 0 || !apidl)
        common = attributes_of(self->path, want);
    for (uint32_t i = 0; apidl && i < cidl; i++) {
        char *path = win32_pidl_path(self->path, apidl[i]);
        common &= attributes_of(path, want);
        free(path);
    }
    *inout = want & common;
    return S_OK;
}

/* ---- the UI objects of items: context menus over the file system verbs, info tips and files'
   pictures (thumbnails) ---- */

static const GUID IID_IContextMenu = { 0x000214E4, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IContextMenu2 = { 0x000214F4, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IContextMenu3 = { 0xBCFCE0A0, 0xEC17, 0x11D0, { 0x8D, 0x10, 0x00, 0xA0, 0xC9, 0x0F, 0x27, 0x19 } };
static const GUID IID_IQueryInfo = { 0x00021500, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IExtractImage = { 0xBB2E617C, 0x0920, 0x11D1, { 0x9A, 0x0B, 0x00, 0xC0, 0x4F, 0xC2, 0xD6, 0xC1 } };

typedef struct {
    const void *vtbl;
    int refs;
    char **paths;
    int count;
    const char *verbs[12]; /* the verbs by command offset, as QueryContextMenu laid them out */
    int nverbs;
    int32_t cx, cy;        /* IExtractImage: the size GetLocation asked for */
} Items;

/* The shell's clipboard of cut or copied items, pasted into a folder by the "paste" verb. */
static char **clip;
static int clip_count, clip_cut;
static pthread_mutex_t clip_lock = PTHREAD_MUTEX_INITIALIZER;

static Items *items_new(const void *vtbl, const char *dir, uint32_t cidl, const uint8_t **apidl)
{
    Items *it = calloc(1, sizeof *it);
    it->vtbl = vtbl;
    it->refs = 1;
    it->paths = calloc(cidl ? cidl : 1, sizeof(char *));
    for (uint32_t i = 0; i < cidl; i++)
        it->paths[it->count++] = win32_pidl_path(dir, apidl[i]);
    return it;
}
static uint32_t it_addref(Items *self) { return (uint32_t)__sync_add_and_fetch(&self->refs, 1); }
static uint32_t it_release(Items *self)
{
    int r = __sync_sub_and_fetch(&self->refs, 1);
    if (r == 0) {
        for (int i = 0; i < self->count; i++)
            free(self->paths[i]);
        free(self->paths);
        free(self);
    }
    return (uint32_t)r;
}
static HRESULT it_qi(Items *self, const GUID *iid, void **ppv, const GUID *own, const GUID *own2, const GUID *own3)
{
    if (!ppv)
        return E_POINTER;
    if (win32_guid_eq(iid, &IID_IUnknown) || win32_guid_eq(iid, own) || (own2 && win32_guid_eq(iid, own2)) || (own3 && win32_guid_eq(iid, own3))) {
        it_addref(self);
        *ppv = self;
        return S_OK;
    }
    *ppv = NULL;
    return E_NOINTERFACE;
}

static int remove_tree(const char *path)
{
    struct stat st;
    if (lstat(path, &st) != 0)
        return errno;
    if (S_ISDIR(st.st_mode)) {
        DIR *d = opendir(path);
        struct dirent *e;
        int err = d ? 0 : errno;
        while (!err && d && (e = readdir(d)))
            if (strcmp(e->d_name, ".") && strcmp(e->d_name, "..")) {
                char *child = join(path, e->d_name);
                err = remove_tree(child);
                free(child);
            }
        if (d)
            closedir(d);
        if (err || rmdir(path) != 0)
            return err ? err : errno;
        win32_shell_notify(0x10 /* SHCNE_RMDIR */, path, NULL);
        return 0;
    }
    if (unlink(path) != 0)
        return errno;
    win32_shell_notify(0x4 /* SHCNE_DELETE */, path, NULL);
    return 0;
}

int CopyFile(const char *src, const char *dst, int fail_if_exists);
static int copy_tree(const char *src, const char *dst)
{
    struct stat st;
    if (stat(src, &st) != 0)
        return errno;
    if (!S_ISDIR(st.st_mode)) {
        if (!CopyFile(src, dst, 1))
            return errno ? errno : EIO;
        win32_shell_notify(0x2 /* SHCNE_CREATE */, dst, NULL);
        return 0;
    }
    if (mkdir(dst, st.st_mode & 0777) != 0)
        return errno;
    win32_shell_notify(0x8 /* SHCNE_MKDIR */, dst, NULL);
    DIR *d = opendir(src);
    struct dirent *e;
    int err = d ? 0 : errno;
    while (!err && d && (e = readdir(d)))
        if (strcmp(e->d_name, ".") && strcmp(e->d_name, "..")) {
            char *from = join(src, e->d_name), *to = join(dst, e->d_name);
            err = copy_tree(from, to);
            free(from);
            free(to);
        }
    if (d)
        closedir(d);
    return err;
}

/* A free name in dir for name: "name", else "name - Copy", "name - Copy (2)" ... */
static char *free_name(const char *dir, const char *name)
{
    const char *dot = strrchr(name, '.');
    int stem = dot && dot != name ? (int)(dot - name) : (int)strlen(name);
    struct stat st;
    for (int i = 0;; i++) {
        char suffix[32] = "", buf[1024];
        if (i)
            snprintf(suffix, sizeof suffix, i == 1 ? " - Copy" : " - Copy (%d)", i);
        snprintf(buf, sizeof buf, "%.*s%s%s", stem, name, suffix, dot && dot != name ? dot : "");
        char *p = join(dir, buf);
        if (lstat(p, &st) != 0)
            return p;
        free(p);
    }
}

/* Copies the paths into dir, or moves them (cut), each under a free name there. */
static int transfer(const char *dir, char **paths, int count, int cut)
{
    int err = 0;
    for (int i = 0; i < count && !err; i++) {
        char *target = free_name(dir, base_name(paths[i]));
        int folder = is_dir(paths[i]);
        if (cut && rename(paths[i], target) == 0)
            win32_shell_notify(folder ? 0x20000 : 0x1, paths[i], target); /* SHCNE_RENAMEFOLDER/ITEM */
        else if (!cut || errno == EXDEV) {
            err = copy_tree(paths[i], target);
            if (!err && cut)
                err = remove_tree(paths[i]);
        } else
            err = errno;
        free(target);
    }
    return err;
}

static HRESULT paste_into(const char *dir)
{
    pthread_mutex_lock(&clip_lock);
    int err = clip_count ? transfer(dir, clip, clip_count, clip_cut) : ENOENT;
    if (!err && clip_cut) {
        for (int i = 0; i < clip_count; i++)
            free(clip[i]);
        clip_count = 0;
    }
    pthread_mutex_unlock(&clip_lock);
    return err ? HRESULT_FROM_WIN32(win32_error_from_errno(err)) : S_OK;
}

static HRESULT cm_qi(Items *self, const GUID *iid, void **ppv) { return it_qi(self, iid, ppv, &IID_IContextMenu, &IID_IContextMenu2, &IID_IContextMenu3); }

/* The verbs an item set offers, in menu order; NULL stands for a separator. */
static int offered_verbs(Items *self, uint32_t flags, const char **out)
{
    int n = 0, folders = 0, can_rename = self->count == 1, can_delete = self->count > 0, can_link = self->count > 0;
    for (int i = 0; i < self->count; i++) {
        uint32_t a = attributes_of(self->paths[i], 0);
        folders += (a & SFGAO_FOLDER) != 0;
        can_link &= (a & SFGAO_CANLINK) != 0;
        can_rename &= (a & SFGAO_CANRENAME) != 0;
        can_delete &= (a & SFGAO_CANDELETE) != 0;
    }
    out[n++] = "open";
    if (flags & 0x1) /* CMF_DEFAULTONLY */
        return n;
    if (folders == self->count && self->count)
        out[n++] = "explore";
    out[n++] = NULL;
    if (can_delete)
        out[n++] = "cut";
    out[n++] = "copy";
    pthread_mutex_lock(&clip_lock);
    if (self->count == 1 && folders == 1 && clip_count)
        out[n++] = "paste";
    pthread_mutex_unlock(&clip_lock);
    out[n++] = NULL;
    if (can_link)
        out[n++] = "link";
    if (can_delete)
        out[n++] = "delete";
    if (can_rename)
        out[n++] = "rename";
    out[n++] = NULL;
    out[n++] = "properties";
    return n;
}

static const char *verb_text(const char *verb)
{
    static const char *names[][2] = { { "open", "&Open" }, { "explore", "&Explore" }, { "cut", "Cu&t" }, { "copy", "&Copy" }, { "paste", "&Paste" },
                                      { "link", "Create &Shortcut" }, { "delete", "&Delete" }, { "rename", "Rena&me" }, { "properties", "P&roperties" } };
    for (size_t i = 0; i < sizeof names / sizeof *names; i++)
        if (!strcmp(names[i][0], verb))
            return names[i][1];
    return verb;
}

int InsertMenu(void *h, uint32_t position, uint32_t flags, uintptr_t id, const char *text);
int SetMenuDefaultItem(void *h, uint32_t item, uint32_t by_position);
static HRESULT cm_query(Items *self, void *menu, uint32_t index, uint32_t first, uint32_t last, uint32_t flags)
{
    const char *verbs[16];
    int n = offered_verbs(self, flags, verbs), used = 0;
    self->nverbs = 0;
    for (int i = 0; i < n; i++) {
        if (!verbs[i]) {
            if (used && i + 1 < n)
                InsertMenu(menu, index++, 0x400 | 0x800, 0, NULL); /* MF_BYPOSITION | MF_SEPARATOR */
            continue;
        }
        if (first + (uint32_t)self->nverbs > last)
            break;
        InsertMenu(menu, index++, 0x400, first + (uint32_t)self->nverbs, verb_text(verbs[i]));
        if (!self->nverbs)
            SetMenuDefaultItem(menu, first, 0);
        self->verbs[self->nverbs++] = verbs[i];
        used = 1;
    }
    return (HRESULT)(uint16_t)self->nverbs; /* MAKE_HRESULT(SEVERITY_SUCCESS, 0, ids used) */
}

static const char *verb_of(Items *self, uintptr_t id)
{
    if (!self->nverbs) {
        const char *verbs[16];
        int n = offered_verbs(self, 0, verbs);
        for (int i = 0; i < n; i++)
            if (verbs[i])
                self->verbs[self->nverbs++] = verbs[i];
    }
    return id < (uintptr_t)self->nverbs ? self->verbs[id] : NULL;
}

/* The "link" verb: a shortcut "<name>.lnk" beside the item ("<name> (2).lnk" ... when that is
   taken), made and saved by the stand-in's own shell link class, as the shell does. */
static HRESULT make_link(const char *path)
{
    typedef HRESULT (*fn_qi)(void *, const GUID *, void **);
    typedef uint32_t (*fn_release)(void *);
    typedef HRESULT (*fn_set_path)(void *, const char *);
    typedef HRESULT (*fn_save)(void *, const WCHAR *, int);
    void *link = NULL, *persist = NULL;
    HRESULT hr = CoCreateInstance(&CLSID_ShellLink, NULL, 1 /* CLSCTX_INPROC_SERVER */, &IID_IShellLinkA, &link);
    if (hr == S_OK)
        hr = ((fn_set_path)(*(void ***)link)[20])(link, path);
    if (hr == S_OK)
        hr = ((fn_qi)(*(void ***)link)[0])(link, &IID_IPersistFile, &persist);
    if (hr == S_OK) {
        char name[4096];
        struct stat st;
        snprintf(name, sizeof name, "%s.lnk", path);
        for (int i = 2; lstat(name, &st) == 0; i++)
            snprintf(name, sizeof name, "%s (%d).lnk", path, i);
        WCHAR *w = win32_wide_from_utf8(name);
        hr = ((fn_save)(*(void ***)persist)[6])(persist, w, 1);
        free(w);
        ((fn_release)(*(void ***)persist)[2])(persist);
    }
    if (link)
        ((fn_release)(*(void ***)link)[2])(link);
    return hr;
}

typedef struct { uint32_t size, mask; HWND hwnd; const char *verb; const char *params, *dir; int32_t show; uint32_t hotkey; void *icon; } CMINVOKECOMMANDINFO;
intptr_t ShellExecute(HWND hwnd, const char *op, const char *file, const char *params, const char *dir, int show);
static HRESULT cm_invoke(Items *self, const CMINVOKECOMMANDINFO *ici)
{
    if (!ici)
        return E_INVALIDARG;
    const char *verb = (uintptr_t)ici->verb < 0x10000 ? verb_of(self, (uintptr_t)ici->verb) : ici->verb;
    if (!verb)
        return E_INVALIDARG;
    if (!strcasecmp(verb, "open") || !strcasecmp(verb, "explore")) {
        for (int i = 0; i < self->count; i++)
            ShellExecute(ici->hwnd, verb, self->paths[i], ici->params, ici->dir, ici->show);
        return S_OK;
    }
    if (!strcasecmp(verb, "cut") || !strcasecmp(verb, "copy")) {
        pthread_mutex_lock(&clip_lock);
        for (int i = 0; i < clip_count; i++)
            free(clip[i]);
        clip = realloc(clip, sizeof(char *) * (size_t)(self->count ? self->count : 1));
        for (clip_count = 0; clip_count < self->count; clip_count++)
            clip[clip_count] = strdup(self->paths[clip_count]);
        clip_cut = !strcasecmp(verb, "cut");
        pthread_mutex_unlock(&clip_lock);
        return S_OK;
    }
    if (!strcasecmp(verb, "paste"))
        return self->count == 1 && is_dir(self->paths[0]) ? paste_into(self->paths[0]) : E_INVALIDARG;
    if (!strcasecmp(verb, "delete")) {
        int err = 0;
        for (int i = 0; i < self->count && !err; i++)
            err = remove_tree(self->paths[i]);
        return err ? HRESULT_FROM_WIN32(win32_error_from_errno(err)) : S_OK;
    }
    if (!strcasecmp(verb, "link")) {
        HRESULT hr = S_OK;
        for (int i = 0; i < self->count && hr == S_OK; i++)
            hr = make_link(self->paths[i]);
        return hr;
    }
    if (!strcasecmp(verb, "properties"))
        return S_OK; /* no property sheets on this host: nothing to show */
    return E_FAIL;   /* rename belongs to the view that edits the label */
}

static HRESULT cm_command_string(Items *self, uintptr_t id, uint32_t type, uint32_t *reserved, char *out, uint32_t cch)
{
    const char *verb = verb_of(self, id);
    if (!verb)
        return E_INVALIDARG;
    const char *text = (type & 1) ? verb_text(verb) : verb; /* GCS_HELPTEXT: the item's text */
    if (type & 2)                                          /* GCS_VALIDATE */
        return S_OK;
    if (!out || !cch)
        return E_INVALIDARG;
    if (type & 4) { /* GCS_UNICODE */
        WCHAR *w = win32_wide_from_utf8(text);
        size_t n = win32_wlen(w);
        n = n < cch - 1 ? n : cch - 1;
        memcpy(out, w, n * 2);
        ((WCHAR *)out)[n] = 0;
        free(w);
    } else
        snprintf(out, cch, "%s", text);
    return S_OK;
}
static HRESULT cm_menu_msg(Items *self, uint32_t msg, WPARAM wp, LPARAM lp) { return S_OK; }
static HRESULT cm_menu_msg2(Items *self, uint32_t msg, WPARAM wp, LPARAM lp, LRESULT *result)
{
    if (result)
        *result = 0;
    return S_OK;
}
static const void *context_menu_vtbl[] = { cm_qi, it_addref, it_release, cm_query, cm_invoke, cm_command_string, cm_menu_msg, cm_menu_msg2 };

/* IQueryInfo: the tip is the item's type, size and modification date. */
static HRESULT qi_qi(Items *self, const GUID *iid, void **ppv) { return it_qi(self, iid, ppv, &IID_IQueryInfo, NULL, NULL); }
static HRESULT qi_tip(Items *self, uint32_t flags, WCHAR **tip)
{
    if (!tip)
        return E_POINTER;
    *tip = NULL;
    struct stat st;
    if (!self->count || stat(self->paths[0], &st) != 0)
        return E_FAIL;
    char type[96], size[48] = "", date[64], buf[256];
    type_name(self->paths[0], S_ISDIR(st.st_mode), type, sizeof type);
    if (!S_ISDIR(st.st_mode))
        format_size((uint64_t)st.st_size, size, sizeof size);
    struct tm tm;
    localtime_r(&st.st_mtime, &tm);
    strftime(date, sizeof date, "%Y-%m-%d %H:%M", &tm);
    snprintf(buf, sizeof buf, "Type: %s\n%s%s%sDate modified: %s", type, *size ? "Size: " : "", size, *size ? "\n" : "", date);
    *tip = win32_wide_from_utf8(buf);
    return S_OK;
}
static HRESULT qi_flags(Items *self, uint32_t *flags)
{
    if (flags)
        *flags = 0;
    return S_OK;
}
static const void *query_info_vtbl[] = { qi_qi, it_addref, it_release, qi_tip, qi_flags };

/* IExtractImage of a file: its picture (what libgdiplus reads), scaled to fit the size asked for,
   or else its type icon at that size. */
static HRESULT ei_qi(Items *self, const GUID *iid, void **ppv) { return it_qi(self, iid, ppv, &IID_IExtractImage, NULL, NULL); }
static HRESULT ei_location(Items *self, WCHAR *path, uint32_t cch, uint32_t *priority, const int32_t *size, uint32_t depth, uint32_t *flags)
{
    if (!size)
        return E_INVALIDARG;
    self->cx = size[0];
    self->cy = size[1];
    WCHAR *w = win32_wide_from_utf8(self->paths[0]);
    size_t n = win32_wlen(w);
    if (path && cch) {
        n = n < cch - 1 ? n : cch - 1;
        memcpy(path, w, n * 2);
        path[n] = 0;
    }
    free(w);
    return S_OK;
}
static void *type_icon(const char *path);
int DestroyIcon(void *h);
static HRESULT ei_extract(Items *self, void **bitmap)
{
    if (!bitmap)
        return E_POINTER;
    *bitmap = win32_bitmap_from_file(self->paths[0], self->cx, self->cy);
    if (!*bitmap) { /* no picture: the file's type icon at the size asked for */
        void *icon = type_icon(self->paths[0]);
        *bitmap = icon ? win32_gdiplus_scaled(icon, self->cx, self->cy) : NULL;
        DestroyIcon(icon);
    }
    return *bitmap ? S_OK : E_FAIL;
}
static const void *extract_image_vtbl[] = { ei_qi, it_addref, it_release, ei_location, ei_extract };

/* ---- drag and drop: the items' data object, which gives their paths as a file drop (in the
   clipboard format Mono numbers CF_HDROP by, as the managed data objects ask by Mono's numbers),
   and a folder's drop target, which copies the dropped paths into the folder or moves them ---- */

typedef struct { uint16_t cf; void *ptd; uint32_t aspect; int32_t index; uint32_t tymed; } FORMATETC;
typedef struct { uint32_t tymed; void *handle; void *unk; } STGMEDIUM;
typedef struct { uint32_t files; int32_t x, y; int32_t nc, wide; } DROPFILES;
typedef struct { int32_t x, y; } POINTL;
#define TYMED_HGLOBAL 1
#define DV_E_FORMATETC ((HRESULT)0x80040064)
#define OLE_E_ADVISENOTSUPPORTED ((HRESULT)0x80040003)
#define DROPEFFECT_COPY 1u
#define DROPEFFECT_MOVE 2u
#define MK_SHIFT 0x4u
#define MK_CONTROL 0x8u

static uint16_t file_drop_format(void)
{
    static int cf;
    if (!cf)
        win32_managed_call("Dragging", "FileDropFormat", 0, NULL, &cf, sizeof cf);
    return (uint16_t)cf;
}
/* The file drop's format, as the data object gives it and a drop target asks for it. */
static FORMATETC file_drop(void)
{
    return (FORMATETC){ file_drop_format(), NULL, 1 /* DVASPECT_CONTENT */, -1, TYMED_HGLOBAL };
}

static HRESULT do_qi(Items *self, const GUID *iid, void **ppv) { return it_qi(self, iid, ppv, &IID_IDataObject, NULL, NULL); }
static HRESULT do_query(Items *self, const FORMATETC *f)
{
    return f && f->cf == file_drop_format() && (f->tymed & TYMED_HGLOBAL) ? S_OK : DV_E_FORMATETC;
}
void *GlobalAlloc(uint32_t flags, int32_t n);
static HRESULT do_get(Items *self, const FORMATETC *f, STGMEDIUM *m)
{
    if (!m)
        return E_POINTER;
    if (do_query(self, f) != S_OK)
        return DV_E_FORMATETC;
    size_t size = sizeof(DROPFILES) + 1;
    for (int i = 0; i < self->count; i++)
        size += strlen(self->paths[i]) + 1;
    DROPFILES *drop = GlobalAlloc(0x40 /* GMEM_ZEROINIT */, (int32_t)size);
    drop->files = sizeof(DROPFILES);
    char *p = (char *)(drop + 1);
    for (int i = 0; i < self->count; i++)
        p = stpcpy(p, self->paths[i]) + 1;
    m->tymed = TYMED_HGLOBAL;
    m->handle = drop;
    m->unk = NULL;
    return S_OK;
}
static HRESULT do_get_here(Items *self, const FORMATETC *f, STGMEDIUM *m) { return E_NOTIMPL; }
static HRESULT do_canonical(Items *self, const FORMATETC *in, FORMATETC *out) { return E_NOTIMPL; }
static HRESULT do_set(Items *self, const FORMATETC *f, STGMEDIUM *m, int release) { return E_NOTIMPL; }
/* The formats the data object gives (IEnumFORMATETC): its one file drop. */
static const GUID IID_IEnumFORMATETC = { 0x00000103, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
typedef struct { const void *vtbl; int refs, pos; } Formats;
static const void *formats_vtbl[];
static Formats *formats_new(int pos)
{
    Formats *e = calloc(1, sizeof *e);
    e->vtbl = formats_vtbl;
    e->refs = 1;
    e->pos = pos;
    return e;
}
static HRESULT ef_qi(Formats *self, const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    *ppv = win32_guid_eq(iid, &IID_IUnknown) || win32_guid_eq(iid, &IID_IEnumFORMATETC) ? self : NULL;
    if (!*ppv)
        return E_NOINTERFACE;
    __sync_add_and_fetch(&self->refs, 1);
    return S_OK;
}
static uint32_t ef_addref(Formats *self) { return (uint32_t)__sync_add_and_fetch(&self->refs, 1); }
static uint32_t ef_release(Formats *self)
{
    int r = __sync_sub_and_fetch(&self->refs, 1);
    if (r == 0)
        free(self);
    return (uint32_t)r;
}
static HRESULT ef_next(Formats *self, uint32_t celt, FORMATETC *out, uint32_t *fetched)
{
    uint32_t n = 0;
    for (; n < celt && self->pos < 1; n++, self->pos++)
        out[n] = file_drop();
    if (fetched)
        *fetched = n;
    return n == celt ? S_OK : S_FALSE;
}
static HRESULT ef_skip(Formats *self, uint32_t celt)
{
    uint32_t n = self->pos < 1 ? (celt < 1 ? celt : 1) : 0;
    self->pos += (int)n;
    return n == celt ? S_OK : S_FALSE;
}
static HRESULT ef_reset(Formats *self)
{
    self->pos = 0;
    return S_OK;
}
static HRESULT ef_clone(Formats *self, Formats **out)
{
    if (!out)
        return E_POINTER;
    *out = formats_new(self->pos);
    return S_OK;
}
static const void *formats_vtbl[] = { ef_qi, ef_addref, ef_release, ef_next, ef_skip, ef_reset, ef_clone };

static HRESULT do_enum(Items *self, uint32_t direction, void **out)
{
    if (!out)
        return E_POINTER;
    *out = direction == 1 /* DATADIR_GET */ ? formats_new(0) : NULL;
    return *out ? S_OK : E_NOTIMPL;
}
static HRESULT do_advise(Items *self, const FORMATETC *f, uint32_t advf, void *sink, uint32_t *conn) { return OLE_E_ADVISENOTSUPPORTED; }
static HRESULT do_unadvise(Items *self, uint32_t conn) { return OLE_E_ADVISENOTSUPPORTED; }
static HRESULT do_enum_advise(Items *self, void **out) { return OLE_E_ADVISENOTSUPPORTED; }
static const void *data_object_vtbl[] = { do_qi, it_addref, it_release, do_get, do_get_here, do_query, do_canonical, do_set, do_enum,
                                          do_advise, do_unadvise, do_enum_advise };

/* A folder's drop target: its one path is the folder (the desktop's own directory for the
   desktop); the dropped paths are read from the data object's file drop. */
uint32_t DragQueryFile(void *hdrop, uint32_t index, char *out, uint32_t cch);
void ReleaseStgMedium(STGMEDIUM *m);
typedef HRESULT (*get_data_fn)(void *, const FORMATETC *, STGMEDIUM *);
static char **dropped_paths(void *data, int *count)
{
    FORMATETC f = file_drop();
    STGMEDIUM m = { 0, NULL, NULL };
    *count = 0;
    if (!data || ((get_data_fn)(*(void ***)data)[3])(data, &f, &m) != S_OK || !m.handle)
        return NULL;
    uint32_t n = DragQueryFile(m.handle, 0xFFFFFFFFu, NULL, 0);
    char **paths = calloc(n ? n : 1, sizeof(char *));
    for (uint32_t i = 0; i < n; i++) {
        char buf[4096];
        DragQueryFile(m.handle, i, buf, sizeof buf);
        paths[(*count)++] = win32_unix_path(buf);
    }
    ReleaseStgMedium(&m);
    return paths;
}

static void drop_forget(Items *self)
{
    for (int i = 1; i < self->count; i++)
        free(self->paths[i]);
    self->count = 1;
}

static void drop_read(Items *self, void *data)
{
    int n;
    char **paths = dropped_paths(data, &n);
    drop_forget(self);
    self->paths = realloc(self->paths, sizeof(char *) * (size_t)(n + 1));
    for (int i = 0; i < n; i++)
        self->paths[self->count++] = paths[i];
    free(paths);
}

/* Ctrl copies, Shift moves, else a copy where the source allows it; nothing is dropped into
   itself or below itself, nor moved to the folder it is in, nor copied there unless Ctrl asks. */
static uint32_t drop_effect(Items *self, uint32_t keys, uint32_t ok)
{
    const char *dir = self->paths[0];
    uint32_t effect = (keys & MK_CONTROL) ? DROPEFFECT_COPY : (keys & MK_SHIFT) ? DROPEFFECT_MOVE : (ok & DROPEFFECT_COPY) ? DROPEFFECT_COPY : DROPEFFECT_MOVE;
    if (self->count < 2 || !is_dir(dir))
        return 0;
    for (int i = 1; i < self->count; i++) {
        const char *p = self->paths[i], *slash = strrchr(p, '/');
        size_t n = strlen(p), parent = slash == p ? 1 : (size_t)(slash - p);
        if (!strncmp(dir, p, n) && (!dir[n] || dir[n] == '/' || n == 1))
            return 0; /* the folder itself, or one below it */
        if (strlen(dir) == parent && !strncmp(p, dir, parent) && !(keys & MK_CONTROL))
            return 0; /* already there */
    }
    return effect & ok;
}

static HRESULT dt_qi(Items *self, const GUID *iid, void **ppv) { return it_qi(self, iid, ppv, &IID_IDropTarget, NULL, NULL); }
static HRESULT dt_enter(Items *self, void *data, uint32_t keys, POINTL pt, uint32_t *effect)
{
    if (!effect)
        return E_INVALIDARG;
    drop_read(self, data);
    *effect = drop_effect(self, keys, *effect);
    return S_OK;
}
static HRESULT dt_over(Items *self, uint32_t keys, POINTL pt, uint32_t *effect)
{
    if (!effect)
        return E_INVALIDARG;
    *effect = drop_effect(self, keys, *effect);
    return S_OK;
}
static HRESULT dt_leave(Items *self)
{
    drop_forget(self);
    return S_OK;
}
static HRESULT dt_drop(Items *self, void *data, uint32_t keys, POINTL pt, uint32_t *effect)
{
    if (!effect)
        return E_INVALIDARG;
    drop_read(self, data);
    *effect = drop_effect(self, keys, *effect);
    int err = *effect ? transfer(self->paths[0], self->paths + 1, self->count - 1, *effect == DROPEFFECT_MOVE) : 0;
    drop_forget(self);
    return err ? HRESULT_FROM_WIN32(win32_error_from_errno(err)) : S_OK;
}
static const void *drop_target_vtbl[] = { dt_qi, it_addref, it_release, dt_enter, dt_over, dt_leave, dt_drop };

static void *drop_target_new(const char *dir)
{
    Items *it = items_new(drop_target_vtbl, NULL, 0, NULL);
    it->paths[it->count++] = *dir ? strdup(dir) : desktop_dir();
    return it;
}

static HRESULT f_ui_object(Folder *self, HWND owner, uint32_t cidl, const uint8_t **apidl, const GUID *iid, uint32_t *reserved, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    *ppv = NULL;
    if (win32_guid_eq(iid, &IID_IDropTarget) && cidl == 1 && apidl) {
        char *path = win32_pidl_path(self->path, apidl[0]);
        if (is_dir(path))
            *ppv = drop_target_new(path);
        free(path);
        return *ppv ? S_OK : E_NOINTERFACE;
    }
    const void *vtbl = win32_guid_eq(iid, &IID_IContextMenu) || win32_guid_eq(iid, &IID_IContextMenu2) || win32_guid_eq(iid, &IID_IContextMenu3)
        ? context_menu_vtbl : win32_guid_eq(iid, &IID_IQueryInfo) && cidl == 1 ? query_info_vtbl
        : win32_guid_eq(iid, &IID_IExtractImage) && cidl == 1 && apidl && !item_is_folder(apidl[0]) ? extract_image_vtbl
        : win32_guid_eq(iid, &IID_IDataObject) ? data_object_vtbl : NULL;
    if (!vtbl || !cidl || !apidl)
        return vtbl ? E_INVALIDARG : E_NOINTERFACE;
    *ppv = items_new(vtbl, self->path, cidl, apidl);
    return S_OK;
}

static HRESULT f_display_name(Folder *self, const uint8_t *pidl, uint32_t flags, STRRET *sr)
{
    if (!sr)
        return E_POINTER;
    /* Names come from the pidl alone, as they do on Windows: an item just deleted keeps them. */
    char *path = win32_pidl_path(self->path, pidl);
    const uint8_t *last = pidl_last(pidl);
    if (!*path) {
        if (flags & SHGDN_FORPARSING) {
            char *d = desktop_dir();
            set_strret(sr, d);
            free(d);
        } else
            set_strret(sr, display_name(path));
    } else if ((flags & SHGDN_FORPARSING) && (!(flags & SHGDN_INFOLDER) || (last && last[2] == KIND_ROOT)))
        set_strret(sr, path);
    else
        set_strret(sr, display_name(path));
    free(path);
    return S_OK;
}

static HRESULT f_set_name(Folder *self, HWND hwnd, const uint8_t *pidl, const WCHAR *name, uint32_t flags, uint8_t **out)
{
    if (out)
        *out = NULL;
    if (!name || !pidl || item_cb(pidl) < 3)
        return E_INVALIDARG;
    char *newname = win32_utf8_from_wide(name, -1);
    if (!*newname || strchr(newname, '/') || strchr(newname, '\\') || !strcmp(newname, ".") || !strcmp(newname, "..")) {
        free(newname);
        SetLastError(123); /* ERROR_INVALID_NAME */
        return HRESULT_FROM_WIN32(123);
    }
    char *oldpath = win32_pidl_path(self->path, pidl);
    char *slash = strrchr(oldpath, '/');
    char *dir = slash && slash != oldpath ? strndup(oldpath, (size_t)(slash - oldpath)) : strdup("/");
    char *newpath = join(dir, newname);
    HRESULT hr = S_OK;
    struct stat st;
    if (strcmp(oldpath, newpath) && lstat(newpath, &st) == 0)
        hr = HRESULT_FROM_WIN32(183); /* ERROR_ALREADY_EXISTS */
    else if (rename(oldpath, newpath) != 0)
        hr = HRESULT_FROM_WIN32(win32_error_from_errno(errno));
    if (hr == S_OK) {
        int folder = is_dir(newpath);
        if (out) {
            size_t len = 0;
            *out = pidl_append(NULL, &len, folder ? KIND_FOLDER : KIND_FILE, newname);
        }
        win32_shell_notify(folder ? 0x20000 /* SHCNE_RENAMEFOLDER */ : 0x1 /* SHCNE_RENAMEITEM */, oldpath, newpath);
    }
    free(newname);
    free(oldpath);
    free(dir);
    free(newpath);
    return hr;
}

/* IShellFolder2: details by column (0 name, 1 size, 2 type, 3 modified) and by property id. */
static HRESULT f_search_guid(Folder *self, GUID *g) { return E_NOTIMPL; }
static HRESULT f_enum_searches(Folder *self, void **ppv)
{
    if (ppv)
        *ppv = NULL;
    return E_NOTIMPL;
}
static HRESULT f_default_column(Folder *self, uint32_t res, uint32_t *sort, uint32_t *display)
{
    if (sort)
        *sort = 0;
    if (display)
        *display = 0;
    return S_OK;
}
static const uint32_t column_pid[] = { 10, 12, 4, 14 };     /* PID_STG_NAME, SIZE, STORAGETYPE, WRITETIME */
static const uint32_t column_state[] = { 0x11, 0x12, 0x11, 0x13 }; /* SHCOLSTATE_TYPE_* | ONBYDEFAULT */
static HRESULT f_default_column_state(Folder *self, uint32_t column, uint32_t *flags)
{
    if (column >= 4 || !flags)
        return E_INVALIDARG;
    *flags = column_state[column];
    return S_OK;
}

typedef struct { uint16_t vt, r1, r2, r3; union { uint64_t ull; double d; void *p; uint32_t ul; } v; void *rec; } VARIANT;
typedef struct { GUID fmtid; uint32_t pid; } SHCOLUMNID;
typedef struct { int32_t fmt, cx; STRRET str; } SHELLDETAILS;
int32_t GetFileAttributes(const char *name);

static HRESULT item_stat(Folder *self, const uint8_t *pidl, char **path, struct stat *st)
{
    *path = win32_pidl_path(self->path, pidl);
    if (!**path || stat(*path, st) != 0) {
        HRESULT hr = **path ? HRESULT_FROM_WIN32(win32_error_from_errno(errno)) : E_INVALIDARG;
        free(*path);
        *path = NULL;
        return hr;
    }
    return S_OK;
}

static HRESULT f_details_ex(Folder *self, const uint8_t *pidl, const SHCOLUMNID *scid, VARIANT *v)
{
    if (!scid || !v)
        return E_POINTER;
    if (!win32_guid_eq(&scid->fmtid, &FMTID_Storage))
        return E_INVALIDARG;
    char *path;
    struct stat st;
    HRESULT hr = item_stat(self, pidl, &path, &st);
    if (hr != S_OK)
        return hr;
    memset(v, 0, 16);
    int folder = S_ISDIR(st.st_mode);
    char buf[128];
    WCHAR *w = NULL;
    switch (scid->pid) {
    case 10: /* name */
        w = win32_wide_from_utf8(display_name(path));
        break;
    case 4: /* type */
        type_name(path, folder, buf, sizeof buf);
        w = win32_wide_from_utf8(buf);
        break;
    case 12: /* size */
        if (folder)
            hr = E_FAIL;
        else {
            v->vt = 21; /* VT_UI8 */
            v->v.ull = (uint64_t)st.st_size;
        }
        break;
    case 14: { /* modified, as an OLE date in local time */
        struct tm tm;
        localtime_r(&st.st_mtime, &tm);
        v->vt = 7; /* VT_DATE */
        v->v.d = (double)(st.st_mtime + tm.tm_gmtoff) / 86400.0 + 25569.0;
        break;
    }
    case 13: /* attributes */
        v->vt = 19; /* VT_UI4 */
        v->v.ul = (uint32_t)GetFileAttributes(path);
        break;
    default:
        hr = E_INVALIDARG;
    }
    if (w) {
        v->vt = 8; /* VT_BSTR */
        v->v.p = win32_bstr(w);
        free(w);
    }
    free(path);
    return hr;
}


static HRESULT f_details_of(Folder *self, const uint8_t *pidl, uint32_t column, SHELLDETAILS *sd)
{
    static const char *titles[] = { "Name", "Size", "Type", "Date Modified" };
    static const int formats[] = { 0, 1, 0, 0 }, widths[] = { 30, 12, 20, 18 };
    if (!sd)
        return E_POINTER;
    if (column >= 4)
        return E_FAIL;
    sd->fmt = formats[column];
    sd->cx = widths[column];
    if (!pidl) {
        set_strret(&sd->str, titles[column]);
        return S_OK;
    }
    char *path = win32_pidl_path(self->path, pidl);
    struct stat st;
    int ok = *path && stat(path, &st) == 0;
    char buf[128] = "";
    if (column == 0)
        snprintf(buf, sizeof buf, "%s", display_name(path));
    else if (!ok)
        buf[0] = 0;
    else if (column == 1) {
        if (!S_ISDIR(st.st_mode))
            format_size((uint64_t)st.st_size, buf, sizeof buf);
    } else if (column == 2)
        type_name(path, S_ISDIR(st.st_mode), buf, sizeof buf);
    else {
        struct tm tm;
        localtime_r(&st.st_mtime, &tm);
        strftime(buf, sizeof buf, "%Y-%m-%d %H:%M", &tm);
    }
    set_strret(&sd->str, buf);
    free(path);
    return S_OK;
}

static HRESULT f_map_column(Folder *self, uint32_t column, SHCOLUMNID *scid)
{
    if (column >= 4 || !scid)
        return E_FAIL;
    scid->fmtid = FMTID_Storage;
    scid->pid = column_pid[column];
    return S_OK;
}

static const void *folder_vtbl[] = {
    f_qi, f_addref, f_release,
    f_parse, f_enum, f_bind, f_bind_storage, f_compare, f_create_view, f_attributes, f_ui_object,
    f_display_name, f_set_name,
    f_search_guid, f_enum_searches, f_default_column, f_default_column_state, f_details_ex,
    f_details_of, f_map_column
};

static Folder *desktop;

HRESULT SHGetDesktopFolder(void **ppshf)
{
    if (!ppshf)
        return E_POINTER;
    static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
    pthread_mutex_lock(&mu);
    if (!desktop)
        desktop = folder_new(""); /* lives as long as the process: one reference kept here */
    pthread_mutex_unlock(&mu);
    f_addref(desktop);
    *ppshf = desktop;
    return S_OK;
}

HRESULT SHGetMalloc(void **ppMalloc)
{
    if (!ppMalloc)
        return E_POINTER;
    *ppMalloc = win32_malloc_object();
    return S_OK;
}

/* ---- paths and special folders ---- */

int SHGetPathFromIDList(const uint8_t *pidl, char *out)
{
    if (!pidl || !out)
        return 0;
    char *path = win32_pidl_path(NULL, pidl);
    if (!*path) {
        free(path);
        path = desktop_dir();
    }
    int ok = strlen(path) < 260;
    snprintf(out, 260, "%s", ok ? path : "");
    free(path);
    return ok;
}

static char *xdg_dir(const char *env, const char *fallback)
{
    const char *e = env ? getenv(env) : NULL;
    return e && *e == '/' ? strdup(e) : join(home_dir(), fallback);
}

/* The directory behind a CSIDL, or NULL for a folder this host lacks. */
static char *special_path(int csidl, int create)
{
    char *p = NULL;
    switch (csidl & 0xFF) {
    case 0x00: case 0x10: return desktop_dir();       /* DESKTOP, DESKTOPDIRECTORY */
    case 0x11: return strdup("/");                    /* DRIVES */
    case 0x28: return strdup(home_dir());             /* PROFILE */
    case 0x05:                                        /* PERSONAL */
        p = join(home_dir(), "Documents");
        if (!is_dir(p) && !create) {
            free(p);
            p = strdup(home_dir());
        }
        break;
    case 0x1A: p = xdg_dir("XDG_CONFIG_HOME", ".config"); break;      /* APPDATA */
    case 0x1C: p = xdg_dir("XDG_DATA_HOME", ".local/share"); break;   /* LOCAL_APPDATA */
    case 0x20: p = xdg_dir("XDG_CACHE_HOME", ".cache"); break;        /* INTERNET_CACHE */
    case 0x0D: p = join(home_dir(), "Music"); break;
    case 0x0E: p = join(home_dir(), "Videos"); break;
    case 0x27: p = join(home_dir(), "Pictures"); break;
    case 0x15: p = join(home_dir(), "Templates"); break;
    default: return NULL;
    }
    if (!is_dir(p) && !(create && mkdir(p, 0777) == 0)) {
        free(p);
        return NULL;
    }
    return p;
}

HRESULT SHGetSpecialFolderLocation(HWND owner, int csidl, uint8_t **ppidl)
{
    if (!ppidl)
        return E_INVALIDARG;
    *ppidl = NULL;
    if ((csidl & 0xFF) == 0) {
        *ppidl = pidl_empty();
        return S_OK;
    }
    char *p = special_path(csidl, (csidl & 0x8000) != 0);
    if (!p)
        return E_FAIL;
    *ppidl = win32_pidl_from_path(p);
    free(p);
    return *ppidl ? S_OK : E_FAIL;
}

int SHGetSpecialFolderPath(HWND owner, char *out, int csidl, int create)
{
    char *p = out ? special_path(csidl, create) : NULL;
    if (!p || strlen(p) >= 260) {
        free(p);
        return 0;
    }
    strcpy(out, p);
    free(p);
    return 1;
}

/* ---- SHGetFileInfo and the system image list ---- */

static char **icon_keys;
static int icon_count;
static void *system_lists[5]; /* large 32, small 16, extra large 48, -, jumbo 256 */
static const int system_sizes[5] = { 32, 16, 48, 0, 256 };
static pthread_mutex_t icon_lock = PTHREAD_MUTEX_INITIALIZER;

static void *system_list(int which)
{
    if (which < 0 || which > 4 || !system_sizes[which])
        return NULL;
    pthread_mutex_lock(&icon_lock);
    if (!system_lists[which]) {
        int s = system_sizes[which];
        system_lists[which] = win32_imagelist_create(s, s, 0x21, icon_count, 8); /* ILC_COLOR32|ILC_MASK */
        for (int i = 0; i < icon_count; i++)
            win32_imagelist_add(system_lists[which]);
    }
    void *l = system_lists[which];
    pthread_mutex_unlock(&icon_lock);
    return l;
}

/* The index of an icon kind in the system image lists, added on first use. */
static int icon_index(const char *key)
{
    pthread_mutex_lock(&icon_lock);
    int i = 0;
    while (i < icon_count && strcmp(icon_keys[i], key))
        i++;
    if (i == icon_count) {
        icon_keys = realloc(icon_keys, sizeof(char *) * (size_t)(icon_count + 1));
        icon_keys[icon_count++] = strdup(key);
        for (int l = 0; l < 5; l++)
            if (system_lists[l])
                win32_imagelist_add(system_lists[l]);
    }
    pthread_mutex_unlock(&icon_lock);
    return i;
}

static void icon_key(const char *path, int folder, int open, char *out, size_t cap)
{
    if (!*path)
        snprintf(out, cap, "desktop");
    else if (!strcmp(path, "/"))
        snprintf(out, cap, "drive");
    else if (folder)
        snprintf(out, cap, open ? "folder-open" : "folder");
    else {
        const char *dot = strrchr(base_name(path), '.');
        size_t o = 0;
        if (dot && dot[1])
            for (const char *c = dot; *c && o + 1 < cap; c++)
                out[o++] = (char)tolower((unsigned char)*c);
        else
            for (const char *c = "file"; *c; c++)
                out[o++] = *c;
        out[o] = 0;
    }
}

typedef struct { void *icon; int32_t index; uint32_t attrs; char name[260]; char type[80]; } SHFILEINFO;

#define SHGFI_SMALLICON 0x1
#define SHGFI_OPENICON 0x2
#define SHGFI_PIDL 0x8
#define SHGFI_USEFILEATTRIBUTES 0x10
#define SHGFI_OVERLAYINDEX 0x40
#define SHGFI_ICON 0x100
#define SHGFI_DISPLAYNAME 0x200
#define SHGFI_TYPENAME 0x400
#define SHGFI_ATTRIBUTES 0x800
#define SHGFI_SYSICONINDEX 0x4000
#define SHGFI_ATTR_SPECIFIED 0x20000

intptr_t SHGetFileInfo(const void *item, uint32_t file_attrs, SHFILEINFO *info, uint32_t cb, uint32_t flags)
{
    if (!item)
        return 0;
    char *path = (flags & SHGFI_PIDL) ? win32_pidl_path(NULL, item) : win32_unix_path(item);
    int folder;
    struct stat st;
    const uint8_t *last = (flags & SHGFI_PIDL) ? pidl_last(item) : NULL;
    if (flags & SHGFI_USEFILEATTRIBUTES)
        folder = (file_attrs & 0x10) != 0;
    else if (!*path || stat(path, &st) == 0 || lstat(path, &st) == 0)
        folder = !*path || S_ISDIR(st.st_mode);
    else if (last) /* an item no longer on disk: what its pidl says */
        folder = last[2] != KIND_FILE;
    else {
        win32_error_from_errno(errno);
        free(path);
        return 0;
    }
    int link = !(flags & SHGFI_USEFILEATTRIBUTES) && *path && (attributes_of(path, 0) & SFGAO_LINK);
    intptr_t result = 1;
    if (info) {
        if (flags & SHGFI_DISPLAYNAME)
            snprintf(info->name, sizeof info->name, "%s", display_name(path));
        if (flags & SHGFI_TYPENAME) {
            if (!*path)
                info->type[0] = 0;
            else
                type_name(path, folder, info->type, sizeof info->type);
        }
        if (flags & SHGFI_ATTRIBUTES) {
            uint32_t a = (flags & SHGFI_USEFILEATTRIBUTES) ? (folder ? SFGAO_FOLDER : 0) : attributes_of(path, 0xFFFFFFFFu);
            info->attrs = (flags & SHGFI_ATTR_SPECIFIED) ? (a & info->attrs) : a;
        }
        if (flags & (SHGFI_SYSICONINDEX | SHGFI_ICON)) {
            char key[64];
            icon_key(path, folder, (flags & SHGFI_OPENICON) != 0, key, sizeof key);
            info->index = icon_index(key);
            if ((flags & SHGFI_OVERLAYINDEX) && link)
                info->index |= 2 << 24; /* the shortcut overlay */
        }
        if (flags & SHGFI_ICON) {
            int s = (flags & SHGFI_SMALLICON) ? 16 : 32;
            info->icon = win32_icon_create(s, s);
        }
    }
    if (flags & SHGFI_SYSICONINDEX)
        result = (intptr_t)system_list((flags & SHGFI_SMALLICON) ? 1 : 0);
    free(path);
    return result;
}

/* A file's type icon, as SHGetFileInfo gives it. */
static void *type_icon(const char *path)
{
    SHFILEINFO info;
    memset(&info, 0, sizeof info);
    return SHGetFileInfo(path, 0, &info, sizeof info, SHGFI_ICON) ? info.icon : NULL;
}

HRESULT SHGetImageList(int which, const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    *ppv = system_list(which);
    return *ppv ? S_OK : E_INVALIDARG;
}

/* SHGDFIL_FINDDATA: the item's WIN32_FIND_DATA, for a folder of this stand-in. */
int win32_find_data(const char *path, void *fd);
HRESULT SHGetDataFromIDList(void *folder, const uint8_t *pidl, int format, void *data, int cb)
{
    if (format != 1 || !data || !win32_is_folder(folder))
        return E_INVALIDARG;
    char *path = win32_pidl_path(win32_folder_path(folder), pidl);
    HRESULT hr = *path && win32_find_data(path, data) ? S_OK : E_FAIL;
    free(path);
    return hr;
}

/* ---- change notifications ---- */

typedef struct reg {
    int id;
    HWND hwnd;
    int sources, events, recursive, domain;
    int home; /* the folder is named under the desktop's home item */
    uint32_t msg;
    char *path; /* "" watches everything */
    struct reg *next;
} reg;
static reg *regs;
static int next_reg = 1;
static pthread_mutex_t reg_lock = PTHREAD_MUTEX_INITIALIZER;

typedef struct { uint8_t *pidl; int recursive; } NOTIFYENTRY;

#define SHCNRF_INTERRUPTLEVEL 0x1
#define SHCNRF_SHELLLEVEL 0x2
static void unwatch(int wd, int remove);

int SHChangeNotifyRegister(HWND hwnd, int sources, int events, uint32_t msg, int count, const NOTIFYENTRY *entries)
{
    if (!hwnd || count < 1 || !entries)
        return 0;
    pthread_mutex_lock(&reg_lock);
    int id = next_reg++;
    for (int i = 0; i < count; i++) {
        reg *r = calloc(1, sizeof *r);
        r->id = id;
        r->hwnd = hwnd;
        r->sources = sources;
        r->events = events;
        r->msg = msg;
        r->domain = win32_mono_domain(); /* file system notices are posted in the caller's domain */
        r->recursive = entries[i].recursive;
        r->path = entries[i].pidl ? win32_pidl_path(NULL, entries[i].pidl) : strdup("");
        r->home = entries[i].pidl && item_cb(entries[i].pidl) >= 3 && entries[i].pidl[2] == KIND_ROOT
            && strcmp((const char *)entries[i].pidl + 3, "/");
        r->next = regs;
        regs = r;
    }
    pthread_mutex_unlock(&reg_lock);
    for (int i = 0; i < count && (sources & SHCNRF_INTERRUPTLEVEL); i++) {
        char *path = entries[i].pidl ? win32_pidl_path(NULL, entries[i].pidl) : strdup("");
        watch_folder(path);
        free(path);
    }
    return id;
}

int SHChangeNotifyDeregister(int id)
{
    int found = 0, interrupt = 0;
    pthread_mutex_lock(&reg_lock);
    for (reg **r = &regs; *r;) {
        if ((*r)->id == id) {
            reg *d = *r;
            *r = d->next;
            free(d->path);
            free(d);
            found = 1;
        } else {
            interrupt |= (*r)->sources & SHCNRF_INTERRUPTLEVEL;
            r = &(*r)->next;
        }
    }
    pthread_mutex_unlock(&reg_lock);
    if (!interrupt)
        unwatch(-1, 1); /* no one asks for the file system's notices any more */
    return found;
}

static int watched(const reg *r, const char *path)
{
    if (!path)
        return 0;
    if (!*r->path)
        return 1;
    size_t n = strlen(r->path);
    if (!strcmp(r->path, "/"))
        n = 0;
    if (strncmp(path, r->path, n) || (path[n] && path[n] != '/'))
        return 0;
    if (!path[n] || r->recursive)
        return 1;
    return strchr(path + n + 1, '/') == NULL; /* a direct child */
}

/* Each window whose registration watches the item and takes notices of that level gets its message
   with wParam pointing at the two absolute pidls and lParam the event: the old delivery form the
   controls read. The shell's own notices (SHCNRF_ShellLevel, from SHChangeNotify) come later,
   posted to the window's queue, unless the caller flushes (SHCNF_FLUSH), when they are sent at
   once; the file system's (SHCNRF_InterruptLevel, from the watcher below) are posted in the
   application domain that registered. The pidls of the last deliveries are kept alive until the
   handlers have surely run. */
/* Events about folders (and drives): their items are folders, on disk or no longer there.
   SHCNE_MEDIAINSERTED/REMOVED, DRIVEREMOVED, DRIVEADD, NETSHARE/UNSHARE, MKDIR, RMDIR,
   UPDATEDIR, DRIVEADDGUI, RENAMEFOLDER. */
#define FOLDER_EVENTS (0x20 | 0x40 | 0x80 | 0x100 | 0x200 | 0x400 | 0x8 | 0x10 | 0x1000 | 0x10000 | 0x20000)
#define KEEP 512
static uint8_t *kept[KEEP];
static int kept_next;

/* A path below the home folder as the chain under the desktop's home item: the alias the shell
   announces a change by too, since a view of a folder there holds that chain. */
static int under_home(const char *path)
{
    size_t n = strlen(home_dir());
    return path && strcmp(home_dir(), "/") && !strncmp(path, home_dir(), n) && (!path[n] || path[n] == '/');
}
static uint8_t *notice_pidl(const char *path, int folder, int home)
{
    if (!path || !home || !under_home(path))
        return path ? pidl_from_path_kind(path, folder) : NULL;
    char **parts, **top;
    int n = split_path(path, &parts), k = split_path(home_dir(), &top);
    uint8_t *below = pidl_for_parts(parts, n, k, folder);
    size_t len = 0, size = win32_pidl_size(below);
    uint8_t *pidl = pidl_append(NULL, &len, KIND_ROOT, home_dir());
    pidl = realloc(pidl, len + size);
    memcpy(pidl + len, below, size);
    free(below);
    for (int i = 0; i < n || i < k; i++) {
        if (i < n)
            free(parts[i]);
        if (i < k)
            free(top[i]);
    }
    free(parts);
    free(top);
    return pidl;
}

static void notify(int event, const char *path1, const char *path2, int flush, int level)
{
    typedef struct { HWND hwnd; uint32_t msg; int domain, home; } target;
    target *t = NULL;
    int n = 0;
    pthread_mutex_lock(&reg_lock);
    for (reg *r = regs; r; r = r->next)
        if ((r->events & event) && (r->sources & level) && ((!path1 && !path2) || watched(r, path1) || watched(r, path2))) {
            /* a registration of the whole desktop hears a change below home by both names */
            for (int home = r->home; home <= (r->home || (!*r->path && (under_home(path1) || under_home(path2)))); home++) {
                t = realloc(t, sizeof *t * (size_t)(n + 1));
                t[n].hwnd = r->hwnd;
                t[n].domain = r->domain;
                t[n].home = home;
                t[n++].msg = r->msg;
            }
        }
    pthread_mutex_unlock(&reg_lock);
    for (int i = 0; i < n; i++) {
        if (level == SHCNRF_INTERRUPTLEVEL && !win32_mono_enter_domain(t[i].domain))
            continue;
        uint8_t **pidls = calloc(2, sizeof *pidls);
        pidls[0] = notice_pidl(path1, (event & FOLDER_EVENTS) != 0, t[i].home);
        pidls[1] = notice_pidl(path2, (event & FOLDER_EVENTS) != 0, t[i].home);
        if (flush)
            win32_mono_send(t[i].hwnd, t[i].msg, (WPARAM)pidls, (LPARAM)event);
        else
            win32_mono_post(t[i].hwnd, t[i].msg, (WPARAM)pidls, (LPARAM)event);
        pthread_mutex_lock(&reg_lock);
        uint8_t **old = (uint8_t **)kept[kept_next];
        kept[kept_next] = (uint8_t *)pidls;
        kept_next = (kept_next + 1) % KEEP;
        pthread_mutex_unlock(&reg_lock);
        if (old) {
            free(old[0]);
            free(old[1]);
            free(old);
        }
    }
    free(t);
}

/* ---- the file system's own changes (interrupt level): inotify watches the folder of each
   registration that asks for them and, below a recursive one, each folder the namespace lists
   (what a view shows: the whole tree under "/" cannot be watched). A watcher thread, which never
   enters Mono, reads the changes and hands each batch to a short-lived thread that posts them as
   MKDIR, RMDIR, CREATE, DELETE and RENAMEITEM/RENAMEFOLDER notices. ---- */

typedef struct watch { int wd; char *path; struct watch *next; } watch;
static watch *watches;
static int inotify_fd = -1;
static pthread_mutex_t watch_lock = PTHREAD_MUTEX_INITIALIZER;

static void *fs_watcher(void *arg);

/* Watches a folder when an interrupt-level registration covers it: its own folder, or one below
   it when it is recursive. */
static void watch_folder(const char *path)
{
    int wanted = 0;
    pthread_mutex_lock(&reg_lock);
    for (reg *r = regs; r && !wanted; r = r->next)
        wanted = (r->sources & SHCNRF_INTERRUPTLEVEL) && (r->recursive ? watched(r, path) : !strcmp(r->path, path));
    pthread_mutex_unlock(&reg_lock);
    if (!wanted || !is_dir(path))
        return;
    pthread_mutex_lock(&watch_lock);
    if (inotify_fd < 0 && (inotify_fd = inotify_init1(IN_CLOEXEC)) >= 0) {
        pthread_t th;
        pthread_create(&th, NULL, fs_watcher, NULL);
        pthread_detach(th);
    }
    int wd = inotify_fd >= 0 ? inotify_add_watch(inotify_fd, path, IN_CREATE | IN_DELETE | IN_MOVED_FROM | IN_MOVED_TO | IN_ONLYDIR) : -1;
    watch *w = watches;
    while (w && w->wd != wd)
        w = w->next;
    if (wd >= 0 && !w) {
        w = calloc(1, sizeof *w);
        w->wd = wd;
        w->path = strdup(path);
        w->next = watches;
        watches = w;
    }
    pthread_mutex_unlock(&watch_lock);
}

/* Forgets a watch (all of them for wd -1), and stops watching when asked. */
static void unwatch(int wd, int remove)
{
    pthread_mutex_lock(&watch_lock);
    for (watch **w = &watches; *w;) {
        if (wd == -1 || (*w)->wd == wd) {
            watch *d = *w;
            *w = d->next;
            if (remove)
                inotify_rm_watch(inotify_fd, d->wd);
            free(d->path);
            free(d);
        } else
            w = &(*w)->next;
    }
    pthread_mutex_unlock(&watch_lock);
}

typedef struct { int count; struct { int event; char *path1, *path2; } *changes; } fs_batch;

static void *fs_deliver(void *arg)
{
    fs_batch *b = arg;
    for (int i = 0; i < b->count; i++)
        notify(b->changes[i].event, b->changes[i].path1, b->changes[i].path2, 0, SHCNRF_INTERRUPTLEVEL);
    return NULL;
}

static char *watched_path(int wd, const char *name)
{
    char *full = NULL;
    pthread_mutex_lock(&watch_lock);
    for (watch *w = watches; w && !full; w = w->next)
        if (w->wd == wd)
            full = join(w->path, name);
    pthread_mutex_unlock(&watch_lock);
    return full;
}

static void *fs_watcher(void *arg)
{
    char buf[16384] __attribute__((aligned(__alignof__(struct inotify_event))));
    for (;;) {
        ssize_t len = read(inotify_fd, buf, sizeof buf);
        if (len < 0 && errno == EINTR)
            continue;
        if (len <= 0)
            return NULL;
        fs_batch b = { 0, NULL };
        for (char *p = buf; p < buf + len; p += sizeof(struct inotify_event) + ((struct inotify_event *)p)->len) {
            struct inotify_event *ev = (struct inotify_event *)p;
            if (ev->mask & IN_IGNORED)
                unwatch(ev->wd, 0); /* the folder is gone */
            char *path = ev->len && (ev->mask & (IN_CREATE | IN_DELETE | IN_MOVED_FROM | IN_MOVED_TO)) ? watched_path(ev->wd, ev->name) : NULL;
            if (!path)
                continue;
            int folder = (ev->mask & IN_ISDIR) != 0, event = (ev->mask & (IN_CREATE | IN_MOVED_TO)) ? (folder ? 0x8 : 0x2) : (folder ? 0x10 : 0x4);
            char *path2 = NULL;
            for (char *q = p + sizeof(struct inotify_event) + ev->len; (ev->mask & IN_MOVED_FROM) && !path2 && q < buf + len;
                 q += sizeof(struct inotify_event) + ((struct inotify_event *)q)->len) {
                struct inotify_event *to = (struct inotify_event *)q;
                if ((to->mask & IN_MOVED_TO) && to->cookie == ev->cookie && to->len && (path2 = watched_path(to->wd, to->name))) {
                    to->mask = 0; /* taken into the rename */
                    event = folder ? 0x20000 : 0x1;
                }
            }
            b.changes = realloc(b.changes, sizeof *b.changes * (size_t)(b.count + 1));
            b.changes[b.count].event = event;
            b.changes[b.count].path1 = path;
            b.changes[b.count++].path2 = path2;
        }
        pthread_t th;
        if (b.count && pthread_create(&th, NULL, fs_deliver, &b) == 0)
            pthread_join(th, NULL);
        for (int i = 0; i < b.count; i++) {
            free(b.changes[i].path1);
            free(b.changes[i].path2);
        }
        free(b.changes);
    }
}

void win32_shell_notify(int event, const char *path1, const char *path2)
{
    notify(event, path1, path2, 0, SHCNRF_SHELLLEVEL);
}

#define SHCNF_IDLIST 0
#define SHCNF_PATHA 1
#define SHCNF_PATHW 5
void SHChangeNotify(int event, uint32_t flags, const void *item1, const void *item2)
{
    const void *items[2] = { item1, item2 };
    char *paths[2] = { NULL, NULL };
    uint32_t type = flags & 0xFF;
    for (int i = 0; i < 2; i++) {
        if (!items[i])
            continue;
        if (type == SHCNF_IDLIST)
            paths[i] = win32_pidl_path(NULL, items[i]);
        else if (type == SHCNF_PATHA)
            paths[i] = win32_unix_path(items[i]);
        else if (type == SHCNF_PATHW) {
            char *u = win32_utf8_from_wide(items[i], -1);
            paths[i] = win32_unix_path(u);
            free(u);
        }
    }
    notify(event, paths[0], paths[1], (flags & 0x1000) != 0, SHCNRF_SHELLLEVEL); /* SHCNF_FLUSH */
    free(paths[0]);
    free(paths[1]);
}

/* ---- the rest of shell32 on the jobs' paths ---- */

/* Starts nothing: answers as for success (a value above 32). */
intptr_t ShellExecute(HWND hwnd, const char *op, const char *file, const char *params, const char *dir, int show)
{
    return file ? 42 : 2;
}

/* shell32 and comctl32 both export DllGetVersion; the stand-in serves the 6.0 API of both. */
typedef struct { uint32_t size, major, minor, build, platform; } DLLVERSIONINFO;
HRESULT DllGetVersion(DLLVERSIONINFO *v)
{
    if (!v)
        return E_POINTER;
    v->major = 6;
    v->minor = 0;
    v->build = 0;
    v->platform = 2; /* DLLVER_PLATFORM_NT */
    return S_OK;
}

/* No dialog on this host: the user is taken to have cancelled. */
void *SHBrowseForFolder(void *bi) { return NULL; }

/* DROPFILES (above): offset of the file list, point, nc flag, wide flag; then NUL-separated
   names. hdrop is its HGLOBAL. */
void *GlobalLock(void *h);
uint32_t DragQueryFile(void *hdrop, uint32_t index, char *out, uint32_t cch)
{
    const DROPFILES *drop = GlobalLock(hdrop);
    if (!drop)
        return 0;
    const uint8_t *p = (const uint8_t *)drop + drop->files;
    uint32_t i = 0;
    for (;;) {
        char *name;
        size_t step;
        if (drop->wide) {
            const WCHAR *w = (const WCHAR *)p;
            if (!*w)
                break;
            name = win32_utf8_from_wide(w, -1);
            step = (win32_wlen(w) + 1) * 2;
        } else {
            if (!*p)
                break;
            name = strdup((const char *)p);
            step = strlen((const char *)p) + 1;
        }
        if (i == index) {
            uint32_t len = (uint32_t)strlen(name);
            if (out && cch) {
                snprintf(out, cch, "%s", name);
                len = len < cch - 1 ? len : cch - 1;
            }
            free(name);
            return len;
        }
        free(name);
        p += step;
        i++;
    }
    return index == 0xFFFFFFFFu ? i : 0;
}

HRESULT SHCreateItemFromIDList(const uint8_t *pidl, const GUID *iid, void **ppv)
{
    if (ppv)
        *ppv = NULL;
    return E_NOTIMPL;
}

