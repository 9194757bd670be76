/* Stand-in for the Windows API under Mono (user32.dll): not part of the product.
   SendMessage goes to the control models first, then to Mono's own window procedure. */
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
