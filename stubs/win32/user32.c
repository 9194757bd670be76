/* Stand-in for the Windows API under Mono (user32.dll): not part of the product.
   SendMessage goes to the control models first, then to Mono's own window procedure;
   PostMessage and WM_TIMER go through Mono's message queue (XplatUI.PostMessage). Window
   queries read Mono's window objects; colours and metrics come from Mono's own theme. Icons are
   libgdiplus bitmaps, as Mono's own icon handles are. */
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <time.h>
#include "win32.h"

#define MAX_MODELS 16
static win32_model_proc models[MAX_MODELS];
static int model_count;

void win32_add_model(win32_model_proc proc)
{
    if (model_count < MAX_MODELS)
        models[model_count++] = proc;
}

static LRESULT send_message(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp, int unicode)
{
    LRESULT result = 0;
    for (int i = 0; i < model_count; i++)
        if (models[i](hwnd, msg, wp, lp, unicode, &result))
            return result;
    return win32_mono_send(hwnd, msg, wp, lp);
}

LRESULT SendMessageA(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp) { return send_message(hwnd, msg, wp, lp, 0); }
LRESULT SendMessageW(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp) { return send_message(hwnd, msg, wp, lp, 1); }

intptr_t PostMessage(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp) { return win32_mono_post(hwnd, msg, wp, lp); }

/* A window procedure stored with SetWindowLong(GWL_WNDPROC) is called; the one Mono runs
   the window with (0 here) is reached through SendMessage. */
typedef LRESULT (*wndproc)(HWND, uint32_t, WPARAM, LPARAM);
LRESULT CallWindowProc(wndproc proc, HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp)
{
    return proc ? proc(hwnd, msg, wp, lp) : send_message(hwnd, msg, wp, lp, 0);
}

/* ---- timers: a scheduling thread, which never enters Mono, starts a short-lived thread for
   each due tick that posts WM_TIMER with the timer id to the window (so the runtime never waits
   for a sleeping thread of the stand-in) ---- */

#define WM_TIMER 0x0113
typedef struct timer { HWND hwnd; uintptr_t id; uint32_t ms; int domain; struct timespec due; struct timer *next; } timer;
static timer *timers;
static pthread_mutex_t tlock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t tcond = PTHREAD_COND_INITIALIZER;
static int tthread_started;

static void add_ms(struct timespec *t, uint32_t ms)
{
    t->tv_sec += ms / 1000;
    t->tv_nsec += (long)(ms % 1000) * 1000000L;
    if (t->tv_nsec >= 1000000000L) {
        t->tv_sec++;
        t->tv_nsec -= 1000000000L;
    }
}
static int before(const struct timespec *a, const struct timespec *b)
{
    return a->tv_sec < b->tv_sec || (a->tv_sec == b->tv_sec && a->tv_nsec <= b->tv_nsec);
}

static void start_detached(void *(*fn)(void *), void *arg)
{
    pthread_t th;
    pthread_attr_t attr;
    pthread_attr_init(&attr);
    pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
    if (pthread_create(&th, &attr, fn, arg) != 0)
        free(arg);
    pthread_attr_destroy(&attr);
}

typedef struct { HWND hwnd; uintptr_t id; int domain; } tick;
static void *post_tick(void *arg)
{
    tick t = *(tick *)arg;
    free(arg);
    pthread_mutex_lock(&tlock); /* a timer killed meanwhile ticks no more, as on Windows */
    timer *live = timers;
    while (live && !(live->hwnd == t.hwnd && live->id == t.id))
        live = live->next;
    pthread_mutex_unlock(&tlock);
    if (!live || (win32_mono_enter_domain(t.domain) && win32_mono_post(t.hwnd, WM_TIMER, t.id, 0)))
        return NULL;
    pthread_mutex_lock(&tlock); /* the window (or its domain) is gone: its timers go with it */
    for (timer **p = &timers; *p;) {
        if ((*p)->hwnd == t.hwnd) {
            timer *d = *p;
            *p = d->next;
            free(d);
        } else
            p = &(*p)->next;
    }
    pthread_mutex_unlock(&tlock);
    return NULL;
}

static void *timer_thread(void *arg)
{
    pthread_mutex_lock(&tlock);
    for (;;) {
        struct timespec now, next;
        clock_gettime(CLOCK_REALTIME, &now);
        next = now;
        next.tv_sec += 3600;
        for (timer *t = timers; t; t = t->next) {
            if (before(&t->due, &now)) {
                tick *k = malloc(sizeof *k);
                k->hwnd = t->hwnd;
                k->id = t->id;
                k->domain = t->domain;
                start_detached(post_tick, k);
                t->due = now;
                add_ms(&t->due, t->ms);
            }
            if (before(&t->due, &next))
                next = t->due;
        }
        pthread_cond_timedwait(&tcond, &tlock, &next);
    }
    return NULL;
}

uintptr_t SetTimer(HWND hwnd, uintptr_t id, uint32_t ms, void *proc)
{
    if (!hwnd || !win32_mono_hwnd(hwnd))
        return 0;
    if (ms < 10)
        ms = 10; /* USER_TIMER_MINIMUM */
    pthread_mutex_lock(&tlock);
    timer *t = timers;
    while (t && !(t->hwnd == hwnd && t->id == id))
        t = t->next;
    if (!t) {
        t = calloc(1, sizeof *t);
        t->hwnd = hwnd;
        t->id = id;
        t->next = timers;
        timers = t;
    }
    t->ms = ms;
    t->domain = win32_mono_domain(); /* the ticks are posted in the domain that set the timer */
    clock_gettime(CLOCK_REALTIME, &t->due);
    add_ms(&t->due, ms);
    if (!tthread_started) {
        tthread_started = 1;
        start_detached(timer_thread, NULL);
    }
    pthread_cond_signal(&tcond);
    pthread_mutex_unlock(&tlock);
    return id ? id : 1;
}

int KillTimer(HWND hwnd, uintptr_t id)
{
    int found = 0;
    pthread_mutex_lock(&tlock);
    for (timer **t = &timers; *t; t = &(*t)->next)
        if ((*t)->hwnd == hwnd && (*t)->id == id) {
            timer *d = *t;
            *t = d->next;
            free(d);
            found = 1;
            break;
        }
    pthread_mutex_unlock(&tlock);
    if (!found)
        SetLastError(1402); /* ERROR_INVALID_HANDLE-like: no such timer */
    return found;
}

/* ---- window queries ---- */

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;

int IsWindow(HWND hwnd) { return win32_mono_hwnd(hwnd) != NULL; }
HWND GetParent(HWND hwnd) { return win32_mono_parent(hwnd); }

int GetClientRect(HWND hwnd, RECT *r)
{
    int x, y, w, h, cw, ch;
    if (!r || !win32_mono_window_pos(hwnd, &x, &y, &w, &h, &cw, &ch))
        return 0;
    r->left = r->top = 0;
    r->right = cw;
    r->bottom = ch;
    return 1;
}

int GetWindowRect(HWND hwnd, RECT *r)
{
    int x, y, w, h, cw, ch;
    if (!r || !win32_mono_window_pos(hwnd, &x, &y, &w, &h, &cw, &ch))
        return 0;
    HWND parent = win32_mono_parent(hwnd);
    if (parent)
        win32_mono_client_to_screen(parent, &x, &y);
    r->left = x;
    r->top = y;
    r->right = x + w;
    r->bottom = y + h;
    return 1;
}

int ClientToScreen(HWND hwnd, POINT *p) { return p && win32_mono_client_to_screen(hwnd, &p->x, &p->y); }
int ScreenToClient(HWND hwnd, POINT *p) { return p && win32_mono_screen_to_client(hwnd, &p->x, &p->y); }

int GetCursorPos(POINT *p)
{
    return p && win32_mono_static_get("System.Windows.Forms", "Control", "get_MousePosition", p, sizeof *p);
}

/* Key state from Windows Forms' own view of the modifier keys and mouse buttons. */
int16_t GetKeyState(int vk)
{
    int32_t keys = 0, buttons = 0;
    win32_mono_static_get("System.Windows.Forms", "Control", "get_ModifierKeys", &keys, sizeof keys);
    win32_mono_static_get("System.Windows.Forms", "Control", "get_MouseButtons", &buttons, sizeof buttons);
    int down;
    switch (vk) {
    case 0x10: case 0xA0: case 0xA1: down = keys & 0x10000; break;  /* VK_SHIFT */
    case 0x11: case 0xA2: case 0xA3: down = keys & 0x20000; break;  /* VK_CONTROL */
    case 0x12: case 0xA4: case 0xA5: down = keys & 0x40000; break;  /* VK_MENU */
    case 0x01: down = buttons & 0x100000; break;                     /* VK_LBUTTON */
    case 0x02: down = buttons & 0x200000; break;                     /* VK_RBUTTON */
    case 0x04: down = buttons & 0x400000; break;                     /* VK_MBUTTON */
    default: down = 0;
    }
    return down ? (int16_t)0x8000 : 0;
}
int16_t GetAsyncKeyState(int vk) { return GetKeyState(vk); }

/* Window longs: styles start from Mono's window object; what the code sets is kept. */
typedef struct wlong { HWND hwnd; int index; intptr_t value; struct wlong *next; } wlong;
static wlong *wlongs;
static pthread_mutex_t wlock = PTHREAD_MUTEX_INITIALIZER;

static wlong *find_long(HWND hwnd, int index)
{
    for (wlong *w = wlongs; w; w = w->next)
        if (w->hwnd == hwnd && w->index == index)
            return w;
    return NULL;
}

intptr_t GetWindowLongPtr(HWND hwnd, int index)
{
    void *obj = win32_mono_hwnd(hwnd);
    if (!obj) {
        SetLastError(1400); /* ERROR_INVALID_WINDOW_HANDLE */
        return 0;
    }
    pthread_mutex_lock(&wlock);
    wlong *w = find_long(hwnd, index);
    intptr_t v = w ? w->value : 0;
    pthread_mutex_unlock(&wlock);
    if (!w && (index == -16 || index == -20)) { /* GWL_STYLE, GWL_EXSTYLE */
        int style = 0;
        win32_mono_field_int(obj, index == -16 ? "initial_style" : "initial_ex_style", &style);
        v = (uint32_t)style;
    }
    return v;
}
int32_t GetWindowLong(HWND hwnd, int index) { return (int32_t)GetWindowLongPtr(hwnd, index); }

intptr_t SetWindowLongPtr(HWND hwnd, int index, intptr_t value)
{
    intptr_t old = GetWindowLongPtr(hwnd, index);
    if (!win32_mono_hwnd(hwnd))
        return 0;
    pthread_mutex_lock(&wlock);
    wlong *w = find_long(hwnd, index);
    if (!w) {
        w = calloc(1, sizeof *w);
        w->hwnd = hwnd;
        w->index = index;
        w->next = wlongs;
        wlongs = w;
    }
    w->value = value;
    pthread_mutex_unlock(&wlock);
    return old;
}
int32_t SetWindowLong(HWND hwnd, int index, int32_t value)
{
    return (int32_t)SetWindowLongPtr(hwnd, index, index == -4 ? (intptr_t)value : (intptr_t)(uint32_t)value);
}

int EnableWindow(HWND hwnd, int enable)
{
    uint8_t was = 0, e = enable != 0;
    void *a1[1] = { &hwnd };
    win32_mono_xplat("IsEnabled", 1, a1, &was, 1);
    void *a2[2] = { &hwnd, &e };
    win32_mono_xplat("EnableWindow", 2, a2, NULL, 0);
    return !was;
}

int DestroyWindow(HWND hwnd)
{
    if (!win32_mono_hwnd(hwnd))
        return 0;
    void *a[1] = { &hwnd };
    return win32_mono_xplat("DestroyWindow", 1, a, NULL, 0);
}

int MoveWindow(HWND hwnd, int x, int y, int w, int h, int repaint)
{
    if (!win32_mono_hwnd(hwnd))
        return 0;
    void *a[5] = { &hwnd, &x, &y, &w, &h };
    return win32_mono_xplat("SetWindowPos", 5, a, NULL, 0);
}

#define SWP_NOSIZE 0x1
#define SWP_NOMOVE 0x2
int SetWindowPos(HWND hwnd, HWND after, int x, int y, int cx, int cy, uint32_t flags)
{
    int px, py, w, h, cw, ch;
    if (!win32_mono_window_pos(hwnd, &px, &py, &w, &h, &cw, &ch))
        return 0;
    if ((flags & (SWP_NOSIZE | SWP_NOMOVE)) == (SWP_NOSIZE | SWP_NOMOVE))
        return 1;
    return MoveWindow(hwnd, (flags & SWP_NOMOVE) ? px : x, (flags & SWP_NOMOVE) ? py : y, (flags & SWP_NOSIZE) ? w : cx, (flags & SWP_NOSIZE) ? h : cy, 1);
}

HWND GetFocus(void)
{
    HWND focus = NULL;
    win32_mono_xplat("GetFocus", 0, NULL, &focus, sizeof focus);
    return focus;
}
HWND SetFocus(HWND hwnd)
{
    HWND old = GetFocus();
    if (hwnd && win32_mono_hwnd(hwnd)) {
        void *a[1] = { &hwnd };
        win32_mono_xplat("SetFocus", 1, a, NULL, 0);
    }
    return old;
}

int UpdateWindow(HWND hwnd)
{
    if (!win32_mono_hwnd(hwnd))
        return 0;
    void *a[1] = { &hwnd };
    return win32_mono_xplat("UpdateWindow", 1, a, NULL, 0);
}
int RedrawWindow(HWND hwnd, const RECT *r, void *rgn, uint32_t flags) { return UpdateWindow(hwnd); }
/* Plain drawing: the animation between the two rectangles is not shown. */
int DrawAnimatedRects(HWND hwnd, int ani, const RECT *from, const RECT *to) { return from && to; }

/* ---- showing, parenting and activating windows: Mono's own windows ---- */

#define WS_CHILD 0x40000000
HWND SetParent(HWND child, HWND parent)
{
    if (!win32_mono_hwnd(child) || (parent && !win32_mono_hwnd(parent)))
        return NULL;
    HWND old = win32_mono_parent(child);
    void *a[2] = { &child, &parent };
    if (!win32_mono_xplat("SetParent", 2, a, NULL, 0))
        return NULL;
    /* Without a parent, a window that is not a child window is a top-level window of the screen
       again (Mono's own null parent is its hidden foster window). */
    if (!parent && !(GetWindowLong(child, -16) & WS_CHILD))
        win32_mono_to_root(child);
    return old;
}

/* SW_* commands: hide (0), show with a window state (minimized, maximized, restored) or as it is. */
int ShowWindow(HWND hwnd, int cmd)
{
    uint8_t was = 0;
    void *a[1] = { &hwnd };
    if (!win32_mono_hwnd(hwnd) || !win32_mono_xplat("IsVisible", 1, a, &was, 1))
        return 0;
    uint8_t visible = cmd != 0, activate = cmd != 0 && cmd != 4 && cmd != 6 && cmd != 7 && cmd != 8 && cmd != 11;
    void *v[3] = { &hwnd, &visible, &activate };
    win32_mono_xplat("SetVisible", 3, v, NULL, 0);
    int32_t state = cmd == 2 || cmd == 6 || cmd == 7 || cmd == 11 ? 1 : cmd == 3 ? 2 : cmd == 1 || cmd == 9 ? 0 : -1;
    void *w[2] = { &hwnd, &state };
    if (state >= 0) /* FormWindowState Normal, Minimized, Maximized */
        win32_mono_xplat("SetWindowState", 2, w, NULL, 0);
    return was;
}

/* WINDOWPLACEMENT: length, flags, show command, minimized and maximized positions, and the
   window's rectangle (here the current one). */
typedef struct { uint32_t length, flags, show; POINT min, max; RECT normal; } WINDOWPLACEMENT;
int GetWindowPlacement(HWND hwnd, WINDOWPLACEMENT *wp)
{
    int32_t state = 0;
    void *a[1] = { &hwnd };
    if (!wp || !win32_mono_hwnd(hwnd) || !win32_mono_xplat("GetWindowState", 1, a, &state, sizeof state))
        return 0;
    wp->flags = 0;
    wp->show = state == 1 ? 2 : state == 2 ? 3 : 1; /* SW_SHOWMINIMIZED, SW_SHOWMAXIMIZED, SW_SHOWNORMAL */
    wp->min.x = wp->min.y = wp->max.x = wp->max.y = -1;
    return GetWindowRect(hwnd, &wp->normal);
}

HWND SetActiveWindow(HWND hwnd)
{
    HWND old = NULL;
    win32_mono_xplat("GetActive", 0, NULL, &old, sizeof old);
    if (!win32_mono_hwnd(hwnd))
        return NULL;
    void *a[1] = { &hwnd };
    win32_mono_xplat("Activate", 1, a, NULL, 0);
    return old;
}

int SetForegroundWindow(HWND hwnd)
{
    void *a[1] = { &hwnd };
    return win32_mono_hwnd(hwnd) && win32_mono_xplat("SetForegroundWindow", 1, a, NULL, 0);
}

/* The window goes to the top of its siblings, and its top-level window is activated. */
int BringWindowToTop(HWND hwnd)
{
    HWND none = NULL, top = hwnd, parent;
    uint8_t first = 1, last = 0;
    void *a[4] = { &hwnd, &none, &first, &last };
    if (!win32_mono_hwnd(hwnd) || !win32_mono_xplat("SetZOrder", 4, a, NULL, 0))
        return 0;
    while ((parent = win32_mono_parent(top)))
        top = parent;
    SetActiveWindow(top);
    return 1;
}

/* ---- registered messages and formats: unique ids per name, from the atom table ---- */

uint32_t RegisterWindowMessage(const char *name) { return win32_atom(name, 1); }
uint32_t RegisterClipboardFormat(const char *name) { return win32_atom(name, 1); }

/* ---- colours and metrics from Mono's theme ---- */

static const char *const sys_colors[] = {
    "ScrollBar", "Desktop", "ActiveCaption", "InactiveCaption", "Menu", "Window", "WindowFrame",
    "MenuText", "WindowText", "ActiveCaptionText", "ActiveBorder", "InactiveBorder", "AppWorkspace",
    "Highlight", "HighlightText", "Control", "ControlDark", "GrayText", "ControlText",
    "InactiveCaptionText", "ControlLightLight", "ControlDarkDark", "ControlLight", "InfoText", "Info",
    NULL, "HotTrack", "GradientActiveCaption", "GradientInactiveCaption", "MenuHighlight", "MenuBar"
};

uint32_t GetSysColor(int index)
{
    int32_t argb = 0;
    if (index < 0 || index >= (int)(sizeof sys_colors / sizeof *sys_colors) || !sys_colors[index]
        || !win32_mono_system_color(sys_colors[index], &argb))
        return 0;
    /* ARGB to COLORREF (0x00BBGGRR) */
    return ((uint32_t)argb & 0xFF) << 16 | ((uint32_t)argb & 0xFF00) | (((uint32_t)argb >> 16) & 0xFF);
}

static int xplat_size(const char *getter, int which)
{
    int32_t v[4] = { 0, 0, 0, 0 };
    win32_mono_static_get("System.Windows.Forms", "XplatUI", getter, v, which < 2 ? 8 : 16);
    return v[which];
}
static int xplat_int(const char *getter)
{
    int32_t v = 0;
    win32_mono_static_get("System.Windows.Forms", "XplatUI", getter, &v, sizeof v);
    return v;
}

int GetSystemMetrics(int index)
{
    switch (index) {
    case 0: case 1: return xplat_size("get_WorkingArea", 2 + index);     /* SM_CXSCREEN, SM_CYSCREEN */
    case 2: case 20: return xplat_int("get_VerticalScrollBarWidth");      /* SM_CXVSCROLL, SM_CYVSCROLL */
    case 3: case 21: return xplat_int("get_HorizontalScrollBarHeight");   /* SM_CYHSCROLL, SM_CXHSCROLL */
    case 4: return xplat_int("get_CaptionHeight");
    case 5: case 6: return xplat_size("get_BorderSize", index - 5);
    case 7: case 8: return xplat_size("get_FixedFrameBorderSize", index - 7);
    case 11: case 12: return xplat_size("get_IconSize", index - 11);
    case 13: case 14: return xplat_size("get_CursorSize", index - 13);
    case 15: return xplat_int("get_MenuHeight");
    case 32: case 33: return xplat_size("get_FrameBorderSize", index - 32);
    case 36: case 37: return xplat_size("get_DoubleClickSize", index - 36);
    case 45: case 46: return xplat_size("get_Border3DSize", index - 45);
    case 49: case 50: return xplat_size("get_SmallIconSize", index - 49);
    case 68: case 69: return xplat_size("get_DragSize", index - 68);
    default: return 0;
    }
}

/* ---- icons: libgdiplus bitmaps of their size, as Mono's own icon handles are (Icon.Handle), so
   that Icon.FromHandle reads them; nothing is drawn into them. The stand-in's own are listed:
   DestroyIcon frees those; one of Mono's is read, never freed here. ---- */

typedef struct icon { void *handle; struct icon *next; } icon;
static icon *icons;
static pthread_mutex_t ilock = PTHREAD_MUTEX_INITIALIZER;

static void *own_icon(void *handle)
{
    if (!handle)
        return NULL;
    icon *i = calloc(1, sizeof *i);
    i->handle = handle;
    pthread_mutex_lock(&ilock);
    i->next = icons;
    icons = i;
    pthread_mutex_unlock(&ilock);
    return handle;
}
void *win32_icon_create(int cx, int cy) { return own_icon(win32_gdiplus_new(cx, cy)); }

int DestroyIcon(void *h)
{
    int found = 0;
    pthread_mutex_lock(&ilock);
    for (icon **i = &icons; *i; i = &(*i)->next)
        if ((*i)->handle == h) {
            icon *d = *i;
            *i = d->next;
            free(d);
            found = 1;
            break;
        }
    pthread_mutex_unlock(&ilock);
    if (found)
        win32_gdiplus_free(h);
    return found;
}

/* ICONINFO: fIcon, hotspot, mask and colour bitmaps (none here: the icon takes the system size). */
typedef struct { int32_t is_icon; uint32_t hx, hy; void *mask, *color; } ICONINFO;
void *CreateIconIndirect(const ICONINFO *ii)
{
    if (!ii || (!ii->mask && !ii->color))
        return NULL;
    int s = GetSystemMetrics(11);
    return win32_icon_create(s ? s : 32, s ? s : 32);
}
int GetIconInfo(void *h, ICONINFO *ii)
{
    int cx, cy;
    if (!ii || !win32_gdiplus_size(h, &cx, &cy))
        return 0;
    memset(ii, 0, sizeof *ii);
    ii->is_icon = 1;
    ii->hx = (uint32_t)cx / 2;
    ii->hy = (uint32_t)cy / 2;
    return 1;
}
/* IMAGE_ICON (1) and IMAGE_CURSOR (2) copies are new icon handles, scaled to the size asked for. */
void *CopyImage(void *h, int type, int cx, int cy, int flags)
{
    int w, hh;
    if ((type != 1 && type != 2) || !win32_gdiplus_size(h, &w, &hh))
        return NULL;
    void *copy = own_icon(win32_gdiplus_scaled(h, cx ? cx : w, cy ? cy : hh));
    if (flags & 0x8) /* LR_COPYDELETEORG */
        DestroyIcon(h);
    return copy;
}
int DrawIconEx(void *dc, int x, int y, void *h, int w, int hh, int step, void *brush, int flags)
{
    int cx, cy;
    return win32_gdiplus_size(h, &cx, &cy);
}

int IntersectRect(RECT *d, const RECT *a, const RECT *b)
{
    d->left = a->left > b->left ? a->left : b->left;
    d->top = a->top > b->top ? a->top : b->top;
    d->right = a->right < b->right ? a->right : b->right;
    d->bottom = a->bottom < b->bottom ? a->bottom : b->bottom;
    if (d->left >= d->right || d->top >= d->bottom) {
        memset(d, 0, sizeof *d);
        return 0;
    }
    return 1;
}
int PtInRect(const RECT *r, POINT p) { return p.x >= r->left && p.x < r->right && p.y >= r->top && p.y < r->bottom; }

/* ---- menus: a model the code fills and reads back; TrackPopupMenu shows it as a plain popup ---- */

#define MF_BYPOSITION 0x400
#define MF_POPUP 0x10
#define MF_SEPARATOR 0x800
#define MF_BITMAP 0x4
#define MF_OWNERDRAW 0x100
#define MF_DEFAULT 0x1000
#define MF_STATES 0x108B /* grayed, disabled, checked, hilite, default */

typedef struct menu menu;
typedef struct {
    uint32_t type, state, id;
    menu *sub;
    void *checked, *unchecked, *bitmap;
    intptr_t data;
    char *text;
} menuitem;
struct menu {
    menuitem *items;
    int count;
    uint32_t style, cymax, help;
    void *back;
    intptr_t data;
    menu *next;
};
static menu *menus;
static pthread_mutex_t mlock = PTHREAD_MUTEX_INITIALIZER;

static menu *valid_menu(void *h)
{
    menu *found = NULL;
    pthread_mutex_lock(&mlock);
    for (menu *m = menus; m && !found; m = m->next)
        if (m == h)
            found = m;
    pthread_mutex_unlock(&mlock);
    return found;
}

static void *new_menu(void)
{
    menu *m = calloc(1, sizeof *m);
    pthread_mutex_lock(&mlock);
    m->next = menus;
    menus = m;
    pthread_mutex_unlock(&mlock);
    return m;
}
void *CreatePopupMenu(void) { return new_menu(); }

/* The item at a position, or by command id (searching submenus, as Windows does). */
static menuitem *find_item(menu *m, uint32_t item, int by_position, menu **owner, int *pos)
{
    if (!m)
        return NULL;
    if (by_position) {
        if (item >= (uint32_t)m->count)
            return NULL;
        if (owner)
            *owner = m;
        if (pos)
            *pos = (int)item;
        return &m->items[item];
    }
    for (int i = 0; i < m->count; i++) {
        if (!m->items[i].sub && m->items[i].id == item && !(m->items[i].type & MF_SEPARATOR)) {
            if (owner)
                *owner = m;
            if (pos)
                *pos = i;
            return &m->items[i];
        }
        menuitem *in = find_item(m->items[i].sub, item, 0, owner, pos);
        if (in)
            return in;
    }
    return NULL;
}

static menuitem *insert_item(menu *m, int at)
{
    if (at < 0 || at > m->count)
        at = m->count;
    m->items = realloc(m->items, sizeof(menuitem) * (size_t)(m->count + 1));
    memmove(&m->items[at + 1], &m->items[at], sizeof(menuitem) * (size_t)(m->count - at));
    m->count++;
    memset(&m->items[at], 0, sizeof(menuitem));
    return &m->items[at];
}

static void set_from_flags(menuitem *it, uint32_t flags, uintptr_t id, const char *text)
{
    it->type = flags & (MF_SEPARATOR | MF_BITMAP | MF_OWNERDRAW | 0x260);
    it->state = flags & MF_STATES;
    it->sub = (flags & MF_POPUP) ? (menu *)id : NULL;
    it->id = (flags & MF_POPUP) ? 0xFFFFFFFFu : (uint32_t)id;
    free(it->text);
    it->text = NULL;
    if (flags & (MF_BITMAP | MF_OWNERDRAW))
        it->data = (intptr_t)text;
    else if (!(flags & MF_SEPARATOR) && text)
        it->text = strdup(text);
}

int InsertMenu(void *h, uint32_t position, uint32_t flags, uintptr_t id, const char *text)
{
    menu *m = valid_menu(h), *owner = m;
    int at = -1;
    if (!m)
        return 0;
    if (position != 0xFFFFFFFFu && !(flags & MF_BYPOSITION) && !find_item(m, position, 0, &owner, &at))
        owner = m, at = -1;
    else if (flags & MF_BYPOSITION)
        at = position == 0xFFFFFFFFu ? -1 : (int)position;
    set_from_flags(insert_item(owner, at), flags, id, text);
    return 1;
}
int AppendMenu(void *h, uint32_t flags, uintptr_t id, const char *text) { return InsertMenu(h, 0xFFFFFFFFu, flags | MF_BYPOSITION, id, text); }

int RemoveMenu(void *h, uint32_t item, uint32_t flags)
{
    menu *owner;
    int pos;
    if (!find_item(valid_menu(h), item, (flags & MF_BYPOSITION) != 0, &owner, &pos))
        return 0;
    free(owner->items[pos].text);
    memmove(&owner->items[pos], &owner->items[pos + 1], sizeof(menuitem) * (size_t)(owner->count - pos - 1));
    owner->count--;
    return 1;
}

static void free_menu(menu *m)
{
    pthread_mutex_lock(&mlock);
    for (menu **p = &menus; *p; p = &(*p)->next)
        if (*p == m) {
            *p = m->next;
            break;
        }
    pthread_mutex_unlock(&mlock);
    for (int i = 0; i < m->count; i++) {
        if (m->items[i].sub && valid_menu(m->items[i].sub))
            free_menu(m->items[i].sub);
        free(m->items[i].text);
    }
    free(m->items);
    free(m);
}
int DestroyMenu(void *h)
{
    menu *m = valid_menu(h);
    if (m)
        free_menu(m);
    return m != NULL;
}

int GetMenuItemCount(void *h)
{
    menu *m = valid_menu(h);
    return m ? m->count : -1;
}
int GetMenuItemID(void *h, int pos)
{
    menu *m = valid_menu(h);
    if (!m || pos < 0 || pos >= m->count || m->items[pos].sub)
        return -1;
    return (int)m->items[pos].id;
}
void *GetSubMenu(void *h, int pos)
{
    menu *m = valid_menu(h);
    return m && pos >= 0 && pos < m->count ? m->items[pos].sub : NULL;
}
int GetMenuString(void *h, uint32_t item, char *out, int max, uint32_t flags)
{
    menuitem *it = find_item(valid_menu(h), item, (flags & MF_BYPOSITION) != 0, NULL, NULL);
    const char *t = it && it->text ? it->text : "";
    int n = (int)strlen(t);
    if (!it)
        return 0;
    if (out && max > 0) {
        n = n < max - 1 ? n : max - 1;
        memcpy(out, t, (size_t)n);
        out[n] = 0;
    }
    return n;
}
uint32_t GetMenuState(void *h, uint32_t item, uint32_t flags)
{
    menuitem *it = find_item(valid_menu(h), item, (flags & MF_BYPOSITION) != 0, NULL, NULL);
    if (!it)
        return 0xFFFFFFFFu;
    if (it->sub)
        return (uint32_t)(it->sub->count << 8) | MF_POPUP | (it->state & 0xFF);
    return it->state | it->type;
}

int SetMenuDefaultItem(void *h, uint32_t item, uint32_t by_position)
{
    menu *m = valid_menu(h);
    if (!m)
        return 0;
    menuitem *it = item == 0xFFFFFFFFu ? NULL : find_item(m, item, by_position != 0, NULL, NULL);
    if (item != 0xFFFFFFFFu && !it)
        return 0;
    for (int i = 0; i < m->count; i++)
        m->items[i].state &= ~(uint32_t)MF_DEFAULT;
    if (it)
        it->state |= MF_DEFAULT;
    return 1;
}
int GetMenuDefaultItem(void *h, uint32_t by_position, uint32_t flags)
{
    menu *m = valid_menu(h);
    for (int i = 0; m && i < m->count; i++)
        if (m->items[i].state & MF_DEFAULT)
            return by_position ? i : (int)m->items[i].id;
    return -1;
}

int SetMenuItemBitmaps(void *h, uint32_t item, uint32_t flags, void *unchecked, void *checked)
{
    menuitem *it = find_item(valid_menu(h), item, (flags & MF_BYPOSITION) != 0, NULL, NULL);
    if (!it)
        return 0;
    it->unchecked = unchecked;
    it->checked = checked;
    return 1;
}

/* MENUITEMINFO as laid out on x64. */
typedef struct {
    uint32_t size, mask, type, state, id;
    void *sub, *checked, *unchecked;
    intptr_t data;
    char *text;
    uint32_t cch;
    void *bitmap;
} MENUITEMINFO;
#define MIIM_STATE 0x1
#define MIIM_ID 0x2
#define MIIM_SUBMENU 0x4
#define MIIM_CHECKMARKS 0x8
#define MIIM_TYPE 0x10
#define MIIM_DATA 0x20
#define MIIM_STRING 0x40
#define MIIM_BITMAP 0x80
#define MIIM_FTYPE 0x100

static void apply_info(menuitem *it, const MENUITEMINFO *mi)
{
    if (mi->mask & MIIM_STATE)
        it->state = mi->state;
    if (mi->mask & MIIM_ID)
        it->id = mi->id;
    if (mi->mask & MIIM_SUBMENU)
        it->sub = mi->sub;
    if (mi->mask & MIIM_CHECKMARKS) {
        it->checked = mi->checked;
        it->unchecked = mi->unchecked;
    }
    if (mi->mask & MIIM_DATA)
        it->data = mi->data;
    if (mi->mask & (MIIM_TYPE | MIIM_FTYPE))
        it->type = mi->type;
    if (mi->mask & MIIM_BITMAP)
        it->bitmap = mi->bitmap;
    if ((mi->mask & MIIM_STRING) || ((mi->mask & MIIM_TYPE) && !(mi->type & (MF_SEPARATOR | MF_BITMAP | MF_OWNERDRAW)))) {
        free(it->text);
        it->text = mi->text ? strdup(mi->text) : NULL;
    }
}

int InsertMenuItem(void *h, uint32_t item, int by_position, const MENUITEMINFO *mi)
{
    menu *m = valid_menu(h), *owner = m;
    int at = -1;
    if (!m || !mi)
        return 0;
    if (by_position)
        at = item == 0xFFFFFFFFu ? -1 : (int)item;
    else if (!find_item(m, item, 0, &owner, &at))
        owner = m, at = -1;
    apply_info(insert_item(owner, at), mi);
    return 1;
}
int SetMenuItemInfo(void *h, uint32_t item, int by_position, const MENUITEMINFO *mi)
{
    menuitem *it = mi ? find_item(valid_menu(h), item, by_position, NULL, NULL) : NULL;
    if (it)
        apply_info(it, mi);
    return it != NULL;
}
int GetMenuItemInfo(void *h, uint32_t item, int by_position, MENUITEMINFO *mi)
{
    menuitem *it = mi ? find_item(valid_menu(h), item, by_position, NULL, NULL) : NULL;
    if (!it)
        return 0;
    if (mi->mask & MIIM_STATE)
        mi->state = it->state;
    if (mi->mask & MIIM_ID)
        mi->id = it->id;
    if (mi->mask & MIIM_SUBMENU)
        mi->sub = it->sub;
    if (mi->mask & MIIM_CHECKMARKS) {
        mi->checked = it->checked;
        mi->unchecked = it->unchecked;
    }
    if (mi->mask & MIIM_DATA)
        mi->data = it->data;
    if (mi->mask & (MIIM_TYPE | MIIM_FTYPE))
        mi->type = it->type;
    if (mi->mask & MIIM_BITMAP)
        mi->bitmap = it->bitmap;
    if (mi->mask & (MIIM_STRING | MIIM_TYPE)) {
        const char *t = it->text ? it->text : "";
        uint32_t n = (uint32_t)strlen(t);
        if (mi->text && mi->cch > 0) {
            uint32_t c = n < mi->cch - 1 ? n : mi->cch - 1;
            memcpy(mi->text, t, c);
            mi->text[c] = 0;
        }
        mi->cch = n;
    }
    return 1;
}

/* MENUINFO as laid out on x64. */
typedef struct { uint32_t size, mask, style, cymax; void *back; uint32_t help; intptr_t data; } MENUINFO;
int SetMenuInfo(void *h, const MENUINFO *mi)
{
    menu *m = valid_menu(h);
    if (!m || !mi)
        return 0;
    if (mi->mask & 0x10) /* MIM_STYLE */
        m->style = mi->style;
    if (mi->mask & 0x1) /* MIM_MAXHEIGHT */
        m->cymax = mi->cymax;
    if (mi->mask & 0x2) /* MIM_BACKGROUND */
        m->back = mi->back;
    if (mi->mask & 0x4) /* MIM_HELPID */
        m->help = mi->help;
    if (mi->mask & 0x8) /* MIM_MENUDATA */
        m->data = mi->data;
    return 1;
}
int GetMenuInfo(void *h, MENUINFO *mi)
{
    menu *m = valid_menu(h);
    if (!m || !mi)
        return 0;
    mi->style = m->style;
    mi->cymax = m->cymax;
    mi->back = m->back;
    mi->help = m->help;
    mi->data = m->data;
    return 1;
}

/* The menu as a plain popup of the managed part (Menus.Track) at the screen point, modal until
   the user picks an item or dismisses it: the chosen id is returned with TPM_RETURNCMD, else
   posted to the owner as WM_COMMAND; 0 when dismissed. */
int TrackPopupMenu(void *h, uint32_t flags, int x, int y, int reserved, HWND hwnd, const RECT *r)
{
    int chosen = 0;
    void *args[4] = { &h, &hwnd, &x, &y };
    if (!valid_menu(h) || !win32_managed_call("Menus", "Track", 4, args, &chosen, sizeof chosen))
        return 0;
    if (flags & 0x100) /* TPM_RETURNCMD */
        return chosen;
    if (chosen)
        PostMessage(hwnd, 0x111 /* WM_COMMAND */, (WPARAM)(uint16_t)chosen, 0);
    return chosen != 0;
}

/* ---- window text and system parameters ---- */

int GetWindowText(HWND hwnd, char *out, int max)
{
    char *t = win32_mono_window_text(hwnd);
    int n = t ? (int)strlen(t) : 0;
    if (out && max > 0) {
        n = n < max - 1 ? n : max - 1;
        memcpy(out, t ? t : "", (size_t)n);
        out[n] = 0;
    }
    free(t);
    return n;
}
int SetWindowText(HWND hwnd, const char *text) { return win32_mono_set_window_text(hwnd, text); }

/* LOGFONTA and NONCLIENTMETRICSA as the code declares them (ANSI under Mono). */
typedef struct { int32_t height, width, escapement, orientation, weight; uint8_t italic, underline, strike, charset, out, clip, quality, pitch; char face[32]; } LOGFONT;
typedef struct {
    uint32_t size;
    int32_t border, scroll_w, scroll_h, caption_w, caption_h;
    LOGFONT caption;
    int32_t small_caption_w, small_caption_h;
    LOGFONT small_caption;
    int32_t menu_w, menu_h;
    LOGFONT menu, status, message;
} NONCLIENTMETRICS;

static void system_font(const char *getter, LOGFONT *lf)
{
    int height = 0;
    memset(lf, 0, sizeof *lf);
    if (win32_mono_system_font(getter, &height, lf->face, sizeof lf->face))
        lf->height = -height;
    lf->weight = 400;  /* FW_NORMAL */
    lf->charset = 1;   /* DEFAULT_CHARSET */
}

/* Other stand-in files answer the actions of their own paths (registered from a constructor). */
#define MAX_SPI 8
static win32_spi_proc spi_procs[MAX_SPI];
static int spi_count;
void win32_add_spi(win32_spi_proc proc)
{
    if (spi_count < MAX_SPI)
        spi_procs[spi_count++] = proc;
}

#define SPI_GETNONCLIENTMETRICS 0x29
#define SPI_GETWORKAREA 0x30
int SystemParametersInfo(uint32_t action, uint32_t param, void *pv, uint32_t ini)
{
    if (action == SPI_GETWORKAREA && pv) {
        int32_t area[4]; /* x, y, width, height */
        if (!win32_mono_static_get("System.Windows.Forms", "XplatUI", "get_WorkingArea", area, sizeof area))
            return 0;
        RECT *r = pv;
        r->left = area[0];
        r->top = area[1];
        r->right = area[0] + area[2];
        r->bottom = area[1] + area[3];
        return 1;
    }
    if (action == SPI_GETNONCLIENTMETRICS && pv) {
        NONCLIENTMETRICS *m = pv;
        if (m->size < sizeof *m)
            return 0;
        m->border = GetSystemMetrics(5);
        m->scroll_w = GetSystemMetrics(2);
        m->scroll_h = GetSystemMetrics(3);
        m->caption_w = m->caption_h = GetSystemMetrics(4);
        m->small_caption_w = m->small_caption_h = xplat_int("get_ToolWindowCaptionHeight");
        m->menu_w = m->menu_h = GetSystemMetrics(15);
        system_font("get_CaptionFont", &m->caption);
        system_font("get_SmallCaptionFont", &m->small_caption);
        system_font("get_MenuFont", &m->menu);
        system_font("get_StatusFont", &m->status);
        system_font("get_MessageBoxFont", &m->message);
        return 1;
    }
    int result = 0;
    for (int i = 0; i < spi_count; i++)
        if (spi_procs[i](action, param, pv, ini, &result))
            return result;
    SetLastError(87); /* ERROR_INVALID_PARAMETER: an action this host does not answer */
    return 0;
}
