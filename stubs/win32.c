/* Stand-in for Windows: the user32, gdi32, kernel32 and shcore functions that AldaVex declares in
 * NativeMethods, done on the X display so the program runs under Mono on Linux. Not part of the
 * program itself; stubs/dllmap.config maps the DLL names to the library built from this file. */
#include <X11/Xlib.h>
#include <X11/XKBlib.h>
#include <X11/keysym.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>


static Display *ui;   /* for calls made on the program's own threads */

static Display *display(void)
{
    if (!ui) { XInitThreads(); ui = XOpenDisplay(NULL); }
    return ui;
}

/* ---- keyboard: US layout ---- */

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
    static const unsigned keys[][2] = {
        { 0x08, XK_BackSpace }, { 0x09, XK_Tab }, { 0x0D, XK_Return }, { 0x13, XK_Pause },
        { 0x1B, XK_Escape }, { 0x21, XK_Prior }, { 0x22, XK_Next }, { 0x23, XK_End }, { 0x24, XK_Home },
        { 0x25, XK_Left }, { 0x26, XK_Up }, { 0x27, XK_Right }, { 0x28, XK_Down }, { 0x2C, XK_Print },
        { 0x2D, XK_Insert }, { 0x2E, XK_Delete },
    };
    if (vk >= 0x60 && vk <= 0x69) return XK_KP_0 + vk - 0x60;
    if (vk >= 0x70 && vk <= 0x87) return XK_F1 + vk - 0x70;
    for (unsigned i = 0; i < sizeof keys / sizeof keys[0]; i++)
        if (keys[i][0] == vk) return keys[i][1];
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
