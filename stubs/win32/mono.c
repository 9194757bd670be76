/* Stand-in for the Windows API under Mono: reaches Mono's own window procedures and window
   objects through the embedding API (System.Windows.Forms.XplatUI and Hwnd). Not part of the
   product. A thread that Mono does not know yet (a timer tick) is attached first; a tick then
   enters the application domain that set the timer. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stddef.h>
#include <string.h>
#include <stdio.h>
#include <stdlib.h>
#include <pthread.h>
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
typedef void *(*fn_object_class)(void *);
typedef void *(*fn_get_field)(void *, const char *);
typedef void (*fn_field_value)(void *, void *, void *);

static fn_invoke invoke;
static fn_unbox unbox;
static fn_object_class object_class;
static fn_get_field get_field;
static fn_field_value field_value;
static fn_thread_attach thread_attach;
static fn_domain_get root_domain;
static fn_get_method get_method;
static fn_class_from_name class_from_name;
static void *swf_image, *drawing_image, *xplatui, *hwnd_class;
static void *send_method, *post_method, *parent_method, *pos_method, *c2s_method, *s2c_method, *from_handle;
static pthread_mutex_t init_lock = PTHREAD_MUTEX_INITIALIZER;
typedef int (*fn_shutting_down)(void);
static __thread int attached;

static void *image_of(fn_name_new name_new, fn_loaded loaded, fn_get_image get_image, const char *name)
{
    void *assembly = loaded(name_new(name));
    return assembly ? get_image(assembly) : NULL;
}

/* System.Drawing, which Windows Forms references: loaded here when the program has not used it
   yet (colours and fonts are asked for before the program touches a System.Drawing type). */
typedef void *(*fn_load)(void *, const char *, int *);
static void *drawing_of(fn_name_new name_new, fn_get_image get_image)
{
    fn_load load = (fn_load)dlsym(RTLD_DEFAULT, "mono_assembly_load");
    int status;
    void *assembly = load ? load(name_new("System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"), NULL, &status) : NULL;
    return assembly ? get_image(assembly) : NULL;
}

/* A thread attached here (the timer thread) is a background thread: the runtime does not wait
   for it when the program ends. */
static void make_background(void)
{
    fn_domain_get corlib = (fn_domain_get)dlsym(RTLD_DEFAULT, "mono_get_corlib");
    void *thread_class = corlib ? class_from_name(corlib(), "System.Threading", "Thread") : NULL;
    void *current = thread_class ? get_method(thread_class, "get_CurrentThread", 0) : NULL;
    void *set_background = thread_class ? get_method(thread_class, "set_IsBackground", 1) : NULL;
    void *exc = NULL;
    void *thread = current ? invoke(current, NULL, NULL, &exc) : NULL;
    uint8_t yes = 1;
    void *args[1] = { &yes };
    if (thread && set_background && !exc)
        invoke(set_background, thread, args, &exc);
}

static int init_mono(void)
{
    if (send_method)
        goto attach;
    pthread_mutex_lock(&init_lock);
    if (!send_method) {
        fn_name_new name_new = (fn_name_new)dlsym(RTLD_DEFAULT, "mono_assembly_name_new");
        fn_loaded loaded = (fn_loaded)dlsym(RTLD_DEFAULT, "mono_assembly_loaded");
        fn_get_image get_image = (fn_get_image)dlsym(RTLD_DEFAULT, "mono_assembly_get_image");
        class_from_name = (fn_class_from_name)dlsym(RTLD_DEFAULT, "mono_class_from_name");
        get_method = (fn_get_method)dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
        invoke = (fn_invoke)dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
        unbox = (fn_unbox)dlsym(RTLD_DEFAULT, "mono_object_unbox");
        object_class = (fn_object_class)dlsym(RTLD_DEFAULT, "mono_object_get_class");
        get_field = (fn_get_field)dlsym(RTLD_DEFAULT, "mono_class_get_field_from_name");
        field_value = (fn_field_value)dlsym(RTLD_DEFAULT, "mono_field_get_value");
        thread_attach = (fn_thread_attach)dlsym(RTLD_DEFAULT, "mono_thread_attach");
        root_domain = (fn_domain_get)dlsym(RTLD_DEFAULT, "mono_get_root_domain");
        if (name_new && loaded && get_image && class_from_name && get_method && invoke && unbox && object_class
            && get_field && field_value && thread_attach && root_domain) {
            swf_image = image_of(name_new, loaded, get_image, "System.Windows.Forms");
            drawing_image = swf_image ? drawing_of(name_new, get_image) : NULL;
            xplatui = swf_image ? class_from_name(swf_image, "System.Windows.Forms", "XplatUI") : NULL;
            hwnd_class = swf_image ? class_from_name(swf_image, "System.Windows.Forms", "Hwnd") : NULL;
            if (xplatui && hwnd_class) {
                post_method = get_method(xplatui, "PostMessage", 4);
                parent_method = get_method(xplatui, "GetParent", 2);
                pos_method = get_method(xplatui, "GetWindowPos", 8);
                c2s_method = get_method(xplatui, "ClientToScreen", 3);
                s2c_method = get_method(xplatui, "ScreenToClient", 3);
                from_handle = get_method(hwnd_class, "ObjectFromHandle", 1);
                send_method = get_method(xplatui, "SendMessage", 4);
            }
        }
    }
    pthread_mutex_unlock(&init_lock);
    if (!send_method)
        return 0;
attach:
    if (!attached) {
        fn_domain_get current_domain = (fn_domain_get)dlsym(RTLD_DEFAULT, "mono_domain_get");
        fn_shutting_down shutting_down = (fn_shutting_down)dlsym(RTLD_DEFAULT, "mono_runtime_is_shutting_down");
        if (current_domain && !current_domain()) {
            if (!shutting_down || shutting_down())
                return 0;
            thread_attach(root_domain());
            make_background();
        }
        attached = 1;
    }
    return 1;
}

/* The application domain of the calling thread, by id (-1: none, or Mono is not there; the root
   domain's id is 0). */
typedef int (*fn_domain_id)(void *);
typedef void *(*fn_domain_by_id)(int);
int win32_mono_domain(void)
{
    fn_domain_get current_domain = (fn_domain_get)dlsym(RTLD_DEFAULT, "mono_domain_get");
    fn_domain_id domain_id = (fn_domain_id)dlsym(RTLD_DEFAULT, "mono_domain_get_id");
    void *d = current_domain && domain_id ? current_domain() : NULL;
    return d ? domain_id(d) : -1;
}

/* Moves a thread that Mono did not know (a timer tick, attached to the root domain) into the
   application domain with that id, where the windows it posts to live; fails when that domain
   is gone or going. */
int win32_mono_enter_domain(int id)
{
    typedef int (*fn_domain_set)(void *, int);
    fn_domain_by_id by_id = (fn_domain_by_id)dlsym(RTLD_DEFAULT, "mono_domain_get_by_id");
    fn_domain_set domain_set = (fn_domain_set)dlsym(RTLD_DEFAULT, "mono_domain_set");
    void *d = id >= 0 && by_id && domain_set && init_mono() ? by_id(id) : NULL;
    return d && domain_set(d, 0);
}

/* Calls a static method; returns the boxed result, or NULL (and *failed) on an exception. */
static void *call(void *method, void **args, int *failed)
{
    void *exc = NULL;
    void *r = method ? invoke(method, NULL, args, &exc) : NULL;
    if (failed)
        *failed = exc != NULL || !method;
    return exc ? NULL : r;
}

/* Calls a static method; its boxed result's raw bytes go to out when out is given. */
static int call_out(void *method, void **args, void *out, size_t size)
{
    int failed;
    void *boxed = call(method, args, &failed);
    if (failed)
        return 0;
    if (out && boxed)
        memcpy(out, unbox(boxed), size);
    return 1;
}

LRESULT win32_mono_send(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp)
{
    if (!init_mono())
        return 0;
    int m = (int)msg;
    void *args[4] = { &hwnd, &m, &wp, &lp };
    void *boxed = call(send_method, args, NULL);
    return boxed ? *(LRESULT *)unbox(boxed) : 0;
}

int win32_mono_post(HWND hwnd, uint32_t msg, WPARAM wp, LPARAM lp)
{
    if (!init_mono() || !win32_mono_hwnd(hwnd))
        return 0;
    int m = (int)msg;
    void *args[4] = { &hwnd, &m, &wp, &lp };
    void *boxed = call(post_method, args, NULL);
    return boxed ? *(uint8_t *)unbox(boxed) != 0 : 0;
}

void *win32_mono_hwnd(HWND hwnd)
{
    if (!hwnd || !init_mono())
        return NULL;
    void *args[1] = { &hwnd };
    return call(from_handle, args, NULL);
}

int win32_mono_field_int(void *obj, const char *field, int *value)
{
    if (!obj || !init_mono())
        return 0;
    void *f = get_field(object_class(obj), field);
    if (!f)
        return 0;
    field_value(obj, f, value);
    return 1;
}

HWND win32_mono_parent(HWND hwnd)
{
    if (!win32_mono_hwnd(hwnd))
        return NULL;
    uint8_t with_owner = 0;
    void *args[2] = { &hwnd, &with_owner };
    void *boxed = call(parent_method, args, NULL);
    return boxed ? *(HWND *)unbox(boxed) : NULL;
}

int win32_mono_window_pos(HWND hwnd, int *x, int *y, int *w, int *h, int *cw, int *ch)
{
    void *obj = win32_mono_hwnd(hwnd);
    if (!obj)
        return 0;
    uint8_t top = 0;
    void *args[8] = { &hwnd, &top, x, y, w, h, cw, ch };
    int failed;
    call(pos_method, args, &failed);
    if (!failed)
        return 1;
    /* A NativeWindow that is no Control: Mono's X11 driver looks its Control up and throws. Its
       window object holds the geometry (XplatUI.SetWindowPos stores it there before it throws the
       same way; the client area as its WM_NCCALCSIZE left it). */
    void *f = get_field(object_class(obj), "client_rectangle");
    int32_t client[4]; /* Rectangle: x, y, width, height */
    if (!f)
        return 0;
    field_value(obj, f, client);
    *cw = client[2];
    *ch = client[3];
    return win32_mono_field_int(obj, "x", x) && win32_mono_field_int(obj, "y", y)
        && win32_mono_field_int(obj, "width", w) && win32_mono_field_int(obj, "height", h);
}

int win32_mono_client_to_screen(HWND hwnd, int *x, int *y)
{
    if (!win32_mono_hwnd(hwnd))
        return 0;
    void *args[3] = { &hwnd, x, y };
    int failed;
    call(c2s_method, args, &failed);
    return !failed;
}

int win32_mono_screen_to_client(HWND hwnd, int *x, int *y)
{
    if (!win32_mono_hwnd(hwnd))
        return 0;
    void *args[3] = { &hwnd, x, y };
    int failed;
    call(s2c_method, args, &failed);
    return !failed;
}

/* A static property of a Windows Forms or System.Drawing class: an int, or a Size/Point/Color
   as its raw fields (out must hold them). */
int win32_mono_static_get(const char *ns, const char *klass, const char *getter, void *out, size_t size)
{
    if (!init_mono())
        return 0;
    void *image = !strcmp(ns, "System.Drawing") ? drawing_image : swf_image;
    void *k = image ? class_from_name(image, ns, klass) : NULL;
    void *m = k ? get_method(k, getter, 0) : NULL;
    int failed;
    void *boxed = call(m, NULL, &failed);
    if (failed || !boxed)
        return 0;
    memcpy(out, unbox(boxed), size);
    return 1;
}

int win32_mono_xplat(const char *method, int nargs, void **args, void *out, size_t size)
{
    if (!init_mono())
        return 0;
    return call_out(get_method(xplatui, method, nargs), args, out, size);
}

int win32_mono_system_color(const char *name, int32_t *argb)
{
    if (!init_mono() || !drawing_image)
        return 0;
    char getter[64];
    snprintf(getter, sizeof getter, "get_%s", name);
    void *colors = class_from_name(drawing_image, "System.Drawing", "SystemColors");
    void *color = class_from_name(drawing_image, "System.Drawing", "Color");
    void *m = colors ? get_method(colors, getter, 0) : NULL;
    void *to_argb = color ? get_method(color, "ToArgb", 0) : NULL;
    int failed;
    void *boxed = call(m, NULL, &failed);
    if (failed || !boxed || !to_argb)
        return 0;
    void *exc = NULL;
    void *r = invoke(to_argb, unbox(boxed), NULL, &exc);
    if (exc || !r)
        return 0;
    *argb = *(int32_t *)unbox(r);
    return 1;
}

/* Strings between Mono and C: a new managed string from UTF-8, or a managed string as a
   malloc'd UTF-8 copy. */
typedef void *(*fn_string_new)(void *, const char *);
typedef char *(*fn_string_utf8)(void *);
typedef void (*fn_free)(void *);
static void *string_new(const char *s)
{
    fn_string_new string_new = (fn_string_new)dlsym(RTLD_DEFAULT, "mono_string_new");
    fn_domain_get current_domain = (fn_domain_get)dlsym(RTLD_DEFAULT, "mono_domain_get");
    return string_new && current_domain && init_mono() ? string_new(current_domain(), s ? s : "") : NULL;
}
static char *string_utf8(void *str)
{
    fn_string_utf8 to_utf8 = (fn_string_utf8)dlsym(RTLD_DEFAULT, "mono_string_to_utf8");
    fn_free mono_free = (fn_free)dlsym(RTLD_DEFAULT, "mono_free");
    if (!str || !to_utf8 || !mono_free)
        return NULL;
    char *m = to_utf8(str), *copy = m ? strdup(m) : NULL;
    if (m)
        mono_free(m);
    return copy;
}

/* The Windows Forms control that owns hwnd, its Text property reached through the control's
   own (virtual) accessor, as SetWindowText/GetWindowText reach a control's text on Windows. */
typedef void *(*fn_virtual)(void *, void *);
static void *text_accessor(HWND hwnd, const char *name, int nargs, void **control)
{
    void *control_class = swf_image ? class_from_name(swf_image, "System.Windows.Forms", "Control") : NULL;
    void *from_handle_m = control_class ? get_method(control_class, "FromHandle", 1) : NULL;
    void *accessor = control_class ? get_method(control_class, name, nargs) : NULL;
    fn_virtual virtual_method = (fn_virtual)dlsym(RTLD_DEFAULT, "mono_object_get_virtual_method");
    void *args[1] = { &hwnd };
    *control = from_handle_m && accessor && virtual_method ? call(from_handle_m, args, NULL) : NULL;
    return *control ? virtual_method(*control, accessor) : NULL;
}

char *win32_mono_window_text(HWND hwnd)
{
    if (!win32_mono_hwnd(hwnd))
        return NULL;
    void *control, *get = text_accessor(hwnd, "get_Text", 0, &control), *exc = NULL;
    if (get) {
        void *str = invoke(get, control, NULL, &exc);
        return exc ? NULL : string_utf8(str);
    }
    void *str = NULL;
    void *args[2] = { &hwnd, &str };
    uint8_t ok = 0;
    if (!win32_mono_xplat("GetText", 2, args, &ok, 1) || !ok)
        return NULL;
    return string_utf8(str);
}

int win32_mono_set_window_text(HWND hwnd, const char *text)
{
    if (!win32_mono_hwnd(hwnd))
        return 0;
    void *str = string_new(text);
    void *control, *set = text_accessor(hwnd, "set_Text", 1, &control), *exc = NULL;
    if (set) {
        void *args[1] = { str };
        invoke(set, control, args, &exc);
        return exc == NULL;
    }
    void *args[2] = { &hwnd, str };
    uint8_t ok = 0;
    return win32_mono_xplat("Text", 2, args, &ok, 1) && ok;
}

/* SystemFonts.<getter>: its height in pixels and face name. */
int win32_mono_system_font(const char *getter, int *height, char *face, size_t cap)
{
    if (!init_mono() || !drawing_image)
        return 0;
    void *fonts = class_from_name(drawing_image, "System.Drawing", "SystemFonts");
    void *font_class = class_from_name(drawing_image, "System.Drawing", "Font");
    void *m = fonts ? get_method(fonts, getter, 0) : NULL;
    void *get_height = font_class ? get_method(font_class, "get_Height", 0) : NULL;
    void *get_name = font_class ? get_method(font_class, "get_Name", 0) : NULL;
    int failed;
    void *font = call(m, NULL, &failed);
    if (failed || !font || !get_height || !get_name)
        return 0;
    void *exc = NULL;
    void *h = invoke(get_height, font, NULL, &exc);
    if (exc || !h)
        return 0;
    *height = *(int32_t *)unbox(h);
    void *name = invoke(get_name, font, NULL, &exc);
    char *utf8 = exc ? NULL : string_utf8(name);
    snprintf(face, cap, "%s", utf8 ? utf8 : "");
    free(utf8);
    return 1;
}

/* Mono itself calls ole32 for `new` of a [ComImport] class (CoCreateInstance), outside any
   assembly's dllmap: once this library is loaded, that name maps to it for the whole runtime. */
typedef void (*fn_dllmap_insert)(void *, const char *, const char *, const char *, const char *);
__attribute__((constructor)) static void map_runtime_dlls(void)
{
    fn_dllmap_insert insert = (fn_dllmap_insert)dlsym(RTLD_DEFAULT, "mono_dllmap_insert");
    Dl_info info;
    if (!insert || !dladdr((void *)map_runtime_dlls, &info) || !info.dli_fname)
        return;
    insert(NULL, "ole32.dll", NULL, info.dli_fname, NULL);
    insert(NULL, "ole32", NULL, info.dli_fname, NULL);
}

/* Puts a window back at the top of the X screen, as a top-level window (X11 driver: its whole
   window under XplatUIX11's root window, where it was before Mono parented it). */
typedef void *(*fn_vtable)(void *, void *);
typedef void (*fn_static_value)(void *, void *, void *);
int win32_mono_to_root(HWND hwnd)
{
    void *obj = win32_mono_hwnd(hwnd);
    fn_vtable vtable = (fn_vtable)dlsym(RTLD_DEFAULT, "mono_class_vtable");
    fn_static_value static_value = (fn_static_value)dlsym(RTLD_DEFAULT, "mono_field_static_get_value");
    fn_domain_get current_domain = (fn_domain_get)dlsym(RTLD_DEFAULT, "mono_domain_get");
    void *x11 = obj ? class_from_name(swf_image, "System.Windows.Forms", "XplatUIX11") : NULL;
    void *reparent = x11 ? get_method(x11, "XReparentWindow", 5) : NULL;
    void *f_display = x11 ? get_field(x11, "DisplayHandle") : NULL, *f_root = x11 ? get_field(x11, "RootWindow") : NULL;
    void *f_whole = obj ? get_field(object_class(obj), "whole_window") : NULL;
    if (!reparent || !f_display || !f_root || !f_whole || !vtable || !static_value || !current_domain)
        return 0;
    void *vt = vtable(current_domain(), x11);
    intptr_t display = 0, root = 0, whole = 0;
    static_value(vt, f_display, &display);
    static_value(vt, f_root, &root);
    field_value(obj, f_whole, &whole);
    int x = 0, y = 0;
    win32_mono_field_int(obj, "x", &x);
    win32_mono_field_int(obj, "y", &y);
    if (!display || !root || !whole)
        return 0;
    void *args[5] = { &display, &whole, &root, &x, &y };
    int failed;
    call(reparent, args, &failed);
    return !failed;
}

/* The stand-in's managed part (Win32Standin.dll beside this library, built by build.sh from
   stubs/win32/managed): a static method of its class Win32Standin.<klass>, called in the calling
   thread's application domain, where the assembly is opened once. */
typedef void *(*fn_assembly_open)(void *, const char *);
int win32_managed_call(const char *klass, const char *method, int nargs, void **args, void *out, size_t size)
{
    static __thread void *domain, *image;
    fn_domain_get current_domain = (fn_domain_get)dlsym(RTLD_DEFAULT, "mono_domain_get");
    fn_assembly_open assembly_open = (fn_assembly_open)dlsym(RTLD_DEFAULT, "mono_domain_assembly_open");
    fn_get_image get_image = (fn_get_image)dlsym(RTLD_DEFAULT, "mono_assembly_get_image");
    Dl_info info;
    /* A program that has not used Windows Forms yet: the managed part loads it. */
    init_mono();
    if (!invoke || !current_domain || !current_domain() || !assembly_open || !get_image)
        return 0;
    if (domain != current_domain()) {
        char path[4096];
        if (!dladdr((void *)win32_managed_call, &info) || !info.dli_fname)
            return 0;
        const char *slash = strrchr(info.dli_fname, '/');
        snprintf(path, sizeof path, "%.*sWin32Standin.dll", slash ? (int)(slash + 1 - info.dli_fname) : 0, info.dli_fname);
        void *assembly = assembly_open(current_domain(), path);
        if (!assembly)
            return 0;
        domain = current_domain();
        image = get_image(assembly);
    }
    void *k = class_from_name(image, "Win32Standin", klass);
    return call_out(k ? get_method(k, method, nargs) : NULL, args, out, size);
}
