/* Stand-in for Windows' Kernel32.dll SetLocalTime, loaded with LD_PRELOAD so that Mono finds it.
   It never changes the clock: it refuses, as Windows does for a user without the right to set the time. */
#include <stdio.h>

int SetLocalTime(const void *systemTime)
{
    (void)systemTime;
    printf("SetLocalTime refused\n");
    fflush(stdout);
    return 0;
}
