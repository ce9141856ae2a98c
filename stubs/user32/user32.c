/*
 * Stands in for Windows' user32.dll on X11: RegisterHotKey and UnregisterHotKey only, built as
 * libuser32.so, which Mono loads for "user32.dll". A hotkey is a grab of its key on the root
 * window; a press sends the registered window the ClientMessage "_SWF_PostMessageAtom" that Mono's
 * WinForms delivers to WndProc as WM_HOTKEY, with wParam the id and lParam (vk << 16) | modifiers.
 */
#include <pthread.h>
#include <poll.h>
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

#define MOD_ALT 0x1
#define MOD_CONTROL 0x2
#define MOD_SHIFT 0x4
#define MOD_WIN 0x8
#define WM_HOTKEY 0x0312
#define MAX_HOTKEYS 64

struct hotkey
{
    int used;
    Window window;
    int id;
    int modifiers;
    int vk;
    KeyCode keycode;
    unsigned int state;
};

/* A hotkey still fires with CapsLock or NumLock on, so each grab is made with them too. */
static const unsigned int lock_masks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

static struct hotkey hotkeys[MAX_HOTKEYS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;
static Atom post_message_atom;
static XErrorHandler previous_handler;
static int grab_failed;

static KeySym keysym_of(int vk)
{
    if (vk >= '0' && vk <= '9')
        return XK_0 + (vk - '0');
    if (vk >= 'A' && vk <= 'Z')
        return XK_a + (vk - 'A');
    if (vk >= 0x70 && vk <= 0x87)
        return XK_F1 + (vk - 0x70);
    return NoSymbol;
}

/* Notes a failed grab on this library's connection (another client holds the key); errors of
 * other connections go on to the handler that was there before. */
static int on_error(Display *d, XErrorEvent *error)
{
    if (d != display)
        return previous_handler ? previous_handler(d, error) : 0;

    grab_failed = 1;
    return 0;
}

static void send_hotkey(const struct hotkey *h)
{
    XEvent message = { 0 };
    message.xclient.type = ClientMessage;
    message.xclient.window = h->window;
    message.xclient.message_type = post_message_atom;
    message.xclient.format = 32;
    message.xclient.data.l[0] = (long)h->window;
    message.xclient.data.l[1] = WM_HOTKEY;
    message.xclient.data.l[2] = h->id;
    message.xclient.data.l[3] = ((long)h->vk << 16) | (h->modifiers & 0xF);
    XSendEvent(display, h->window, False, NoEventMask, &message);
    XFlush(display);
}

static void *event_loop(void *unused)
{
    struct pollfd fd = { ConnectionNumber(display), POLLIN, 0 };

    for (;;)
    {
        poll(&fd, 1, 100);
        pthread_mutex_lock(&lock);
        while (XPending(display))
        {
            XEvent event;
            XNextEvent(display, &event);
            if (event.type != KeyPress)
                continue;

            unsigned int state = event.xkey.state & (ShiftMask | ControlMask | Mod1Mask | Mod4Mask);
            for (int i = 0; i < MAX_HOTKEYS; i++)
            {
                if (hotkeys[i].used && hotkeys[i].keycode == event.xkey.keycode && hotkeys[i].state == state)
                    send_hotkey(&hotkeys[i]);
            }
        }
        pthread_mutex_unlock(&lock);
    }
    return unused;
}

static void grab(const struct hotkey *h, int on)
{
    for (unsigned int i = 0; i < sizeof lock_masks / sizeof lock_masks[0]; i++)
    {
        if (on)
            XGrabKey(display, h->keycode, h->state | lock_masks[i], DefaultRootWindow(display), False, GrabModeAsync, GrabModeAsync);
        else
            XUngrabKey(display, h->keycode, h->state | lock_masks[i], DefaultRootWindow(display));
    }
}

/* Returns nonzero when the hotkey is registered; 0 when the key is unknown, taken or the display
 * can't be opened, as Windows returns FALSE. */
int RegisterHotKey(void *hwnd, int id, unsigned int modifiers, unsigned int vk)
{
    int result = 0;

    pthread_mutex_lock(&lock);
    if (!display && (display = XOpenDisplay(NULL)))
    {
        pthread_t thread;
        post_message_atom = XInternAtom(display, "_SWF_PostMessageAtom", False);
        pthread_create(&thread, NULL, event_loop, NULL);
        pthread_detach(thread);
    }

    KeySym keysym = keysym_of(vk);
    for (int i = 0; display && keysym != NoSymbol && i < MAX_HOTKEYS; i++)
    {
        struct hotkey *h = &hotkeys[i];
        if (h->used)
            continue;

        h->window = (Window)(uintptr_t)hwnd;
        h->id = id;
        h->modifiers = modifiers;
        h->vk = vk;
        h->keycode = XKeysymToKeycode(display, keysym);
        h->state = (modifiers & MOD_ALT ? Mod1Mask : 0) | (modifiers & MOD_CONTROL ? ControlMask : 0)
            | (modifiers & MOD_SHIFT ? ShiftMask : 0) | (modifiers & MOD_WIN ? Mod4Mask : 0);

        grab_failed = 0;
        previous_handler = XSetErrorHandler(on_error);
        grab(h, 1);
        XSync(display, False);
        if (grab_failed)
        {
            grab(h, 0);
            XSync(display, False);
        }
        XSetErrorHandler(previous_handler);

        h->used = result = !grab_failed;
        break;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

int UnregisterHotKey(void *hwnd, int id)
{
    int result = 0;

    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HOTKEYS; i++)
    {
        struct hotkey *h = &hotkeys[i];
        if (!h->used || h->window != (Window)(uintptr_t)hwnd || h->id != id)
            continue;

        h->used = 0;
        grab(h, 0);
        XSync(display, False);
        result = 1;
    }
    pthread_mutex_unlock(&lock);
    return result;
}
