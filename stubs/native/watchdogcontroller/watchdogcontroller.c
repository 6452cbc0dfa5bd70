/* Stand-in for WatchdogController.dll, the instrument's software watchdog (WatchdogWrapper).
 * Threads signal it by id; it keeps each thread's last signal time. There is no hardware watchdog
 * on this machine, so nothing is ever reset: the stand-in only keeps the state the wrapper asks
 * for (initialised, enabled, permanently disabled, the signalled threads). Results are the status
 * codes the wrapper shares with the controller: 0 enabled, 1 disabled, 3 missing (an unknown
 * thread), 4 not present (not initialised), 6 error; WatchdogInit/Close give 0 on success. */
#include <pthread.h>
#include <stdint.h>
#include <time.h>

#define MAX_THREADS 64
#define WD_ENABLED 0
#define WD_DISABLED 1
#define WD_MISSING 3
#define WD_NOT_PRESENT 4
#define WD_ERROR 6

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int initialised, enabled, permanently_disabled;
static struct { int id; time_t last; } threads[MAX_THREADS];
static int thread_count;

int WatchdogInit(void)
{
    pthread_mutex_lock(&lock);
    initialised = 1;
    enabled = !permanently_disabled;
    pthread_mutex_unlock(&lock);
    return 0;
}

int WatchdogClose(void)
{
    pthread_mutex_lock(&lock);
    initialised = 0;
    thread_count = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

int WatchDogControllerSignal(int id, const uint16_t *threadName)
{
    (void)threadName;
    int i, result = WD_NOT_PRESENT;
    pthread_mutex_lock(&lock);
    if (initialised) {
        for (i = 0; i < thread_count && threads[i].id != id; i++) ;
        if (i == thread_count && thread_count < MAX_THREADS) thread_count++, threads[i].id = id;
        if (i < thread_count) {
            threads[i].last = time(NULL);
            result = enabled ? WD_ENABLED : WD_DISABLED;
        } else result = WD_ERROR;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

int WatchDogControllerRemove(int id)
{
    int i, result = WD_MISSING;
    pthread_mutex_lock(&lock);
    for (i = 0; i < thread_count; i++)
        if (threads[i].id == id) { threads[i] = threads[--thread_count]; result = enabled ? WD_ENABLED : WD_DISABLED; break; }
    pthread_mutex_unlock(&lock);
    return result;
}

int WatchDogControllerGetVersion(void) { return 1; }

int WatchDogControllerEnableWatchDog(void)
{
    pthread_mutex_lock(&lock);
    int result = permanently_disabled ? WD_DISABLED : WD_ENABLED;
    if (!permanently_disabled) enabled = 1;
    pthread_mutex_unlock(&lock);
    return result;
}

int WatchDogControllerDisableWatchDog(void)
{
    pthread_mutex_lock(&lock);
    enabled = 0;
    pthread_mutex_unlock(&lock);
    return WD_DISABLED;
}

int WatchDogControllerDisableWithNoReturn(void)
{
    pthread_mutex_lock(&lock);
    enabled = 0;
    permanently_disabled = 1;
    pthread_mutex_unlock(&lock);
    return WD_DISABLED;
}

int WatchDogControllerCleanUp(void)
{
    pthread_mutex_lock(&lock);
    thread_count = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

int WatchDogControllerEnabled(void)
{
    pthread_mutex_lock(&lock);
    int result = initialised && enabled;
    pthread_mutex_unlock(&lock);
    return result;
}
