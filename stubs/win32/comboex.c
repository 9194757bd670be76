/* Stand-in for the Windows API under Mono: the extended combo box (ComboBoxEx32) model behind
   SendMessage, per window handle. Not part of the product. A window becomes an extended combo box
   when it is given its image list (CBEM_SETIMAGELIST). Items, selection, the edit child and the
   dropped state are kept here; the notifications a real one sends go to the control as the
   reflected WM_COMMAND (CBN_*) and WM_NOTIFY (CBEN_ENDEDIT).
   On screen (controls.c), in its plainest form (text, no icons): the window is as high as its edit
   field whatever height it is given, taking that height as its dropped height, as the real one
   does; the field shows the selected item's text (an editable one's edit child is a text box that
   holds it) beside the drop button. A click on the combo box drops or closes the list: a popup
   below it, each item's text indented 10 pixels a level, as many rows as the dropped height holds
   but at least the minimum visible count (30) or all items; the item under the mouse is
   highlighted and a click on it selects it, a click elsewhere in the program closes the list. Up
   and Down move the selection, F4 and Alt+Up/Down drop or close the list, Enter takes the
   selection from the dropped list or ends the edit in the edit child, Escape closes the list. */
#include <stdlib.h>
#include <string.h>
#include "win32.h"

#define CBEIF_TEXT 0x1
#define CBEIF_IMAGE 0x2
#define CBEIF_SELECTEDIMAGE 0x4
#define CBEIF_OVERLAY 0x8
#define CBEIF_INDENT 0x10
#define CBEIF_LPARAM 0x20

typedef struct {
    uint32_t mask;
    intptr_t iItem;
    void *pszText;
    int cchTextMax, iImage, iSelectedImage, iOverlay, iIndent;
    LPARAM lParam;
} COMBOBOXEXITEM;

typedef struct {
    char *text; /* UTF-8 */
    int image, selected_image, overlay, indent;
    LPARAM data;
} item;

typedef struct combo {
    HWND hwnd, edit, list; /* the window, its edit child and its dropped list while dropped */
    LPARAM image_list;
    item *items;
    int count, capacity, cursel, dropped, editable;
    int field, dropped_height; /* the edit field's height and the height the window was given */
    int top, hot; /* the dropped list's first row and its highlighted item */
    struct combo *next;
} combo;

#define WM_MOUSEMOVE 0x200
#define WM_LBUTTONDOWN 0x201
#define WM_LBUTTONUP 0x202
#define WM_LBUTTONDBLCLK 0x203
#define WM_RBUTTONDOWN 0x204
#define VK_RETURN 0x0D
#define VK_MENU 0x12
#define VK_ESCAPE 0x1B
#define VK_UP 0x26
#define VK_DOWN 0x28
#define VK_F4 0x73
#define COLOR_WINDOW 5
#define COLOR_WINDOWFRAME 6
#define COLOR_WINDOWTEXT 8
#define COLOR_HIGHLIGHT 13
#define COLOR_HIGHLIGHTTEXT 14
#define COLOR_BTNFACE 15
#define COLOR_GRAYTEXT 17
#define COLOR_BTNTEXT 18
#define MIN_VISIBLE 30 /* the dropped list's minimum visible count (CB_SETMINVISIBLE's default) */
#define INDENT 10 /* pixels per indent level */

static combo *combos;

static combo *find_combo(HWND hwnd)
{
    for (combo *c = combos; c; c = c->next)
        if (c->hwnd == hwnd)
            return c;
    return NULL;
}

/* The combo box whose edit child or dropped list hwnd is. */
static combo *find_part(HWND hwnd)
{
    for (combo *c = combos; c && hwnd; c = c->next)
        if (c->edit == hwnd || c->list == hwnd)
            return c;
    return NULL;
}

/* user32.c */
int32_t GetWindowLong(HWND hwnd, int index);
int MoveWindow(HWND hwnd, int x, int y, int w, int h, int repaint);
HWND SetFocus(HWND hwnd);
int16_t GetKeyState(int vk);
uint32_t GetSysColor(int index);
int GetSystemMetrics(int index);
static const win32_control combo_control, edit_control, list_control;

/* Text in and out in the caller's width: UTF-8 for ANSI (Mono), UTF-16 for wide. */
static char *text_in(const void *text, int unicode)
{
    if (!text)
        return strdup("");
    return unicode ? win32_utf8_from_wide((const WCHAR *)text, -1) : strdup((const char *)text);
}

/* Copies text into buffer (max characters with the terminator); returns the characters copied. */
static int text_out(const char *text, void *buffer, int max, int unicode)
{
    if (!buffer || max <= 0)
        return 0;
    int n = 0;
    if (!unicode) {
        for (; text[n] && n < max - 1; n++)
            ((char *)buffer)[n] = text[n];
        ((char *)buffer)[n] = 0;
        return n;
    }
    WCHAR *wide = win32_wide_from_utf8(text);
    for (; wide[n] && n < max - 1; n++)
        ((WCHAR *)buffer)[n] = wide[n];
    ((WCHAR *)buffer)[n] = 0;
    free(wide);
    return n;
}

static void set_item(item *it, const COMBOBOXEXITEM *cbei, int unicode)
{
    if (cbei->mask & CBEIF_TEXT) {
        free(it->text);
        it->text = text_in(cbei->pszText, unicode);
    }
    if (cbei->mask & CBEIF_IMAGE) it->image = cbei->iImage;
    if (cbei->mask & CBEIF_SELECTEDIMAGE) it->selected_image = cbei->iSelectedImage;
    if (cbei->mask & CBEIF_OVERLAY) it->overlay = cbei->iOverlay;
    if (cbei->mask & CBEIF_INDENT) it->indent = cbei->iIndent;
    if (cbei->mask & CBEIF_LPARAM) it->data = cbei->lParam;
}

static void get_item(const item *it, COMBOBOXEXITEM *cbei, int unicode)
{
    if (cbei->mask & CBEIF_TEXT) text_out(it->text, cbei->pszText, cbei->cchTextMax, unicode);
    if (cbei->mask & CBEIF_IMAGE) cbei->iImage = it->image;
    if (cbei->mask & CBEIF_SELECTEDIMAGE) cbei->iSelectedImage = it->selected_image;
    if (cbei->mask & CBEIF_OVERLAY) cbei->iOverlay = it->overlay;
    if (cbei->mask & CBEIF_INDENT) cbei->iIndent = it->indent;
    if (cbei->mask & CBEIF_LPARAM) cbei->lParam = it->data;
}

/* What the combo box and its dropped list show changed. */
static void changed(combo *c)
{
    win32_control_invalidate(c->hwnd);
    if (c->list)
        win32_control_invalidate(c->list);
}

/* The selection, its text in the edit child, highlighted in the dropped list. */
static void set_cursel(combo *c, int index)
{
    c->cursel = c->hot = index >= 0 && index < c->count ? index : -1;
    if (c->edit)
        win32_mono_set_window_text(c->edit, c->cursel == -1 ? "" : c->items[c->cursel].text);
    changed(c);
}

/* WM_COMMAND notification to the control, reflected as Windows Forms does (0x2111). */
static void notify_command(combo *c, int code)
{
    win32_mono_send(c->hwnd, 0x2111, (WPARAM)code << 16, (LPARAM)c->hwnd);
}

/* CBEN_ENDEDIT with the edit child's text, after Enter in the edit child. */
typedef struct { HWND hwndFrom; uintptr_t idFrom; int code; } NMHDR;
static void notify_end_edit(combo *c, int unicode)
{
    struct { NMHDR hdr; int fChanged, iNewSelection; WCHAR szText[260]; int iWhy; } wide;
    struct { NMHDR hdr; int fChanged, iNewSelection; char szText[260]; int iWhy; } ansi;
    NMHDR hdr = { c->hwnd, 0, unicode ? -806 /* CBEN_ENDEDITW */ : -805 /* CBEN_ENDEDITA */ };
    char *typed = win32_mono_window_text(c->edit), *text = typed ? typed : "";
    int changed = c->cursel == -1 || strcmp(text, c->items[c->cursel].text) != 0;
    if (unicode) {
        wide.hdr = hdr;
        wide.fChanged = changed;
        wide.iNewSelection = -1;
        wide.iWhy = 2; /* CBENF_RETURN */
        text_out(text, wide.szText, 260, 1);
        win32_mono_send(c->hwnd, 0x204E, 0, (LPARAM)&wide);
    } else {
        ansi.hdr = hdr;
        ansi.fChanged = changed;
        ansi.iNewSelection = -1;
        ansi.iWhy = 2;
        text_out(text, ansi.szText, 260, 0);
        win32_mono_send(c->hwnd, 0x204E, 0, (LPARAM)&ansi);
    }
    free(typed);
}

/* ---- The dropped list ---- */

static int row_height(const combo *c)
{
    return c->field - 4;
}

/* As many rows as the dropped height holds below the field, but at least the minimum visible
   count; no more than the items. */
static int list_rows(const combo *c)
{
    int rows = (c->dropped_height - c->field - 2) / row_height(c);
    if (rows < MIN_VISIBLE)
        rows = MIN_VISIBLE;
    return rows < c->count ? rows : c->count > 0 ? c->count : 1;
}

/* The dropped list scrolls to show the selection. */
static void show_selection(combo *c)
{
    int rows = list_rows(c);
    if (c->cursel != -1 && c->cursel < c->top)
        c->top = c->cursel;
    else if (c->cursel >= c->top + rows)
        c->top = c->cursel - rows + 1;
}

/* Drops the list (CBN_DROPDOWN before it shows) below the field, as wide as the window, or
   closes it (CBN_CLOSEUP once it is gone). */
static void drop(combo *c, int on)
{
    int x, y, w, h, cw, ch;
    if (!on == !c->dropped)
        return;
    c->dropped = on;
    if (on) {
        notify_command(c, 7); /* CBN_DROPDOWN */
        c->hot = c->cursel;
        show_selection(c);
        if (c->dropped && win32_mono_window_pos(c->hwnd, &x, &y, &w, &h, &cw, &ch)
            && (c->list = win32_control_popup(c->hwnd, 0, c->field, w, list_rows(c) * row_height(c) + 2)))
            win32_control_attach(c->list, &list_control);
    } else {
        win32_control_popup_close(c->list);
        c->list = NULL;
        notify_command(c, 8); /* CBN_CLOSEUP */
    }
    changed(c);
}

/* The list closes with the selection taken from it (CBN_SELENDOK first). */
static void pick(combo *c)
{
    notify_command(c, 9); /* CBN_SELENDOK */
    drop(c, 0);
}

/* The keys the combo box takes; 0 for the others. */
static int combo_key(combo *c, int vk)
{
    if (vk == VK_F4 || ((vk == VK_UP || vk == VK_DOWN) && GetKeyState(VK_MENU) < 0)) {
        if (c->dropped)
            pick(c);
        else
            drop(c, 1);
    } else if ((vk == VK_UP || vk == VK_DOWN) && c->count > 0) {
        int index = c->cursel + (vk == VK_DOWN ? 1 : -1);
        set_cursel(c, index < 0 ? 0 : index >= c->count ? c->count - 1 : index);
        show_selection(c);
        notify_command(c, 1); /* CBN_SELCHANGE */
    } else if (vk == VK_RETURN && c->dropped)
        pick(c);
    else if (vk == VK_ESCAPE && c->dropped)
        drop(c, 0);
    else
        return 0;
    return 1;
}

/* The edit child's keys: Enter ends the edit (CBEN_ENDEDIT) unless the list is dropped; the
   others go to the combo box, as the real edit child passes them on. */
static int edit_key(combo *c, int vk, int unicode)
{
    if (vk != VK_RETURN || c->dropped)
        return combo_key(c, vk);
    notify_end_edit(c, unicode);
    return 1;
}

static int edit_proc(combo *c, uint32_t msg, WPARAM wp, LPARAM lp, int unicode, LRESULT *result)
{
    switch (msg) {
    case 0x000C: /* WM_SETTEXT */ {
        char *text = text_in((const void *)lp, unicode);
        win32_mono_set_window_text(c->edit, text);
        free(text);
        *result = 1;
        return 1;
    }
    case 0x0100: /* WM_KEYDOWN */
        *result = 0;
        return edit_key(c, (int)wp, unicode);
    }
    return 0;
}

/* ---- On screen ---- */

/* The field: a frame, the drop button inside it on the right (a scroll bar's width), and the
   text between them, where an editable combo box's edit child stands. */
static int button_width(void)
{
    return GetSystemMetrics(2); /* SM_CXVSCROLL */
}

static void combo_paint(HWND hwnd)
{
    combo *c = find_combo(hwnd);
    int x, y, w, h, cw, ch;
    if (!c || !win32_mono_window_pos(hwnd, &x, &y, &w, &h, &cw, &ch))
        return;
    int bw = button_width(), bx = w - 1 - bw, mid = h / 2;
    win32_draw_fill(0, 0, w, h, GetSysColor(COLOR_WINDOW));
    win32_draw_frame(0, 0, w, h, GetSysColor(COLOR_GRAYTEXT));
    win32_draw_fill(bx, 1, bw, h - 2, GetSysColor(COLOR_BTNFACE));
    for (int i = 0; i < 4; i++)
        win32_draw_line(bx + bw / 2 - 3 + i, mid - 1 + i, bx + bw / 2 + 3 - i, mid - 1 + i, GetSysColor(COLOR_BTNTEXT));
    if (!c->edit && c->cursel != -1)
        win32_draw_text(3, 2, bx - 4, h - 4, c->items[c->cursel].text, GetSysColor(COLOR_WINDOWTEXT));
}

/* A click on the combo box drops or closes its list; an editable one's edit child takes the
   focus. */
static void combo_mouse(HWND hwnd, uint32_t msg, uint32_t keys, int x, int y)
{
    combo *c = find_combo(hwnd);
    if (!c || (msg != WM_LBUTTONDOWN && msg != WM_LBUTTONDBLCLK))
        return;
    drop(c, !c->dropped);
    if (c->edit)
        SetFocus(c->edit);
}

static void combo_on_key(HWND hwnd, int vk)
{
    combo *c = find_combo(hwnd);
    if (c)
        combo_key(c, vk);
}

/* Given another height, the window keeps its field's and takes the height as its dropped one. */
static void combo_size(HWND hwnd)
{
    combo *c = find_combo(hwnd);
    int x, y, w, h, cw, ch;
    if (c && c->field && win32_mono_window_pos(hwnd, &x, &y, &w, &h, &cw, &ch) && h != c->field) {
        c->dropped_height = h;
        MoveWindow(hwnd, x, y, w, c->field, 1);
    }
}

static void edit_on_key(HWND hwnd, int vk)
{
    combo *c = find_part(hwnd);
    if (c)
        edit_key(c, vk, 0);
}

static void list_paint(HWND hwnd)
{
    combo *c = find_part(hwnd);
    int x, y, w, h, cw, ch;
    if (!c || !win32_mono_window_pos(hwnd, &x, &y, &w, &h, &cw, &ch))
        return;
    int row = row_height(c), rows = list_rows(c);
    if (c->top > c->count - rows)
        c->top = c->count > rows ? c->count - rows : 0;
    win32_control_scrollbar(hwnd, c->count, rows, c->top);
    win32_draw_fill(0, 0, cw, ch, GetSysColor(COLOR_WINDOW));
    win32_draw_frame(0, 0, cw, ch, GetSysColor(COLOR_WINDOWFRAME));
    for (int i = c->top; i < c->count && i < c->top + rows; i++) {
        int top = 1 + (i - c->top) * row, left = 3 + c->items[i].indent * INDENT;
        if (i == c->hot)
            win32_draw_fill(1, top, cw - 2, row, GetSysColor(COLOR_HIGHLIGHT));
        win32_draw_text(left, top, cw - 1 - left, row, c->items[i].text,
                        GetSysColor(i == c->hot ? COLOR_HIGHLIGHTTEXT : COLOR_WINDOWTEXT));
    }
}

/* The item under the mouse is highlighted; a click on an item selects it (CBN_SELCHANGE) and
   closes the list with it, a click elsewhere (which the list holds) closes the list. */
static void list_mouse(HWND hwnd, uint32_t msg, uint32_t keys, int x, int y)
{
    combo *c = find_part(hwnd);
    int px, py, w, h, cw, ch;
    if (!c || !win32_mono_window_pos(hwnd, &px, &py, &w, &h, &cw, &ch))
        return;
    int inside = x >= 0 && y >= 0 && x < cw && y < ch, index = c->top + (y - 1) / row_height(c);
    if (!inside || y < 1 || index >= c->count)
        index = -1;
    switch (msg) {
    case WM_MOUSEMOVE:
        if (index != -1)
            c->hot = index;
        break;
    case WM_LBUTTONDOWN:
    case WM_RBUTTONDOWN:
        if (!inside)
            drop(c, 0);
        return;
    case WM_LBUTTONUP:
        if (index == -1)
            return;
        set_cursel(c, index);
        notify_command(c, 1); /* CBN_SELCHANGE */
        pick(c);
        return;
    }
    win32_control_invalidate(hwnd);
}

static void list_scroll(HWND hwnd, int pos)
{
    combo *c = find_part(hwnd);
    if (!c)
        return;
    c->top = pos;
    win32_control_invalidate(hwnd);
}

static const win32_control combo_control = { combo_paint, combo_mouse, combo_on_key, NULL, NULL, combo_size };
static const win32_control edit_control = { NULL, NULL, edit_on_key, NULL, NULL, NULL };
static const win32_control list_control = { list_paint, list_mouse, NULL, list_scroll, NULL, NULL };

/* ---- The model ---- */

static int comboex_proc(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp, int unicode, LRESULT *result)
{
    combo *c = find_combo(hwnd);
    if (!c) {
        if ((c = find_part(hwnd)) && c->edit == hwnd)
            return edit_proc(c, msg, wp, lp, unicode, result);
        if (msg != 0x402) /* CBEM_SETIMAGELIST */
            return 0;
        c = calloc(1, sizeof *c);
        c->hwnd = hwnd;
        c->cursel = c->hot = -1;
        c->editable = (GetWindowLong(hwnd, -16 /* GWL_STYLE */) & 3) == 2; /* CBS_DROPDOWN */
        /* As high as its edit field: a line of its font (the default one) with the field's margin
           and border, 2 pixels each, above and below. */
        int x, y, w = 0, h, cw, ch, font;
        char face[64];
        if (win32_mono_window_pos(hwnd, &x, &y, &w, &h, &cw, &ch) && win32_mono_system_font("get_DefaultFont", &font, face, sizeof face)) {
            c->field = c->dropped_height = font + 8;
            MoveWindow(hwnd, x, y, w, c->field, 1);
        }
        c->next = combos;
        combos = c;
        win32_control_attach(hwnd, &combo_control);
        if (c->editable && (c->edit = win32_control_box(hwnd, 3, 2, w - button_width() - 5, c->field - 4)))
            win32_control_attach(c->edit, &edit_control);
    }
    COMBOBOXEXITEM *cbei = (COMBOBOXEXITEM *)lp;
    switch (msg) {
    case 0x401: case 0x40B: { /* CBEM_INSERTITEMA/W */
        int index = cbei->iItem < 0 || cbei->iItem > c->count ? c->count : (int)cbei->iItem;
        if (c->count == c->capacity) {
            c->capacity = c->capacity ? c->capacity * 2 : 16;
            c->items = realloc(c->items, c->capacity * sizeof(item));
        }
        memmove(&c->items[index + 1], &c->items[index], (c->count - index) * sizeof(item));
        memset(&c->items[index], 0, sizeof(item));
        c->items[index].text = strdup("");
        set_item(&c->items[index], cbei, unicode);
        c->count++;
        if (c->cursel >= index)
            c->cursel++;
        c->hot = c->cursel;
        changed(c);
        *result = index;
        return 1;
    }
    case 0x402: /* CBEM_SETIMAGELIST */
        *result = c->image_list;
        c->image_list = lp;
        return 1;
    case 0x404: case 0x40D: /* CBEM_GETITEMA/W */
    case 0x405: case 0x40C: { /* CBEM_SETITEMA/W */
        int index = cbei->iItem == -1 ? c->cursel : (int)cbei->iItem;
        *result = index >= 0 && index < c->count;
        if (*result && (msg == 0x404 || msg == 0x40D))
            get_item(&c->items[index], cbei, unicode);
        else if (*result) {
            set_item(&c->items[index], cbei, unicode);
            if (index == c->cursel)
                set_cursel(c, index);
            changed(c);
        }
        return 1;
    }
    case 0x406: /* CBEM_GETCOMBOCONTROL: the model is its own combo box */
        *result = (LRESULT)c->hwnd;
        return 1;
    case 0x407: /* CBEM_GETEDITCONTROL */
        *result = (LRESULT)c->edit;
        return 1;
    case 0x144: /* CB_DELETESTRING (CBEM_DELETEITEM) */
        if ((int)wp < 0 || (int)wp >= c->count) {
            *result = -1;
            return 1;
        }
        free(c->items[wp].text);
        memmove(&c->items[wp], &c->items[wp + 1], (c->count - wp - 1) * sizeof(item));
        c->count--;
        if (c->cursel == (int)wp)
            set_cursel(c, -1);
        else if (c->cursel > (int)wp)
            c->cursel--;
        c->hot = c->cursel;
        changed(c);
        *result = c->count;
        return 1;
    case 0x146: /* CB_GETCOUNT */
        *result = c->count;
        return 1;
    case 0x147: /* CB_GETCURSEL */
        *result = c->cursel;
        return 1;
    case 0x148: /* CB_GETLBTEXT */
        *result = (int)wp >= 0 && (int)wp < c->count ? text_out(c->items[wp].text, (void *)lp, 260, unicode) : -1;
        return 1;
    case 0x14E: /* CB_SETCURSEL */
        set_cursel(c, (int)wp);
        *result = c->cursel;
        return 1;
    case 0x14F: /* CB_SHOWDROPDOWN */
        drop(c, wp != 0);
        *result = 1;
        return 1;
    case 0x150: /* CB_GETITEMDATA */
        *result = (int)wp >= 0 && (int)wp < c->count ? c->items[wp].data : -1;
        return 1;
    case 0x0100: /* WM_KEYDOWN */
        *result = 0;
        return combo_key(c, (int)wp);
    }
    return 0;
}

__attribute__((constructor)) static void register_comboex(void)
{
    win32_add_model(comboex_proc);
}
