/* Stand-in for the Windows API under Mono (comctl32.dll): not part of the product.
   InitCommonControlsEx, and plain image lists: handles, counts, sizes and colours, no pixels.
   (DllGetVersion is shared with shell32, in shell32.c.) */
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include "win32.h"

typedef struct { uint32_t size, classes; } INITCOMMONCONTROLSEX;
int InitCommonControlsEx(const INITCOMMONCONTROLSEX *icc) { return icc != NULL; }

typedef struct imagelist {
    int cx, cy, flags, count, grow;
    int32_t bk;
    int overlays[16];
    struct imagelist *next;
} imagelist;

static imagelist *lists;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

int win32_imagelist_valid(void *himl)
{
    int found = 0;
    pthread_mutex_lock(&lock);
    for (imagelist *l = lists; l && !found; l = l->next)
        found = l == himl;
    pthread_mutex_unlock(&lock);
    return found;
}

void *win32_imagelist_create(int cx, int cy, int flags, int initial, int grow)
{
    imagelist *l = calloc(1, sizeof *l);
    l->cx = cx;
    l->cy = cy;
    l->flags = flags;
    l->grow = grow;
    l->bk = -1; /* CLR_NONE */
    pthread_mutex_lock(&lock);
    l->next = lists;
    lists = l;
    pthread_mutex_unlock(&lock);
    return l;
}

int win32_imagelist_add(void *himl)
{
    if (!win32_imagelist_valid(himl))
        return -1;
    imagelist *l = himl;
    return l->count++;
}

void *ImageList_Create(int cx, int cy, int flags, int initial, int grow)
{
    if (cx <= 0 || cy <= 0)
        return NULL;
    return win32_imagelist_create(cx, cy, flags, initial, grow);
}

int ImageList_Destroy(void *himl)
{
    int found = 0;
    pthread_mutex_lock(&lock);
    for (imagelist **l = &lists; *l; l = &(*l)->next)
        if (*l == himl) {
            *l = (*l)->next;
            found = 1;
            break;
        }
    pthread_mutex_unlock(&lock);
    if (found)
        free(himl);
    return found;
}

/* A bitmap (the stand-in's or Mono's) adds one image per image width it holds. */
static int add_bitmap(void *himl, void *bitmap)
{
    int w, h;
    if (!win32_imagelist_valid(himl) || !win32_bitmap_size(bitmap, &w, &h))
        return -1;
    imagelist *l = himl;
    int first = win32_imagelist_add(himl);
    l->count += (w / l->cx > 1 ? w / l->cx : 1) - 1;
    return first;
}
int ImageList_Add(void *himl, void *bitmap, void *mask) { return add_bitmap(himl, bitmap); }
int ImageList_AddMasked(void *himl, void *bitmap, uint32_t mask) { return add_bitmap(himl, bitmap); }
int ImageList_AddIcon(void *himl, void *icon) { return icon ? win32_imagelist_add(himl) : -1; }


int ImageList_GetImageCount(void *himl) { return win32_imagelist_valid(himl) ? ((imagelist *)himl)->count : 0; }

int ImageList_SetImageCount(void *himl, uint32_t count)
{
    if (!win32_imagelist_valid(himl))
        return 0;
    ((imagelist *)himl)->count = (int)count;
    return 1;
}

int ImageList_Remove(void *himl, int i)
{
    if (!win32_imagelist_valid(himl))
        return 0;
    imagelist *l = himl;
    if (i == -1) {
        l->count = 0;
        return 1;
    }
    if (i < 0 || i >= l->count)
        return 0;
    l->count--;
    return 1;
}

int ImageList_GetIconSize(void *himl, int *cx, int *cy)
{
    if (!win32_imagelist_valid(himl) || !cx || !cy)
        return 0;
    *cx = ((imagelist *)himl)->cx;
    *cy = ((imagelist *)himl)->cy;
    return 1;
}


void *ImageList_Duplicate(void *himl)
{
    if (!win32_imagelist_valid(himl))
        return NULL;
    imagelist *src = himl;
    imagelist *l = win32_imagelist_create(src->cx, src->cy, src->flags, src->count, src->grow);
    l->count = src->count;
    l->bk = src->bk;
    memcpy(l->overlays, src->overlays, sizeof l->overlays);
    return l;
}

int32_t ImageList_GetBkColor(void *himl) { return win32_imagelist_valid(himl) ? ((imagelist *)himl)->bk : -1; }

int32_t ImageList_SetBkColor(void *himl, int32_t color)
{
    if (!win32_imagelist_valid(himl))
        return -1;
    imagelist *l = himl;
    int32_t old = l->bk;
    l->bk = color;
    return old;
}

int ImageList_SetOverlayImage(void *himl, int image, int overlay)
{
    if (!win32_imagelist_valid(himl) || overlay < 1 || overlay > 15)
        return 0;
    imagelist *l = himl;
    if (image < 0 || image >= l->count)
        return 0;
    l->overlays[overlay] = image;
    return 1;
}

/* A new icon handle of the list's size for image i; the caller destroys it. */
void *ImageList_GetIcon(void *himl, int i, int flags)
{
    if (!win32_imagelist_valid(himl))
        return NULL;
    imagelist *l = himl;
    return i >= 0 && i < l->count ? win32_icon_create(l->cx, l->cy) : NULL;
}

