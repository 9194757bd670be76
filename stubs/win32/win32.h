/* Stand-in for the Windows API under Mono: shared declarations of stubs/win32.
   Not part of the product. */
#ifndef WIN32_STANDIN_H
#define WIN32_STANDIN_H
#include <stdint.h>
#include <stddef.h>

typedef void *HWND;
typedef uintptr_t WPARAM;
typedef intptr_t LPARAM;
typedef intptr_t LRESULT;

/* A control model (tree view, list view, combo box ...) answers the messages it models for a
   window: it returns 1 and sets *result when it handled msg, else 0. Each model file registers
   its procedure from a constructor function with win32_add_model. */
typedef int (*win32_model_proc)(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp, int unicode, LRESULT *result);
void win32_add_model(win32_model_proc proc);

/* Hands a message that no model handles to Mono's own window procedure for hwnd. */
LRESULT win32_mono_send(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp);

/* ---- Added for the shell namespace and the rest of the stand-in ---- */

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_FAIL ((HRESULT)0x80004005)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define HRESULT_FROM_WIN32(e) ((HRESULT)((e) ? (0x80070000u | ((uint32_t)(e) & 0xFFFF)) : 0))

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
int win32_guid_eq(const GUID *a, const GUID *b);
extern const GUID IID_IUnknown;
/* The shell link class (shellobjects.c), its IShellLinkA and IPersistFile. */
extern const GUID CLSID_ShellLink, IID_IShellLinkA, IID_IPersistFile;
HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t ctx, const GUID *iid, void **ppv);

/* A COM class of the stand-in: CoCreateInstance (and `new` of a [ComImport] class under Mono)
   calls create for its CLSID, which answers like QueryInterface on a new object. A file that
   serves a class registers it from a constructor function with win32_add_class. */
typedef HRESULT (*win32_class_proc)(const GUID *iid, void **ppv);
void win32_add_class(const GUID *clsid, win32_class_proc create);

/* Messages posted to Mono's window procedure (XplatUI.PostMessage); returns nonzero on success. */
int win32_mono_post(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp);
/* The calling thread's application domain (its id, -1 if none), and moving the calling thread
   into the domain of that id before it calls Mono (returns 0 when that domain is gone). */
int win32_mono_domain(void);
int win32_mono_enter_domain(int id);
/* Mono's own window object for hwnd (System.Windows.Forms.Hwnd), NULL when there is none. */
void *win32_mono_hwnd(HWND hwnd);
int win32_mono_field_int(void *obj, const char *field, int *value);
HWND win32_mono_parent(HWND hwnd);
/* Makes hwnd a top-level window of the X screen again (after Mono's SetParent to no parent). */
int win32_mono_to_root(HWND hwnd);
/* Position relative to the parent, outer size and client size of hwnd. */
int win32_mono_window_pos(HWND hwnd, int *x, int *y, int *w, int *h, int *cw, int *ch);
int win32_mono_client_to_screen(HWND hwnd, int *x, int *y);
int win32_mono_screen_to_client(HWND hwnd, int *x, int *y);
/* A static property getter of a Windows Forms or System.Drawing class, its value's raw bytes
   copied to out (an int, a Size, a Point, a Rectangle). */
int win32_mono_static_get(const char *ns, const char *klass, const char *getter, void *out, size_t size);
/* A static method of XplatUI with nargs arguments (pointers to their values, as
   mono_runtime_invoke takes them); its boxed result's raw bytes go to out when out is given. */
int win32_mono_xplat(const char *method, int nargs, void **args, void *out, size_t size);
/* A static method of the stand-in's managed part (class Win32Standin.<klass> in Win32Standin.dll
   beside this library), called like win32_mono_xplat; 0 when it is missing or throws. */
int win32_managed_call(const char *klass, const char *method, int nargs, void **args, void *out, size_t size);
/* A window's text as a malloc'd UTF-8 copy (NULL when it has none), and setting it. */
char *win32_mono_window_text(HWND hwnd);
int win32_mono_set_window_text(HWND hwnd, const char *text);
/* SystemFonts.<getter> (e.g. "get_MenuFont"): height in pixels and face name. */
int win32_mono_system_font(const char *getter, int *height, char *face, size_t cap);
/* SystemColors.<name>.ToArgb(), or 0 when Mono has no such colour. */
int win32_mono_system_color(const char *name, int32_t *argb);

/* The task allocator: malloc-compatible, so that IMalloc.Free and
   Marshal.FreeCoTaskMem (g_free under Mono) free the same blocks. */
void *win32_alloc(size_t n);
void win32_free(void *p);
void *win32_malloc_object(void); /* the one IMalloc object */
/* A BSTR as Mono reads and frees it (length before the characters, the block from malloc). */
WCHAR *win32_bstr(const WCHAR *s);

/* Strings: Mono hands ANSI/Auto strings as UTF-8; wide strings are UTF-16. */
size_t win32_wlen(const WCHAR *w);
char *win32_utf8_from_wide(const WCHAR *w, int n); /* n < 0: NUL-terminated; malloc'd */
WCHAR *win32_wide_from_utf8(const char *s);        /* malloc'd, NUL-terminated */
/* Converts a Windows or POSIX path ('\\' or '/') to a clean POSIX path; malloc'd. */
char *win32_unix_path(const char *p);

/* kernel32: sets the thread's last error from errno and returns the Windows error code. */
uint32_t win32_error_from_errno(int e);
void SetLastError(uint32_t e);
/* The atom table shared by AddAtom, RegisterWindowMessage and RegisterClipboardFormat. */
uint16_t win32_atom(const char *name, int add);

/* ITEMIDLIST chains (shell32.c). Each item: uint16 cb (including itself), a kind byte
   (0x1F: a desktop child whose name is an absolute path; 0x31 folder; 0x32 file), the name in
   UTF-8 and a NUL. The chain ends with a 2-byte zero. The empty chain is the desktop. */
size_t win32_pidl_size(const uint8_t *pidl);          /* bytes including the terminator */
uint8_t *win32_pidl_from_path(const char *path);      /* absolute pidl; path may use '\\' */
char *win32_pidl_path(const char *base, const uint8_t *pidl); /* base NULL = desktop; "" = desktop */
/* Announces a change the shell made (SHCNE_* event, the item's path, the new path of a rename)
   to the windows registered with SHChangeNotifyRegister, as SHChangeNotify does. */
void win32_shell_notify(int event, const char *path1, const char *path2);

/* comctl32 plain image lists (handles, counts and sizes, no pixels). */
void *win32_imagelist_create(int cx, int cy, int flags, int initial, int grow);
int win32_imagelist_add(void *himl);
int win32_imagelist_valid(void *himl);
/* SystemParametersInfo answers the work area and non-client metrics itself; a stand-in file
   that serves other actions registers a procedure (from a constructor function) that returns 1
   and sets *result for an action it answers. */
typedef int (*win32_spi_proc)(uint32_t action, uint32_t param, void *pv, uint32_t ini, int *result);
void win32_add_spi(win32_spi_proc proc);

/* gdi32: the size of a bitmap handle (the stand-in's, or a libgdiplus bitmap from Mono). */
int win32_bitmap_size(void *hbm, int *w, int *h);
/* libgdiplus bitmaps (bitmap and icon handles): a new one, its size (0 when h is none), a copy
   scaled to a size, freeing one. */
void *win32_gdiplus_new(int w, int h);
int win32_gdiplus_size(void *h, int *w, int *hgt);
void *win32_gdiplus_scaled(void *h, int w, int hgt);
void win32_gdiplus_free(void *h);
/* A picture file (what libgdiplus reads) as a new bitmap handle scaled to fit cx by cy, proportions
   kept; NULL when the file is no picture. */
void *win32_bitmap_from_file(const char *path, int cx, int cy);

/* user32 icons: a libgdiplus bitmap of the size (no pixels drawn), freed by DestroyIcon. */
void *win32_icon_create(int cx, int cy);

/* ---- Control models on screen (controls.c, with managed/Controls.cs) ---- */

/* What a control model does for its window on screen. A model attaches its window once, when
   it first makes the model for it (win32_control_attach); the managed part then calls these
   from the window's Control: paint (draw the client area with win32_draw_*), mouse (msg is
   WM_MOUSEMOVE, WM_L/RBUTTONDOWN, -UP, -DBLCLK or WM_MOUSEWHEEL; keys the MK_* flags, with the
   wheel's delta in the high word; x, y in client coordinates), key (a key pressed, as its
   virtual-key code), scroll (the vertical scroll bar moved to pos), edit_end (the label edit
   box was left: the text typed, NULL when cancelled) and size (the window's size changed).
   Any of them may be NULL. A window that is no Control (a NativeWindow of the control's own,
   which Mono neither moves nor shows) is shown through a Control of the managed part in its
   place, which follows the window's place as Mono records it. */
typedef struct win32_control {
    void (*paint)(HWND hwnd);
    void (*mouse)(HWND hwnd, uint32_t msg, uint32_t keys, int x, int y);
    void (*key)(HWND hwnd, int vk);
    void (*scroll)(HWND hwnd, int pos);
    void (*edit_end)(HWND hwnd, const char *text);
    void (*size)(HWND hwnd);
} win32_control;
void win32_control_attach(HWND hwnd, const win32_control *ops);
/* Asks for the window to be painted again (after the model changed what it shows). */
void win32_control_invalidate(HWND hwnd);
/* Shows the window's vertical scroll bar when total rows do not fit in page rows, at pos. */
void win32_control_scrollbar(HWND hwnd, int total, int page, int pos);
/* The label edit box: opened over the window at x, y (w by h) holding text, it returns its own
   window; Enter, Escape or leaving it calls the model's edit_end. Closing it calls nothing. */
HWND win32_control_edit(HWND hwnd, int x, int y, int w, int h, const char *text);
void win32_control_edit_close(HWND box);
/* A lasting text box over the window at x, y (w by h), with no border (a combo box's edit
   child): it goes with the window; the model attaches it to take its keys. */
HWND win32_control_box(HWND hwnd, int x, int y, int w, int h);
/* A window over all others at x, y of hwnd's client area (w by h; a combo box's dropped list).
   While it is open, a press elsewhere in the program reaches it instead, outside its client
   area. The model attaches it to paint it and take its mouse, and closes it. */
HWND win32_control_popup(HWND hwnd, int x, int y, int w, int h);
void win32_control_popup_close(HWND popup);
/* Drawing while a model paints (colours are COLORREFs, text UTF-8, one line, vertically
   centred in its box), and the width of a text in the window's font (-1 when unknown). */
void win32_draw_fill(int x, int y, int w, int h, uint32_t color);
void win32_draw_frame(int x, int y, int w, int h, uint32_t color);
void win32_draw_line(int x1, int y1, int x2, int y2, uint32_t color);
void win32_draw_text(int x, int y, int w, int h, const char *text, uint32_t color);
int win32_text_width(HWND hwnd, const char *text);
/* A colour a control set, or the system colour (COLOR_*) when it set none (CLR_NONE,
   CLR_DEFAULT); a check box 13 pixels square at x, y, ticked when checked. */
uint32_t win32_color_or(int32_t set, int sys);
void win32_draw_check(int x, int y, int checked, uint32_t color);
#endif
