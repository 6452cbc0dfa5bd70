/* Stand-in for UsbSockets.dll, the socket interface of the instrument's USB link to a PC (075,
 * used by the USB channels of the communication classes). This machine has no USB link: its sockets are local
 * (Unix domain) sockets, one per port number, in the folder /tmp/UsbSockets, so a listener and a
 * client on this machine can talk; no USB host is attached, so the host list is empty. Addresses
 * use the callers' layout: family at 0, port (host order) at 2, address at 4.
 * The exports carry the names of the C library's socket calls, so the system calls are made
 * directly (syscall) to reach the system and not these exports. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <unistd.h>

/* The C library's socket header declares the same names, so its constants are given here. */
#define AF_UNIX 1
#define SOCK_STREAM 1
#define SOCK_CLOEXEC 02000000
#define MSG_NOSIGNAL 0x4000
#define SHUT_RDWR 2
struct sockaddr_un { unsigned short sun_family; char sun_path[108]; };

#define SOCKET_FOLDER "/tmp/UsbSockets"
#define AF_USB 2
#define LOCAL_ADDRESS 1
#define MAX_FD 4096
#define INVALID_SOCKET ((intptr_t)-1)

static __thread int last_error;
static unsigned short local_port[MAX_FD], remote_port[MAX_FD];
static void *attach_callback, *detach_callback;

static int fail(void)
{
    switch (errno) {
    case ENOENT:
    case ECONNREFUSED: last_error = 10061; break; /* WSAECONNREFUSED */
    case EADDRINUSE: last_error = 10048; break;   /* WSAEADDRINUSE */
    case EBADF: last_error = 10038; break;        /* WSAENOTSOCK */
    case EINVAL: last_error = 10022; break;       /* WSAEINVAL */
    case EPIPE:
    case ECONNRESET: last_error = 10054; break;   /* WSAECONNRESET */
    case EINTR: last_error = 10004; break;        /* WSAEINTR */
    default: last_error = 10050; break;           /* WSAENETDOWN */
    }
    return -1;
}

static int valid(intptr_t s)
{
    if (s >= 0 && s < MAX_FD) return 1;
    errno = EBADF;
    return 0;
}

static unsigned short port_of(const void *name, int namelen)
{
    return name && namelen >= 4 ? *(const uint16_t *)((const char *)name + 2) : 0;
}

static void path_of(unsigned short port, struct sockaddr_un *a)
{
    memset(a, 0, sizeof *a);
    a->sun_family = AF_UNIX;
    snprintf(a->sun_path, sizeof a->sun_path, SOCKET_FOLDER "/%u", port);
}

static void fill(void *name, int *namelen, unsigned short port)
{
    if (!name || !namelen || *namelen < 16) return;
    memset(name, 0, 16);
    *(uint16_t *)name = AF_USB;
    *(uint16_t *)((char *)name + 2) = port;
    *(int32_t *)((char *)name + 4) = LOCAL_ADDRESS;
    *namelen = 16;
}

int WSAStartup(unsigned short version, void *data)
{
    (void)version;
    (void)data;
    mkdir(SOCKET_FOLDER, 0777);
    return 0;
}

int WSACleanup(void)
{
    return 0;
}

int WSAGetLastError(void)
{
    return last_error;
}

intptr_t socket(int af, int type, int protocol)
{
    (void)af;
    (void)type;
    (void)protocol;
    long fd = syscall(SYS_socket, AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0);
    if (fd < 0) return fail(), INVALID_SOCKET;
    if (fd >= MAX_FD) { close((int)fd); errno = EMFILE; return fail(), INVALID_SOCKET; }
    local_port[fd] = remote_port[fd] = 0;
    return fd;
}

int bind(intptr_t s, const void *name, int namelen)
{
    struct sockaddr_un a;
    unsigned short port = port_of(name, namelen);
    if (!valid(s)) return fail();
    mkdir(SOCKET_FOLDER, 0777);
    path_of(port, &a);
    unlink(a.sun_path); /* left by an earlier run */
    if (syscall(SYS_bind, (int)s, &a, sizeof a) != 0) return fail();
    local_port[s] = port;
    return 0;
}

int listen(intptr_t s, int backlog)
{
    if (!valid(s)) return fail();
    return syscall(SYS_listen, (int)s, backlog) == 0 ? 0 : fail();
}

intptr_t accept(intptr_t s, void *addr, int *addrlen)
{
    if (!valid(s)) return fail(), INVALID_SOCKET;
    long fd = syscall(SYS_accept4, (int)s, NULL, NULL, SOCK_CLOEXEC);
    if (fd < 0) return fail(), INVALID_SOCKET;
    if (fd >= MAX_FD) { close((int)fd); errno = EMFILE; return fail(), INVALID_SOCKET; }
    local_port[fd] = local_port[s];
    remote_port[fd] = 0;
    fill(addr, addrlen, 0);
    return fd;
}

int connect(intptr_t s, const void *name, int namelen)
{
    struct sockaddr_un a;
    unsigned short port = port_of(name, namelen);
    if (!valid(s)) return fail();
    path_of(port, &a);
    if (syscall(SYS_connect, (int)s, &a, sizeof a) != 0) return fail();
    remote_port[s] = port;
    return 0;
}

int send(intptr_t s, const void *buf, int len, int flags)
{
    (void)flags;
    if (!valid(s)) return fail();
    long n = syscall(SYS_sendto, (int)s, buf, (size_t)len, MSG_NOSIGNAL, NULL, 0);
    return n < 0 ? fail() : (int)n;
}

int recv(intptr_t s, void *buf, int len, int flags)
{
    (void)flags;
    if (!valid(s)) return fail();
    long n = syscall(SYS_recvfrom, (int)s, buf, (size_t)len, 0, NULL, NULL);
    return n < 0 ? fail() : (int)n;
}

/* Shutting the socket down first ends a pending accept or receive on it. */
int closesocket(intptr_t s)
{
    if (!valid(s)) return fail();
    syscall(SYS_shutdown, (int)s, SHUT_RDWR);
    return close((int)s) == 0 ? 0 : fail();
}

int getsockname(intptr_t s, void *name, int *namelen)
{
    if (!valid(s)) return fail();
    fill(name, namelen, local_port[s]);
    return 0;
}

int getpeername(intptr_t s, void *name, int *namelen)
{
    if (!valid(s)) return fail();
    fill(name, namelen, remote_port[s]);
    return 0;
}

/* No USB host is attached to this machine. */
int GetHostList(int length, int32_t *buffer, int *nHosts, int *nHostsTotal)
{
    (void)length;
    (void)buffer;
    *nHosts = 0;
    *nHostsTotal = 0;
    return 0;
}

/* Kept for an attach or detach, which does not happen here. */
int RegisterAttachCallback(void *callback)
{
    attach_callback = callback;
    return 0;
}

int RegisterDetachCallback(void *callback)
{
    detach_callback = callback;
    return 0;
}
