/* Stand-in for the Windows API under Mono (gdi32.dll, msimg32.dll, uxtheme.dll and user32's
   device-context calls): not part of the product. Plain drawing: device contexts, bitmaps,
   brushes and fonts are handles that keep what the code sets (sizes, colours, selections);
   no pixels are drawn anywhere. A bitmap is a libgdiplus bitmap of its size, as Mono's own
   bitmap handles are (Bitmap.GetHbitmap), so that Image.FromHbitmap takes it; a picture file read
   by libgdiplus becomes one (thumbnails). Themes are on when Mono renders with visual styles. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>
#include <stddef.h>
#include <pthread.h>
#include "win32.h"

enum { OBJ_PEN = 1, OBJ_BRUSH = 2, OBJ_DC = 3, OBJ_FONT = 6, OBJ_BITMAP = 7 };

typedef struct gdiobj {
    void *handle; /* itself, or a device context handed out by someone else (Mono) */
    int type;
    int w, h, bpp;          /* bitmaps */
    int gdiplus;            /* the handle is a libgdiplus bitmap */
    uint32_t color;         /* brushes */
    int32_t font_height;    /* fonts */
    struct gdiobj *sel[8];  /* device contexts: selected objects by type */
    uint32_t bk, text;
    int map_mode, stretch_mode, bk_mode;
    int screen;             /* GetDC (1) or GetWindowDC (2): the screen's pixels, at wnd's place */
    HWND wnd;
    struct gdiobj *next;
} gdiobj;
static gdiobj *objs;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER, stock_lock = PTHREAD_MUTEX_INITIALIZER;

static gdiobj *find(void *h)
{
    gdiobj *found = NULL;
    pthread_mutex_lock(&lock);
    for (gdiobj *o = objs; o && !found; o = o->next)
        if (o->handle == h)
            found = o;
    pthread_mutex_unlock(&lock);
    return found;
}

static gdiobj *add(int type, void *handle)
{
    gdiobj *o = calloc(1, sizeof *o);
    o->type = type;
    o->handle = handle ? handle : o;
    o->bk = 0xFFFFFF;
    o->map_mode = 1;     /* MM_TEXT */
    o->stretch_mode = 1; /* BLACKONWHITE */
    o->bk_mode = 2;      /* OPAQUE */
    pthread_mutex_lock(&lock);
    o->next = objs;
    objs = o;
    pthread_mutex_unlock(&lock);
    return o;
}

static void drop(gdiobj *o)
{
    pthread_mutex_lock(&lock);
    for (gdiobj **p = &objs; *p; p = &(*p)->next)
        if (*p == o) {
            *p = o->next;
            break;
        }
    pthread_mutex_unlock(&lock);
    free(o);
}

/* A device context: one of ours, or one handed out elsewhere, whose state starts here. */
static gdiobj *dc_of(void *h)
{
    if (!h)
        return NULL;
    gdiobj *o = find(h);
    if (!o)
        o = add(OBJ_DC, h);
    return o->type == OBJ_DC ? o : NULL;
}

/* libgdiplus, which Mono's System.Drawing has loaded. */
typedef int (*fn_scan0)(int, int, int, int, void *, void **);
typedef int (*fn_image)(void *);
typedef int (*fn_image_uint)(void *, uint32_t *);
typedef int (*fn_thumbnail)(void *, uint32_t, uint32_t, void **, void *, void *);
typedef int (*fn_load)(const WCHAR *, void **);
static fn_scan0 gdip_create;
static fn_image gdip_dispose;
static fn_image_uint gdip_type, gdip_width, gdip_height;
static fn_thumbnail gdip_thumbnail;
static fn_load gdip_load;
static int gdiplus(void)
{
    static void *lib;
    if (!lib && (lib = dlopen("libgdiplus.so.0", RTLD_LAZY))) {
        gdip_create = (fn_scan0)dlsym(lib, "GdipCreateBitmapFromScan0");
        gdip_dispose = (fn_image)dlsym(lib, "GdipDisposeImage");
        gdip_type = (fn_image_uint)dlsym(lib, "GdipGetImageType");
        gdip_width = (fn_image_uint)dlsym(lib, "GdipGetImageWidth");
        gdip_height = (fn_image_uint)dlsym(lib, "GdipGetImageHeight");
        gdip_thumbnail = (fn_thumbnail)dlsym(lib, "GdipGetImageThumbnail");
        gdip_load = (fn_load)dlsym(lib, "GdipLoadImageFromFile");
    }
    return gdip_create && gdip_dispose && gdip_type && gdip_width && gdip_height && gdip_thumbnail && gdip_load;
}

/* libgdiplus bitmaps, which bitmap and icon handles are here as in Mono: a new one of a size, the
   size of one (0 when h is none), a copy scaled to a size, and freeing one. */
void *win32_gdiplus_new(int w, int h)
{
    void *bitmap = NULL;
    return gdiplus() && gdip_create(w, h, 0, 0x26200A /* PixelFormat32bppARGB */, NULL, &bitmap) == 0 ? bitmap : NULL;
}
int win32_gdiplus_size(void *h, int *w, int *hgt)
{
    uint32_t type = 0, uw = 0, uh = 0;
    if ((uintptr_t)h < 0x10000 || !gdiplus() || gdip_type(h, &type) || type != 1 /* ImageTypeBitmap */
        || gdip_width(h, &uw) || gdip_height(h, &uh))
        return 0;
    *w = (int)uw;
    *hgt = (int)uh;
    return 1;
}
void *win32_gdiplus_scaled(void *h, int w, int hgt)
{
    void *copy = NULL;
    return w > 0 && hgt > 0 && gdiplus() && gdip_thumbnail(h, (uint32_t)w, (uint32_t)hgt, &copy, NULL, NULL) == 0 ? copy : NULL;
}
void win32_gdiplus_free(void *h)
{
    if (h && gdiplus())
        gdip_dispose(h);
}

/* A handle that is not ours: a bitmap handed out by Mono (a libgdiplus bitmap) is kept from
   here on like one of ours; anything else is unknown. */
static gdiobj *find_or_adopt(void *h)
{
    gdiobj *o = find(h);
    int w, hgt;
    if (o || !win32_gdiplus_size(h, &w, &hgt))
        return o;
    o = add(OBJ_BITMAP, h);
    o->w = w;
    o->h = hgt;
    o->bpp = 32;
    o->gdiplus = 1;
    return o;
}

static gdiobj *new_bitmap(int w, int h, int bpp)
{
    void *bitmap = win32_gdiplus_new(w, h);
    gdiobj *b = add(OBJ_BITMAP, bitmap);
    b->gdiplus = bitmap != NULL;
    b->w = w;
    b->h = h;
    b->bpp = bpp;
    return b;
}

/* A picture file that libgdiplus reads (PNG, JPEG, BMP, GIF ...) as a new bitmap handle, scaled
   to fit cx by cy with its proportions kept; NULL when the file is no picture. */
void *win32_bitmap_from_file(const char *path, int cx, int cy)
{
    WCHAR *name = win32_wide_from_utf8(path);
    void *image = NULL, *scaled = NULL;
    uint32_t w = 0, h = 0;
    if (gdiplus() && gdip_load(name, &image) == 0 && !gdip_width(image, &w) && !gdip_height(image, &h) && w && h) {
        int fit_width = (uint64_t)w * (uint32_t)cy >= (uint64_t)h * (uint32_t)cx;
        int tw = fit_width ? cx : (int)((uint64_t)w * (uint32_t)cy / h), th = fit_width ? (int)((uint64_t)h * (uint32_t)cx / w) : cy;
        scaled = win32_gdiplus_scaled(image, tw > 0 ? tw : 1, th > 0 ? th : 1);
    }
    free(name);
    if (image)
        gdip_dispose(image);
    return scaled ? find_or_adopt(scaled)->handle : NULL;
}

/* A new memory DC holds the one stock 1x1 monochrome bitmap, which DeleteObject leaves. */
static gdiobj *stock_bitmap;
void *CreateCompatibleDC(void *dc)
{
    gdiobj *o = add(OBJ_DC, NULL);
    pthread_mutex_lock(&stock_lock);
    if (!stock_bitmap)
        stock_bitmap = new_bitmap(1, 1, 1);
    pthread_mutex_unlock(&stock_lock);
    o->sel[OBJ_BITMAP] = stock_bitmap;
    return o->handle;
}
int DeleteDC(void *h)
{
    gdiobj *o = find(h);
    if (!o || o->type != OBJ_DC)
        return 0;
    drop(o);
    return 1;
}
static void *screen_dc(HWND hwnd, int screen)
{
    gdiobj *o = add(OBJ_DC, NULL);
    o->screen = screen;
    o->wnd = hwnd;
    return o->handle;
}
void *GetDC(HWND hwnd) { return screen_dc(hwnd, 1); }
void *GetWindowDC(HWND hwnd) { return screen_dc(hwnd, 2); }
int ReleaseDC(HWND hwnd, void *dc) { return DeleteDC(dc); }

void *CreateBitmap(int w, int h, uint32_t planes, uint32_t bpp, const void *bits)
{
    return w > 0 && h > 0 ? new_bitmap(w, h, (int)(planes * bpp))->handle : NULL;
}
void *CreateCompatibleBitmap(void *dc, int w, int h)
{
    gdiobj *d = dc_of(dc);
    int bpp = d && d->sel[OBJ_BITMAP] ? d->sel[OBJ_BITMAP]->bpp : 32;
    return w > 0 && h > 0 ? new_bitmap(w, h, bpp)->handle : NULL;
}
void *CreateSolidBrush(uint32_t color)
{
    gdiobj *b = add(OBJ_BRUSH, NULL);
    b->color = color;
    return b->handle;
}
/* LOGFONT starts with lfHeight. */
void *CreateFontIndirect(const int32_t *logfont)
{
    if (!logfont)
        return NULL;
    gdiobj *f = add(OBJ_FONT, NULL);
    f->font_height = logfont[0] < 0 ? -logfont[0] : logfont[0];
    return f->handle;
}
int DeleteObject(void *h)
{
    gdiobj *o = find_or_adopt(h);
    if (!o || o->type == OBJ_DC)
        return 0;
    if (o == stock_bitmap)
        return 1;
    if (o->gdiplus)
        gdip_dispose(o->handle);
    drop(o);
    return 1;
}

void *SelectObject(void *dc, void *h)
{
    gdiobj *d = dc_of(dc), *o = find_or_adopt(h);
    if (!d || !o || o->type == OBJ_DC)
        return NULL;
    gdiobj *old = d->sel[o->type];
    d->sel[o->type] = o;
    return old ? old->handle : NULL;
}
void *GetCurrentObject(void *dc, uint32_t type)
{
    gdiobj *d = dc_of(dc);
    return d && type < 8 && d->sel[type] ? d->sel[type]->handle : NULL;
}

/* BITMAP: type, width, height, width bytes, planes, bits per pixel, bits. */
typedef struct { int32_t type, w, h, stride; uint16_t planes, bpp; void *bits; } BITMAP;
int GetObject(void *h, int cb, BITMAP *bm)
{
    gdiobj *o = find_or_adopt(h);
    if (!o || o->type != OBJ_BITMAP)
        return 0;
    if (!bm)
        return (int)sizeof(BITMAP);
    if (cb < (int)sizeof(BITMAP))
        return 0;
    memset(bm, 0, sizeof *bm);
    bm->w = o->w;
    bm->h = o->h;
    bm->stride = ((o->w * o->bpp + 15) / 16) * 2;
    bm->planes = 1;
    bm->bpp = (uint16_t)o->bpp;
    return (int)sizeof(BITMAP);
}

int win32_bitmap_size(void *hbm, int *w, int *h)
{
    gdiobj *o = find_or_adopt(hbm);
    if (!o || o->type != OBJ_BITMAP)
        return 0;
    *w = o->w;
    *h = o->h;
    return 1;
}

/* BITMAPINFOHEADER: size, width, height, planes, bit count, compression, image size ... */
typedef struct { uint32_t size; int32_t w, h; uint16_t planes, bpp; uint32_t compression, image; } BITMAPINFOHEADER;
int GetDIBits(void *dc, void *h, uint32_t start, uint32_t lines, void *bits, BITMAPINFOHEADER *bi, uint32_t usage)
{
    gdiobj *o = find_or_adopt(h);
    if (!o || o->type != OBJ_BITMAP || !bi)
        return 0;
    if (!bits) {
        bi->w = o->w;
        bi->h = o->h;
        bi->planes = 1;
        bi->bpp = (uint16_t)o->bpp;
        bi->compression = 0;
        bi->image = (uint32_t)(((o->w * o->bpp + 31) / 32) * 4 * o->h);
        return 1;
    }
    int bpp = bi->bpp ? bi->bpp : o->bpp;
    uint32_t n = start < (uint32_t)o->h ? ((uint32_t)o->h - start < lines ? (uint32_t)o->h - start : lines) : 0;
    memset(bits, 0, (size_t)((bi->w * bpp + 31) / 32) * 4 * n); /* no pixels were ever drawn */
    return (int)n;
}

/* Reads a device context's setting, and sets it when value is given; the old value is returned
   (fail when dc is not a device context). */
static uint32_t dc_setting(void *dc, size_t field, const uint32_t *value, uint32_t fail)
{
    gdiobj *d = dc_of(dc);
    if (!d)
        return fail;
    uint32_t *f = (uint32_t *)((char *)d + field), old = *f;
    if (value)
        *f = *value;
    return old;
}
uint32_t SetBkColor(void *dc, uint32_t c) { return dc_setting(dc, offsetof(gdiobj, bk), &c, 0xFFFFFFFFu); }
uint32_t GetBkColor(void *dc) { return dc_setting(dc, offsetof(gdiobj, bk), NULL, 0xFFFFFFFFu); }
uint32_t SetTextColor(void *dc, uint32_t c) { return dc_setting(dc, offsetof(gdiobj, text), &c, 0xFFFFFFFFu); }
uint32_t GetTextColor(void *dc) { return dc_setting(dc, offsetof(gdiobj, text), NULL, 0xFFFFFFFFu); }
int SetMapMode(void *dc, int mode) { return (int)dc_setting(dc, offsetof(gdiobj, map_mode), (uint32_t *)&mode, 0); }
int SetStretchBltMode(void *dc, int mode) { return (int)dc_setting(dc, offsetof(gdiobj, stretch_mode), (uint32_t *)&mode, 0); }
int SetBkMode(void *dc, int mode) { return (int)dc_setting(dc, offsetof(gdiobj, bk_mode), (uint32_t *)&mode, 0); }

/* Drawing succeeds on a device context and draws nothing, but BitBlt from the screen's or a
   window's device context into one handed out by Mono (a Graphics' GetHdc, a libgdiplus
   graphics): that copies the screen's pixels there, a window's from its place on the screen. */
int GetWindowRect(HWND hwnd, int32_t *rect);
int ClientToScreen(HWND hwnd, int32_t *point);
int BitBlt(void *dc, int x, int y, int w, int h, void *src, int sx, int sy, uint32_t rop)
{
    gdiobj *d = dc_of(dc), *s = find(src);
    int32_t at[4] = { 0, 0, 0, 0 };
    if (!d || !s || !s->screen || d->handle == d || (s->wnd && !(s->screen == 1 ? ClientToScreen(s->wnd, at) : GetWindowRect(s->wnd, at))))
        return d != NULL;
    sx += at[0];
    sy += at[1];
    void *args[8] = { &dc, &x, &y, &w, &h, &sx, &sy, &rop };
    return win32_managed_call("Screens", "Copy", 8, args, NULL, 0);
}
int StretchBlt(void *dc, int x, int y, int w, int h, void *src, int sx, int sy, int sw, int sh, uint32_t rop) { return dc_of(dc) != NULL; }
int AlphaBlend(void *dc, int x, int y, int w, int h, void *src, int sx, int sy, int sw, int sh, uint32_t blend) { return dc_of(dc) && dc_of(src); }
int SetDIBitsToDevice(void *dc, int x, int y, uint32_t w, uint32_t h, int sx, int sy, uint32_t start, uint32_t lines, const void *bits, const void *bi, uint32_t usage)
{
    return dc_of(dc) ? (int)lines : 0;
}
uint32_t GetPixel(void *dc, int x, int y) { return 0xFFFFFFFFu; } /* CLR_INVALID: no pixels here */
uint32_t SetPixel(void *dc, int x, int y, uint32_t c) { return dc_of(dc) ? c : 0xFFFFFFFFu; }
int ExtTextOut(void *dc, int x, int y, uint32_t options, const void *rect, const char *s, uint32_t n, const int *dx) { return dc_of(dc) != NULL; }

/* Text is measured by the selected font's height: each character half as wide as it is high. */
typedef struct { int32_t cx, cy; } SIZE;
static int font_height(void *dc)
{
    gdiobj *d = dc_of(dc);
    return d && d->sel[OBJ_FONT] && d->sel[OBJ_FONT]->font_height ? d->sel[OBJ_FONT]->font_height : 13;
}
static int char_count(const char *s, int n)
{
    int c = 0;
    for (int i = 0; s && i < n && s[i]; i++)
        c += ((unsigned char)s[i] & 0xC0) != 0x80;
    return c;
}
int GetTextExtentPoint32(void *dc, const char *s, int n, SIZE *size)
{
    if (!size || !dc_of(dc))
        return 0;
    int h = font_height(dc);
    size->cx = char_count(s, n) * ((h + 1) / 2);
    size->cy = h;
    return 1;
}

typedef struct { int32_t left, top, right, bottom; } RECT;
int FrameRect(void *dc, const RECT *r, void *brush) { return dc_of(dc) && r; }
#define DT_CALCRECT 0x400
int DrawText(void *dc, const char *s, int n, RECT *r, uint32_t format)
{
    if (!dc_of(dc) || !r)
        return 0;
    int h = font_height(dc);
    if (format & DT_CALCRECT)
        r->right = r->left + char_count(s, n < 0 ? 0x7FFFFFFF : n) * ((h + 1) / 2);
    if (format & DT_CALCRECT)
        r->bottom = r->top + h;
    return h;
}

/* uxtheme: a visual style is active when Mono's own visual-style engine reports it enabled by
   the user (VisualStyleInformation.IsEnabledByUser: the GTK+ engine, MONO_VISUAL_STYLES=gtkplus),
   and the application is themed when Mono renders it with visual styles (that, plus
   Application.EnableVisualStyles). Theme handles are plain: drawing with one draws nothing. */
static int mono_says(const char *ns, const char *klass, const char *getter)
{
    uint8_t on = 0;
    return win32_mono_static_get(ns, klass, getter, &on, 1) && on;
}
int IsThemeActive(void) { return mono_says("System.Windows.Forms.VisualStyles", "VisualStyleInformation", "get_IsEnabledByUser"); }
int IsAppThemed(void) { return mono_says("System.Windows.Forms", "Application", "get_RenderWithVisualStyles"); }

typedef struct theme { HWND hwnd; struct theme *next; } theme;
static theme *themes;
static theme *find_theme(void *h)
{
    theme *found = NULL;
    pthread_mutex_lock(&lock);
    for (theme *t = themes; t && !found; t = t->next)
        if (t == h)
            found = t;
    pthread_mutex_unlock(&lock);
    return found;
}
void *OpenThemeData(HWND hwnd, const WCHAR *classes)
{
    if (!classes || !*classes || !IsAppThemed())
        return NULL;
    theme *t = calloc(1, sizeof *t);
    t->hwnd = hwnd;
    pthread_mutex_lock(&lock);
    t->next = themes;
    themes = t;
    pthread_mutex_unlock(&lock);
    return t;
}
HRESULT CloseThemeData(void *h)
{
    theme *t = find_theme(h);
    if (!t)
        return HRESULT_FROM_WIN32(6); /* ERROR_INVALID_HANDLE */
    pthread_mutex_lock(&lock);
    for (theme **p = &themes; *p; p = &(*p)->next)
        if (*p == t) {
            *p = t->next;
            break;
        }
    pthread_mutex_unlock(&lock);
    free(t);
    return S_OK;
}
HRESULT DrawThemeBackground(void *h, void *dc, int part, int state, const RECT *r, const RECT *clip)
{
    if (!find_theme(h) || !dc_of(dc))
        return HRESULT_FROM_WIN32(6);
    return r ? S_OK : E_POINTER;
}
HRESULT SetWindowTheme(HWND hwnd, const WCHAR *app, const WCHAR *ids) { return S_OK; }
