/* Stand-in for the two high-resolution timer calls of Windows kernel32
   (QueryPerformanceCounter and QueryPerformanceFrequency), which Mono on
   Linux does not provide. Counts in nanoseconds of CLOCK_MONOTONIC. */
#include <stddef.h>
#include <stdint.h>
#include <time.h>

typedef int BOOL; /* Win32 BOOL: 4 bytes, nonzero means success */

BOOL QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;

    if (count == NULL || clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
    {
        return 0;
    }
    *count = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
    return 1;
}

BOOL QueryPerformanceFrequency(int64_t *frequency)
{
    if (frequency == NULL)
    {
        return 0;
    }
    *frequency = 1000000000;
    return 1;
}
