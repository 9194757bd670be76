/* Stand-in for the Windows API under Mono (comctl32 tree view): not part of the product.
   A per-window model of a tree-view control behind SendMessage: the TVM_* messages (insert, get
   and set items, next item, expand, select, delete, sort with the caller's callback, hit test,
   item rectangles, label editing, counts, image lists, colours) answered as the real control
   answers them, with the TVN_* notifications it sends going to the control as the reflected
   WM_NOTIFY (0x204E) through win32_mono_send. On screen (joined to the window by controls.c):
   it paints its visible rows in their plainest form (indent, +/- box, check box, text, the
   selection highlighted; no icons, as the image lists hold no pixels) with NM_CUSTOMDRAW, takes
   the mouse (select, expand, check, NM_CLICK/NM_DBLCLK/NM_RCLICK, TVN_BEGINDRAG past the drag
   threshold), the keys and the scroll bar, and edits labels in the shared edit box. Rows have a
   fixed height, so rectangles and hit tests follow the visible order of the items. */
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include "win32.h"

#define TV_FIRST 0x1100
#define TVM_INSERTITEMA (TV_FIRST + 0)
#define TVM_DELETEITEM (TV_FIRST + 1)
#define TVM_EXPAND (TV_FIRST + 2)
#define TVM_GETITEMRECT (TV_FIRST + 4)
#define TVM_GETCOUNT (TV_FIRST + 5)
#define TVM_GETINDENT (TV_FIRST + 6)
#define TVM_SETINDENT (TV_FIRST + 7)
#define TVM_GETIMAGELIST (TV_FIRST + 8)
#define TVM_SETIMAGELIST (TV_FIRST + 9)
#define TVM_GETNEXTITEM (TV_FIRST + 10)
#define TVM_SELECTITEM (TV_FIRST + 11)
#define TVM_GETITEMA (TV_FIRST + 12)
#define TVM_SETITEMA (TV_FIRST + 13)
#define TVM_EDITLABELA (TV_FIRST + 14)
#define TVM_GETEDITCONTROL (TV_FIRST + 15)
#define TVM_GETVISIBLECOUNT (TV_FIRST + 16)
#define TVM_HITTEST (TV_FIRST + 17)
#define TVM_SORTCHILDREN (TV_FIRST + 19)
#define TVM_ENSUREVISIBLE (TV_FIRST + 20)
#define TVM_SORTCHILDRENCB (TV_FIRST + 21)
#define TVM_ENDEDITLABELNOW (TV_FIRST + 22)
#define TVM_SETITEMHEIGHT (TV_FIRST + 27)
#define TVM_GETITEMHEIGHT (TV_FIRST + 28)
#define TVM_SETBKCOLOR (TV_FIRST + 29)
#define TVM_SETTEXTCOLOR (TV_FIRST + 30)
#define TVM_GETBKCOLOR (TV_FIRST + 31)
#define TVM_GETTEXTCOLOR (TV_FIRST + 32)
#define TVM_GETITEMSTATE (TV_FIRST + 39)
#define TVM_SETLINECOLOR (TV_FIRST + 40)
#define TVM_GETLINECOLOR (TV_FIRST + 41)
#define TVM_SETEXTENDEDSTYLE (TV_FIRST + 44)
#define TVM_GETEXTENDEDSTYLE (TV_FIRST + 45)
#define TVM_INSERTITEMW (TV_FIRST + 50)
#define TVM_GETITEMW (TV_FIRST + 62)
#define TVM_SETITEMW (TV_FIRST + 63)
#define TVM_EDITLABELW (TV_FIRST + 65)

#define TVIF_TEXT 0x1
#define TVIF_IMAGE 0x2
#define TVIF_PARAM 0x4
#define TVIF_STATE 0x8
#define TVIF_HANDLE 0x10
#define TVIF_SELECTEDIMAGE 0x20
#define TVIF_CHILDREN 0x40
#define TVIF_INTEGRAL 0x80

#define TVIS_SELECTED 0x2
#define TVIS_DROPHILITED 0x8
#define TVIS_EXPANDED 0x20
#define TVIS_EXPANDEDONCE 0x40
#define TVIS_EXPANDPARTIAL 0x80
#define TVIS_STATEIMAGEMASK 0xF000

#define TVE_COLLAPSE 0x1
#define TVE_EXPAND 0x2
#define TVE_TOGGLE 0x3
#define TVE_EXPANDPARTIAL 0x4000
#define TVE_COLLAPSERESET 0x8000

#define TVGN_ROOT 0x0
#define TVGN_NEXT 0x1
#define TVGN_PREVIOUS 0x2
#define TVGN_PARENT 0x3
#define TVGN_CHILD 0x4
#define TVGN_FIRSTVISIBLE 0x5
#define TVGN_NEXTVISIBLE 0x6
#define TVGN_PREVIOUSVISIBLE 0x7
#define TVGN_DROPHILITE 0x8
#define TVGN_CARET 0x9
#define TVGN_LASTVISIBLE 0xA

#define TVHT_NOWHERE 0x1
#define TVHT_ONITEMICON 0x2
#define TVHT_ONITEMLABEL 0x4
#define TVHT_ONITEMINDENT 0x8
#define TVHT_ONITEMBUTTON 0x10
#define TVHT_ONITEMRIGHT 0x20
#define TVHT_ONITEMSTATEICON 0x40
#define TVHT_BELOW 0x400

#define TVS_HASBUTTONS 0x1
#define TVS_LINESATROOT 0x4
#define TVS_CHECKBOXES 0x100
#define GWL_STYLE (-16)

#define TVN_FIRST (-400)
#define TVN_SELCHANGINGA (TVN_FIRST - 1)
#define TVN_SELCHANGEDA (TVN_FIRST - 2)
#define TVN_ITEMEXPANDINGA (TVN_FIRST - 5)
#define TVN_ITEMEXPANDEDA (TVN_FIRST - 6)
#define TVN_DELETEITEMA (TVN_FIRST - 9)
#define TVN_BEGINLABELEDITA (TVN_FIRST - 10)
#define TVN_ENDLABELEDITA (TVN_FIRST - 11)
#define TVN_SELCHANGINGW (TVN_FIRST - 50)
#define TVN_SELCHANGEDW (TVN_FIRST - 51)
#define TVN_ITEMEXPANDINGW (TVN_FIRST - 54)
#define TVN_ITEMEXPANDEDW (TVN_FIRST - 55)
#define TVN_DELETEITEMW (TVN_FIRST - 58)
#define TVN_BEGINLABELEDITW (TVN_FIRST - 59)
#define TVN_ENDLABELEDITW (TVN_FIRST - 60)
#define TVN_BEGINDRAGA (TVN_FIRST - 7)
#define TVN_BEGINRDRAGA (TVN_FIRST - 8)
#define TVN_BEGINDRAGW (TVN_FIRST - 56)
#define TVN_BEGINRDRAGW (TVN_FIRST - 57)
#define TVN_KEYDOWN (TVN_FIRST - 12)
#define TVC_UNKNOWN 0
#define TVC_BYMOUSE 1
#define TVC_BYKEYBOARD 2

#define NM_CLICK (-2)
#define NM_DBLCLK (-3)
#define NM_RCLICK (-5)
#define NM_CUSTOMDRAW (-12)
#define CDDS_PREPAINT 0x1
#define CDDS_ITEMPREPAINT 0x10001
#define CDRF_SKIPDEFAULT 0x4
#define CDRF_NOTIFYITEMDRAW 0x20
#define CDIS_SELECTED 0x1

#define WM_MOUSEMOVE 0x200
#define WM_LBUTTONDOWN 0x201
#define WM_LBUTTONUP 0x202
#define WM_LBUTTONDBLCLK 0x203
#define WM_RBUTTONDOWN 0x204
#define WM_RBUTTONUP 0x205
#define WM_MOUSEWHEEL 0x20A
#define VK_PRIOR 0x21
#define VK_NEXT 0x22
#define VK_END 0x23
#define VK_HOME 0x24
#define VK_LEFT 0x25
#define VK_UP 0x26
#define VK_RIGHT 0x27
#define VK_DOWN 0x28
#define COLOR_WINDOW 5
#define COLOR_WINDOWTEXT 8
#define COLOR_HIGHLIGHT 13
#define COLOR_HIGHLIGHTTEXT 14
#define COLOR_GRAYTEXT 17
#define SM_CXDRAG 68
#define SM_CYDRAG 69

#define WM_REFLECT_NOTIFY 0x204E

#define TVI_ROOT ((intptr_t)-0x10000)
#define TVI_FIRST ((intptr_t)-0x0FFFF)
#define TVI_LAST ((intptr_t)-0x0FFFE)
#define TVI_SORT ((intptr_t)-0x0FFFD)

#define ROW_HEIGHT 16
#define ICON_WIDTH 16
#define CHAR_WIDTH 6
#define DEFAULT_INDENT 19

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;
typedef struct { HWND hwndFrom; uintptr_t idFrom; int32_t code; } NMHDR;
typedef struct {
    uint32_t mask;
    void *hItem;
    uint32_t state, stateMask;
    void *pszText;
    int32_t cchTextMax, iImage, iSelectedImage, cChildren;
    intptr_t lParam;
} TVITEM;
typedef struct { TVITEM item; int32_t iIntegral; } TVITEMEX;
typedef struct { void *hParent; void *hInsertAfter; TVITEMEX item; } TVINSERTSTRUCT;
typedef struct { NMHDR hdr; uint32_t action; TVITEM itemOld, itemNew; POINT ptDrag; } NMTREEVIEW;
typedef struct { NMHDR hdr; TVITEM item; } NMTVDISPINFO;
typedef struct {
    NMHDR hdr;
    uint32_t dwDrawStage;
    void *hdc;
    RECT rc;
    uintptr_t dwItemSpec;
    uint32_t uItemState;
    intptr_t lItemlParam;
    uint32_t clrText, clrTextBk;
    int32_t iLevel;
} NMTVCUSTOMDRAW;
#pragma pack(push, 1)
typedef struct { NMHDR hdr; uint16_t wVKey; uint32_t flags; } NMTVKEYDOWN;
#pragma pack(pop)
typedef struct { POINT pt; uint32_t flags; void *hItem; } TVHITTESTINFO;
typedef int (*compare_proc)(intptr_t, intptr_t, intptr_t);
typedef struct { void *hParent; compare_proc compare; intptr_t lParam; } TVSORTCB;

typedef struct node {
    struct node *parent, *child, *next, *prev;
    char *text; /* UTF-8 */
    uint32_t state;
    int image, selimage, children, integral;
    intptr_t param;
} node;

typedef struct tree {
    HWND hwnd;
    node root; /* its children are the top-level items */
    node *caret, *drop, *edit;
    HWND edit_box;
    node *press; /* the item a button went down on, until it comes up or a drag begins */
    uint32_t press_msg;
    int press_x, press_y;
    int unicode, indent, height, top;
    void *images[4];
    int32_t bk, fg, line;
    uint32_t exstyle;
    struct tree *next;
} tree;

static tree *trees;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

intptr_t GetWindowLongPtr(HWND hwnd, int index);
uint32_t GetSysColor(int index);
int GetSystemMetrics(int index);
HWND SetFocus(HWND hwnd);
void *GetDC(HWND hwnd);
int ReleaseDC(HWND hwnd, void *dc);
static const win32_control tree_control;

/* A new model joins its window on screen. */
static tree *find_tree(HWND hwnd, int create)
{
    pthread_mutex_lock(&lock);
    tree *t = trees;
    while (t && t->hwnd != hwnd)
        t = t->next;
    int made = !t && create;
    if (made) {
        t = calloc(1, sizeof *t);
        t->hwnd = hwnd;
        t->indent = DEFAULT_INDENT;
        t->height = ROW_HEIGHT;
        t->bk = t->fg = t->line = -1;
        t->next = trees;
        trees = t;
    }
    pthread_mutex_unlock(&lock);
    if (made)
        win32_control_attach(hwnd, &tree_control);
    return t;
}

/* A handle is valid when it names a node of this tree. */
static int in_subtree(const node *n, const node *h)
{
    for (const node *c = n->child; c; c = c->next)
        if (c == h || in_subtree(c, h))
            return 1;
    return 0;
}

static node *valid(tree *t, void *h)
{
    if (!h || (intptr_t)h == TVI_ROOT)
        return NULL;
    return in_subtree(&t->root, h) ? h : NULL;
}

static int level(const node *n)
{
    int l = 0;
    for (const node *p = n->parent; p && p->parent; p = p->parent)
        l++;
    return l;
}

static int is_visible(const node *n)
{
    for (const node *p = n->parent; p && p->parent; p = p->parent)
        if (!(p->state & TVIS_EXPANDED))
            return 0;
    return 1;
}

/* The next item in display order among the expanded items. */
static node *next_visible(tree *t, node *n)
{
    if (n->child && (n->state & TVIS_EXPANDED))
        return n->child;
    while (n && n != &t->root) {
        if (n->next)
            return n->next;
        n = n->parent;
    }
    return NULL;
}

static node *prev_visible(tree *t, node *n)
{
    if (n->prev) {
        node *p = n->prev;
        while (p->child && (p->state & TVIS_EXPANDED)) {
            p = p->child;
            while (p->next)
                p = p->next;
        }
        return p;
    }
    return n->parent == &t->root ? NULL : n->parent;
}

static node *last_visible(tree *t)
{
    node *last = NULL;
    for (node *v = t->root.child; v; v = next_visible(t, v))
        last = v;
    return last;
}

static int visible_index(tree *t, node *n)
{
    int i = 0;
    for (node *v = t->root.child; v; v = next_visible(t, v), i++)
        if (v == n)
            return i;
    return -1;
}

static node *visible_at(tree *t, int index)
{
    node *v = t->root.child;
    for (int i = 0; v && i < index; i++)
        v = next_visible(t, v);
    return v;
}

static int client_height(tree *t)
{
    int x, y, w, h, cw, ch;
    if (win32_mono_window_pos(t->hwnd, &x, &y, &w, &h, &cw, &ch))
        return ch;
    return 0;
}

static int count_nodes(const node *n)
{
    int c = 0;
    for (const node *x = n->child; x; x = x->next)
        c += 1 + count_nodes(x);
    return c;
}

/* ---- Notifications ---- */

static void fill_item(tree *t, node *n, TVITEM *it)
{
    memset(it, 0, sizeof *it);
    if (!n)
        return;
    it->mask = TVIF_HANDLE | TVIF_PARAM | TVIF_STATE | TVIF_IMAGE | TVIF_SELECTEDIMAGE | TVIF_CHILDREN;
    it->hItem = n;
    it->state = n->state;
    it->stateMask = 0xFFFF;
    it->iImage = n->image;
    it->iSelectedImage = n->selimage;
    it->cChildren = n->children;
    it->lParam = n->param;
}

static LRESULT notify_tv_at(tree *t, int code_a, int code_w, uint32_t action, node *old_node, node *new_node, int x, int y)
{
    NMTREEVIEW nm;
    memset(&nm, 0, sizeof nm);
    nm.hdr.hwndFrom = t->hwnd;
    nm.hdr.code = t->unicode ? code_w : code_a;
    nm.action = action;
    fill_item(t, old_node, &nm.itemOld);
    fill_item(t, new_node, &nm.itemNew);
    nm.ptDrag.x = x;
    nm.ptDrag.y = y;
    return win32_mono_send(t->hwnd, WM_REFLECT_NOTIFY, 0, (LPARAM)&nm);
}

static LRESULT notify_tv(tree *t, int code_a, int code_w, uint32_t action, node *old_node, node *new_node)
{
    return notify_tv_at(t, code_a, code_w, action, old_node, new_node, 0, 0);
}

/* A notification that is only its header (NM_CLICK, NM_DBLCLK, NM_RCLICK). */
static LRESULT notify_code(tree *t, int code)
{
    NMHDR nm = { t->hwnd, 0, code };
    return win32_mono_send(t->hwnd, WM_REFLECT_NOTIFY, 0, (LPARAM)&nm);
}

/* ---- Items ---- */

static void free_node(node *n)
{
    free(n->text);
    free(n);
}

static void unlink_node(node *n)
{
    if (n->prev)
        n->prev->next = n->next;
    else if (n->parent)
        n->parent->child = n->next;
    if (n->next)
        n->next->prev = n->prev;
    n->prev = n->next = NULL;
}

/* Deletes the children of n, then n (unless n is the root), sending TVN_DELETEITEM for each. */
static void delete_node(tree *t, node *n)
{
    while (n->child)
        delete_node(t, n->child);
    if (n == &t->root)
        return;
    if (t->caret == n)
        t->caret = NULL;
    if (t->drop == n)
        t->drop = NULL;
    if (t->press == n)
        t->press = NULL;
    if (t->edit == n) {
        t->edit = NULL;
        win32_control_edit_close(t->edit_box);
        t->edit_box = NULL;
    }
    notify_tv(t, TVN_DELETEITEMA, TVN_DELETEITEMW, 0, n, NULL);
    unlink_node(n);
    free_node(n);
}

static char *text_from(tree *t, const void *p, int unicode)
{
    if (!p || (intptr_t)p == -1)
        return strdup("");
    return unicode ? win32_utf8_from_wide(p, -1) : strdup(p);
}

static void set_item(tree *t, node *n, const TVITEM *it, int unicode)
{
    if (it->mask & TVIF_TEXT) {
        free(n->text);
        n->text = text_from(t, it->pszText, unicode);
    }
    if (it->mask & TVIF_IMAGE)
        n->image = it->iImage;
    if (it->mask & TVIF_SELECTEDIMAGE)
        n->selimage = it->iSelectedImage;
    if (it->mask & TVIF_CHILDREN)
        n->children = it->cChildren;
    if (it->mask & TVIF_PARAM)
        n->param = it->lParam;
    if (it->mask & TVIF_STATE) {
        /* Selection and drop highlight follow TVM_SELECTITEM only. */
        uint32_t mask = it->stateMask & ~(uint32_t)(TVIS_SELECTED | TVIS_DROPHILITED);
        n->state = (n->state & ~mask) | (it->state & mask);
    }
}

static void copy_text(const node *n, void *buf, int cap, int unicode)
{
    if (!buf || cap <= 0)
        return;
    const char *s = n->text ? n->text : "";
    if (unicode) {
        WCHAR *w = win32_wide_from_utf8(s);
        size_t len = win32_wlen(w);
        if ((int)len >= cap)
            len = cap - 1;
        memcpy(buf, w, len * sizeof(WCHAR));
        ((WCHAR *)buf)[len] = 0;
        free(w);
    } else {
        size_t len = strlen(s);
        if ((int)len >= cap)
            len = cap - 1;
        memcpy(buf, s, len);
        ((char *)buf)[len] = 0;
    }
}

static void get_item(tree *t, node *n, TVITEM *it, int unicode)
{
    if (it->mask & TVIF_TEXT)
        copy_text(n, it->pszText, it->cchTextMax, unicode);
    if (it->mask & TVIF_IMAGE)
        it->iImage = n->image;
    if (it->mask & TVIF_SELECTEDIMAGE)
        it->iSelectedImage = n->selimage;
    if (it->mask & TVIF_CHILDREN)
        it->cChildren = n->children;
    if (it->mask & TVIF_PARAM)
        it->lParam = n->param;
    if (it->mask & TVIF_STATE)
        it->state = n->state & it->stateMask;
}

static int compare_text(node *a, node *b, void *unused)
{
    return strcasecmp(a->text ? a->text : "", b->text ? b->text : "");
}

static node *insert_item(tree *t, TVINSERTSTRUCT *is, int unicode)
{
    node *parent = (intptr_t)is->hParent == TVI_ROOT || !is->hParent ? &t->root : valid(t, is->hParent);
    if (!parent)
        return NULL;
    node *n = calloc(1, sizeof *n);
    n->text = strdup("");
    set_item(t, n, &is->item.item, unicode);
    if (is->item.item.mask & TVIF_INTEGRAL)
        n->integral = is->item.iIntegral;
    n->parent = parent;

    intptr_t after = (intptr_t)is->hInsertAfter;
    node *prev = NULL;
    if (after == TVI_FIRST)
        prev = NULL;
    else if (after == TVI_SORT) {
        for (node *c = parent->child; c && compare_text(c, n, NULL) <= 0; c = c->next)
            prev = c;
    } else {
        node *a = after == TVI_LAST || after == 0 ? NULL : valid(t, (void *)after);
        if (a && a->parent == parent)
            prev = a;
        else
            for (prev = parent->child; prev && prev->next; prev = prev->next)
                ;
    }
    n->prev = prev;
    n->next = prev ? prev->next : parent->child;
    if (n->next)
        n->next->prev = n;
    if (prev)
        prev->next = n;
    else
        parent->child = n;
    return n;
}

/* ---- Expanding and selecting ---- */

static int expand(tree *t, node *n, uint32_t code)
{
    uint32_t action = code & 3;
    if (action == TVE_TOGGLE)
        action = (n->state & TVIS_EXPANDED) ? TVE_COLLAPSE : TVE_EXPAND;

    if (action == TVE_EXPAND) {
        if (!n->child && !n->children)
            return 0;
        if (!(n->state & TVIS_EXPANDEDONCE)) {
            if (notify_tv(t, TVN_ITEMEXPANDINGA, TVN_ITEMEXPANDINGW, TVE_EXPAND, NULL, n))
                return 0;
            if (!valid(t, n))
                return 0;
            n->state |= TVIS_EXPANDED | TVIS_EXPANDEDONCE;
            if (code & TVE_EXPANDPARTIAL)
                n->state |= TVIS_EXPANDPARTIAL;
            notify_tv(t, TVN_ITEMEXPANDEDA, TVN_ITEMEXPANDEDW, TVE_EXPAND, NULL, n);
        } else
            n->state |= TVIS_EXPANDED;
        return 1;
    }
    if (action == TVE_COLLAPSE) {
        int was = (n->state & TVIS_EXPANDED) != 0;
        if (was && !(code & TVE_COLLAPSERESET) &&
            notify_tv(t, TVN_ITEMEXPANDINGA, TVN_ITEMEXPANDINGW, TVE_COLLAPSE, NULL, n))
            return 0;
        n->state &= ~(uint32_t)(TVIS_EXPANDED | TVIS_EXPANDPARTIAL);
        if (code & TVE_COLLAPSERESET) {
            n->state &= ~(uint32_t)TVIS_EXPANDEDONCE;
            while (n->child)
                delete_node(t, n->child);
        } else if (was)
            notify_tv(t, TVN_ITEMEXPANDEDA, TVN_ITEMEXPANDEDW, TVE_COLLAPSE, NULL, n);
        /* A selected item that the collapse hides gives the selection to n. */
        if (t->caret && t->caret != n && in_subtree(n, t->caret)) {
            t->caret->state &= ~(uint32_t)TVIS_SELECTED;
            t->caret = n;
            n->state |= TVIS_SELECTED;
        }
        return was;
    }
    return 0;
}

static void ensure_visible(tree *t, node *n)
{
    node *chain[256];
    int k = 0;
    for (node *p = n->parent; p && p != &t->root && k < 256; p = p->parent)
        chain[k++] = p;
    while (k > 0)
        expand(t, chain[--k], TVE_EXPAND);
    int i = visible_index(t, n);
    int rows = client_height(t) / t->height;
    if (i >= 0) {
        if (i < t->top)
            t->top = i;
        else if (rows > 0 && i >= t->top + rows)
            t->top = i - rows + 1;
    }
}

static int select_caret(tree *t, node *n, uint32_t action)
{
    if (n == t->caret)
        return 1;
    if (notify_tv(t, TVN_SELCHANGINGA, TVN_SELCHANGINGW, action, t->caret, n))
        return 0;
    if (n)
        ensure_visible(t, n);
    node *old = t->caret;
    if (old)
        old->state &= ~(uint32_t)TVIS_SELECTED;
    t->caret = n;
    if (n)
        n->state |= TVIS_SELECTED;
    notify_tv(t, TVN_SELCHANGEDA, TVN_SELCHANGEDW, action, old, n);
    return 1;
}

/* ---- Geometry ---- */

static int item_left(tree *t, node *n)
{
    int left = level(n) * t->indent;
    if (GetWindowLongPtr(t->hwnd, GWL_STYLE) & TVS_LINESATROOT)
        left += t->indent;
    return left;
}

static int has_state_image(tree *t, node *n)
{
    return (n->state & TVIS_STATEIMAGEMASK) != 0 || (GetWindowLongPtr(t->hwnd, GWL_STYLE) & TVS_CHECKBOXES);
}

/* Where the label starts: after the indent, the state image and the icon. */
static int text_left(tree *t, node *n)
{
    return item_left(t, n) + (has_state_image(t, n) ? ICON_WIDTH : 0) + (t->images[0] ? ICON_WIDTH : 0) + 3;
}

static int text_width(tree *t, node *n)
{
    const char *text = n->text ? n->text : "";
    int width = win32_text_width(t->hwnd, text);
    return width >= 0 ? width : (int)strlen(text) * CHAR_WIDTH;
}

static int item_rect(tree *t, node *n, int text_only, RECT *r)
{
    int i = visible_index(t, n);
    if (i < 0)
        return 0;
    int x, y, w, h, cw, ch;
    if (!win32_mono_window_pos(t->hwnd, &x, &y, &w, &h, &cw, &ch))
        cw = 0;
    r->top = (i - t->top) * t->height;
    r->bottom = r->top + t->height;
    if (text_only) {
        r->left = text_left(t, n);
        r->right = r->left + text_width(t, n) + 4;
    } else {
        r->left = 0;
        r->right = cw;
    }
    return 1;
}

static node *hit_test(tree *t, TVHITTESTINFO *hi)
{
    hi->hItem = NULL;
    if (hi->pt.y < 0) {
        hi->flags = TVHT_NOWHERE;
        return NULL;
    }
    node *n = visible_at(t, t->top + hi->pt.y / t->height);
    if (!n) {
        hi->flags = TVHT_NOWHERE;
        return NULL;
    }
    int left = item_left(t, n);
    int x = hi->pt.x;
    if (x < left)
        hi->flags = (x >= left - t->indent && (n->child || n->children)) ? TVHT_ONITEMBUTTON : TVHT_ONITEMINDENT;
    else {
        if (has_state_image(t, n)) {
            if (x < left + ICON_WIDTH) {
                hi->flags = TVHT_ONITEMSTATEICON;
                hi->hItem = n;
                return n;
            }
            left += ICON_WIDTH;
        }
        if (t->images[0] && x < left + ICON_WIDTH)
            hi->flags = TVHT_ONITEMICON;
        else {
            RECT r;
            item_rect(t, n, 1, &r);
            hi->flags = x < r.right ? TVHT_ONITEMLABEL : TVHT_ONITEMRIGHT;
        }
    }
    hi->hItem = n;
    return n;
}

/* ---- Sorting ---- */

typedef struct { compare_proc proc; intptr_t lparam; } sort_cb;

static int compare_cb(node *a, node *b, void *ctx)
{
    sort_cb *cb = ctx;
    return cb->proc(a->param, b->param, cb->lparam);
}

/* A stable insertion sort of parent's children with cmp. The children stay linked in the tree
   while the callback runs (it may read them), and are relinked in order afterwards. */
static void sort_children(node *parent, int (*cmp)(node *, node *, void *), void *ctx)
{
    int count = 0;
    for (node *c = parent->child; c; c = c->next)
        count++;
    if (count < 2)
        return;
    node **items = malloc(count * sizeof *items);
    int i = 0;
    for (node *c = parent->child; c; c = c->next)
        items[i++] = c;
    for (i = 1; i < count; i++) {
        node *n = items[i];
        int j = i;
        while (j > 0 && cmp(items[j - 1], n, ctx) > 0) {
            items[j] = items[j - 1];
            j--;
        }
        items[j] = n;
    }
    for (i = 0; i < count; i++) {
        items[i]->prev = i > 0 ? items[i - 1] : NULL;
        items[i]->next = i + 1 < count ? items[i + 1] : NULL;
    }
    parent->child = items[0];
    free(items);
}

/* ---- Label editing ---- */

static void *begin_edit(tree *t, node *n)
{
    if (!n)
        return NULL;
    if (t->edit)
        return NULL;
    NMTVDISPINFO nm;
    memset(&nm, 0, sizeof nm);
    nm.hdr.hwndFrom = t->hwnd;
    nm.hdr.code = t->unicode ? TVN_BEGINLABELEDITW : TVN_BEGINLABELEDITA;
    fill_item(t, n, &nm.item);
    nm.item.mask |= TVIF_TEXT;
    nm.item.pszText = n->text;
    if (win32_mono_send(t->hwnd, WM_REFLECT_NOTIFY, 0, (LPARAM)&nm))
        return NULL;
    if (!valid(t, n))
        return NULL;
    t->edit = n;
    /* The edit box stands over the label, as wide as the rest of the row. */
    RECT r;
    int x, y, w, h, cw, ch;
    if (!item_rect(t, n, 1, &r) || !win32_mono_window_pos(t->hwnd, &x, &y, &w, &h, &cw, &ch))
        memset(&r, 0, sizeof r), cw = 0;
    t->edit_box = win32_control_edit(t->hwnd, r.left, r.top, cw > r.left ? cw - r.left : r.right - r.left, t->height, n->text);
    return t->edit_box;
}

/* Ends the edit: the label typed (text, NULL when cancelled) goes to the control, which keeps it
   when the notification answers nonzero. */
static int end_edit(tree *t, const char *text)
{
    node *n = t->edit;
    HWND box = t->edit_box;
    if (!n)
        return 0;
    t->edit = NULL;
    t->edit_box = NULL;
    NMTVDISPINFO nm;
    memset(&nm, 0, sizeof nm);
    nm.hdr.hwndFrom = t->hwnd;
    nm.hdr.code = t->unicode ? TVN_ENDLABELEDITW : TVN_ENDLABELEDITA;
    fill_item(t, n, &nm.item);
    void *buf = NULL;
    if (text) {
        buf = t->unicode ? (void *)win32_wide_from_utf8(text) : (void *)strdup(text);
        nm.item.mask |= TVIF_TEXT;
    }
    nm.item.pszText = buf;
    LRESULT keep = win32_mono_send(t->hwnd, WM_REFLECT_NOTIFY, 0, (LPARAM)&nm);
    if (keep && text && valid(t, n)) {
        free(n->text);
        n->text = strdup(text);
    }
    free(buf);
    win32_control_edit_close(box);
    return 1;
}

/* ---- On screen ---- */

/* One row: the +/- box in the indent, the check box, the label on its background. */
static void draw_row(tree *t, node *n, int top, uint32_t fg, uint32_t text, uint32_t back)
{
    int left = item_left(t, n), mid = top + t->height / 2;
    if ((GetWindowLongPtr(t->hwnd, GWL_STYLE) & TVS_HASBUTTONS) && (n->child || n->children) && left >= t->indent) {
        int bx = left - t->indent + (t->indent - 9) / 2;
        win32_draw_frame(bx, mid - 4, 9, 9, GetSysColor(COLOR_GRAYTEXT));
        win32_draw_line(bx + 2, mid, bx + 6, mid, fg);
        if (!(n->state & TVIS_EXPANDED))
            win32_draw_line(bx + 4, mid - 2, bx + 4, mid + 2, fg);
    }
    if (has_state_image(t, n))
        win32_draw_check(left + 1, mid - 6, ((n->state & TVIS_STATEIMAGEMASK) >> 12) >= 2, fg);
    int x = text_left(t, n), w = text_width(t, n) + 4;
    win32_draw_fill(x, top, w, t->height, back);
    win32_draw_text(x + 2, top, w - 2, t->height, n->text ? n->text : "", text);
}

/* The visible rows from the top one down, with NM_CUSTOMDRAW: its item stage, when the
   prepaint answer asks for it, may leave an item to the control (CDRF_SKIPDEFAULT) or change
   its colours. */
static void tree_paint(HWND hwnd)
{
    tree *t = find_tree(hwnd, 0);
    int x, y, w, h, cw, ch;
    if (!t || !win32_mono_window_pos(hwnd, &x, &y, &w, &h, &cw, &ch))
        return;
    uint32_t bk = win32_color_or(t->bk, COLOR_WINDOW), fg = win32_color_or(t->fg, COLOR_WINDOWTEXT);
    win32_draw_fill(0, 0, cw, ch, bk);
    int rows = ch / t->height, total = 0;
    for (node *v = t->root.child; v; v = next_visible(t, v))
        total++;
    if (t->top > total - rows)
        t->top = total > rows ? total - rows : 0;
    win32_control_scrollbar(hwnd, total, rows, t->top);

    NMTVCUSTOMDRAW cd;
    memset(&cd, 0, sizeof cd);
    cd.hdr.hwndFrom = hwnd;
    cd.hdr.code = NM_CUSTOMDRAW;
    cd.dwDrawStage = CDDS_PREPAINT;
    cd.hdc = GetDC(hwnd);
    cd.rc.right = cw;
    cd.rc.bottom = ch;
    LRESULT want = win32_mono_send(hwnd, WM_REFLECT_NOTIFY, 0, (LPARAM)&cd);
    int top = 0;
    for (node *n = visible_at(t, t->top); n && top < ch; n = next_visible(t, n), top += t->height) {
        int selected = (n->state & (TVIS_SELECTED | TVIS_DROPHILITED)) != 0;
        cd.clrText = selected ? GetSysColor(COLOR_HIGHLIGHTTEXT) : fg;
        cd.clrTextBk = selected ? GetSysColor(COLOR_HIGHLIGHT) : bk;
        if (want & CDRF_NOTIFYITEMDRAW) {
            cd.dwDrawStage = CDDS_ITEMPREPAINT;
            cd.rc.top = top;
            cd.rc.bottom = top + t->height;
            cd.dwItemSpec = (uintptr_t)n;
            cd.uItemState = selected ? CDIS_SELECTED : 0;
            cd.lItemlParam = n->param;
            cd.iLevel = level(n);
            if (win32_mono_send(hwnd, WM_REFLECT_NOTIFY, 0, (LPARAM)&cd) & CDRF_SKIPDEFAULT)
                continue;
        }
        draw_row(t, n, top, fg, cd.clrText, cd.clrTextBk);
    }
    ReleaseDC(hwnd, cd.hdc);
}

/* The mouse as the real control takes it: a press of either button gives the control the
   focus; one on the +/- box toggles the item, one on the check box checks or clears it
   (TVS_CHECKBOXES); a release of a press elsewhere, with no drag in between, sends NM_CLICK
   (NM_RCLICK), and a left click on an item that NM_CLICK leaves alone selects it; a double
   click sends NM_DBLCLK, then toggles the item; a move past the drag threshold with the button
   held sends TVN_BEGINDRAG (TVN_BEGINRDRAG); the wheel scrolls. */
static void tree_mouse(HWND hwnd, uint32_t msg, uint32_t keys, int x, int y)
{
    tree *t = find_tree(hwnd, 0);
    if (!t)
        return;
    TVHITTESTINFO hi = { { x, y }, 0, NULL };
    node *n = msg == WM_LBUTTONDOWN || msg == WM_RBUTTONDOWN || msg == WM_LBUTTONDBLCLK ? hit_test(t, &hi) : NULL;
    switch (msg) {
    case WM_LBUTTONDOWN:
    case WM_RBUTTONDOWN:
        SetFocus(hwnd);
        t->press_msg = 0;
        if (msg == WM_LBUTTONDOWN && (hi.flags & TVHT_ONITEMBUTTON))
            expand(t, n, TVE_TOGGLE);
        else if (hi.flags & TVHT_ONITEMSTATEICON) {
            if (msg == WM_LBUTTONDOWN && (GetWindowLongPtr(hwnd, GWL_STYLE) & TVS_CHECKBOXES))
                n->state = (n->state & ~(uint32_t)TVIS_STATEIMAGEMASK)
                           | (((n->state & TVIS_STATEIMAGEMASK) >> 12 == 2 ? 1u : 2u) << 12);
        } else {
            t->press = hi.flags & (TVHT_ONITEMICON | TVHT_ONITEMLABEL) ? n : NULL;
            t->press_msg = msg;
            t->press_x = x;
            t->press_y = y;
        }
        break;
    case WM_LBUTTONDBLCLK:
        t->press_msg = 0;
        if (!notify_code(t, NM_DBLCLK) && (hi.flags & (TVHT_ONITEMICON | TVHT_ONITEMLABEL)) && valid(t, n))
            expand(t, n, TVE_TOGGLE);
        break;
    case WM_MOUSEMOVE:
        if (t->press_msg && (abs(x - t->press_x) > GetSystemMetrics(SM_CXDRAG) || abs(y - t->press_y) > GetSystemMetrics(SM_CYDRAG))) {
            int left = t->press_msg == WM_LBUTTONDOWN;
            t->press_msg = 0;
            if (t->press)
                notify_tv_at(t, left ? TVN_BEGINDRAGA : TVN_BEGINRDRAGA, left ? TVN_BEGINDRAGW : TVN_BEGINRDRAGW, 0,
                             NULL, t->press, t->press_x, t->press_y);
        }
        return;
    case WM_LBUTTONUP:
    case WM_RBUTTONUP:
        if (t->press_msg != msg - 1) /* the button's down message */
            return;
        t->press_msg = 0;
        if (msg == WM_RBUTTONUP)
            notify_code(t, NM_RCLICK);
        else if (!notify_code(t, NM_CLICK) && valid(t, t->press))
            select_caret(t, t->press, TVC_BYMOUSE);
        break;
    case WM_MOUSEWHEEL:
        t->top -= (int16_t)(keys >> 16) / 120 * 3;
        if (t->top < 0)
            t->top = 0;
        break;
    }
    win32_control_invalidate(hwnd);
}

/* The keys as the real control takes them, each sent first as TVN_KEYDOWN: the arrows, Home,
   End and the page keys move the selection; Left collapses the item or goes to its parent,
   Right expands it or goes to its first child. */
static void tree_key(HWND hwnd, int vk)
{
    tree *t = find_tree(hwnd, 0);
    if (!t)
        return;
    NMTVKEYDOWN kd;
    memset(&kd, 0, sizeof kd);
    kd.hdr.hwndFrom = hwnd;
    kd.hdr.code = TVN_KEYDOWN;
    kd.wVKey = (uint16_t)vk;
    win32_mono_send(hwnd, WM_REFLECT_NOTIFY, 0, (LPARAM)&kd);
    node *c = valid(t, t->caret), *n = NULL;
    int rows = client_height(t) / t->height;
    switch (vk) {
    case VK_UP: n = c ? prev_visible(t, c) : t->root.child; break;
    case VK_DOWN: n = c ? next_visible(t, c) : t->root.child; break;
    case VK_HOME: n = t->root.child; break;
    case VK_END: n = last_visible(t); break;
    case VK_PRIOR:
    case VK_NEXT:
        n = c ? c : t->root.child;
        for (int i = 1; i < rows && n; i++) {
            node *m = vk == VK_PRIOR ? prev_visible(t, n) : next_visible(t, n);
            if (!m)
                break;
            n = m;
        }
        break;
    case VK_LEFT:
        if (c && (c->state & TVIS_EXPANDED))
            expand(t, c, TVE_COLLAPSE);
        else if (c && c->parent != &t->root)
            n = c->parent;
        break;
    case VK_RIGHT:
        if (c && !(c->state & TVIS_EXPANDED))
            expand(t, c, TVE_EXPAND);
        else if (c)
            n = c->child;
        break;
    }
    if (n)
        select_caret(t, n, TVC_BYKEYBOARD);
    win32_control_invalidate(hwnd);
}

static void tree_scroll(HWND hwnd, int pos)
{
    tree *t = find_tree(hwnd, 0);
    if (!t)
        return;
    t->top = pos;
    win32_control_invalidate(hwnd);
}

static void tree_edit_end(HWND hwnd, const char *text)
{
    tree *t = find_tree(hwnd, 0);
    if (!t)
        return;
    end_edit(t, text);
    win32_control_invalidate(hwnd);
}

static const win32_control tree_control = { tree_paint, tree_mouse, tree_key, tree_scroll, tree_edit_end };

/* ---- The model ---- */

static int tree_message(uint32_t msg)
{
    return (msg >= TV_FIRST && msg <= TV_FIRST + 0x45);
}

/* The messages that change what the tree shows: the window is painted again after them. */
static int repaints(uint32_t msg)
{
    switch (msg) {
    case TVM_INSERTITEMA: case TVM_INSERTITEMW: case TVM_DELETEITEM: case TVM_EXPAND:
    case TVM_SETINDENT: case TVM_SETIMAGELIST: case TVM_SELECTITEM: case TVM_SETITEMA:
    case TVM_SETITEMW: case TVM_EDITLABELA: case TVM_EDITLABELW: case TVM_ENDEDITLABELNOW:
    case TVM_SORTCHILDREN: case TVM_SORTCHILDRENCB: case TVM_ENSUREVISIBLE: case TVM_SETITEMHEIGHT:
    case TVM_SETBKCOLOR: case TVM_SETTEXTCOLOR: case TVM_SETLINECOLOR: case TVM_SETEXTENDEDSTYLE:
        return 1;
    }
    return 0;
}

static int treeview_proc(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp, int unicode, LRESULT *result)
{
    if (!tree_message(msg))
        return 0;
    tree *t = find_tree(hwnd, 1);
    LRESULT r = 0;
    switch (msg) {
    case TVM_INSERTITEMA:
    case TVM_INSERTITEMW:
        t->unicode = msg == TVM_INSERTITEMW;
        r = lp ? (LRESULT)insert_item(t, (TVINSERTSTRUCT *)lp, t->unicode) : 0;
        break;
    case TVM_DELETEITEM:
        if (lp == TVI_ROOT || lp == 0) {
            delete_node(t, &t->root);
            t->top = 0;
            r = 1;
        } else if (valid(t, (void *)lp)) {
            delete_node(t, (node *)lp);
            r = 1;
        }
        break;
    case TVM_EXPAND:
        r = valid(t, (void *)lp) ? expand(t, (node *)lp, (uint32_t)wp) : 0;
        break;
    case TVM_GETITEMRECT: {
        RECT *rc = (RECT *)lp;
        node *n = rc ? valid(t, *(void **)rc) : NULL;
        r = n ? item_rect(t, n, wp != 0, rc) : 0;
        break;
    }
    case TVM_GETCOUNT:
        r = count_nodes(&t->root);
        break;
    case TVM_GETINDENT:
        r = t->indent;
        break;
    case TVM_SETINDENT:
        t->indent = wp > 0 ? (int)wp : DEFAULT_INDENT;
        break;
    case TVM_GETIMAGELIST:
        r = wp < 4 ? (LRESULT)t->images[wp] : 0;
        break;
    case TVM_SETIMAGELIST:
        if (wp < 4) {
            r = (LRESULT)t->images[wp];
            t->images[wp] = (void *)lp;
        }
        break;
    case TVM_GETNEXTITEM: {
        node *n = valid(t, (void *)lp);
        node *x = NULL;
        switch (wp) {
        case TVGN_ROOT: x = t->root.child; break;
        case TVGN_NEXT: x = n ? n->next : NULL; break;
        case TVGN_PREVIOUS: x = n ? n->prev : NULL; break;
        case TVGN_PARENT: x = n && n->parent != &t->root ? n->parent : NULL; break;
        case TVGN_CHILD: x = n ? n->child : (lp == 0 || lp == TVI_ROOT ? t->root.child : NULL); break;
        case TVGN_FIRSTVISIBLE: x = visible_at(t, t->top); break;
        case TVGN_NEXTVISIBLE: x = n && is_visible(n) ? next_visible(t, n) : NULL; break;
        case TVGN_PREVIOUSVISIBLE: x = n && is_visible(n) ? prev_visible(t, n) : NULL; break;
        case TVGN_DROPHILITE: x = t->drop; break;
        case TVGN_CARET: x = t->caret; break;
        case TVGN_LASTVISIBLE: x = last_visible(t); break;
        }
        r = (LRESULT)x;
        break;
    }
    case TVM_SELECTITEM: {
        node *n = valid(t, (void *)lp);
        if (lp && !n)
            break;
        if (wp == TVGN_CARET)
            r = select_caret(t, n, TVC_UNKNOWN);
        else if (wp == TVGN_DROPHILITE) {
            if (t->drop)
                t->drop->state &= ~(uint32_t)TVIS_DROPHILITED;
            t->drop = n;
            if (n)
                n->state |= TVIS_DROPHILITED;
            r = 1;
        } else if (wp == TVGN_FIRSTVISIBLE && n) {
            ensure_visible(t, n);
            t->top = visible_index(t, n);
            r = 1;
        }
        break;
    }
    case TVM_GETITEMA:
    case TVM_GETITEMW: {
        TVITEM *it = (TVITEM *)lp;
        node *n = it ? valid(t, it->hItem) : NULL;
        if (n) {
            get_item(t, n, it, msg == TVM_GETITEMW);
            r = 1;
        }
        break;
    }
    case TVM_SETITEMA:
    case TVM_SETITEMW: {
        TVITEM *it = (TVITEM *)lp;
        node *n = it ? valid(t, it->hItem) : NULL;
        if (n) {
            set_item(t, n, it, msg == TVM_SETITEMW);
            r = 1;
        }
        break;
    }
    case TVM_EDITLABELA:
    case TVM_EDITLABELW:
        r = (LRESULT)begin_edit(t, valid(t, (void *)lp));
        break;
    case TVM_GETEDITCONTROL:
        r = (LRESULT)t->edit_box;
        break;
    case TVM_ENDEDITLABELNOW: {
        char *text = !wp && t->edit ? win32_mono_window_text(t->edit_box) : NULL;
        r = end_edit(t, text);
        free(text);
        break;
    }
    case TVM_GETVISIBLECOUNT:
        r = client_height(t) / t->height;
        break;
    case TVM_HITTEST:
        r = lp ? (LRESULT)hit_test(t, (TVHITTESTINFO *)lp) : 0;
        break;
    case TVM_SORTCHILDREN: {
        node *p = lp == 0 || lp == TVI_ROOT ? &t->root : valid(t, (void *)lp);
        if (p) {
            sort_children(p, compare_text, NULL);
            r = 1;
        }
        break;
    }
    case TVM_SORTCHILDRENCB: {
        TVSORTCB *cb = (TVSORTCB *)lp;
        node *p = !cb ? NULL : (cb->hParent == NULL || (intptr_t)cb->hParent == TVI_ROOT) ? &t->root : valid(t, cb->hParent);
        if (p && cb->compare) {
            sort_cb ctx = { cb->compare, cb->lParam };
            sort_children(p, compare_cb, &ctx);
            r = 1;
        }
        break;
    }
    case TVM_ENSUREVISIBLE: {
        node *n = valid(t, (void *)lp);
        if (n) {
            ensure_visible(t, n);
            r = 1;
        }
        break;
    }
    case TVM_SETITEMHEIGHT:
        r = t->height;
        t->height = (int)(intptr_t)wp > 0 ? (int)wp : ROW_HEIGHT;
        break;
    case TVM_GETITEMHEIGHT:
        r = t->height;
        break;
    case TVM_SETBKCOLOR:
        r = t->bk;
        t->bk = (int32_t)lp;
        break;
    case TVM_GETBKCOLOR:
        r = t->bk;
        break;
    case TVM_SETTEXTCOLOR:
        r = t->fg;
        t->fg = (int32_t)lp;
        break;
    case TVM_GETTEXTCOLOR:
        r = t->fg;
        break;
    case TVM_SETLINECOLOR:
        r = t->line;
        t->line = (int32_t)lp;
        break;
    case TVM_GETLINECOLOR:
        r = t->line;
        break;
    case TVM_GETITEMSTATE: {
        node *n = valid(t, (void *)wp);
        r = n ? (LRESULT)(n->state & (uint32_t)lp) : 0;
        break;
    }
    case TVM_SETEXTENDEDSTYLE:
        t->exstyle = (t->exstyle & ~(uint32_t)wp) | ((uint32_t)lp & (uint32_t)wp);
        r = 0;
        break;
    case TVM_GETEXTENDEDSTYLE:
        r = t->exstyle;
        break;
    default:
        return 0;
    }
    *result = r;
    if (repaints(msg))
        win32_control_invalidate(hwnd);
    return 1;
}

__attribute__((constructor)) static void treeview_register(void)
{
    win32_add_model(treeview_proc);
}
