/* Stand-in for dwmapi.dll on Linux: the one export Zalvimex.Platform.Windows imports.
   DwmSetWindowAttribute accepts the window corner preference (attribute 33, a 4-byte value from
   0 to 3) for a window handle and answers S_OK; any other attribute, size or value, or a null
   handle, gets E_INVALIDARG. There is no compositor to draw the corners, so nothing else happens. */
#include <stdint.h>

#define S_OK 0
#define E_INVALIDARG ((int32_t)0x80070057)
#define DWMWA_WINDOW_CORNER_PREFERENCE 33

int32_t DwmSetWindowAttribute(void *hwnd, int32_t attribute, const void *value, int32_t size)
{
    if (hwnd == 0 || value == 0 || attribute != DWMWA_WINDOW_CORNER_PREFERENCE || size != 4)
        return E_INVALIDARG;
    int32_t preference = *(const int32_t *)value;
    return preference >= 0 && preference <= 3 ? S_OK : E_INVALIDARG;
}
