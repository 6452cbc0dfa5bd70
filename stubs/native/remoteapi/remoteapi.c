/* Stand-in for RemoteAPI.dll, the REST extension of the instrument's web server (Homepage,
 * used by RESTParser). A small HTTP listener on 127.0.0.1 takes requests for /REST/...,
 * hands each one to the program the way the extension does (the file \RESTRequest.txt holds
 * method, path info and body; WaitForREST returns where each part ends), waits for
 * RESTResponse and answers with the body the program wrote to \Response.txt. The device paths
 * are read as absolute paths here, as Mono reads them under MONO_IOMAP=all. The port comes from
 * the environment variable REMOTEAPI_PORT (the web server's port 80 when unset). */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

#define REQUEST_FILE "/RESTRequest.txt"
#define RESPONSE_FILE "/Response.txt"
#define RESPONSE_TIMEOUT_S 60

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static pthread_mutex_t serve = PTHREAD_MUTEX_INITIALIZER; /* one request at a time */
static pthread_t listen_thread;
static int listen_fd = -1;
static int running;      /* listener thread started */
static int terminated;   /* TerminateREST: WaitForREST returns 1 */
static int pending;      /* a request is written and not yet taken */
static int answered;     /* RESTResponse came for the taken request */
static int status_code;
static int path_index, data_index, total_bytes;

static const char *reason(int code)
{
    switch (code) {
    case 200: return "OK";
    case 400: return "Bad Request";
    case 404: return "Not Found";
    case 503: return "Service Unavailable";
    default: return "Status";
    }
}

static void send_all(int fd, const char *buf, size_t len)
{
    while (len > 0) {
        ssize_t n = send(fd, buf, len, MSG_NOSIGNAL);
        if (n <= 0) return;
        buf += n;
        len -= (size_t)n;
    }
}

static void reply(int fd, int code, const char *body, size_t len)
{
    char head[256];
    int n = snprintf(head, sizeof head,
                     "HTTP/1.1 %d %s\r\nContent-Type: application/json\r\nContent-Length: %zu\r\n"
                     "Access-Control-Allow-Origin: *\r\nConnection: close\r\n\r\n",
                     code, reason(code), len);
    send_all(fd, head, (size_t)n);
    if (len) send_all(fd, body, len);
}

/* Reads the request head and body. Returns the buffer (head and body), with *head_len the length
 * of the head including its blank line and *body_len the body length; NULL on a broken request. */
static char *read_request(int fd, size_t *head_len, size_t *body_len)
{
    size_t cap = 4096, len = 0;
    char *buf = malloc(cap + 1);
    char *end = NULL;
    while (buf && !end) {
        if (len == cap) {
            char *b = realloc(buf, 2 * cap + 1);
            if (!b) break;
            buf = b;
            cap *= 2;
        }
        ssize_t n = recv(fd, buf + len, cap - len, 0);
        if (n <= 0) break;
        len += (size_t)n;
        buf[len] = 0;
        end = strstr(buf, "\r\n\r\n");
    }
    if (!end) { free(buf); return NULL; }
    *head_len = (size_t)(end - buf) + 4;
    size_t want = 0;
    for (char *h = strstr(buf, "\r\n"); h && h < end; h = strstr(h + 2, "\r\n"))
        if (strncasecmp(h + 2, "Content-Length:", 15) == 0) want = strtoul(h + 17, NULL, 10);
    while (len < *head_len + want) {
        if (len == cap) {
            char *b = realloc(buf, *head_len + want + 1);
            if (!b) { free(buf); return NULL; }
            buf = b;
            cap = *head_len + want;
        }
        ssize_t n = recv(fd, buf + len, cap - len, 0);
        if (n <= 0) break;
        len += (size_t)n;
    }
    buf[len] = 0;
    *body_len = len - *head_len;
    return buf;
}

static void handle(int fd)
{
    size_t head_len, body_len;
    char *req = read_request(fd, &head_len, &body_len);
    if (!req) return;
    char method[16], target[2048];
    if (sscanf(req, "%15s %2047s", method, target) != 2) { free(req); return; }
    char *query = strchr(target, '?');
    if (query) *query = 0;
    if (strncmp(target, "/REST", 5) != 0 || (target[5] != '/' && target[5] != 0)) {
        reply(fd, 404, "", 0);
        free(req);
        return;
    }
    const char *path_info = target + 5;

    pthread_mutex_lock(&serve);
    pthread_mutex_lock(&lock);
    if (terminated) {
        pthread_mutex_unlock(&lock);
        pthread_mutex_unlock(&serve);
        reply(fd, 503, "", 0);
        free(req);
        return;
    }
    FILE *f = fopen(REQUEST_FILE, "wb");
    if (!f) {
        pthread_mutex_unlock(&lock);
        pthread_mutex_unlock(&serve);
        reply(fd, 503, "", 0);
        free(req);
        return;
    }
    fputs(method, f);
    fputs(path_info, f);
    fwrite(req + head_len, 1, body_len, f);
    fclose(f);
    path_index = (int)strlen(method);
    data_index = path_index + (int)strlen(path_info);
    total_bytes = data_index + (int)body_len;
    free(req);
    pending = 1;
    answered = 0;
    pthread_cond_broadcast(&changed);

    struct timeval now;
    gettimeofday(&now, NULL);
    struct timespec until = { now.tv_sec + RESPONSE_TIMEOUT_S, now.tv_usec * 1000 };
    int rc = 0;
    while (!answered && !terminated && rc == 0)
        rc = pthread_cond_timedwait(&changed, &lock, &until);
    int ok = answered;
    int code = status_code;
    pending = 0;
    answered = 0;
    pthread_mutex_unlock(&lock);

    if (!ok) {
        reply(fd, 503, "", 0);
    } else {
        char *body = NULL;
        size_t len = 0;
        FILE *r = fopen(RESPONSE_FILE, "rb");
        if (r) {
            fseek(r, 0, SEEK_END);
            long size = ftell(r);
            fseek(r, 0, SEEK_SET);
            if (size > 0 && (body = malloc((size_t)size))) len = fread(body, 1, (size_t)size, r);
            fclose(r);
        }
        reply(fd, code, body ? body : "", len);
        free(body);
    }
    pthread_mutex_unlock(&serve);
}

static void *listen_loop(void *arg)
{
    int fd = (int)(intptr_t)arg;
    for (;;) {
        int c = accept(fd, NULL, NULL);
        if (c < 0) break;
        handle(c);
        close(c);
    }
    return NULL;
}

int InitializeREST(void)
{
    pthread_mutex_lock(&lock);
    terminated = 0;
    if (running) { pthread_mutex_unlock(&lock); return 0; }
    const char *p = getenv("REMOTEAPI_PORT");
    int port = p && *p ? atoi(p) : 80;
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    int one = 1;
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    struct sockaddr_in a;
    memset(&a, 0, sizeof a);
    a.sin_family = AF_INET;
    a.sin_port = htons((uint16_t)port);
    a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (fd < 0 || bind(fd, (struct sockaddr *)&a, sizeof a) != 0 || listen(fd, 8) != 0) {
        if (fd >= 0) close(fd);
        pthread_mutex_unlock(&lock);
        return 1;
    }
    listen_fd = fd;
    running = 1;
    pthread_create(&listen_thread, NULL, listen_loop, (void *)(intptr_t)fd);
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Blocks until a request is handed over (returns 0) or TerminateREST is called (returns 1). */
int WaitForREST(int *pathInfoIndex, int *dataIndex, int *totalBytes)
{
    pthread_mutex_lock(&lock);
    while (!terminated && !(pending && !answered && path_index >= 0))
        pthread_cond_wait(&changed, &lock);
    if (terminated) { pthread_mutex_unlock(&lock); return 1; }
    *pathInfoIndex = path_index;
    *dataIndex = data_index;
    *totalBytes = total_bytes;
    path_index = -1; /* taken */
    pthread_mutex_unlock(&lock);
    return 0;
}

int RESTResponse(int status)
{
    pthread_mutex_lock(&lock);
    status_code = status;
    answered = 1;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return 0;
}

int TerminateREST(void)
{
    pthread_mutex_lock(&lock);
    terminated = 1;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return 0;
}

int DeInitializeREST(void)
{
    pthread_mutex_lock(&lock);
    int was_running = running;
    int fd = listen_fd;
    running = 0;
    listen_fd = -1;
    pthread_mutex_unlock(&lock);
    if (was_running) {
        shutdown(fd, SHUT_RDWR);
        close(fd);
        pthread_join(listen_thread, NULL);
    }
    return 0;
}
