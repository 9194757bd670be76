/* Stand-in for the Windows API under Mono: shared declarations of stubs/win32.
   Not part of the product. */
#ifndef WIN32_STANDIN_H
#define WIN32_STANDIN_H
#include <stdint.h>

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
#endif
