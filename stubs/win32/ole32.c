/* Stand-in for the Windows API under Mono (ole32.dll, oleaut32.dll): not part of the product.
   The task allocator is malloc/free, the allocator Mono's Marshal.AllocCoTaskMem/FreeCoTaskMem
   use, so IMalloc.Free and Marshal.FreeCoTaskMem free the same blocks. */
#include <stdlib.h>
#include <string.h>
#include <malloc.h>
#include <stdio.h>
#include <time.h>
#include <unistd.h>
#include "win32.h"

const GUID IID_IUnknown = { 0x00000000, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IMalloc = { 0x00000002, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

int win32_guid_eq(const GUID *a, const GUID *b) { return a && b && memcmp(a, b, sizeof(GUID)) == 0; }

void *win32_alloc(size_t n) { return malloc(n ? n : 1); }
void win32_free(void *p) { free(p); }


/* IMalloc: one static object; AddRef/Release count nothing since it lives as long as the process. */
typedef struct { const void *vtbl; } Malloc;
static HRESULT m_qi(Malloc *self, const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    if (win32_guid_eq(iid, &IID_IUnknown) || win32_guid_eq(iid, &IID_IMalloc)) {
        *ppv = self;
        return S_OK;
    }
    *ppv = NULL;
    return E_NOINTERFACE;
}
static uint32_t m_addref(Malloc *self) { return 1; }
static uint32_t m_release(Malloc *self) { return 1; }
static void *m_alloc(Malloc *self, int32_t cb) { return win32_alloc((size_t)(uint32_t)cb); }
static void *m_realloc(Malloc *self, void *p, int32_t cb) { return realloc(p, cb ? (size_t)(uint32_t)cb : 1); }
static void m_free(Malloc *self, void *p) { free(p); }
static int32_t m_getsize(Malloc *self, void *p) { return p ? (int32_t)malloc_usable_size(p) : -1; }
static int32_t m_didalloc(Malloc *self, void *p) { return p ? -1 : -1; } /* -1: cannot tell */
static void m_heapmin(Malloc *self) { malloc_trim(0); }
static const void *malloc_vtbl[] = { m_qi, m_addref, m_release, m_alloc, m_realloc, m_free, m_getsize, m_didalloc, m_heapmin };
static Malloc the_malloc = { malloc_vtbl };

void *win32_malloc_object(void) { return &the_malloc; }


HRESULT CoInitializeEx(void *reserved, uint32_t flags) { return S_OK; }

/* COM classes: those the stand-in's files register with win32_add_class (from a constructor
   function, as the control models do); any other class is not registered on this host. */
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define MAX_CLASSES 32
static struct { GUID clsid; win32_class_proc create; } classes[MAX_CLASSES];
static int class_count;

void win32_add_class(const GUID *clsid, win32_class_proc create)
{
    if (class_count < MAX_CLASSES) {
        classes[class_count].clsid = *clsid;
        classes[class_count++].create = create;
    }
}

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t ctx, const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    *ppv = NULL;
    for (int i = 0; i < class_count; i++)
        if (win32_guid_eq(clsid, &classes[i].clsid))
            return outer ? (HRESULT)0x80040110 /* CLASS_E_NOAGGREGATION */ : classes[i].create(iid, ppv);
    return REGDB_E_CLASSNOTREG;
}

/* Drag and drop: the IDropTarget each window registered, and DoDragDrop's modal loop. The loop
   follows the pointer, the buttons and keys as Mono's X driver knows them and the window under
   the pointer (managed/Dragging.cs, which lets Mono handle its messages meanwhile and keeps the
   mouse and keys from the windows); it asks the source whether to go on and gives it feedback,
   and calls the target registered for the window under the pointer, or for its nearest ancestor
   that has one, with the key state and screen point. A target is held without a reference of
   its own: when a managed target's count drops from native code, Mono leaves a handle to it
   behind that fails the unload of its application domain; the controls keep their targets for
   as long as they are registered. */
#define DRAGDROP_S_DROP 0x00040100
#define DRAGDROP_S_CANCEL 0x00040101
#define DRAGDROP_E_NOTREGISTERED ((HRESULT)0x80040100)
#define DRAGDROP_E_ALREADYREGISTERED ((HRESULT)0x80040101)
#define VTBL(obj, i) ((*(void ***)(obj))[i])
typedef struct { int32_t x, y; } POINTL;
typedef HRESULT (*leave_fn)(void *);
typedef HRESULT (*enter_fn)(void *, void *, uint32_t, POINTL, uint32_t *);
typedef HRESULT (*over_fn)(void *, uint32_t, POINTL, uint32_t *);
typedef HRESULT (*continue_fn)(void *, int32_t, uint32_t);
typedef HRESULT (*feedback_fn)(void *, uint32_t);
static struct { HWND hwnd; void *target; } *drop_targets;
static int drop_target_count;

static int drop_target_index(HWND hwnd)
{
    for (int i = 0; i < drop_target_count; i++)
        if (drop_targets[i].hwnd == hwnd)
            return i;
    return -1;
}

HRESULT RegisterDragDrop(HWND hwnd, void *target)
{
    if (!hwnd || !target)
        return E_INVALIDARG;
    if (drop_target_index(hwnd) >= 0)
        return DRAGDROP_E_ALREADYREGISTERED;
    drop_targets = realloc(drop_targets, sizeof *drop_targets * (size_t)(drop_target_count + 1));
    drop_targets[drop_target_count].hwnd = hwnd;
    drop_targets[drop_target_count++].target = target;
    return S_OK;
}

HRESULT RevokeDragDrop(HWND hwnd)
{
    int i = drop_target_index(hwnd);
    if (i < 0)
        return DRAGDROP_E_NOTREGISTERED;
    drop_targets[i] = drop_targets[--drop_target_count];
    return S_OK;
}

/* The target registered for hwnd or its nearest ancestor, NULL where none is. */
static void *drop_target_at(HWND hwnd)
{
    for (; hwnd; hwnd = win32_mono_parent(hwnd)) {
        int i = drop_target_index(hwnd);
        if (i >= 0)
            return drop_targets[i].target;
    }
    return NULL;
}

HRESULT DoDragDrop(void *data, void *source, uint32_t ok, uint32_t *effect)
{
    if (!data || !source || !effect)
        return E_INVALIDARG;
    void *target = NULL;
    uint32_t keys = 0, chosen = 0;
    POINTL pt = { 0, 0 };
    HRESULT hr;
    for (;;) {
        int x = 0, y = 0, k = 0;
        uint8_t escape = 0;
        HWND under = NULL;
        void *args[4] = { &x, &y, &k, &escape };
        if (!win32_managed_call("Dragging", "Poll", 4, args, &under, sizeof under)) {
            hr = DRAGDROP_S_CANCEL;
            break;
        }
        keys = (uint32_t)k;
        pt.x = x;
        pt.y = y;
        hr = ((continue_fn)VTBL(source, 3))(source, escape, keys);
        if (hr != S_OK)
            break;
        void *now = drop_target_at(under);
        chosen = ok;
        if (now != target) {
            if (target)
                ((leave_fn)VTBL(target, 5))(target); /* DragLeave */
            target = now;
            if (target)
                ((enter_fn)VTBL(target, 3))(target, data, keys, pt, &chosen);
        } else if (target)
            ((over_fn)VTBL(target, 4))(target, keys, pt, &chosen);
        if (!target)
            chosen = 0;
        ((feedback_fn)VTBL(source, 4))(source, chosen);
        usleep(10000);
    }
    if (target && hr == DRAGDROP_S_DROP && chosen) {
        chosen = ok;
        ((enter_fn)VTBL(target, 6))(target, data, keys, pt, &chosen); /* Drop */
    } else {
        if (target)
            ((leave_fn)VTBL(target, 5))(target);
        chosen = 0;
        if (hr == DRAGDROP_S_DROP)
            hr = DRAGDROP_S_CANCEL;
    }
    *effect = chosen;
    return hr;
}

/* STGMEDIUM: tymed, handle, pUnkForRelease. TYMED_HGLOBAL (1) blocks are GlobalAlloc's. */
void *GlobalFree(void *h);
typedef struct { uint32_t tymed; void *handle; void **unk; } STGMEDIUM;
void ReleaseStgMedium(STGMEDIUM *m)
{
    if (!m)
        return;
    if (m->unk) {
        uint32_t (*release)(void *) = (uint32_t (*)(void *))((void **)*m->unk)[2];
        release(m->unk);
    } else if (m->tymed == 1)
        GlobalFree(m->handle);
    m->tymed = 0;
    m->handle = NULL;
    m->unk = NULL;
}

/* oleaut32: BSTRs as Mono reads and frees them (a 4-byte length before the characters, the
   block freed with g_free); VARIANTs with the types GetDetailsEx hands out. */
static WCHAR *SysAllocStringLen(const WCHAR *s, uint32_t len)
{
    uint8_t *b = malloc(4 + (size_t)len * 2 + 2);
    if (!b)
        return NULL;
    *(uint32_t *)b = len * 2;
    WCHAR *w = (WCHAR *)(b + 4);
    if (s)
        memcpy(w, s, (size_t)len * 2);
    else
        memset(w, 0, (size_t)len * 2);
    w[len] = 0;
    return w;
}
WCHAR *win32_bstr(const WCHAR *s) { return s ? SysAllocStringLen(s, (uint32_t)win32_wlen(s)) : NULL; }
static void SysFreeString(WCHAR *s)
{
    if (s)
        free((uint8_t *)s - 4);
}
static uint32_t SysStringLen(const WCHAR *s) { return s ? *(const uint32_t *)((const uint8_t *)s - 4) / 2 : 0; }

typedef struct { uint16_t vt, r1, r2, r3; union { int64_t ll; double d; void *p; int32_t l; } v; void *rec; } VARIANT;
#define VT_BSTR 8
#define VT_UNKNOWN 13
#define VT_DISPATCH 9
void VariantInit(VARIANT *v)
{
    if (v)
        memset(v, 0, 16);
}
HRESULT VariantClear(VARIANT *v)
{
    if (!v)
        return E_INVALIDARG;
    if (v->vt == VT_BSTR)
        SysFreeString(v->v.p);
    else if ((v->vt == VT_UNKNOWN || v->vt == VT_DISPATCH) && v->v.p) {
        uint32_t (*release)(void *) = (uint32_t (*)(void *))(*(void ***)v->v.p)[2];
        release(v->v.p);
    }
    memset(v, 0, 16);
    return S_OK;
}

/* SAFEARRAY: dims, features, element size, locks, data, then the bounds (count, lower bound)
   of each dimension, the last dimension first. */
typedef struct { uint16_t dims, features; uint32_t element, locks; void *data; struct { uint32_t count; int32_t lower; } bounds[1]; } SAFEARRAY;
#define DISP_E_BADINDEX ((HRESULT)0x8002000B)
HRESULT SafeArrayAccessData(SAFEARRAY *sa, void **data)
{
    if (!sa || !data)
        return E_INVALIDARG;
    sa->locks++;
    *data = sa->data;
    return S_OK;
}
HRESULT SafeArrayUnaccessData(SAFEARRAY *sa)
{
    if (!sa || !sa->locks)
        return E_INVALIDARG;
    sa->locks--;
    return S_OK;
}
HRESULT SafeArrayGetLBound(SAFEARRAY *sa, uint32_t dim, int32_t *lower)
{
    if (!sa || !lower || dim < 1 || dim > sa->dims)
        return sa && lower ? DISP_E_BADINDEX : E_INVALIDARG;
    *lower = sa->bounds[sa->dims - dim].lower;
    return S_OK;
}
HRESULT SafeArrayGetUBound(SAFEARRAY *sa, uint32_t dim, int32_t *upper)
{
    if (!sa || !upper || dim < 1 || dim > sa->dims)
        return sa && upper ? DISP_E_BADINDEX : E_INVALIDARG;
    *upper = sa->bounds[sa->dims - dim].lower + (int32_t)sa->bounds[sa->dims - dim].count - 1;
    return S_OK;
}

/* To a string (VT_BSTR) from the types the stand-in's details hand out. */
#define DISP_E_TYPEMISMATCH ((HRESULT)0x80020005)
HRESULT VariantChangeType(VARIANT *dst, const VARIANT *src, uint16_t flags, uint16_t vt)
{
    if (!dst || !src)
        return E_INVALIDARG;
    if (vt != VT_BSTR)
        return DISP_E_TYPEMISMATCH;
    char buf[64];
    switch (src->vt) {
    case VT_BSTR:
        if (dst != src) {
            VARIANT copy = *src;
            VariantClear(dst);
            dst->vt = VT_BSTR;
            dst->v.p = SysAllocStringLen(copy.v.p, SysStringLen(copy.v.p));
        }
        return S_OK;
    case 2: snprintf(buf, sizeof buf, "%d", (int16_t)src->v.l); break;             /* VT_I2 */
    case 3: case 22: snprintf(buf, sizeof buf, "%d", src->v.l); break;             /* VT_I4, VT_INT */
    case 19: case 23: snprintf(buf, sizeof buf, "%u", (uint32_t)src->v.l); break;  /* VT_UI4, VT_UINT */
    case 20: snprintf(buf, sizeof buf, "%lld", (long long)src->v.ll); break;       /* VT_I8 */
    case 21: snprintf(buf, sizeof buf, "%llu", (unsigned long long)src->v.ll); break; /* VT_UI8 */
    case 5: snprintf(buf, sizeof buf, "%g", src->v.d); break;                      /* VT_R8 */
    case 11: snprintf(buf, sizeof buf, "%s", src->v.l & 0xFFFF ? "True" : "False"); break; /* VT_BOOL */
    case 7: { /* VT_DATE: days since 1899-12-30, as local time */
        double d = src->v.d;
        time_t t = (time_t)((d - 25569.0) * 86400.0 + (d >= 25569.0 ? 0.5 : -0.5));
        struct tm tm;
        gmtime_r(&t, &tm);
        strftime(buf, sizeof buf, "%Y-%m-%d %H:%M", &tm);
        break;
    }
    default:
        return DISP_E_TYPEMISMATCH;
    }
    WCHAR *w = win32_wide_from_utf8(buf);
    if (dst == src || dst->vt != 0)
        VariantClear(dst);
    dst->vt = VT_BSTR;
    dst->v.p = win32_bstr(w);
    free(w);
    return S_OK;
}
