/* Stand-in for the Windows Mobile connection manager (cellcore ConnMgrEstablishConnection,
 * ConnMgrEstablishConnectionSync, ConnMgrConnectionStatus, ConnMgrReleaseConnection).
 * A connection is there (status 16, CONNMGR_STATUS_CONNECTED) when the update server can be
 * reached: a TCP connect to 127.0.0.1 on the port in the environment variable
 * UPDATE_SERVER_PORT succeeds. Without that variable the network is always there. While the
 * server cannot be reached a connection waits (status 64); a synchronous one fails (33) when its
 * time is up. */
#include "kernel.h"

#include <arpa/inet.h>
#include <errno.h>
#include <fcntl.h>
#include <netinet/in.h>
#include <poll.h>
#include <stdlib.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define S_OK 0
#define E_FAIL ((int)0x80004005)
#define E_HANDLE ((int)0x80070006)
#define STATUS_CONNECTED 0x10
#define STATUS_CONNECTIONFAILED 0x21
#define STATUS_WAITINGCONNECTION 0x40

static int reachable(void)
{
    const char *port = getenv("UPDATE_SERVER_PORT");
    if (!port || !*port)
        return 1;
    struct sockaddr_in a = {0};
    a.sin_family = AF_INET;
    a.sin_port = htons((uint16_t)atoi(port));
    a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    int fd = socket(AF_INET, SOCK_STREAM | SOCK_NONBLOCK | SOCK_CLOEXEC, 0), ok = 0;
    if (fd < 0)
        return 0;
    if (connect(fd, (struct sockaddr *)&a, sizeof a) == 0)
        ok = 1;
    else if (errno == EINPROGRESS) {
        struct pollfd p = {fd, POLLOUT, 0};
        int err = 0;
        socklen_t len = sizeof err;
        ok = poll(&p, 1, 1000) == 1 && getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &len) == 0 && !err;
    }
    close(fd);
    return ok;
}

static void destroy_conn(struct object *o)
{
    free(o);
}

static void *new_conn(void)
{
    struct object *o = calloc(1, sizeof *o);
    o->kind = K_CONN;
    o->destroy = destroy_conn;
    pthread_mutex_lock(&kernel_lock);
    void *h = kernel_new_handle(o);
    pthread_mutex_unlock(&kernel_lock);
    if (!h)
        free(o);
    return h;
}

static int valid(void *h)
{
    pthread_mutex_lock(&kernel_lock);
    int ok = kernel_get(h, K_CONN) != NULL;
    pthread_mutex_unlock(&kernel_lock);
    return ok;
}

int ConnMgrEstablishConnection(void *info, void **connection)
{
    if (!info || !connection)
        return E_FAIL;
    *connection = new_conn();
    return *connection ? S_OK : E_FAIL;
}

int ConnMgrEstablishConnectionSync(void *info, void **connection, uint32_t timeout, uint32_t *status)
{
    if (!info || !connection)
        return E_FAIL;
    *connection = new_conn();
    struct timespec start, now;
    clock_gettime(CLOCK_MONOTONIC, &start);
    int up;
    while (!(up = reachable())) {
        clock_gettime(CLOCK_MONOTONIC, &now);
        if ((now.tv_sec - start.tv_sec) * 1000 + (now.tv_nsec - start.tv_nsec) / 1000000 >= timeout)
            break;
        usleep(500000);
    }
    if (status)
        *status = up ? STATUS_CONNECTED : STATUS_CONNECTIONFAILED;
    if (!up && *connection) {
        kernel_close(*connection, K_CONN);
        *connection = NULL;
    }
    return up && *connection ? S_OK : E_FAIL;
}

int ConnMgrConnectionStatus(void *connection, uint32_t *status)
{
    if (!valid(connection) || !status)
        return E_HANDLE;
    *status = reachable() ? STATUS_CONNECTED : STATUS_WAITINGCONNECTION;
    return S_OK;
}

int ConnMgrReleaseConnection(void *connection, int cache)
{
    (void)cache;
    pthread_mutex_lock(&kernel_lock);
    int ok = kernel_close(connection, K_CONN);
    pthread_mutex_unlock(&kernel_lock);
    return ok ? S_OK : E_HANDLE;
}
