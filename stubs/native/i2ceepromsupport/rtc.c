/* Stand-in for the real-time clock on the I2C bus of I2CEEPROMSupport.dll (TestClock): the
 * clock of this machine stands for the RTC, whose 1 Hz output changes at each whole second.
 * WaitForRTCChange waits for the next change, at most timeout ms: 1 when it came, 0 when not. */
#include <errno.h>
#include <time.h>

int WaitForRTCChange(int timeout)
{
    struct timespec now, until;
    int edge;
    clock_gettime(CLOCK_REALTIME, &now);
    /* the next whole second, or the end of the timeout if that comes first */
    edge = timeout < 0 || 1000000000L - now.tv_nsec <= (long)timeout * 1000000L;
    if (edge) {
        until.tv_sec = now.tv_sec + 1;
        until.tv_nsec = 0;
    } else {
        until.tv_sec = now.tv_sec + timeout / 1000;
        until.tv_nsec = now.tv_nsec + (long)(timeout % 1000) * 1000000L;
        if (until.tv_nsec >= 1000000000L) { until.tv_sec++; until.tv_nsec -= 1000000000L; }
    }
    while (clock_nanosleep(CLOCK_REALTIME, TIMER_ABSTIME, &until, NULL) == EINTR)
        ;
    return edge;
}
