/* Stand-in for Windows: the user32, gdi32, kernel32 and shcore functions that AldaVex declares in
 * NativeMethods, done on the X display so the program runs under Mono on Linux. Not part of the
 * program itself; stubs/dllmap.config maps the DLL names to the library built from this file. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/XKBlib.h>
#include <X11/keysym.h>
#include <X11/Xproto.h>
#include <X11/extensions/record.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

typedef struct { int x, y; } POINT;
typedef struct { POINT pt; unsigned mouseData, flags, time; void *extra; } MSLLHOOKSTRUCT;
typedef void *(*HOOKPROC)(int code, void *wParam, void *lParam);

/* libgdiplus, which Mono's System.Drawing runs on. */
int GdipGetDC(void *graphics, void **hdc);
int GdipReleaseDC(void *graphics, void *hdc);
int GdipCreateBitmapFromScan0(int w, int h, int stride, int format, void *scan0, void **bitmap);
int GdipDrawImageRectI(void *graphics, void *image, int x, int y, int w, int h);
int GdipDisposeImage(void *image);

static Display *ui;   /* for calls made on the program's own threads */

static Display *display(void)
{
    if (!ui) { XInitThreads(); ui = XOpenDisplay(NULL); }
    return ui;
}

/* ---- cursor, screen, monitor ---- */

int GetCursorPos(POINT *p)
{
    Display *d = display();
    Window root, child;
    int wx, wy;
    unsigned mask;
    return XQueryPointer(d, DefaultRootWindow(d), &root, &child, &p->x, &p->y, &wx, &wy, &mask);
}

int SetCursorPos(int x, int y)
{
    Display *d = display();
    XWarpPointer(d, None, DefaultRootWindow(d), 0, 0, 0, 0, x, y);
    XFlush(d);
    return 1;
}

/* Only the screen's DC (hWnd NULL) exists; its handle is the display. */
void *GetDC(void *hwnd) { return hwnd ? NULL : display(); }
int ReleaseDC(void *hwnd, void *hdc) { return 1; }

/* Screen to a bitmap's Graphics. Under Mono the destination "HDC" is libgdiplus's GpGraphics,
 * which refuses drawing while its HDC is out, so it is handed back for the draw and taken again. */
int BitBlt(void *dest, int x, int y, int cx, int cy, void *src, int x1, int y1, int rop)
{
    Display *d = display();
    if (src != d) return 0;
    XImage *img = XGetImage(d, DefaultRootWindow(d), x1, y1, cx, cy, AllPlanes, ZPixmap);
    if (!img) return 0;
    uint32_t *px = malloc((size_t)cx * cy * 4);
    for (int j = 0; j < cy; j++)
        for (int i = 0; i < cx; i++) px[j * cx + i] = XGetPixel(img, i, j) | 0xFF000000;
    XDestroyImage(img);
    void *bitmap = NULL, *hdc;
    GdipReleaseDC(dest, dest);
    int ok = GdipCreateBitmapFromScan0(cx, cy, cx * 4, 0x26200A /* 32bppARGB */, px, &bitmap) == 0
              && GdipDrawImageRectI(dest, bitmap, x, y, cx, cy) == 0;
    if (bitmap) GdipDisposeImage(bitmap);
    GdipGetDC(dest, &hdc);
    free(px);
    return ok;
}

/* One monitor at 96 dpi. */
void *MonitorFromPoint(POINT pt, unsigned flags) { return (void *)1; }
int GetDpiForMonitor(void *monitor, int type, unsigned *dpiX, unsigned *dpiY) { *dpiX = *dpiY = 96; return 0; }

/* ---- low-level mouse hook: XRecord sees every button event on the display ---- */

static Display *recordControl, *recordData;
static XRecordContext record;
static pthread_t recordThread;
static HOOKPROC hookProc;
static volatile int recording;

static void OnRecord(XPointer arg, XRecordInterceptData *r)
{
    if (r->category == XRecordStartOfData) recording = 1;
    else if (r->category == XRecordFromServer) {
        xEvent *e = (xEvent *)r->data;
        int press = e->u.u.type == ButtonPress, button = e->u.u.detail;
        MSLLHOOKSTRUCT m = { { e->u.keyButtonPointer.rootX, e->u.keyButtonPointer.rootY }, 0, 0, r->server_time, NULL };
        long msg = 0;
        if (button == 1) msg = press ? 0x0201 : 0x0202;
        else if (button == 3) msg = press ? 0x0204 : 0x0205;
        else if ((button == 4 || button == 5) && press) {
            msg = 0x020A;
            m.mouseData = (uint32_t)(button == 4 ? 120 : -120) << 16;
        }
        if (msg) hookProc(0, (void *)msg, &m);
    }
    XRecordFreeData(r);
}

static void *RecordLoop(void *arg)
{
    XRecordEnableContext(recordData, record, OnRecord, NULL);
    return NULL;
}

void *SetWindowsHookEx(int idHook, HOOKPROC proc, void *module, unsigned threadId)
{
    if (idHook != 14 || record) return NULL;
    if (!recordControl) { display(); recordControl = XOpenDisplay(NULL); recordData = XOpenDisplay(NULL); }
    XRecordClientSpec clients = XRecordAllClients;
    XRecordRange *range = XRecordAllocRange();
    range->device_events.first = ButtonPress;
    range->device_events.last = ButtonRelease;
    record = XRecordCreateContext(recordControl, 0, &clients, 1, &range, 1);
    XFree(range);
    if (!record) return NULL;
    XSync(recordControl, False);
    hookProc = proc;
    recording = 0;
    pthread_create(&recordThread, NULL, RecordLoop, NULL);
    while (!recording) usleep(1000);   /* a Windows hook is live when the call returns */
    return (void *)record;
}

int UnhookWindowsHookEx(void *hook)
{
    if (!record || (XRecordContext)(uintptr_t)hook != record) return 0;
    XRecordDisableContext(recordControl, record);
    XSync(recordControl, False);
    pthread_join(recordThread, NULL);
    XRecordFreeContext(recordControl, record);
    XSync(recordControl, False);
    record = 0;
    return 1;
}

/* XRecord only watches, so there is no next hook to call and nothing is swallowed. */
void *CallNextHookEx(void *hook, int code, void *wParam, void *lParam) { return NULL; }
void *GetModuleHandleW(const uint16_t *name) { return (void *)1; }

/* ---- keyboard: US layout; shortcuts take characters, the keypad and F1-F24 ---- */

static unsigned VkChar(unsigned vk)
{
    if ((vk >= '0' && vk <= '9') || (vk >= 'A' && vk <= 'Z') || vk == ' ') return vk;
    if (vk >= 0x60 && vk <= 0x69) return '0' + vk - 0x60;   /* numeric keypad */
    if (vk >= 0xBA && vk <= 0xC0) return ";=,-./`"[vk - 0xBA];
    if (vk >= 0xDB && vk <= 0xDE) return "[\\]'"[vk - 0xDB];
    return 0;
}

unsigned MapVirtualKeyW(unsigned code, unsigned type) { return type == 2 ? VkChar(code) : 0; }

static KeySym VkSym(unsigned vk)
{
    if (vk >= 0x60 && vk <= 0x69) return XK_KP_0 + vk - 0x60;
    if (vk >= 0x70 && vk <= 0x87) return XK_F1 + vk - 0x70;
    return VkChar(vk);   /* Latin-1 keysyms are the characters themselves */
}

/* ---- global shortcuts: XGrabKey on the root, watched by a thread with its own display ---- */

typedef struct { unsigned long hwnd; int id; KeyCode code; unsigned mods; int noRepeat, down; } Hotkey;
static Hotkey hotkeys[32];
static int hotkeyCount, grabFailed;
static Display *keyDisplay;
static pthread_mutex_t hotkeyLock = PTHREAD_MUTEX_INITIALIZER;
/* A grab must also hold with Caps Lock or Num Lock on. */
static const unsigned lockMasks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

static int OnGrabError(Display *d, XErrorEvent *e) { grabFailed = 1; return 0; }

/* A press becomes WM_HOTKEY posted to the window, the way Mono's own PostMessage sends it. */
static void *HotkeyLoop(void *arg)
{
    Atom post = XInternAtom(keyDisplay, "_SWF_PostMessageAtom", False);
    XEvent ev;
    for (;;) {
        XNextEvent(keyDisplay, &ev);
        if (ev.type != KeyPress && ev.type != KeyRelease) continue;
        pthread_mutex_lock(&hotkeyLock);
        for (int i = 0; i < hotkeyCount; i++) {
            Hotkey *k = &hotkeys[i];
            if (k->code != ev.xkey.keycode) continue;
            if (ev.type == KeyRelease) { k->down = 0; continue; }
            if (k->mods != (ev.xkey.state & (ShiftMask | ControlMask | Mod1Mask)) || (k->down && k->noRepeat)) continue;
            k->down = 1;
            XEvent m = { 0 };
            m.xclient.type = ClientMessage;
            m.xclient.window = k->hwnd;
            m.xclient.message_type = post;
            m.xclient.format = 32;
            m.xclient.data.l[0] = k->hwnd;
            m.xclient.data.l[1] = 0x0312;
            m.xclient.data.l[2] = k->id;
            XSendEvent(keyDisplay, k->hwnd, False, 0, &m);
            XFlush(keyDisplay);
        }
        pthread_mutex_unlock(&hotkeyLock);
    }
    return NULL;
}

int RegisterHotKey(void *hwnd, int id, unsigned modifiers, unsigned vk)
{
    pthread_mutex_lock(&hotkeyLock);
    if (!keyDisplay) {
        display();
        keyDisplay = XOpenDisplay(NULL);
        XkbSetDetectableAutoRepeat(keyDisplay, True, NULL);   /* held keys repeat presses only */
        pthread_t thread;
        pthread_create(&thread, NULL, HotkeyLoop, NULL);
    }
    KeySym sym = VkSym(vk);
    KeyCode code = sym ? XKeysymToKeycode(keyDisplay, sym) : 0;
    unsigned mods = (modifiers & 1 ? Mod1Mask : 0) | (modifiers & 2 ? ControlMask : 0) | (modifiers & 4 ? ShiftMask : 0);
    Window root = DefaultRootWindow(keyDisplay);
    int ok = code && hotkeyCount < 32;
    for (int i = 0; ok && i < hotkeyCount; i++)   /* already taken in this process */
        if (hotkeys[i].code == code && hotkeys[i].mods == mods) ok = 0;
    if (ok) {
        /* Another client's grab of the same combination fails with BadAccess. */
        XErrorHandler previous = XSetErrorHandler(OnGrabError);
        grabFailed = 0;
        for (int i = 0; i < 4; i++) XGrabKey(keyDisplay, code, mods | lockMasks[i], root, False, GrabModeAsync, GrabModeAsync);
        XSync(keyDisplay, False);
        XSetErrorHandler(previous);
        if (grabFailed) {
            for (int i = 0; i < 4; i++) XUngrabKey(keyDisplay, code, mods | lockMasks[i], root);
            XFlush(keyDisplay);
            ok = 0;
        } else {
            Hotkey k = { (unsigned long)hwnd, id, code, mods, (modifiers & 0x4000) != 0, 0 };
            hotkeys[hotkeyCount++] = k;
        }
    }
    pthread_mutex_unlock(&hotkeyLock);
    return ok;
}

int UnregisterHotKey(void *hwnd, int id)
{
    int found = 0;
    pthread_mutex_lock(&hotkeyLock);
    for (int i = 0; i < hotkeyCount; i++) {
        if (hotkeys[i].hwnd != (unsigned long)hwnd || hotkeys[i].id != id) continue;
        for (int j = 0; j < 4; j++)
            XUngrabKey(keyDisplay, hotkeys[i].code, hotkeys[i].mods | lockMasks[j], DefaultRootWindow(keyDisplay));
        XFlush(keyDisplay);
        hotkeys[i--] = hotkeys[--hotkeyCount];
        found = 1;
    }
    pthread_mutex_unlock(&hotkeyLock);
    return found;
}

/* ---- clipboard: the text goes to xclip, which keeps serving the X clipboard ---- */

int OpenClipboard(void *owner) { return 1; }
int CloseClipboard(void) { return 1; }
int EmptyClipboard(void) { return 1; }

void *GlobalAlloc(unsigned flags, size_t bytes) { return calloc(1, bytes ? bytes : 1); }
void *GlobalLock(void *mem) { return mem; }
int GlobalUnlock(void *mem) { return 0; }   /* no lock left */
void *GlobalFree(void *mem) { free(mem); return NULL; }

/* Takes UTF-16 and hands it on as UTF-8; on success the memory is the "system's", so freed here. */
void *SetClipboardData(unsigned format, void *mem)
{
    if (format != 13) return NULL;
    FILE *f = popen("xclip -selection clipboard >/dev/null 2>&1", "w");
    if (!f) return NULL;
    for (const uint16_t *s = mem; *s; s++) {
        unsigned c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) fputc(c, f);
        else if (c < 0x800) fprintf(f, "%c%c", 0xC0 | c >> 6, 0x80 | (c & 63));
        else if (c < 0x10000) fprintf(f, "%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 63), 0x80 | (c & 63));
        else fprintf(f, "%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 63), 0x80 | (c >> 6 & 63), 0x80 | (c & 63));
    }
    if (pclose(f) != 0) return NULL;
    free(mem);
    return mem;
}

/* ---- fonts: Mono draws them from the PrivateFontCollection, so this only accepts ---- */

void *AddFontMemResourceEx(void *font, unsigned size, void *reserved, unsigned *count)
{
    *count = 1;
    return font;
}
