/* Stand-in for the Windows API under Mono: the extended combo box (ComboBoxEx32) model behind
   SendMessage, per window handle. Not part of the product. A window becomes an extended combo box
   when it is given its image list (CBEM_SETIMAGELIST). Items, selection, the edit child's text and
   the dropped state are kept here; the notifications a real one sends go to the control as the
   reflected WM_COMMAND (CBN_*) and WM_NOTIFY (CBEN_ENDEDIT). No drawing. */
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
    HWND hwnd;
    LPARAM image_list;
    item *items;
    int count, capacity, cursel, dropped, editable;
    char edit_text[520];
    struct combo *next;
} combo;

static combo *combos;

static combo *find_combo(HWND hwnd)
{
    for (combo *c = combos; c; c = c->next)
        if (c->hwnd == hwnd)
            return c;
    return NULL;
}

static combo *find_edit(HWND hwnd)
{
    for (combo *c = combos; c; c = c->next)
        if (c->editable && (HWND)c->edit_text == hwnd)
            return c;
    return NULL;
}

int32_t GetWindowLong(HWND hwnd, int index); /* user32.c */
int MoveWindow(HWND hwnd, int x, int y, int w, int h, int repaint); /* user32.c */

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

static void set_cursel(combo *c, int index)
{
    c->cursel = index >= 0 && index < c->count ? index : -1;
    strncpy(c->edit_text, c->cursel == -1 ? "" : c->items[c->cursel].text, sizeof c->edit_text - 1);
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
    int changed = c->cursel == -1 || strcmp(c->edit_text, c->items[c->cursel].text) != 0;
    if (unicode) {
        wide.hdr = hdr;
        wide.fChanged = changed;
        wide.iNewSelection = -1;
        wide.iWhy = 2; /* CBENF_RETURN */
        text_out(c->edit_text, wide.szText, 260, 1);
        win32_mono_send(c->hwnd, 0x204E, 0, (LPARAM)&wide);
    } else {
        ansi.hdr = hdr;
        ansi.fChanged = changed;
        ansi.iNewSelection = -1;
        ansi.iWhy = 2;
        text_out(c->edit_text, ansi.szText, 260, 0);
        win32_mono_send(c->hwnd, 0x204E, 0, (LPARAM)&ansi);
    }
}

static int edit_proc(combo *c, uint32_t msg, WPARAM wp, LPARAM lp, int unicode, LRESULT *result)
{
    switch (msg) {
    case 0x000C: /* WM_SETTEXT */ {
        char *text = text_in((const void *)lp, unicode);
        strncpy(c->edit_text, text, sizeof c->edit_text - 1);
        free(text);
        *result = 1;
        return 1;
    }
    case 0x0100: /* WM_KEYDOWN */
        if (wp != 0x0D) /* VK_RETURN */
            return 0;
        notify_end_edit(c, unicode);
        *result = 0;
        return 1;
    }
    return 0;
}

static int comboex_proc(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp, int unicode, LRESULT *result)
{
    combo *c = find_combo(hwnd);
    if (!c) {
        if ((c = find_edit(hwnd)))
            return edit_proc(c, msg, wp, lp, unicode, result);
        if (msg != 0x402) /* CBEM_SETIMAGELIST */
            return 0;
        c = calloc(1, sizeof *c);
        c->hwnd = hwnd;
        c->cursel = -1;
        c->editable = (GetWindowLong(hwnd, -16 /* GWL_STYLE */) & 3) == 2; /* CBS_DROPDOWN */
        /* As high as its edit field: a line of its font (the default one) with the field's margin
           and border, 2 pixels each, above and below. */
        int x, y, w, h, cw, ch, font;
        char face[64];
        if (win32_mono_window_pos(hwnd, &x, &y, &w, &h, &cw, &ch) && win32_mono_system_font("get_DefaultFont", &font, face, sizeof face))
            MoveWindow(hwnd, x, y, w, font + 8, 1);
        c->next = combos;
        combos = c;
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
        }
        return 1;
    }
    case 0x406: /* CBEM_GETCOMBOCONTROL: the model is its own combo box */
        *result = (LRESULT)c->hwnd;
        return 1;
    case 0x407: /* CBEM_GETEDITCONTROL */
        *result = c->editable ? (LRESULT)c->edit_text : 0;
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
        if (!wp != !c->dropped) {
            c->dropped = wp != 0;
            notify_command(c, c->dropped ? 7 /* CBN_DROPDOWN */ : 8 /* CBN_CLOSEUP */);
        }
        *result = 1;
        return 1;
    case 0x150: /* CB_GETITEMDATA */
        *result = (int)wp >= 0 && (int)wp < c->count ? c->items[wp].data : -1;
        return 1;
    case 0x0100: /* WM_KEYDOWN: arrows move the selection, Enter takes it from the dropped list */
        if ((wp == 0x26 || wp == 0x28) && c->count > 0) { /* VK_UP, VK_DOWN */
            int index = c->cursel + (wp == 0x28 ? 1 : -1);
            set_cursel(c, index < 0 ? 0 : index >= c->count ? c->count - 1 : index);
            notify_command(c, 1); /* CBN_SELCHANGE */
        } else if (wp == 0x0D && c->dropped) { /* VK_RETURN */
            notify_command(c, 9); /* CBN_SELENDOK */
            c->dropped = 0;
            notify_command(c, 8); /* CBN_CLOSEUP */
        } else
            return 0;
        *result = 0;
        return 1;
    }
    return 0;
}

__attribute__((constructor)) static void register_comboex(void)
{
    win32_add_model(comboex_proc);
}
