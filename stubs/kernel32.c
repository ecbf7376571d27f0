/*
 * Stand-in for Windows' kernel32.dll, so that jClass's [DllImport("kernel32.dll")] GetTickCount()
 * runs on Linux. Directory.Build.targets compiles it into each output folder as libkernel32.dll.so.
 * It exports GetTickCount alone: the milliseconds of a monotonic clock.
 */
#include <time.h>

unsigned int GetTickCount(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (unsigned int)(now.tv_sec * 1000u + now.tv_nsec / 1000000);
}
