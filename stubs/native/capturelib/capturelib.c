/* Stand-in for CaptureLib.dll, the video capture library for a UVC camera (Camera /
 * CaptureLib). This machine offers no capture device to the instrument: CaptureInit fails with
 * VFW_E_NO_CAPTURE_HARDWARE and gives no handle, and every call on a capture handle fails with
 * E_HANDLE, so the managed side raises the matching exception. */
#include <stdint.h>

#define VFW_E_NO_CAPTURE_HARDWARE ((int32_t)0x80040218)
#define E_HANDLE ((int32_t)0x80070006)

int32_t CaptureInit(int filters, void **hCapture)
{
    (void)filters;
    if (hCapture) *hCapture = 0;
    return VFW_E_NO_CAPTURE_HARDWARE;
}

int32_t CaptureDeinit(void *h) { (void)h; return E_HANDLE; }
int32_t CreateGraphEx(void *h, void *hWnd, void *hDrain, int restart) { (void)h; (void)hWnd; (void)hDrain; (void)restart; return E_HANDLE; }
int32_t StopGraph(void *h) { (void)h; return E_HANDLE; }
int32_t StartPreview(void *h, void *area) { (void)h; (void)area; return E_HANDLE; }
int32_t StopPreview(void *h) { (void)h; return E_HANDLE; }
int32_t StartCapture(void *h, const uint16_t *file) { (void)h; (void)file; return E_HANDLE; }
int32_t StopCapture(void *h) { (void)h; return E_HANDLE; }
int32_t StillCapture(void *h, const uint16_t *file) { (void)h; (void)file; return E_HANDLE; }
int32_t SelectStream(void *h, int stream, int cx, int cy, void *guid) { (void)h; (void)stream; (void)cx; (void)cy; (void)guid; return E_HANDLE; }
int32_t SelectAudio(void *h, uint32_t rate, short bits, short channels) { (void)h; (void)rate; (void)bits; (void)channels; return E_HANDLE; }
int32_t GetPropertyRange(void *h, int property, void *range) { (void)h; (void)property; (void)range; return E_HANDLE; }
int32_t GetProperty(void *h, int property, int *value, int *flags) { (void)h; (void)property; if (value) *value = 0; if (flags) *flags = 0; return E_HANDLE; }
int32_t SetProperty(void *h, int property, int value, int flags) { (void)h; (void)property; (void)value; (void)flags; return E_HANDLE; }
int32_t GetCaptureStats(void *h, void *stats) { (void)h; (void)stats; return E_HANDLE; }
