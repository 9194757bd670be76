/* Stand-in for the Windows API under Mono (comctl32 list view): not part of the product.
   A model of a list view per window handle, behind SendMessage: items with sub-item texts,
   images, states, parameters and groups; columns and their header; groups; sorting with the
   caller's compare callback; label editing through a plain edit "window". No drawing: item
   rectangles come from a fixed row layout. It sends the notifications a real list view sends
   (LVN_INSERTITEM, LVN_DELETEITEM, LVN_ITEMCHANGING/ED, LVN_GETDISPINFO for I_IMAGECALLBACK,
   LVN_BEGIN/ENDLABELEDIT) to the control as the reflected WM_NOTIFY. */
#include <stdlib.h>
#include <string.h>
#include "win32.h"

int32_t GetWindowLong(HWND hwnd, int index); /* user32.c */

#define LVM_FIRST 0x1000
#define HDM_FIRST 0x1200
#define WM_NOTIFY_REFLECT 0x204E
#define WM_SETTEXT 0x000C
#define WM_GETTEXT 0x000D
#define WM_GETTEXTLENGTH 0x000E
#define WM_KEYDOWN 0x0100
#define WM_KILLFOCUS 0x0008
#define VK_RETURN 0x0D
#define VK_ESCAPE 0x1B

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
#define LVS_SINGLESEL 0x4
#define LVNI_FOCUSED 0x1
#define LVNI_SELECTED 0x2
#define LVHT_NOWHERE 0x1
#define LVHT_ONITEMICON 0x2
#define LVHT_ONITEMLABEL 0x4
#define LVHT_ONITEMSTATEICON 0x8
#define ROW 20
#define CHAR_WIDTH 6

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
    int header_tag, edit_tag;         /* their addresses are the header's and the edit's handles */
    int edit_item;
    char *edit_text;
    int32_t bk, text, textbk, exstyle, spacing;
    int bkflags;                      /* LVBKIMAGE.ulFlags and, for a URL source, the URL */
    char *bkimage;
    void *images[4];
    struct list *next;
} list;

static list *lists;

static list *find(HWND hwnd, int create)
{
    for (list *l = lists; l; l = l->next)
        if (l->hwnd == hwnd)
            return l;
    if (!create)
        return NULL;
    list *l = calloc(1, sizeof *l);
    l->hwnd = hwnd;
    l->edit_item = -1;
    l->bk = l->textbk = 0xFFFFFF;
    l->next = lists;
    lists = l;
    return l;
}

static list *find_header(HWND h)
{
    for (list *l = lists; l; l = l->next)
        if ((HWND)&l->header_tag == h)
            return l;
    return NULL;
}

static list *find_edit(HWND h)
{
    for (list *l = lists; l; l = l->next)
        if (l->edit_item >= 0 && (HWND)&l->edit_tag == h)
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

static void free_item(item *it)
{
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
    free_item(it);
    return 1;
}

/* The fixed layout: one row per item; the state icon, when the item has one, then the icon
   and the label. */
static void item_rects(list *l, int index, RECT *bounds, RECT *state, RECT *icon, RECT *label)
{
    int x = 0, y = index * ROW;
    state->left = state->right = x;
    if (l->items[index]->state & 0xF000) {
        state->right = x + 16;
        x += 16;
    }
    icon->left = x;
    icon->right = x + 16;
    label->left = icon->right;
    label->right = label->left + 200;
    bounds->left = 0;
    bounds->right = label->right;
    bounds->top = state->top = icon->top = label->top = y;
    bounds->bottom = state->bottom = icon->bottom = label->bottom = y + ROW;
}

static int hit_test(list *l, LVHITTESTINFO *info)
{
    info->iItem = -1;
    info->iSubItem = 0;
    info->flags = LVHT_NOWHERE;
    int index = info->pt.y >= 0 ? info->pt.y / ROW : -1;
    if (index < 0 || index >= l->count)
        return -1;
    RECT b, s, i, t;
    item_rects(l, index, &b, &s, &i, &t);
    if (info->pt.x >= s.left && info->pt.x < s.right)
        info->flags = LVHT_ONITEMSTATEICON;
    else if (info->pt.x >= i.left && info->pt.x < i.right)
        info->flags = LVHT_ONITEMICON;
    else if (info->pt.x >= t.left && info->pt.x < t.right)
        info->flags = LVHT_ONITEMLABEL;
    else
        return -1;
    info->iItem = index;
    return index;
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

/* Ends a label edit: the control sees the new text (NULL when cancelled) and keeps it by
   returning nonzero. */
static void end_edit(list *l, int cancel)
{
    int index = l->edit_item;
    char *text = l->edit_text;
    l->edit_item = -1;
    l->edit_text = NULL;
    if (index < 0 || index >= l->count) {
        free(text);
        return;
    }
    NMLVDISPINFO di;
    memset(&di, 0, sizeof di);
    di.item.mask = LVIF_TEXT;
    di.item.iItem = index;
    di.item.lParam = l->items[index]->param;
    void *out = NULL;
    if (!cancel) {
        out = l->unicode ? (void *)win32_wide_from_utf8(text) : (void *)strdup(text ? text : "");
        di.item.pszText = out;
        di.item.cchTextMax = 260;
    }
    if (notify(&*l, &di, l->unicode ? -176 : -106) && !cancel && index < l->count) { /* LVN_ENDLABELEDITW/A */
        free(l->items[index]->text[0]);
        l->items[index]->text[0] = strdup(text ? text : "");
    }
    free(out);
    free(text);
}

static int edit_label(list *l, int index)
{
    if (l->edit_item >= 0)
        end_edit(l, 0);
    if (index < 0 || index >= l->count)
        return 0;
    NMLVDISPINFO di;
    memset(&di, 0, sizeof di);
    di.item.mask = LVIF_TEXT;
    di.item.iItem = index;
    di.item.lParam = l->items[index]->param;
    void *text = l->unicode ? (void *)win32_wide_from_utf8(l->items[index]->text[0] ? l->items[index]->text[0] : "")
                            : (void *)strdup(l->items[index]->text[0] ? l->items[index]->text[0] : "");
    di.item.pszText = text;
    LRESULT veto = notify(l, &di, l->unicode ? -175 : -105);       /* LVN_BEGINLABELEDITW/A */
    free(text);
    if (veto || index >= l->count)
        return 0;
    l->edit_item = index;
    l->edit_text = strdup(l->items[index]->text[0] ? l->items[index]->text[0] : "");
    return 1;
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

static int edit_model(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp, int unicode, LRESULT *result)
{
    list *l = find_edit(hwnd);
    if (!l)
        return 0;
    switch (msg) {
    case WM_SETTEXT:
        free(l->edit_text);
        l->edit_text = text_in((void *)lp, unicode);
        *result = 1;
        return 1;
    case WM_GETTEXT:
        *result = text_out(l->edit_text, (void *)lp, (int)wp, unicode);
        return 1;
    case WM_GETTEXTLENGTH:
        *result = l->edit_text ? (LRESULT)strlen(l->edit_text) : 0;
        return 1;
    case WM_KEYDOWN:
        if (wp == VK_RETURN || wp == VK_ESCAPE)
            end_edit(l, wp == VK_ESCAPE);
        *result = 0;
        return 1;
    case WM_KILLFOCUS:
        end_edit(l, 0);
        *result = 0;
        return 1;
    }
    return 0;
}

static int listview_model(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp, int unicode, LRESULT *result)
{
    if (header_model(hwnd, msg, wp, lp, unicode, result) || edit_model(hwnd, msg, wp, lp, unicode, result))
        return 1;
    if (msg < LVM_FIRST || msg >= LVM_FIRST + 0x100)
        return 0;
    list *l = find(hwnd, 1);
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
                free_item(l->items[l->count - 1]);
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
    case 19: *result = i >= 0 && i < l->count; return 1;                          /* ENSUREVISIBLE */
    case 20: *result = 1; return 1;                                               /* SCROLL */
    case 22: *result = 1; return 1;                                               /* ARRANGE */
    case 23: case 118:                                                            /* EDITLABELA/W */
        *result = edit_label(l, i) ? (LRESULT)&l->edit_tag : 0;
        return 1;
    case 24: *result = l->edit_item >= 0 ? (LRESULT)&l->edit_tag : 0; return 1;   /* GETEDITCONTROL */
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
        int sub = r->top, x = 0;
        for (int k = 0; sub > 0 && sub < l->ncols && k < l->ncols; k++)
            if (l->cols[k].order < l->cols[sub].order)    /* the columns shown left of it */
                x += l->cols[k].width;
        *r = b;
        if (sub > 0 && sub < l->ncols) {
            r->left = x;
            r->right = x + l->cols[sub].width;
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
    case 179: if (l->edit_item >= 0) end_edit(l, 1); *result = 1; return 1;       /* CANCELEDITLABEL */
    }
    return 0;
}

__attribute__((constructor)) static void register_listview(void)
{
    win32_add_model(listview_model);
}
