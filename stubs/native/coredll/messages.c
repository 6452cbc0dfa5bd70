/* Stand-in for the window-message calls of coredll.dll (SendMessage, PostMessage, GetCapture).
 * The only windows this process has on Linux that take coredll messages are the message-only
 * windows of the Microsoft.WindowsCE.Forms stand-in (MessageWindow): each registers a managed
 * callback here and gets a handle. SendMessage calls the window's callback at once and returns its
 * result; PostMessage hands the message to the same callback marked as posted, and the managed side
 * queues it on the message loop of the window's thread. GetCapture asks the managed side which
 * window holds the mouse capture. */
#include <stdint.h>
#include <stddef.h>
#include <pthread.h>

#define ERROR_INVALID_WINDOW_HANDLE 1400
#define MAX_WINDOWS 256
#define FIRST_HWND 0x7000          /* handles of message windows: non-zero, fit in Int32 */

typedef int (*message_callback)(void *hwnd, int msg, intptr_t wparam, intptr_t lparam, int posted);
typedef void *(*capture_callback)(void);

void stub_set_last_error(int e);

static message_callback windows[MAX_WINDOWS];
static capture_callback capture;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

void *MessageWindowCreate(message_callback cb)
{
    void *hwnd = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_WINDOWS; i++)
        if (!windows[i]) { windows[i] = cb; hwnd = (void *)(intptr_t)(FIRST_HWND + i); break; }
    pthread_mutex_unlock(&lock);
    return hwnd;
}

static message_callback window_of(void *hwnd)
{
    intptr_t i = (intptr_t)hwnd - FIRST_HWND;
    message_callback cb = NULL;
    pthread_mutex_lock(&lock);
    if (i >= 0 && i < MAX_WINDOWS) cb = windows[i];
    pthread_mutex_unlock(&lock);
    return cb;
}

void MessageWindowDestroy(void *hwnd)
{
    intptr_t i = (intptr_t)hwnd - FIRST_HWND;
    pthread_mutex_lock(&lock);
    if (i >= 0 && i < MAX_WINDOWS) windows[i] = NULL;
    pthread_mutex_unlock(&lock);
}

void MessageWindowSetCaptureCallback(capture_callback cb)
{
    capture = cb;
}

/* wParam and lParam are 32-bit, as the callers declare them (the device is 32-bit). */
int SendMessage(void *hwnd, int msg, int wparam, int lparam)
{
    message_callback cb = window_of(hwnd);
    if (!cb) { stub_set_last_error(ERROR_INVALID_WINDOW_HANDLE); return 0; }
    return cb(hwnd, msg, wparam, lparam, 0);
}

int PostMessage(void *hwnd, int msg, int wparam, int lparam)
{
    message_callback cb = window_of(hwnd);
    if (!cb) { stub_set_last_error(ERROR_INVALID_WINDOW_HANDLE); return 0; }
    cb(hwnd, msg, wparam, lparam, 1);
    return 1;
}

void *GetCapture(void)
{
    return capture ? capture() : NULL;
}
