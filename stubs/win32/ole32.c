/* Stand-in for the Windows API under Mono (ole32.dll, oleaut32.dll): not part of the product.
   The task allocator is malloc/free, the allocator Mono's Marshal.AllocCoTaskMem/FreeCoTaskMem
   use, so IMalloc.Free, CoTaskMemFree and Marshal.FreeCoTaskMem free the same blocks. */
#include <stdlib.h>
#include <string.h>
#include <malloc.h>
#include "win32.h"

const GUID IID_IUnknown = { 0x00000000, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IMalloc = { 0x00000002, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

int win32_guid_eq(const GUID *a, const GUID *b) { return a && b && memcmp(a, b, sizeof(GUID)) == 0; }

void *win32_alloc(size_t n) { return malloc(n ? n : 1); }
void win32_free(void *p) { free(p); }

void *CoTaskMemAlloc(size_t n) { return win32_alloc(n); }
void *CoTaskMemRealloc(void *p, size_t n) { return realloc(p, n ? n : 1); }
void CoTaskMemFree(void *p) { free(p); }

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
static void *m_realloc(Malloc *self, void *p, int32_t cb) { return CoTaskMemRealloc(p, (size_t)(uint32_t)cb); }
static void m_free(Malloc *self, void *p) { free(p); }
static int32_t m_getsize(Malloc *self, void *p) { return p ? (int32_t)malloc_usable_size(p) : -1; }
static int32_t m_didalloc(Malloc *self, void *p) { return p ? -1 : -1; } /* -1: cannot tell */
static void m_heapmin(Malloc *self) { malloc_trim(0); }
static const void *malloc_vtbl[] = { m_qi, m_addref, m_release, m_alloc, m_realloc, m_free, m_getsize, m_didalloc, m_heapmin };
static Malloc the_malloc = { malloc_vtbl };

void *win32_malloc_object(void) { return &the_malloc; }

HRESULT CoGetMalloc(uint32_t ctx, void **ppMalloc)
{
    if (!ppMalloc)
        return E_POINTER;
    *ppMalloc = &the_malloc;
    return S_OK;
}

HRESULT CoInitializeEx(void *reserved, uint32_t flags) { return S_OK; }
HRESULT CoInitialize(void *reserved) { return S_OK; }
HRESULT OleInitialize(void *reserved) { return S_OK; }
void CoUninitialize(void) { }

/* No COM classes are registered on this host. */
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t ctx, const GUID *iid, void **ppv)
{
    if (ppv)
        *ppv = NULL;
    return REGDB_E_CLASSNOTREG;
}

/* Drag and drop registration is plain: nothing drags between windows here. */
HRESULT RegisterDragDrop(HWND hwnd, void *target) { return S_OK; }
HRESULT RevokeDragDrop(HWND hwnd) { return S_OK; }
#define DRAGDROP_S_CANCEL 0x00040101
HRESULT DoDragDrop(void *data, void *source, uint32_t ok, uint32_t *effect)
{
    if (effect)
        *effect = 0;
    return DRAGDROP_S_CANCEL;
}

/* STGMEDIUM: tymed, handle, pUnkForRelease. TYMED_HGLOBAL (1) blocks are GlobalAlloc's (malloc). */
typedef struct { uint32_t tymed; void *handle; void **unk; } STGMEDIUM;
void ReleaseStgMedium(STGMEDIUM *m)
{
    if (!m)
        return;
    if (m->unk) {
        uint32_t (*release)(void *) = (uint32_t (*)(void *))((void **)*m->unk)[2];
        release(m->unk);
    } else if (m->tymed == 1)
        free(m->handle);
    m->tymed = 0;
    m->handle = NULL;
    m->unk = NULL;
}

/* oleaut32: BSTRs as Mono reads and frees them (a 4-byte length before the characters, the
   block freed with g_free); VARIANTs with the types GetDetailsEx hands out. */
WCHAR *SysAllocStringLen(const WCHAR *s, uint32_t len)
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
WCHAR *SysAllocString(const WCHAR *s) { return s ? SysAllocStringLen(s, (uint32_t)win32_wlen(s)) : NULL; }
void SysFreeString(WCHAR *s)
{
    if (s)
        free((uint8_t *)s - 4);
}
uint32_t SysStringLen(const WCHAR *s) { return s ? *(const uint32_t *)((const uint8_t *)s - 4) / 2 : 0; }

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
