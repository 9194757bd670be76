/* Stand-in for the Windows API under Mono (comctl32's controls on screen): not part of the
   product. Joins the control models (treeview.c, listview.c, comboex.c) to Mono's own windows:
   a model attaches itself to a window once (win32_control_attach), and the managed part
   (managed/Controls.cs) then hands that window's paint, mouse, keys, scroll bar, label edit box
   and size to the model's functions, which draw through the win32_draw_* calls below; a model
   may also open a lasting text box and a popup window (a combo box's edit child and dropped
   list). A label edit box takes WM_SETTEXT as an edit control does (Windows Forms' own window
   procedure leaves it to Windows). */
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include "win32.h"

typedef struct joined { HWND hwnd; const win32_control *ops; struct joined *next; } joined;
static joined *windows;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static const win32_control *ops_of(HWND hwnd)
{
    pthread_mutex_lock(&lock);
    joined *j = windows;
    while (j && j->hwnd != hwnd)
        j = j->next;
    pthread_mutex_unlock(&lock);
    return j ? j->ops : NULL;
}

void win32_control_attach(HWND hwnd, const win32_control *ops)
{
    joined *j = calloc(1, sizeof *j);
    j->hwnd = hwnd;
    j->ops = ops;
    pthread_mutex_lock(&lock);
    j->next = windows;
    windows = j;
    pthread_mutex_unlock(&lock);
    void *args[1] = { &hwnd };
    win32_managed_call("Controls", "Attach", 1, args, NULL, 0);
}

/* ---- Called by the managed part ---- */

void win32_control_paint(HWND hwnd)
{
    const win32_control *o = ops_of(hwnd);
    if (o && o->paint)
        o->paint(hwnd);
}

void win32_control_mouse(HWND hwnd, uint32_t msg, uint32_t keys, int x, int y)
{
    const win32_control *o = ops_of(hwnd);
    if (o && o->mouse)
        o->mouse(hwnd, msg, keys, x, y);
}

void win32_control_key(HWND hwnd, int vk)
{
    const win32_control *o = ops_of(hwnd);
    if (o && o->key)
        o->key(hwnd, vk);
}

void win32_control_scroll(HWND hwnd, int pos)
{
    const win32_control *o = ops_of(hwnd);
    if (o && o->scroll)
        o->scroll(hwnd, pos);
}

void win32_control_edit_end(HWND hwnd, const char *text)
{
    const win32_control *o = ops_of(hwnd);
    if (o && o->edit_end)
        o->edit_end(hwnd, text);
}

void win32_control_size(HWND hwnd)
{
    const win32_control *o = ops_of(hwnd);
    if (o && o->size)
        o->size(hwnd);
}

/* ---- Calls into the managed part ---- */

void win32_control_invalidate(HWND hwnd)
{
    void *args[1] = { &hwnd };
    win32_managed_call("Controls", "Invalidate", 1, args, NULL, 0);
}

void win32_control_scrollbar(HWND hwnd, int total, int page, int pos)
{
    void *args[4] = { &hwnd, &total, &page, &pos };
    win32_managed_call("Controls", "ScrollBar", 4, args, NULL, 0);
}

HWND win32_control_edit(HWND hwnd, int x, int y, int w, int h, const char *text)
{
    HWND box = NULL;
    void *args[6] = { &hwnd, &x, &y, &w, &h, &text };
    win32_managed_call("Controls", "Edit", 6, args, &box, sizeof box);
    return box;
}

void win32_control_edit_close(HWND box)
{
    void *args[1] = { &box };
    if (box)
        win32_managed_call("Controls", "CloseEdit", 1, args, NULL, 0);
}

/* A window the managed part opens at x, y of hwnd (w by h): the text box or the popup. */
static HWND open_window(const char *method, HWND hwnd, int x, int y, int w, int h)
{
    HWND opened = NULL;
    void *args[5] = { &hwnd, &x, &y, &w, &h };
    win32_managed_call("Controls", method, 5, args, &opened, sizeof opened);
    return opened;
}

HWND win32_control_box(HWND hwnd, int x, int y, int w, int h) { return open_window("Box", hwnd, x, y, w, h); }
HWND win32_control_popup(HWND hwnd, int x, int y, int w, int h) { return open_window("Popup", hwnd, x, y, w, h); }

void win32_control_popup_close(HWND popup)
{
    void *args[1] = { &popup };
    if (popup)
        win32_managed_call("Controls", "ClosePopup", 1, args, NULL, 0);
}

static int edit_box_proc(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp, int unicode, LRESULT *result)
{
    if (msg != 0x000C || !lp) /* WM_SETTEXT */
        return 0;
    char *text = unicode ? win32_utf8_from_wide((const WCHAR *)lp, -1) : strdup((const char *)lp);
    uint8_t done = 0;
    void *args[2] = { &hwnd, &text };
    win32_managed_call("Controls", "SetEditText", 2, args, &done, sizeof done);
    free(text);
    *result = done;
    return done;
}

__attribute__((constructor)) static void register_edit_box(void)
{
    win32_add_model(edit_box_proc);
}

void win32_draw_fill(int x, int y, int w, int h, uint32_t color)
{
    void *args[5] = { &x, &y, &w, &h, &color };
    win32_managed_call("Controls", "Fill", 5, args, NULL, 0);
}

void win32_draw_frame(int x, int y, int w, int h, uint32_t color)
{
    void *args[5] = { &x, &y, &w, &h, &color };
    win32_managed_call("Controls", "Frame", 5, args, NULL, 0);
}

void win32_draw_line(int x1, int y1, int x2, int y2, uint32_t color)
{
    void *args[5] = { &x1, &y1, &x2, &y2, &color };
    win32_managed_call("Controls", "Line", 5, args, NULL, 0);
}

uint32_t GetSysColor(int index); /* user32.c */

uint32_t win32_color_or(int32_t set, int sys)
{
    return ((uint32_t)set >> 24) ? GetSysColor(sys) : (uint32_t)set;
}

void win32_draw_check(int x, int y, int checked, uint32_t color)
{
    win32_draw_frame(x, y, 13, 13, color);
    if (checked) {
        win32_draw_line(x + 3, y + 6, x + 5, y + 8, color);
        win32_draw_line(x + 5, y + 8, x + 9, y + 4, color);
    }
}

void win32_draw_text(int x, int y, int w, int h, const char *text, uint32_t color)
{
    void *args[6] = { &x, &y, &w, &h, &text, &color };
    win32_managed_call("Controls", "Text", 6, args, NULL, 0);
}

int win32_text_width(HWND hwnd, const char *text)
{
    int width = -1;
    void *args[2] = { &hwnd, &text };
    win32_managed_call("Controls", "TextWidth", 2, args, &width, sizeof width);
    return width;
}
