/* Stand-in for the Windows API under Mono (kernel32.dll): not part of the product.
   Only the functions the project's code calls, as far as its callers need. */
#include <stdint.h>
#include <time.h>

static __thread uint32_t last_error;

uint32_t GetLastError(void) { return last_error; }
void SetLastError(uint32_t e) { last_error = e; }

uint32_t GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)(ts.tv_sec * 1000u + ts.tv_nsec / 1000000u);
}
