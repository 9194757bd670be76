/* Stand-in for the Windows API under Mono: reaches Mono's own window procedures through the
   embedding API (System.Windows.Forms.XplatUI.SendMessage). Not part of the product. */
#include <dlfcn.h>
#include <stddef.h>
#include "win32.h"

typedef void *(*fn_name_new)(const char *);
typedef void *(*fn_loaded)(void *);
typedef void *(*fn_get_image)(void *);
typedef void *(*fn_class_from_name)(void *, const char *, const char *);
typedef void *(*fn_get_method)(void *, const char *, int);
typedef void *(*fn_invoke)(void *, void *, void **, void **);
typedef void *(*fn_unbox)(void *);
typedef void *(*fn_thread_attach)(void *);
typedef void *(*fn_domain_get)(void);

static void *send_method;
static fn_invoke invoke;
static fn_unbox unbox;

static int init_mono(void)
{
    if (send_method)
        return 1;
    fn_name_new name_new = (fn_name_new)dlsym(RTLD_DEFAULT, "mono_assembly_name_new");
    fn_loaded loaded = (fn_loaded)dlsym(RTLD_DEFAULT, "mono_assembly_loaded");
    fn_get_image get_image = (fn_get_image)dlsym(RTLD_DEFAULT, "mono_assembly_get_image");
    fn_class_from_name class_from_name = (fn_class_from_name)dlsym(RTLD_DEFAULT, "mono_class_from_name");
    fn_get_method get_method = (fn_get_method)dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    invoke = (fn_invoke)dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    unbox = (fn_unbox)dlsym(RTLD_DEFAULT, "mono_object_unbox");
    if (!name_new || !loaded || !get_image || !class_from_name || !get_method || !invoke || !unbox)
        return 0;
    void *assembly = loaded(name_new("System.Windows.Forms"));
    if (!assembly)
        return 0;
    void *klass = class_from_name(get_image(assembly), "System.Windows.Forms", "XplatUI");
    if (klass)
        send_method = get_method(klass, "SendMessage", 4);
    return send_method != NULL;
}

LRESULT win32_mono_send(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp)
{
    if (!init_mono())
        return 0;
    int m = (int)msg;
    void *args[4] = { &hwnd, &m, &wp, &lp };
    void *exc = NULL;
    void *boxed = invoke(send_method, NULL, args, &exc);
    if (exc || !boxed)
        return 0;
    return *(LRESULT *)unbox(boxed);
}
