/* A stand-in for the Windows API on this Linux/Mono host, not part of the program.
 * libwinapi.so exports the user32, kernel32, gdi32, Imm32, winmm, shell32 and ntdll
 * functions that typing.exe calls (typing.exe.config maps those DLL names here).
 * What needs Windows Forms is passed to WinApiStub.Host in WinApiStub.dll beside it. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef intptr_t P;
typedef struct { int left, top, right, bottom; } RECT;
typedef struct { RECT monitor, work; int flags; } MONITOR;

/* Mono's embedding API, resolved from the mono executable at load time. */
void *mono_domain_get(void);
void *mono_domain_assembly_open(void *domain, const char *path);
void *mono_assembly_get_image(void *assembly);
void *mono_class_from_name(void *image, const char *ns, const char *name);
void *mono_class_get_method_from_name(void *klass, const char *name, int count);
void *mono_runtime_invoke(void *method, void *obj, void **args, void **exc);
void *mono_object_unbox(void *obj);
void mono_print_unhandled_exception(void *exc);
void *mono_threads_enter_gc_unsafe_region(void **stackdata);
void mono_threads_exit_gc_unsafe_region(void *cookie, void **stackdata);

static const char *self(void)
{
    Dl_info info;
    dladdr((void *)self, &info);
    return info.dli_fname;
}

/* Calls the static method WinApiStub.Host.name with n IntPtr arguments; returns its IntPtr result. */
static P host(const char *name, int n, P *args)
{
    static void *klass;
    void *ptrs[8], *exc = NULL, *stack, *result;
    P ret = 0;
    for (int i = 0; i < n; i++)
        ptrs[i] = &args[i];
    void *cookie = mono_threads_enter_gc_unsafe_region(&stack);
    if (!klass) {
        char dir[4096], path[4200];
        snprintf(dir, sizeof dir, "%s", self());
        snprintf(path, sizeof path, "%s/WinApiStub.dll", dirname(dir));
        void *assembly = mono_domain_assembly_open(mono_domain_get(), path);
        if (!assembly) {
            fprintf(stderr, "winapi: cannot load %s\n", path);
            abort();
        }
        klass = mono_class_from_name(mono_assembly_get_image(assembly), "WinApiStub", "Host");
    }
    result = mono_runtime_invoke(mono_class_get_method_from_name(klass, name, n), NULL, ptrs, &exc);
    if (exc)
        mono_print_unhandled_exception(exc);
    else
        ret = *(P *)mono_object_unbox(result);
    mono_threads_exit_gc_unsafe_region(cookie, &stack);
    return ret;
}
#define HOST(name, ...) host(name, sizeof((P[]){__VA_ARGS__}) / sizeof(P), (P[]){__VA_ARGS__})

/* kernel32 and ntdll: the stand-in is the module, so names are looked up in its own exports. */
P GetModuleHandleA(const char *name) { return (P)dlopen(self(), RTLD_LAZY | RTLD_NOLOAD); }
P GetProcAddress(P module, const char *name) { return module ? (P)dlsym((void *)module, name) : 0; }
int GetCurrentThreadId(void) { return gettid(); }

void RtlGetVersion(uint32_t *info)  /* OSVERSIONINFOEXW: size, major, minor, ... */
{
    info[1] = 10;
    info[2] = 0;
}

/* user32: windows, messages and hooks of this program's own forms. */
int MessageBoxW(P hwnd, const uint16_t *text, const uint16_t *caption, unsigned type)
{
    return HOST("MessageBoxW", (P)text, (P)caption, type);
}
int ShowWindow(P hwnd, int cmd) { return HOST("ShowWindow", hwnd, cmd); }
int SetForegroundWindow(P hwnd) { return HOST("SetForegroundWindow", hwnd); }
int IsWindowVisible(P hwnd) { return HOST("IsWindowVisible", hwnd); }
P GetForegroundWindow(void) { return host("GetForegroundWindow", 0, NULL); }
P FindWindow(const uint16_t *cls, const uint16_t *title) { return 0; }
P FindWindowEx(P parent, P after, const uint16_t *cls, const uint16_t *title) { return 0; }
int AttachThreadInput(int from, int to, int attach) { return 1; }
void keybd_event(uint8_t vk, uint8_t scan, unsigned flags, P extra) {}

int GetWindowThreadProcessId(P hwnd, int *pid)
{
    if (pid)
        *pid = getpid();
    return gettid();
}

int PostMessage(P hwnd, unsigned msg, P wp, P lp) { return HOST("PostMessage", hwnd, msg, wp, lp); }
P SendMessage(P hwnd, unsigned msg, P wp, P lp) { return 0; }

P SetWindowsHookEx(int type, P proc, P module, int thread) { return HOST("SetWindowsHookEx", type, proc); }
int UnhookWindowsHookEx(P hook) { return HOST("UnhookWindowsHookEx", hook); }
P CallNextHookEx(P hook, int code, P wp, P lp) { return 0; }

short GetKeyState(int vk) { return HOST("GetKeyState", vk) & 0x80 ? -0x8000 : 0; }
int GetKeyboardState(int8_t *state) { return HOST("GetKeyboardState", (P)state); }

/* user32: screens. */
int IntersectRect(RECT *out, const RECT *a, const RECT *b)
{
    RECT r = { a->left > b->left ? a->left : b->left, a->top > b->top ? a->top : b->top,
               a->right < b->right ? a->right : b->right, a->bottom < b->bottom ? a->bottom : b->bottom };
    int ok = r.left < r.right && r.top < r.bottom;
    *out = ok ? r : (RECT){ 0, 0, 0, 0 };
    return ok;
}

int SystemParametersInfoA(unsigned action, unsigned param, void *out, unsigned winini)
{
    MONITOR m;
    if (action == 48 && HOST("Monitor", -1, (P)&m)) { /* SPI_GETWORKAREA of the primary screen */
        *(RECT *)out = m.work;
        return 1;
    }
    if (action == 114) {  /* SPI_GETSCREENSAVERRUNNING */
        *(int *)out = 0;
        return 1;
    }
    return 0;
}

/* Monitor handles are screen indexes plus one. */
int EnumDisplayMonitors(P dc, P clip, int (*proc)(P, P, RECT *, P), P data)
{
    MONITOR m;
    for (P i = 0; HOST("Monitor", i, (P)&m); i++)
        if (!proc(i + 1, 0, &m.monitor, data))
            break;
    return 1;
}

int GetMonitorInfo(P monitor, uint32_t *info)  /* MONITORINFO: cbSize, then MONITOR's fields */
{
    return HOST("Monitor", monitor - 1, (P)(info + 1));
}

/* user32 and gdi32: a DC keeps the font selected into it. Fonts are the libgdiplus GpFonts that
 * Mono's Font.ToHfont hands out (owned by their Font, so DeleteObject frees nothing). */
typedef struct { float x, y, width, height; } RECTF;
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
int GdipGetImageGraphicsContext(void *image, void **graphics);
int GdipStringFormatGetGenericTypographic(void **format);
int GdipCloneStringFormat(void *format, void **clone);
int GdipGetStringFormatFlags(void *format, int *flags);
int GdipSetStringFormatFlags(void *format, int flags);
int GdipMeasureString(void *graphics, const uint16_t *text, int n, void *font, const RECTF *layout,
                      void *format, RECTF *box, int *chars, int *lines);
int GdipGetFontHeight(void *font, void *graphics, float *height);

static struct { int used; P font; } dcs[8];

P GetDC(P hwnd)
{
    for (int i = 0; i < 8; i++)
        if (!dcs[i].used) {
            dcs[i].used = 1;
            dcs[i].font = 0;
            return i + 1;
        }
    return 0;
}

static int dc_ok(P dc) { return dc > 0 && dc <= 8 && dcs[dc - 1].used; }

int ReleaseDC(P hwnd, P dc)
{
    if (!dc_ok(dc))
        return 0;
    dcs[dc - 1].used = 0;
    return 1;
}

P SelectObject(P dc, P font)
{
    if (!dc_ok(dc))
        return 0;
    P old = dcs[dc - 1].font;
    dcs[dc - 1].font = font;
    return old;
}

int DeleteObject(P font) { return 1; }

/* Width of the first n characters in the DC's font, height of a line, in pixels. */
int GetTextExtentPoint32(P dc, const uint16_t *text, int n, int *size)
{
    static void *graphics, *format;
    RECTF layout = { 0 }, box;
    float height;
    int chars, lines;
    if (!graphics) {
        void *bitmap, *typographic;
        int flags;
        GdipCreateBitmapFromScan0(1, 1, 0, 0x26200A, NULL, &bitmap);  /* PixelFormat32bppARGB */
        GdipGetImageGraphicsContext(bitmap, &graphics);
        GdipStringFormatGetGenericTypographic(&typographic);
        GdipCloneStringFormat(typographic, &format);
        GdipGetStringFormatFlags(format, &flags);
        GdipSetStringFormatFlags(format, flags | 0x800);  /* StringFormatFlagsMeasureTrailingSpaces */
    }
    if (!dc_ok(dc) || !dcs[dc - 1].font ||
        GdipMeasureString(graphics, text, n, (void *)dcs[dc - 1].font, &layout, format, &box, &chars, &lines) ||
        GdipGetFontHeight((void *)dcs[dc - 1].font, graphics, &height))
        return 0;
    size[0] = (int)ceilf(box.width);
    size[1] = (int)ceilf(height);
    return 1;
}

/* Imm32: this host has no input method, so nothing is ever being composed. */
static int ime_open;
int ImmGetContext(P hwnd) { return 1; }
int ImmReleaseContext(P hwnd, int imc) { return 1; }
int ImmGetOpenStatus(P imc) { return ime_open; }
int ImmSetOpenStatus(int imc, int open) { ime_open = open; return 1; }
int ImmGetCompositionStringW(int imc, int index, void *buf, int len) { return 0; }

/* shell32 and winmm. */
P ShellExecute(P hwnd, const uint16_t *op, const uint16_t *file, const uint16_t *params, const uint16_t *dir, int show)
{
    return HOST("ShellExecute", (P)file);
}
int timeBeginPeriod(unsigned ms) { return 0; }
int timeEndPeriod(unsigned ms) { return 0; }
