/* Stand-in for shell32.dll on Linux: the one export Zalvimex.Platform.Windows imports.
   SetCurrentProcessExplicitAppUserModelID checks the process's application id (UTF-16, at most
   128 characters, as Windows allows) and answers S_OK, or E_INVALIDARG for a missing or too long id. */
#include <stdint.h>

#define S_OK 0
#define E_INVALIDARG ((int32_t)0x80070057)
#define MAX_APP_ID 128

int32_t SetCurrentProcessExplicitAppUserModelID(const uint16_t *id)
{
    int length = 0;
    if (id == 0)
        return E_INVALIDARG;
    while (id[length] != 0)
        if (++length > MAX_APP_ID)
            return E_INVALIDARG;
    return S_OK;
}
