/* Stand-in for the Windows system DLLs that ElsaNex.Win32 calls (Kernel32's performance
 * counter, User32's PeekMessage), which cannot run here. ElsaNex.Win32.exe.config maps
 * Kernel32.dll and User32.dll to this library. */
#include <time.h>

static long long Now(void)
{
    struct timespec Time;
    clock_gettime(CLOCK_MONOTONIC, &Time);
    return Time.tv_sec * 1000000000LL + Time.tv_nsec;
}

/* Counts nanoseconds of the monotonic clock. */
int QueryPerformanceFrequency(long long *Frequency)
{
    *Frequency = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(long long *Count)
{
    *Count = Now();
    return 1;
}

/* The stand-in cannot see the window's queue: it reports a waiting message once the caller has
 * polled for a slice of 10 ms, so that the window handles its events and is idle again. */
int PeekMessage(void *Message, void *Handle, unsigned MessageFilterMinimum, unsigned MessageFilterMaximum, unsigned Flags)
{
    static long long SliceStart = -1;
    long long Time = Now();

    if (SliceStart < 0)
    {
        SliceStart = Time;
    }
    else if (Time - SliceStart >= 10000000LL)
    {
        SliceStart = -1;
        return 1;
    }

    return 0;
}
