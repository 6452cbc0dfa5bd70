/* Stand-in for ntlmssp.dll (Windows CE), the sign-in account store of the system web server
 * (WebServer, set from the web server preferences). Accounts are kept in memory. */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

struct account { char *user, *password; struct account *next; };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct account *accounts;

static struct account **find(const char *user)
{
    struct account **a = &accounts;
    while (*a && strcmp((*a)->user, user) != 0) a = &(*a)->next;
    return a;
}

/* The strings come as UTF-8 (CharSet.Auto under Mono). Returns nonzero on success. */
int NTLMSetUserInfo(const char *user, const char *password)
{
    if (!user || !*user) return 0;
    pthread_mutex_lock(&lock);
    struct account **a = find(user);
    if (!*a) {
        *a = calloc(1, sizeof **a);
        if (*a) (*a)->user = strdup(user);
    }
    if (*a) {
        free((*a)->password);
        (*a)->password = strdup(password ? password : "");
    }
    int ok = *a != NULL;
    pthread_mutex_unlock(&lock);
    return ok;
}

int NTLMDeleteUser(const char *user)
{
    if (!user) return 0;
    pthread_mutex_lock(&lock);
    struct account **a = find(user);
    struct account *gone = *a;
    if (gone) {
        *a = gone->next;
        free(gone->user);
        free(gone->password);
        free(gone);
    }
    pthread_mutex_unlock(&lock);
    return gone != NULL;
}
