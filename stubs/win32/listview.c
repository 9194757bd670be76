/* Stand-in for the Windows API under Mono (comctl32 list view): not part of the product.
   A model of a list view per window handle, behind SendMessage: items with sub-item texts,
   images, states, parameters and groups; columns and their header; groups; sorting with the
   caller's compare callback. It sends the notifications a real list view sends (LVN_INSERTITEM,
   LVN_DELETEITEM, LVN_ITEMCHANGING/ED, LVN_GETDISPINFO for I_IMAGECALLBACK,
   LVN_BEGIN/ENDLABELEDIT) to the control as the reflected WM_NOTIFY. On screen (joined to the
   window by controls.c): it paints the items of the current view in their plainest form (the
   details view a header with the column titles and a row per item with its sub-items; the
   icon views a grid, the list view a column), with the room of their icons left blank (the
   image lists hold no pixels), their check boxes and the selection, with NM_CUSTOMDRAW; takes
   the mouse (select, with Ctrl and Shift where more than one may be, check boxes,
   NM_CLICK/NM_DBLCLK/NM_RCLICK, LVN_ITEMACTIVATE, LVN_COLUMNCLICK, LVN_BEGINDRAG/BEGINRDRAG past
   the drag threshold), the keys (each sent as LVN_KEYDOWN; the arrows, Home, End and the page
   keys move the selection) and the scroll bar, and edits labels in the shared edit box. Items
   stand in cells of a fixed size, so rectangles and hit tests follow from their indexes. */
#include <stdlib.h>
#include <string.h>
#include "win32.h"

int32_t GetWindowLong(HWND hwnd, int index); /* user32.c */

#define LVM_FIRST 0x1000
#define HDM_FIRST 0x1200
#define WM_NOTIFY_REFLECT 0x204E
#define WM_MOUSEMOVE 0x200
#define WM_LBUTTONDOWN 0x201
#define WM_LBUTTONUP 0x202
#define WM_LBUTTONDBLCLK 0x203
#define WM_RBUTTONDOWN 0x204
#define WM_RBUTTONUP 0x205
#define WM_MOUSEWHEEL 0x20A
#define MK_SHIFT 0x4
#define MK_CONTROL 0x8
#define VK_SHIFT 0x10
#define VK_PRIOR 0x21
#define VK_NEXT 0x22
#define VK_END 0x23
#define VK_HOME 0x24
#define VK_LEFT 0x25
#define VK_UP 0x26
#define VK_RIGHT 0x27
#define VK_DOWN 0x28
#define GWL_STYLE (-16)
#define COLOR_WINDOW 5
#define COLOR_WINDOWTEXT 8
#define COLOR_HIGHLIGHT 13
#define COLOR_HIGHLIGHTTEXT 14
#define COLOR_BTNFACE 15
#define COLOR_BTNSHADOW 16
#define COLOR_BTNTEXT 18
#define SM_CXVSCROLL 2
#define SM_CXDRAG 68
#define SM_CYDRAG 69

#define LVIF_TEXT 0x1
#define LVIF_IMAGE 0x2
#define LVIF_PARAM 0x4
#define LVIF_STATE 0x8
#define LVIF_INDENT 0x10
#define LVIF_GROUPID 0x100
#define LVIF_DI_SETITEM 0x1000
#define I_IMAGECALLBACK (-1)
#define LVIS_FOCUSED 0x1
#define LVIS_SELECTED 0x2
#define LVIS_STATEIMAGEMASK 0xF000
#define LVS_ICON 0x0
#define LVS_REPORT 0x1
#define LVS_SMALLICON 0x2
#define LVS_TYPEMASK 0x3
#define LVS_SINGLESEL 0x4
#define LVS_NOCOLUMNHEADER 0x4000
#define LVS_NOSORTHEADER 0x8000
#define LVS_EX_CHECKBOXES 0x4
#define LVS_EX_FULLROWSELECT 0x20
#define LVCFMT_RIGHT 0x1
#define LVNI_FOCUSED 0x1
#define LVNI_SELECTED 0x2
#define LVHT_NOWHERE 0x1
#define LVHT_ONITEMICON 0x2
#define LVHT_ONITEMLABEL 0x4
#define LVHT_ONITEMSTATEICON 0x8
#define NM_CLICK (-2)
#define NM_DBLCLK (-3)
#define NM_RCLICK (-5)
#define NM_CUSTOMDRAW (-12)
#define LVN_COLUMNCLICK (-108)
#define LVN_BEGINDRAG (-109)
#define LVN_BEGINRDRAG (-111)
#define LVN_ITEMACTIVATE (-114)
#define LVN_KEYDOWN (-155)
#define CDDS_PREPAINT 0x1
#define CDDS_ITEMPREPAINT 0x10001
#define CDRF_SKIPDEFAULT 0x4
#define CDRF_NOTIFYITEMDRAW 0x20
#define CDIS_SELECTED 0x1
#define CDIS_FOCUS 0x10
#define ROW 20
#define CHAR_WIDTH 6
#define ICON_CELL 75                  /* the icon view's default spacing */
#define SMALL_CELL 150                /* the width of a small icon view's cell */

/* The structures as the managed code declares them (natural alignment, 64-bit pointers). */
typedef struct { HWND hwndFrom; uintptr_t idFrom; int32_t code; } NMHDR;
typedef struct {
    int32_t mask, iItem, iSubItem, state, stateMask;
    void *pszText;
    int32_t cchTextMax, iImage;
    intptr_t lParam;
    int32_t iIndent, iGroupId, cColumns;
    void *puColumns;
} LVITEM;
typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct {
    NMHDR hdr;
    int32_t iItem, iSubItem, uNewState, uOldState, uChanged;
    POINT ptAction;
    intptr_t lParam;
} NMLISTVIEW;
typedef struct { NMLISTVIEW lv; uint32_t uKeyFlags; } NMITEMACTIVATE;
typedef struct {
    NMHDR hdr;
    uint32_t dwDrawStage;
    void *hdc;
    RECT rc;
    uintptr_t dwItemSpec;
    uint32_t uItemState;
    intptr_t lItemlParam;
    uint32_t clrText, clrTextBk;
    int32_t iSubItem;
    uint32_t dwItemType, clrFace;
    int32_t iIconEffect, iIconPhase, iPartId, iStateId;
    RECT rcText;
    uint32_t uAlign;
} NMLVCUSTOMDRAW;
#pragma pack(push, 1)
typedef struct { NMHDR hdr; uint16_t wVKey; uint32_t flags; } NMLVKEYDOWN;
#pragma pack(pop)
typedef struct { NMHDR hdr; LVITEM item; } NMLVDISPINFO;
typedef struct { POINT pt; int32_t flags, iItem, iSubItem, iGroup; } LVHITTESTINFO;
typedef struct { int32_t mask, fmt, cx; void *pszText; int32_t cchTextMax, iSubItem, iImage, iOrder; } LVCOLUMN;
typedef struct {
    int32_t cbSize, mask;
    void *pszHeader;
    int32_t cchHeader;
    void *pszFooter;
    int32_t cchFooter, iGroupId, stateMask, state, uAlign;
} LVGROUP;
typedef struct {
    int32_t mask, cxy;
    void *pszText;
    void *hbm;
    int32_t cchTextMax, fmt;
    intptr_t lParam;
    int32_t iImage, iOrder, type;
    void *pvFilter;
} HDITEM;
typedef struct { POINT pt; int32_t flags, iItem; } HDHITTESTINFO;
typedef struct { int32_t ulFlags; void *hbm, *pszImage; int32_t cchImageMax, xOffsetPercent, yOffsetPercent; } LVBKIMAGE;
typedef intptr_t (*compare_fn)(intptr_t, intptr_t, intptr_t);

#define MAXSUB 32
typedef struct {
    char *text[MAXSUB];
    int image, state, indent, group;
    intptr_t param;
} item;

typedef struct { char *text; int width, fmt, subitem, image, order; } column;
typedef struct { int id; char *header; } group;

typedef struct list {
    HWND hwnd;
    int unicode;                      /* texts came with the W messages: notify with W codes */
    item **items;
    int count, cap;
    column cols[MAXSUB];
    int ncols;
    group *groups;
    int ngroups, groupview;
    int header_tag;                   /* its address is the header's handle */
    item *edit;                       /* the item whose label is being edited, in edit_box */
    HWND edit_box;
    int top;                          /* the first row shown */
    int anchor;                       /* where a selection with Shift starts */
    uint32_t press_msg;               /* the button down, until it comes up or a drag begins: */
    int press, press_column, press_x, press_y, press_select; /* on which item or column, where */
    int32_t bk, text, textbk, exstyle, spacing;
    int bkflags;                      /* LVBKIMAGE.ulFlags and, for a URL source, the URL */
    char *bkimage;
    void *images[4];
    struct list *next;
} list;

static list *lists;

int16_t GetKeyState(int vk);
uint32_t GetSysColor(int index);
int GetSystemMetrics(int index);
HWND SetFocus(HWND hwnd);
void *GetDC(HWND hwnd);
int ReleaseDC(HWND hwnd, void *dc);
static const win32_control list_control;

/* A new model joins its window on screen. */
static list *find(HWND hwnd, int create)
{
    for (list *l = lists; l; l = l->next)
        if (l->hwnd == hwnd)
            return l;
    if (!create)
        return NULL;
    list *l = calloc(1, sizeof *l);
    l->hwnd = hwnd;
    l->bk = l->textbk = 0xFFFFFF;
    l->next = lists;
    lists = l;
    win32_control_attach(hwnd, &list_control);
    return l;
}

static list *find_header(HWND h)
{
    for (list *l = lists; l; l = l->next)
        if ((HWND)&l->header_tag == h)
            return l;
    return NULL;
}

/* Texts travel as UTF-8 (A messages, which Mono uses) or UTF-16 (W messages). */
static char *text_in(const void *p, int unicode)
{
    if (!p || p == (void *)-1)
        return strdup("");
    return unicode ? win32_utf8_from_wide((const WCHAR *)p, -1) : strdup((const char *)p);
}

static int text_out(const char *s, void *buf, int cap, int unicode)
{
    if (!buf || cap <= 0)
        return 0;
    if (!s)
        s = "";
    if (unicode) {
        WCHAR *w = win32_wide_from_utf8(s);
        int n = (int)win32_wlen(w);
        if (n > cap - 1)
            n = cap - 1;
        memcpy(buf, w, n * sizeof(WCHAR));
        ((WCHAR *)buf)[n] = 0;
        free(w);
        return n;
    }
    int n = (int)strlen(s);
    if (n > cap - 1)
        n = cap - 1;
    memcpy(buf, s, n);
    ((char *)buf)[n] = 0;
    return n;
}

static LRESULT notify(list *l, void *nm, int code)
{
    NMHDR *h = nm;
    h->hwndFrom = l->hwnd;
    h->idFrom = 0;
    h->code = code;
    return win32_mono_send(l->hwnd, WM_NOTIFY_REFLECT, 0, (LPARAM)nm);
}

static LRESULT notify_lv(list *l, int code, int index, int newstate, int oldstate, int changed)
{
    NMLISTVIEW nm;
    memset(&nm, 0, sizeof nm);
    nm.iItem = index;
    nm.uNewState = newstate;
    nm.uOldState = oldstate;
    nm.uChanged = changed;
    if (index >= 0 && index < l->count)
        nm.lParam = l->items[index]->param;
    return notify(l, &nm, code);
}

/* An item that goes while its label is edited takes the edit box with it. */
static void free_item(list *l, item *it)
{
    if (it == l->edit) {
        win32_control_edit_close(l->edit_box);
        l->edit = NULL;
        l->edit_box = NULL;
    }
    for (int i = 0; i < MAXSUB; i++)
        free(it->text[i]);
    free(it);
}

/* Changes an item's state the way the control does: LVN_ITEMCHANGING may veto it; a single
   selection list (LVS_SINGLESEL) clears the selection of the item selected before. */
static int set_state(list *l, int index, int state, int mask)
{
    item *it = l->items[index];
    int newstate = (it->state & ~mask) | (state & mask);
    if (newstate == it->state)
        return 1;
    if (notify_lv(l, -100, index, newstate, it->state, LVIF_STATE))   /* LVN_ITEMCHANGING */
        return 0;
    if (index >= l->count || l->items[index] != it)
        return 0;
    int single = (newstate & ~it->state & LVIS_SELECTED) && (GetWindowLong(l->hwnd, -16 /* GWL_STYLE */) & LVS_SINGLESEL);
    for (int i = 0; i < l->count; i++) {
        if (i != index && (newstate & LVIS_FOCUSED) && (l->items[i]->state & LVIS_FOCUSED))
            set_state(l, i, 0, LVIS_FOCUSED);
        if (i != index && single && (l->items[i]->state & LVIS_SELECTED))
            set_state(l, i, 0, LVIS_SELECTED);
    }
    int old = it->state;
    it->state = newstate;
    notify_lv(l, -101, index, newstate, old, LVIF_STATE);           /* LVN_ITEMCHANGED */
    return 1;
}

static int image_of(list *l, int index, int sub)
{
    item *it = l->items[index];
    if (it->image != I_IMAGECALLBACK || sub != 0)
        return it->image;
    NMLVDISPINFO di;
    memset(&di, 0, sizeof di);
    di.item.mask = LVIF_IMAGE;
    di.item.iItem = index;
    di.item.iSubItem = sub;
    di.item.lParam = it->param;
    di.item.iImage = I_IMAGECALLBACK;
    notify(l, &di, l->unicode ? -177 : -150);                      /* LVN_GETDISPINFOW/A */
    if (index < l->count && l->items[index] == it && (di.item.mask & LVIF_DI_SETITEM))
        it->image = di.item.iImage;
    return di.item.iImage;
}

static int set_item(list *l, const LVITEM *lv, int index, int unicode)
{
    if (index < 0 || index >= l->count || lv->iSubItem < 0 || lv->iSubItem >= MAXSUB)
        return 0;
    item *it = l->items[index];
    if (lv->mask & LVIF_TEXT) {
        free(it->text[lv->iSubItem]);
        it->text[lv->iSubItem] = text_in(lv->pszText, unicode);
    }
    if (lv->iSubItem == 0) {
        if (lv->mask & LVIF_IMAGE)
            it->image = lv->iImage;
        if (lv->mask & LVIF_PARAM)
            it->param = lv->lParam;
        if (lv->mask & LVIF_INDENT)
            it->indent = lv->iIndent;
        if (lv->mask & LVIF_GROUPID)
            it->group = lv->iGroupId;
        if (lv->mask & LVIF_STATE)
            return set_state(l, index, lv->state, lv->stateMask);
    }
    return 1;
}

static int insert_item(list *l, const LVITEM *lv, int unicode)
{
    item *it = calloc(1, sizeof *it);
    int index = lv->iItem < 0 ? 0 : (lv->iItem > l->count ? l->count : lv->iItem);
    if (l->count == l->cap) {
        l->cap = l->cap ? l->cap * 2 : 64;
        l->items = realloc(l->items, l->cap * sizeof *l->items);
    }
    memmove(l->items + index + 1, l->items + index, (l->count - index) * sizeof *l->items);
    l->items[index] = it;
    l->count++;
    if (lv->mask & LVIF_TEXT)
        it->text[0] = text_in(lv->pszText, unicode);
    if (lv->mask & LVIF_IMAGE)
        it->image = lv->iImage;
    if (lv->mask & LVIF_PARAM)
        it->param = lv->lParam;
    if (lv->mask & LVIF_INDENT)
        it->indent = lv->iIndent;
    if (lv->mask & LVIF_GROUPID)
        it->group = lv->iGroupId;
    if (lv->mask & LVIF_STATE)
        it->state = lv->state & lv->stateMask;
    notify_lv(l, -102, index, 0, 0, 0);                              /* LVN_INSERTITEM */
    return index;
}

static int delete_item(list *l, int index)
{
    if (index < 0 || index >= l->count)
        return 0;
    notify_lv(l, -103, index, 0, 0, 0);                              /* LVN_DELETEITEM */
    item *it = l->items[index];
    for (int i = 0; i < l->count; i++)
        if (l->items[i] == it) {
            memmove(l->items + i, l->items + i + 1, (l->count - i - 1) * sizeof *l->items);
            l->count--;
            break;
        }
    free_item(l, it);
    return 1;
}

/* The layout of the current view: items stand in cells of w by h, per_row to a row, from y0
   down (below the header in the details view), scrolled by top rows; rows in all, page of them
   shown. The icon view's cells come from the icon spacing; the details and list views have an
   item a row. Where the rows do not fit, the scroll bar takes its width from the grid. */
typedef struct { int view, w, h, y0, per_row, rows, page; } layout;

static int column_left(list *l, int k)
{
    int x = 0;
    for (int c = 0; c < l->ncols; c++)
        if (l->cols[c].order < l->cols[k].order)    /* the columns shown left of it */
            x += l->cols[c].width;
    return x;
}

static void get_layout(list *l, layout *g)
{
    int x, y, w, h, cw, ch;
    if (!win32_mono_window_pos(l->hwnd, &x, &y, &w, &h, &cw, &ch))
        cw = ch = 0;
    int style = GetWindowLong(l->hwnd, GWL_STYLE);
    g->view = style & LVS_TYPEMASK;
    g->y0 = g->view == LVS_REPORT && !(style & LVS_NOCOLUMNHEADER) ? ROW : 0;
    g->w = g->view == LVS_SMALLICON ? SMALL_CELL : cw;
    g->h = ROW;
    if (g->view == LVS_ICON) {
        g->w = l->spacing ? l->spacing & 0xFFFF : ICON_CELL;
        g->h = l->spacing ? (l->spacing >> 16) & 0xFFFF : ICON_CELL;
    } else if (g->view == LVS_REPORT && l->ncols) {
        g->w = 0;
        for (int k = 0; k < l->ncols; k++)
            g->w += l->cols[k].width;
    }
    if (g->w < 1)
        g->w = 1;
    g->page = ch > g->y0 + g->h ? (ch - g->y0) / g->h : 1;
    for (int bar = 0; bar < 2; bar++, cw -= GetSystemMetrics(SM_CXVSCROLL)) {
        g->per_row = (g->view == LVS_ICON || g->view == LVS_SMALLICON) && cw / g->w > 1 ? cw / g->w : 1;
        g->rows = (l->count + g->per_row - 1) / g->per_row;
        if (g->rows <= g->page)
            break;
    }
}

static int text_width(list *l, const char *text)
{
    int width = win32_text_width(l->hwnd, text ? text : "");
    return width >= 0 ? width : (int)strlen(text ? text : "") * CHAR_WIDTH;
}

/* An item's rectangles in its cell. The icon view: the icon centred at the top, the state icon
   left of it, the label below across the cell. The others: the state icon, when the item has
   one, the icon and the label, as wide as its text (in the details view, the rest of the first
   column); the details view's bounds are the whole row. */
static void item_rects(list *l, int index, RECT *bounds, RECT *state, RECT *icon, RECT *label)
{
    layout g;
    get_layout(l, &g);
    int x = index % g.per_row * g.w, y = g.y0 + (index / g.per_row - l->top) * g.h;
    int checks = (l->items[index]->state & LVIS_STATEIMAGEMASK) || (l->exstyle & LVS_EX_CHECKBOXES);
    bounds->left = label->left = x;
    bounds->right = label->right = x + g.w;
    bounds->top = y;
    bounds->bottom = y + g.h;
    if (g.view == LVS_ICON) {
        icon->left = x + (g.w - 32) / 2;
        icon->right = icon->left + 32;
        icon->top = y + 2;
        icon->bottom = label->top = y + 34;
        label->bottom = label->top + ROW;
        state->left = checks ? icon->left - 16 : icon->left;
        state->right = icon->left;
        state->top = icon->bottom - 16;
        state->bottom = icon->bottom;
        return;
    }
    if (g.view == LVS_REPORT && l->ncols)
        x = column_left(l, 0);
    state->left = x;
    state->right = icon->left = checks ? x + 16 : x;
    icon->right = label->left = icon->left + 16;
    if (g.view == LVS_REPORT)
        label->right = l->ncols ? x + l->cols[0].width : bounds->right;
    else {
        label->right = label->left + text_width(l, l->items[index]->text[0]) + 4;
        bounds->right = label->right;
    }
    state->top = icon->top = label->top = y;
    state->bottom = icon->bottom = label->bottom = y + ROW;
}

static int inside(const RECT *r, int x, int y)
{
    return x >= r->left && x < r->right && y >= r->top && y < r->bottom;
}

/* In the details view with LVS_EX_FULLROWSELECT, the whole row is the item's label. */
static int hit_test(list *l, LVHITTESTINFO *info)
{
    info->iItem = -1;
    info->iSubItem = 0;
    info->flags = LVHT_NOWHERE;
    layout g;
    get_layout(l, &g);
    int x = info->pt.x, y = info->pt.y - g.y0;
    if (x < 0 || y < 0 || x >= g.per_row * g.w)
        return -1;
    int index = (y / g.h + l->top) * g.per_row + x / g.w;
    if (index >= l->count)
        return -1;
    RECT b, s, i, t;
    item_rects(l, index, &b, &s, &i, &t);
    if (inside(&s, info->pt.x, info->pt.y))
        info->flags = LVHT_ONITEMSTATEICON;
    else if (inside(&i, info->pt.x, info->pt.y))
        info->flags = LVHT_ONITEMICON;
    else if (inside(&t, info->pt.x, info->pt.y) ||
             (g.view == LVS_REPORT && (l->exstyle & LVS_EX_FULLROWSELECT) && inside(&b, info->pt.x, info->pt.y)))
        info->flags = LVHT_ONITEMLABEL;
    else
        return -1;
    info->iItem = index;
    return index;
}

/* Scrolls so that the item's row is shown. */
static void ensure_visible(list *l, int index)
{
    layout g;
    get_layout(l, &g);
    int row = index / g.per_row;
    if (row < l->top)
        l->top = row;
    else if (row >= l->top + g.page)
        l->top = row - g.page + 1;
}

/* Sorts with the caller's callback: by_index passes the items' indexes before the sort
   (LVM_SORTITEMSEX), else their parameters (LVM_SORTITEMS). A stable merge sort over a copy,
   so the list does not change while the callback reads it. */
static void sort_items(list *l, compare_fn cmp, intptr_t sort, int by_index)
{
    int n = l->count;
    int *idx = malloc(n * sizeof *idx), *tmp = malloc(n * sizeof *tmp);
    for (int i = 0; i < n; i++)
        idx[i] = i;
    for (int width = 1; width < n; width *= 2) {
        for (int lo = 0; lo < n; lo += 2 * width) {
            int mid = lo + width < n ? lo + width : n, hi = lo + 2 * width < n ? lo + 2 * width : n;
            int a = lo, b = mid, k = lo;
            while (a < mid && b < hi) {
                intptr_t x = by_index ? idx[a] : l->items[idx[a]]->param;
                intptr_t y = by_index ? idx[b] : l->items[idx[b]]->param;
                tmp[k++] = (int)cmp(x, y, sort) <= 0 ? idx[a++] : idx[b++];
            }
            while (a < mid)
                tmp[k++] = idx[a++];
            while (b < hi)
                tmp[k++] = idx[b++];
        }
        memcpy(idx, tmp, n * sizeof *idx);
    }
    item **sorted = malloc(n * sizeof *sorted);
    for (int i = 0; i < n; i++)
        sorted[i] = l->items[idx[i]];
    memcpy(l->items, sorted, n * sizeof *sorted);
    free(sorted);
    free(idx);
    free(tmp);
}

static void sort_groups(list *l, compare_fn cmp, intptr_t sort)
{
    for (int i = 1; i < l->ngroups; i++)
        for (int j = i; j > 0 && (int)cmp(l->groups[j - 1].id, l->groups[j].id, sort) > 0; j--) {
            group g = l->groups[j];
            l->groups[j] = l->groups[j - 1];
            l->groups[j - 1] = g;
        }
}

static int index_of(list *l, item *it)
{
    for (int i = 0; i < l->count; i++)
        if (l->items[i] == it)
            return i;
    return -1;
}

/* Ends a label edit: the control sees the new text (NULL when cancelled) and keeps it by
   returning nonzero; then the edit box closes. */
static void end_edit(list *l, const char *text)
{
    item *it = l->edit;
    HWND box = l->edit_box;
    int index = index_of(l, it);
    l->edit = NULL;
    l->edit_box = NULL;
    if (index < 0) {
        win32_control_edit_close(box);
        return;
    }
    NMLVDISPINFO di;
    memset(&di, 0, sizeof di);
    di.item.mask = LVIF_TEXT;
    di.item.iItem = index;
    di.item.lParam = it->param;
    void *out = NULL;
    if (text) {
        out = l->unicode ? (void *)win32_wide_from_utf8(text) : (void *)strdup(text);
        di.item.pszText = out;
        di.item.cchTextMax = 260;
    }
    if (notify(l, &di, l->unicode ? -176 : -106) && text && index_of(l, it) >= 0) { /* LVN_ENDLABELEDITW/A */
        free(it->text[0]);
        it->text[0] = strdup(text);
    }
    free(out);
    win32_control_edit_close(box);
}

/* Ends the edit in progress with what was typed so far. */
static void end_edit_typed(list *l)
{
    char *text = win32_mono_window_text(l->edit_box);
    end_edit(l, text ? text : "");
    free(text);
}

/* The edit box stands over the label, as wide as its text and some room to type. */
static HWND edit_label(list *l, int index)
{
    if (l->edit)
        end_edit_typed(l);
    if (index < 0 || index >= l->count)
        return NULL;
    item *it = l->items[index];
    const char *label = it->text[0] ? it->text[0] : "";
    NMLVDISPINFO di;
    memset(&di, 0, sizeof di);
    di.item.mask = LVIF_TEXT;
    di.item.iItem = index;
    di.item.lParam = it->param;
    void *text = l->unicode ? (void *)win32_wide_from_utf8(label) : (void *)strdup(label);
    di.item.pszText = text;
    LRESULT veto = notify(l, &di, l->unicode ? -175 : -105);       /* LVN_BEGINLABELEDITW/A */
    free(text);
    index = index_of(l, it);
    if (veto || index < 0)
        return NULL;
    ensure_visible(l, index);
    RECT b, s, i, t;
    item_rects(l, index, &b, &s, &i, &t);
    int w = text_width(l, it->text[0]) + 16;
    l->edit = it;
    l->edit_box = win32_control_edit(l->hwnd, t.left, t.top, w > t.right - t.left ? w : t.right - t.left, ROW,
                                     it->text[0] ? it->text[0] : "");
    return l->edit_box;
}

static int header_model(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp, int unicode, LRESULT *result)
{
    list *l = find_header(hwnd);
    if (!l)
        return 0;
    HDITEM *hd = (HDITEM *)lp;
    int i = (int)wp;
    switch (msg) {
    case HDM_FIRST + 0:                                   /* HDM_GETITEMCOUNT */
        *result = l->ncols;
        return 1;
    case HDM_FIRST + 3: case HDM_FIRST + 11:              /* HDM_GETITEMA/W */
        if (i < 0 || i >= l->ncols) { *result = 0; return 1; }
        if (hd->mask & 0x1) hd->cxy = l->cols[i].width;
        if (hd->mask & 0x2) text_out(l->cols[i].text, hd->pszText, hd->cchTextMax, msg == HDM_FIRST + 11);
        if (hd->mask & 0x4) hd->fmt = l->cols[i].fmt;
        if (hd->mask & 0x80) hd->iOrder = l->cols[i].order;
        *result = 1;
        return 1;
    case HDM_FIRST + 4: case HDM_FIRST + 12:              /* HDM_SETITEMA/W */
        if (i < 0 || i >= l->ncols) { *result = 0; return 1; }
        if (hd->mask & 0x1) l->cols[i].width = hd->cxy;
        if (hd->mask & 0x2) { free(l->cols[i].text); l->cols[i].text = text_in(hd->pszText, msg == HDM_FIRST + 12); }
        if (hd->mask & 0x4) l->cols[i].fmt = hd->fmt;
        win32_control_invalidate(l->hwnd);
        *result = 1;
        return 1;
    case HDM_FIRST + 6: {                                 /* HDM_HITTEST */
        HDHITTESTINFO *ht = (HDHITTESTINFO *)lp;
        int x = 0;
        ht->iItem = -1;
        ht->flags = 0x1;                                  /* HHT_NOWHERE */
        for (int k = 0; k < l->ncols; k++) {
            if (ht->pt.x >= x && ht->pt.x < x + l->cols[k].width && ht->pt.y >= 0 && ht->pt.y < ROW) {
                ht->iItem = k;
                ht->flags = 0x2;                          /* HHT_ONHEADER */
            }
            x += l->cols[k].width;
        }
        *result = ht->iItem;
        return 1;
    }
    }
    return 0;
}

static int list_message(list *l, uint32_t msg, WPARAM wp, LPARAM lp, LRESULT *result)
{
    LVITEM *lv = (LVITEM *)lp;
    int i = (int)wp;
    *result = 0;
    switch (msg - LVM_FIRST) {
    case 0: *result = l->bk; return 1;                                           /* GETBKCOLOR */
    case 1: l->bk = (int32_t)lp; *result = 1; return 1;                           /* SETBKCOLOR */
    case 2: *result = (LRESULT)l->images[i & 3]; return 1;                        /* GETIMAGELIST */
    case 3: *result = (LRESULT)l->images[i & 3]; l->images[i & 3] = (void *)lp; return 1; /* SETIMAGELIST */
    case 4: *result = l->count; return 1;                                         /* GETITEMCOUNT */
    case 5: case 75:                                                              /* GETITEMA/W */
        if (lv->iItem < 0 || lv->iItem >= l->count) return 1;
        {
            item *it = l->items[lv->iItem];
            if (lv->mask & LVIF_TEXT) text_out(lv->iSubItem < MAXSUB ? it->text[lv->iSubItem] : "", lv->pszText, lv->cchTextMax, msg - LVM_FIRST == 75);
            if (lv->mask & LVIF_IMAGE) lv->iImage = image_of(l, lv->iItem, lv->iSubItem);
            if (lv->mask & LVIF_PARAM) lv->lParam = it->param;
            if (lv->mask & LVIF_STATE) lv->state = it->state & lv->stateMask;
            if (lv->mask & LVIF_INDENT) lv->iIndent = it->indent;
            if (lv->mask & LVIF_GROUPID) lv->iGroupId = it->group;
        }
        *result = 1;
        return 1;
    case 6: case 76:                                                              /* SETITEMA/W */
        l->unicode = msg - LVM_FIRST == 76;
        *result = set_item(l, lv, lv->iItem, l->unicode);
        return 1;
    case 7: case 77:                                                              /* INSERTITEMA/W */
        l->unicode = msg - LVM_FIRST == 77;
        *result = insert_item(l, lv, l->unicode);
        return 1;
    case 8: *result = delete_item(l, i); return 1;                                /* DELETEITEM */
    case 9:                                                                       /* DELETEALLITEMS */
        /* LVN_DELETEALLITEMS returning FALSE asks for LVN_DELETEITEM for every item. */
        if (l->count && !notify_lv(l, -104, -1, 0, 0, 0))
            while (l->count)
                delete_item(l, l->count - 1);
        else
            while (l->count) {
                free_item(l, l->items[l->count - 1]);
                l->count--;
            }
        *result = 1;
        return 1;
    case 12: {                                                                    /* GETNEXTITEM */
        int flags = (int)(lp & 0xFFFF);
        for (int k = i + 1; k < l->count; k++) {
            int st = l->items[k]->state;
            if (((flags & LVNI_SELECTED) && !(st & LVIS_SELECTED)) || ((flags & LVNI_FOCUSED) && !(st & LVIS_FOCUSED)))
                continue;
            *result = k;
            return 1;
        }
        *result = -1;
        return 1;
    }
    case 14: {                                                                    /* GETITEMRECT */
        RECT *r = (RECT *)lp, b, s, ic, t;
        if (i < 0 || i >= l->count) return 1;
        item_rects(l, i, &b, &s, &ic, &t);
        *r = r->left == 1 ? ic : (r->left == 2 ? t : b);
        *result = 1;
        return 1;
    }
    case 18: *result = hit_test(l, (LVHITTESTINFO *)lp); return 1;               /* HITTEST */
    case 19:                                                                      /* ENSUREVISIBLE */
        if (i >= 0 && i < l->count)
            ensure_visible(l, i);
        *result = i >= 0 && i < l->count;
        return 1;
    case 20: {                                                                    /* SCROLL: by dy pixels */
        layout g;
        get_layout(l, &g);
        l->top += (int)lp / g.h;
        if (l->top < 0)
            l->top = 0;
        *result = 1;
        return 1;
    }
    case 22: *result = 1; return 1;                                               /* ARRANGE */
    case 23: case 118:                                                            /* EDITLABELA/W */
        *result = (LRESULT)edit_label(l, i);
        return 1;
    case 24: *result = (LRESULT)l->edit_box; return 1;                           /* GETEDITCONTROL */
    case 25: case 95: {                                                           /* GETCOLUMNA/W */
        LVCOLUMN *c = (LVCOLUMN *)lp;
        if (i < 0 || i >= l->ncols) return 1;
        if (c->mask & 0x1) c->fmt = l->cols[i].fmt;
        if (c->mask & 0x2) c->cx = l->cols[i].width;
        if (c->mask & 0x4) text_out(l->cols[i].text, c->pszText, c->cchTextMax, msg - LVM_FIRST == 95);
        if (c->mask & 0x8) c->iSubItem = l->cols[i].subitem;
        *result = 1;
        return 1;
    }
    case 27: case 97: {                                                           /* INSERTCOLUMNA/W */
        LVCOLUMN *c = (LVCOLUMN *)lp;
        if (l->ncols == MAXSUB) { *result = -1; return 1; }
        int at = i < 0 ? 0 : (i > l->ncols ? l->ncols : i);
        memmove(l->cols + at + 1, l->cols + at, (l->ncols - at) * sizeof *l->cols);
        memset(&l->cols[at], 0, sizeof l->cols[at]);
        l->cols[at].text = (c->mask & 0x4) ? text_in(c->pszText, msg - LVM_FIRST == 97) : strdup("");
        l->cols[at].fmt = (c->mask & 0x1) ? c->fmt : 0;
        l->cols[at].width = (c->mask & 0x2) ? c->cx : 100;
        l->cols[at].subitem = (c->mask & 0x8) ? c->iSubItem : at;
        l->ncols++;
        for (int k = 0; k < l->ncols; k++)
            if (k != at && l->cols[k].order >= at)
                l->cols[k].order++;
        l->cols[at].order = at;
        *result = at;
        return 1;
    }
    case 28:                                                                      /* DELETECOLUMN */
        if (i < 0 || i >= l->ncols) return 1;
        {
            int order = l->cols[i].order;
            free(l->cols[i].text);
            memmove(l->cols + i, l->cols + i + 1, (l->ncols - i - 1) * sizeof *l->cols);
            l->ncols--;
            for (int k = 0; k < l->ncols; k++)
                if (l->cols[k].order > order)
                    l->cols[k].order--;
        }
        *result = 1;
        return 1;
    case 29: *result = i >= 0 && i < l->ncols ? l->cols[i].width : 0; return 1;    /* GETCOLUMNWIDTH */
    case 30:                                                                      /* SETCOLUMNWIDTH */
        if (i < 0 || i >= l->ncols) return 1;
        if ((int16_t)(lp & 0xFFFF) < 0) {                 /* LVSCW_AUTOSIZE(_USEHEADER): the widest text */
            int n = (int16_t)(lp & 0xFFFF) == -2 ? (int)strlen(l->cols[i].text) : 0, sub = l->cols[i].subitem;
            for (int k = 0; k < l->count && sub >= 0 && sub < MAXSUB; k++)
                if (l->items[k]->text[sub] && (int)strlen(l->items[k]->text[sub]) > n)
                    n = (int)strlen(l->items[k]->text[sub]);
            l->cols[i].width = n * CHAR_WIDTH + 12;
        } else
            l->cols[i].width = (int)(lp & 0xFFFF);
        *result = 1;
        return 1;
    case 31: *result = (LRESULT)&l->header_tag; return 1;                         /* GETHEADER */
    case 35: *result = l->text; return 1;                                         /* GETTEXTCOLOR */
    case 36: l->text = (int32_t)lp; *result = 1; return 1;                        /* SETTEXTCOLOR */
    case 37: *result = l->textbk; return 1;                                       /* GETTEXTBKCOLOR */
    case 38: l->textbk = (int32_t)lp; *result = 1; return 1;                      /* SETTEXTBKCOLOR */
    case 42: *result = 1; return 1;                                               /* UPDATE */
    case 43:                                                                      /* SETITEMSTATE */
        if (i == -1) {
            if ((lv->state & lv->stateMask & LVIS_SELECTED) && (GetWindowLong(l->hwnd, -16) & LVS_SINGLESEL)) {
                *result = 0; /* no selecting all in a single selection list */
                return 1;
            }
            for (int k = 0; k < l->count; k++)
                set_state(l, k, lv->state, lv->stateMask);
            *result = 1;
        } else
            *result = i >= 0 && i < l->count && set_state(l, i, lv->state, lv->stateMask);
        return 1;
    case 44: *result = i >= 0 && i < l->count ? (l->items[i]->state & (int)lp) : 0; return 1; /* GETITEMSTATE */
    case 45: case 115:                                                            /* GETITEMTEXTA/W */
        if (i < 0 || i >= l->count || lv->iSubItem < 0 || lv->iSubItem >= MAXSUB) return 1;
        *result = text_out(l->items[i]->text[lv->iSubItem], lv->pszText, lv->cchTextMax, msg - LVM_FIRST == 115);
        return 1;
    case 46: case 116: {                                                          /* SETITEMTEXTA/W */
        LVITEM copy = *lv;
        copy.mask = LVIF_TEXT;
        *result = set_item(l, &copy, i, msg - LVM_FIRST == 116);
        return 1;
    }
    case 48:                                                                      /* SORTITEMS */
        sort_items(l, (compare_fn)lp, (intptr_t)wp, 0);
        *result = 1;
        return 1;
    case 50: {                                                                    /* GETSELECTEDCOUNT */
        int n = 0;
        for (int k = 0; k < l->count; k++)
            n += (l->items[k]->state & LVIS_SELECTED) != 0;
        *result = n;
        return 1;
    }
    case 53:                                                                      /* SETICONSPACING: the old one */
        *result = l->spacing ? l->spacing : 0x004B004B;
        l->spacing = (int32_t)lp == -1 ? 0 : (int32_t)lp;
        return 1;
    case 54: *result = l->exstyle; l->exstyle = (l->exstyle & ~(int32_t)(wp ? wp : (WPARAM)-1)) | (int32_t)lp; return 1; /* SETEXTENDEDLISTVIEWSTYLE */
    case 55: *result = l->exstyle; return 1;                                      /* GETEXTENDEDLISTVIEWSTYLE */
    case 56: {                                                                    /* GETSUBITEMRECT */
        RECT *r = (RECT *)lp, b, s, ic, t;
        if (i < 0 || i >= l->count) return 1;
        item_rects(l, i, &b, &s, &ic, &t);
        int sub = r->top;
        *r = b;
        if (sub > 0 && sub < l->ncols) {
            r->left = column_left(l, sub);
            r->right = r->left + l->cols[sub].width;
        }
        *result = 1;
        return 1;
    }
    case 58: case 59: {                                                           /* SET/GETCOLUMNORDERARRAY */
        int *order = (int *)lp;
        if (i != l->ncols) return 1;
        for (int k = 0; k < l->ncols; k++) {
            if (msg - LVM_FIRST == 59)
                order[l->cols[k].order] = k;
            else
                l->cols[order[k]].order = k;
        }
        *result = 1;
        return 1;
    }
    case 68: case 138: {                                                          /* SETBKIMAGEA/W */
        LVBKIMAGE *b = (LVBKIMAGE *)lp;
        free(l->bkimage);
        l->bkflags = b->ulFlags;
        l->bkimage = (b->ulFlags & 3) == 2 && b->pszImage ? text_in(b->pszImage, msg - LVM_FIRST == 138) : NULL; /* LVBKIF_SOURCE_URL */
        *result = (b->ulFlags & 3) != 2 || l->bkimage != NULL;
        return 1;
    }
    case 69: case 139: {                                                          /* GETBKIMAGEA/W */
        LVBKIMAGE *b = (LVBKIMAGE *)lp;
        b->ulFlags = l->bkflags;
        if (l->bkimage) text_out(l->bkimage, b->pszImage, b->cchImageMax, msg - LVM_FIRST == 139);
        *result = 1;
        return 1;
    }
    case 81:                                                                      /* SORTITEMSEX */
        sort_items(l, (compare_fn)lp, (intptr_t)wp, 1);
        *result = 1;
        return 1;
    case 145: {                                                                   /* INSERTGROUP */
        LVGROUP *g = (LVGROUP *)lp;
        for (int k = 0; k < l->ngroups; k++)
            if (l->groups[k].id == g->iGroupId) { *result = -1; return 1; }
        int at = i < 0 || i > l->ngroups ? l->ngroups : i;
        l->groups = realloc(l->groups, (l->ngroups + 1) * sizeof *l->groups);
        memmove(l->groups + at + 1, l->groups + at, (l->ngroups - at) * sizeof *l->groups);
        l->groups[at].id = g->iGroupId;
        l->groups[at].header = (g->mask & 0x1) ? text_in(g->pszHeader, 1) : strdup("");
        l->ngroups++;
        *result = at;
        return 1;
    }
    case 152: *result = l->ngroups; return 1;                                     /* GETGROUPCOUNT */
    case 153: {                                                                   /* GETGROUPINFOBYINDEX */
        LVGROUP *g = (LVGROUP *)lp;
        if (i < 0 || i >= l->ngroups) return 1;
        g->iGroupId = l->groups[i].id;
        if ((g->mask & 0x1) && g->pszHeader) {
            WCHAR *w = win32_wide_from_utf8(l->groups[i].header);
            int n = (int)win32_wlen(w);
            if (n > g->cchHeader - 1)
                n = g->cchHeader - 1;
            if (n >= 0) {
                memcpy(g->pszHeader, w, n * sizeof(WCHAR));
                ((WCHAR *)g->pszHeader)[n] = 0;
            }
            free(w);
        }
        *result = 1;
        return 1;
    }
    case 157: *result = l->groupview; l->groupview = (int)wp; *result = *result == (int)wp ? 0 : 1; return 1; /* ENABLEGROUPVIEW */
    case 158:                                                                     /* SORTGROUPS */
        sort_groups(l, (compare_fn)wp, lp);
        *result = 1;
        return 1;
    case 160:                                                                     /* REMOVEALLGROUPS */
        for (int k = 0; k < l->ngroups; k++)
            free(l->groups[k].header);
        l->ngroups = 0;
        *result = 1;
        return 1;
    case 175: *result = l->groupview; return 1;                                   /* ISGROUPVIEWENABLED */
    case 179: if (l->edit) end_edit(l, NULL); *result = 1; return 1;             /* CANCELEDITLABEL */
    }
    return 0;
}

/* ---- On screen ---- */

/* NM_CLICK, NM_DBLCLK, NM_RCLICK, LVN_ITEMACTIVATE, LVN_BEGINDRAG/BEGINRDRAG and
   LVN_COLUMNCLICK: the item or the column, the point and the keys held, as an NMITEMACTIVATE
   (an NMLISTVIEW with the key flags after it). */
static LRESULT notify_at(list *l, int code, int index, int column, int x, int y, uint32_t keys)
{
    NMITEMACTIVATE nm;
    memset(&nm, 0, sizeof nm);
    nm.lv.iItem = index;
    nm.lv.iSubItem = column;
    nm.lv.ptAction.x = x;
    nm.lv.ptAction.y = y;
    if (index >= 0 && index < l->count)
        nm.lv.lParam = l->items[index]->param;
    nm.uKeyFlags = (keys & MK_CONTROL ? 0x2 : 0) | (keys & MK_SHIFT ? 0x4 : 0); /* LVKF_CONTROL, LVKF_SHIFT */
    return notify(l, &nm, code);
}

static int focused(list *l)
{
    for (int i = 0; i < l->count; i++)
        if (l->items[i]->state & LVIS_FOCUSED)
            return i;
    return -1;
}

/* Selects as a click or a key does: the item alone; with Ctrl (where more than one may be
   selected) the item toggled; with Shift the run from the anchor. The item gets the focus. */
static void select_item(list *l, int index, uint32_t keys)
{
    int multi = !(GetWindowLong(l->hwnd, GWL_STYLE) & LVS_SINGLESEL);
    if (multi && (keys & MK_CONTROL) && !(keys & MK_SHIFT)) {
        set_state(l, index, (l->items[index]->state ^ LVIS_SELECTED) | LVIS_FOCUSED, LVIS_SELECTED | LVIS_FOCUSED);
        l->anchor = index;
        return;
    }
    if (!multi || !(keys & MK_SHIFT) || l->anchor >= l->count)
        l->anchor = index;
    int lo = l->anchor < index ? l->anchor : index, hi = l->anchor < index ? index : l->anchor;
    for (int i = 0; i < l->count; i++)
        if (i < lo || i > hi)
            set_state(l, i, 0, LVIS_SELECTED);
    for (int i = lo; i <= hi && i < l->count; i++)
        set_state(l, i, LVIS_SELECTED | (i == index ? LVIS_FOCUSED : 0), LVIS_SELECTED | (i == index ? LVIS_FOCUSED : 0));
}

/* A text in a column, in from its sides, on the right for LVCFMT_RIGHT. */
static void draw_cell(list *l, int x, int y, int w, const char *text, int fmt, uint32_t color)
{
    int tw = text_width(l, text);
    if ((fmt & LVCFMT_RIGHT) && tw < w - 12)
        x += w - 12 - tw;
    win32_draw_text(x + 6, y, w - 12, ROW, text ? text : "", color);
}

static void draw_header(list *l, int cw)
{
    uint32_t shadow = GetSysColor(COLOR_BTNSHADOW);
    win32_draw_fill(0, 0, cw, ROW, GetSysColor(COLOR_BTNFACE));
    win32_draw_line(0, ROW - 1, cw, ROW - 1, shadow);
    for (int k = 0; k < l->ncols; k++) {
        int x = column_left(l, k), w = l->cols[k].width;
        draw_cell(l, x, 0, w, l->cols[k].text, l->cols[k].fmt, GetSysColor(COLOR_BTNTEXT));
        win32_draw_line(x + w - 1, 2, x + w - 1, ROW - 3, shadow);
    }
}

/* One item: its check box (when it has a state image), its label on its background (centred
   under the icon's room in the icon view); in the details view its sub-items in the other
   columns, on the selection's background too with LVS_EX_FULLROWSELECT. */
static void draw_item(list *l, const layout *g, int index, uint32_t fg, uint32_t text, uint32_t back)
{
    item *it = l->items[index];
    RECT b, s, ic, t;
    item_rects(l, index, &b, &s, &ic, &t);
    if (it->state & LVIS_STATEIMAGEMASK)
        win32_draw_check(s.left + 1, (s.top + s.bottom) / 2 - 6, ((it->state & LVIS_STATEIMAGEMASK) >> 12) >= 2, fg);
    int row = g->view == LVS_REPORT && (l->exstyle & LVS_EX_FULLROWSELECT);
    int x = t.left, w = text_width(l, it->text[0]) + 4;
    if (w > t.right - t.left)
        w = t.right - t.left;
    if (g->view == LVS_ICON)
        x += (t.right - t.left - w) / 2;
    if (row)
        win32_draw_fill(b.left, b.top, b.right - b.left, b.bottom - b.top, back);
    else
        win32_draw_fill(x, t.top, w, ROW, back);
    win32_draw_text(x + 2, t.top, w - 2, ROW, it->text[0] ? it->text[0] : "", text);
    for (int k = 1; g->view == LVS_REPORT && k < l->ncols; k++) {
        int sub = l->cols[k].subitem;
        if (sub > 0 && sub < MAXSUB)
            draw_cell(l, column_left(l, k), t.top, l->cols[k].width, it->text[sub], l->cols[k].fmt, row ? text : fg);
    }
}

/* The items shown, from the top row down, with NM_CUSTOMDRAW: its item stage, when the
   prepaint answer asks for it, may leave an item to the control (CDRF_SKIPDEFAULT) or change
   its colours; then the header over them. */
static void list_paint(HWND hwnd)
{
    list *l = find(hwnd, 0);
    int x, y, w, h, cw, ch;
    if (!l || !win32_mono_window_pos(hwnd, &x, &y, &w, &h, &cw, &ch))
        return;
    layout g;
    get_layout(l, &g);
    if (l->top > g.rows - g.page)
        l->top = g.rows > g.page ? g.rows - g.page : 0;
    uint32_t bk = win32_color_or(l->bk, COLOR_WINDOW), fg = win32_color_or(l->text, COLOR_WINDOWTEXT);
    uint32_t textbk = (uint32_t)l->textbk >> 24 ? bk : (uint32_t)l->textbk;
    win32_draw_fill(0, 0, cw, ch, bk);
    win32_control_scrollbar(hwnd, g.rows, g.page, l->top);

    NMLVCUSTOMDRAW cd;
    memset(&cd, 0, sizeof cd);
    cd.dwDrawStage = CDDS_PREPAINT;
    cd.hdc = GetDC(hwnd);
    cd.rc.right = cw;
    cd.rc.bottom = ch;
    LRESULT want = notify(l, &cd, NM_CUSTOMDRAW);
    for (int i = l->top * g.per_row; i < l->count && i < (l->top + g.page + 1) * g.per_row; i++) {
        int selected = (l->items[i]->state & LVIS_SELECTED) != 0;
        cd.clrText = selected ? GetSysColor(COLOR_HIGHLIGHTTEXT) : fg;
        cd.clrTextBk = selected ? GetSysColor(COLOR_HIGHLIGHT) : textbk;
        if (want & CDRF_NOTIFYITEMDRAW) {
            RECT b, s, ic, t;
            item_rects(l, i, &b, &s, &ic, &t);
            cd.dwDrawStage = CDDS_ITEMPREPAINT;
            cd.rc = b;
            cd.dwItemSpec = i;
            cd.uItemState = (selected ? CDIS_SELECTED : 0) | (l->items[i]->state & LVIS_FOCUSED ? CDIS_FOCUS : 0);
            cd.lItemlParam = l->items[i]->param;
            if ((notify(l, &cd, NM_CUSTOMDRAW) & CDRF_SKIPDEFAULT) || i >= l->count)
                continue;
        }
        draw_item(l, &g, i, fg, cd.clrText, cd.clrTextBk);
    }
    if (g.y0)
        draw_header(l, cw);
    ReleaseDC(hwnd, cd.hdc);
}

static int column_at(list *l, int x)
{
    for (int k = 0; k < l->ncols; k++)
        if (x >= column_left(l, k) && x < column_left(l, k) + l->cols[k].width)
            return k;
    return -1;
}

/* The mouse as the real control takes it. A press of either button gives the control the focus;
   one on an item selects it (with Ctrl and Shift as select_item says; a right press leaves a
   selected item's selection, and a left one on a selected item waits for the release to select
   it alone); on a check box, with LVS_EX_CHECKBOXES, it checks or clears it; a press on nothing
   clears the selection. A release of a press with no drag in between sends NM_CLICK
   (NM_RCLICK), or LVN_COLUMNCLICK on the column header pressed; a double click NM_DBLCLK, then
   LVN_ITEMACTIVATE on an item; a move past the drag threshold with the button held
   LVN_BEGINDRAG (LVN_BEGINRDRAG); the wheel scrolls. The control raises its own MouseDown from
   the window message before Windows Forms does: a press again where the button is already down
   is that one. */
static void list_mouse(HWND hwnd, uint32_t msg, uint32_t keys, int x, int y)
{
    list *l = find(hwnd, 0);
    if (!l)
        return;
    layout g;
    get_layout(l, &g);
    LVHITTESTINFO hi = { { x, y } };
    int index = msg == WM_LBUTTONDOWN || msg == WM_RBUTTONDOWN || msg == WM_LBUTTONDBLCLK ? hit_test(l, &hi) : -1;
    switch (msg) {
    case WM_LBUTTONDOWN:
    case WM_RBUTTONDOWN:
        if (l->press_msg == msg && l->press_x == x && l->press_y == y)
            return;
        SetFocus(hwnd);
        l->press_msg = msg;
        l->press = index;
        l->press_column = y < g.y0 ? column_at(l, x) : -1;
        l->press_x = x;
        l->press_y = y;
        l->press_select = 0;
        if (y < g.y0)
            l->press_msg = msg == WM_LBUTTONDOWN ? msg : 0;
        else if (index < 0) {
            if (!(keys & (MK_CONTROL | MK_SHIFT)))
                for (int i = 0; i < l->count; i++)
                    set_state(l, i, 0, LVIS_SELECTED);
        } else if ((hi.flags & LVHT_ONITEMSTATEICON) && (l->exstyle & LVS_EX_CHECKBOXES)) {
            if (msg == WM_LBUTTONDOWN)
                set_state(l, index, ((l->items[index]->state & LVIS_STATEIMAGEMASK) >> 12 == 2 ? 1 : 2) << 12, LVIS_STATEIMAGEMASK);
        } else if (l->items[index]->state & LVIS_SELECTED && (msg == WM_RBUTTONDOWN || !(keys & (MK_CONTROL | MK_SHIFT))))
            l->press_select = msg == WM_LBUTTONDOWN;
        else
            select_item(l, index, msg == WM_LBUTTONDOWN ? keys : 0);
        break;
    case WM_LBUTTONDBLCLK:
        l->press_msg = 0;
        if (y < g.y0)
            return;
        notify_at(l, NM_DBLCLK, index, 0, x, y, keys);
        if (index >= 0 && index < l->count)
            notify_at(l, LVN_ITEMACTIVATE, index, 0, x, y, keys);
        break;
    case WM_MOUSEMOVE:
        if (l->press_msg && (abs(x - l->press_x) > GetSystemMetrics(SM_CXDRAG) || abs(y - l->press_y) > GetSystemMetrics(SM_CYDRAG))) {
            int left = l->press_msg == WM_LBUTTONDOWN;
            l->press_msg = 0;
            if (l->press >= 0 && l->press < l->count)
                notify_at(l, left ? LVN_BEGINDRAG : LVN_BEGINRDRAG, l->press, 0, l->press_x, l->press_y, keys);
        }
        return;
    case WM_LBUTTONUP:
    case WM_RBUTTONUP:
        if (l->press_msg != msg - 1) /* the button's down message */
            return;
        l->press_msg = 0;
        if (l->press_column >= 0) {
            if (y < g.y0 && column_at(l, x) == l->press_column && !(GetWindowLong(hwnd, GWL_STYLE) & LVS_NOSORTHEADER))
                notify_at(l, LVN_COLUMNCLICK, -1, l->press_column, x, y, keys);
            break;
        }
        if (l->press_select && l->press < l->count)
            select_item(l, l->press, 0);
        notify_at(l, msg == WM_RBUTTONUP ? NM_RCLICK : NM_CLICK, l->press, 0, x, y, keys);
        break;
    case WM_MOUSEWHEEL:
        l->top -= (int16_t)(keys >> 16) / 120 * (g.h > ROW ? 1 : 3);
        if (l->top < 0)
            l->top = 0;
        break;
    }
    win32_control_invalidate(hwnd);
}

/* The keys as the real control takes them, each sent first as LVN_KEYDOWN: the arrows (Left
   and Right across the icon views' rows), Home, End and the page keys move the selection, with
   Shift from the anchor. */
static void list_key(HWND hwnd, int vk)
{
    list *l = find(hwnd, 0);
    if (!l)
        return;
    NMLVKEYDOWN kd;
    memset(&kd, 0, sizeof kd);
    kd.wVKey = (uint16_t)vk;
    notify(l, &kd, LVN_KEYDOWN);
    layout g;
    get_layout(l, &g);
    int f = focused(l), n = -1, page = g.page * g.per_row;
    switch (vk) {
    case VK_UP: n = f < 0 ? 0 : f - g.per_row; break;
    case VK_DOWN: n = f < 0 ? 0 : f + g.per_row; break;
    case VK_LEFT: n = g.per_row > 1 ? (f < 0 ? 0 : f - 1) : -1; break;
    case VK_RIGHT: n = g.per_row > 1 ? (f < 0 ? 0 : f + 1) : -1; break;
    case VK_HOME: n = 0; break;
    case VK_END: n = l->count - 1; break;
    case VK_PRIOR: n = f - page < 0 ? 0 : f - page; break;
    case VK_NEXT: n = f + page >= l->count ? l->count - 1 : f + page; break;
    }
    if (n >= 0 && n < l->count) {
        select_item(l, n, GetKeyState(VK_SHIFT) < 0 ? MK_SHIFT : 0);
        ensure_visible(l, n);
    }
    win32_control_invalidate(hwnd);
}

static void list_scroll(HWND hwnd, int pos)
{
    list *l = find(hwnd, 0);
    if (!l)
        return;
    l->top = pos;
    win32_control_invalidate(hwnd);
}

static void list_edit_end(HWND hwnd, const char *text)
{
    list *l = find(hwnd, 0);
    if (!l)
        return;
    end_edit(l, text);
    win32_control_invalidate(hwnd);
}

static const win32_control list_control = { list_paint, list_mouse, list_key, list_scroll, list_edit_end };

/* The messages that change what the list shows: the window is painted again after them. */
static int repaints(uint32_t msg)
{
    switch (msg - LVM_FIRST) {
    case 1: case 3: case 6: case 76: case 7: case 77: case 8: case 9: case 19: case 20: case 22:
    case 23: case 118: case 27: case 97: case 28: case 30: case 36: case 38: case 42: case 43:
    case 46: case 116: case 48: case 53: case 54: case 58: case 81: case 179:
        return 1;
    }
    return 0;
}

static int listview_model(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp, int unicode, LRESULT *result)
{
    if (header_model(hwnd, msg, wp, lp, unicode, result))
        return 1;
    if (msg < LVM_FIRST || msg >= LVM_FIRST + 0x100 || !list_message(find(hwnd, 1), msg, wp, lp, result))
        return 0;
    if (repaints(msg))
        win32_control_invalidate(hwnd);
    return 1;
}

__attribute__((constructor)) static void register_listview(void)
{
    win32_add_model(listview_model);
}
