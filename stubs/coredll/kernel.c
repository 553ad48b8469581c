/* Stand-in for the Windows Mobile kernel (coredll): handles, events (CreateEvent, EventModify),
 * waits (WaitForSingleObject, WaitForMultipleObjects), CloseHandle, LocalFree.
 * A named event is shared by every CreateEvent of that name in this process; other processes
 * see it through a lock file DEVICE_DIR/events/<name>, held (flock, shared) while it is open,
 * so a second CreateEvent of the name from any process sets the last error to 183. Setting a
 * named event does not reach other processes. */
#include "kernel.h"
#include "device.h"

#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <time.h>
#include <unistd.h>

#define MAX_HANDLES 4096
#define HANDLE_BASE 0x10000

pthread_mutex_t kernel_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t cond;
static pthread_once_t cond_once = PTHREAD_ONCE_INIT;
static struct object *table[MAX_HANDLES];
static struct event *named;

static void cond_init(void)
{
    pthread_condattr_t a;
    pthread_condattr_init(&a);
    pthread_condattr_setclock(&a, CLOCK_MONOTONIC);
    pthread_cond_init(&cond, &a);
}

void kernel_wake(void)
{
    pthread_once(&cond_once, cond_init);
    pthread_cond_broadcast(&cond);
}

void *kernel_new_handle(struct object *o)
{
    for (int i = 0; i < MAX_HANDLES; i++)
        if (!table[i]) {
            table[i] = o;
            o->refs++;
            return (void *)(uintptr_t)(HANDLE_BASE + 4 * i);
        }
    return NULL;
}

static int slot(void *h)
{
    uintptr_t v = (uintptr_t)h;
    if (v < HANDLE_BASE || (v - HANDLE_BASE) % 4 || (v - HANDLE_BASE) / 4 >= MAX_HANDLES)
        return -1;
    return (int)((v - HANDLE_BASE) / 4);
}

struct object *kernel_get(void *h, int kind)
{
    int i = slot(h);
    if (i < 0 || !table[i] || (kind && table[i]->kind != (enum kind)kind))
        return NULL;
    return table[i];
}

void kernel_release(struct object *o)
{
    if (--o->refs == 0)
        o->destroy(o);
}

int kernel_close(void *h, int kind)
{
    struct object *o = kernel_get(h, kind);
    if (!o)
        return 0;
    table[slot(h)] = NULL;
    kernel_release(o);
    return 1;
}

static void destroy_event(struct object *o)
{
    struct event *e = (struct event *)o;
    for (struct event **p = &named; *p; p = &(*p)->next)
        if (*p == e) {
            *p = e->next;
            break;
        }
    if (e->lock_fd >= 0)
        close(e->lock_fd);
    free(e->name);
    free(e);
}

struct event *kernel_new_event(int manual, int initial)
{
    struct event *e = calloc(1, sizeof *e);
    e->obj.kind = K_EVENT;
    e->obj.destroy = destroy_event;
    e->manual = manual;
    e->signalled = initial;
    e->lock_fd = -1;
    return e;
}

void kernel_set_event(struct event *e)
{
    e->signalled = 1;
    kernel_wake();
}

struct event *kernel_find_named_event(const char *name)
{
    for (struct event *e = named; e; e = e->next)
        if (!strcmp(e->name, name))
            return e;
    return NULL;
}

/* Holds the name's lock file open with a shared lock; returns whether another process holds it. */
static int open_name_lock(struct event *e)
{
    char dir[4096], path[4600], file[256];
    device_subdir("events", dir, sizeof dir);
    snprintf(file, sizeof file, "%s", e->name);
    for (char *p = file; *p; p++)
        if (*p == '/' || *p == '\\')
            *p = '_';
    snprintf(path, sizeof path, "%s/.guard", dir);
    int guard = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
    if (guard >= 0)
        flock(guard, LOCK_EX);
    snprintf(path, sizeof path, "%s/%s", dir, file);
    e->lock_fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
    int exists = 0;
    if (e->lock_fd >= 0) {
        exists = flock(e->lock_fd, LOCK_EX | LOCK_NB) != 0;
        flock(e->lock_fd, LOCK_SH);
    }
    if (guard >= 0)
        close(guard);
    return exists;
}

void *CreateEvent(void *attributes, int manual_reset, int initial_state, const char *name)
{
    (void)attributes;
    pthread_mutex_lock(&kernel_lock);
    struct event *e = name && *name ? kernel_find_named_event(name) : NULL;
    int exists = e != NULL;
    if (!e) {
        e = kernel_new_event(manual_reset, initial_state);
        if (name && *name) {
            e->name = strdup(name);
            e->next = named;
            named = e;
            exists = open_name_lock(e);
        }
    }
    e->obj.refs++;
    void *h = kernel_new_handle(&e->obj);
    kernel_release(&e->obj);
    pthread_mutex_unlock(&kernel_lock);
    errno = exists ? ERROR_ALREADY_EXISTS : 0;
    return h;
}

int EventModify(void *h, unsigned action)
{
    pthread_mutex_lock(&kernel_lock);
    struct event *e = (struct event *)kernel_get(h, K_EVENT);
    if (e) {
        if (action == 3)
            kernel_set_event(e);
        else if (action == 2)
            e->signalled = 0;
        else if (action == 1) {
            /* Pulse: release the threads waiting now (one for an auto-reset event), leave it reset. */
            e->pulse_gen++;
            e->pulse_tokens = e->manual ? e->waiters : (e->waiters ? 1 : 0);
            e->signalled = 0;
            kernel_wake();
        } else
            e = NULL;
    }
    pthread_mutex_unlock(&kernel_lock);
    return e != NULL;
}

int CloseHandle(void *h)
{
    pthread_mutex_lock(&kernel_lock);
    int ok = kernel_close(h, K_EVENT) || kernel_close(h, K_PROCESS) || kernel_close(h, K_NOTIFY);
    pthread_mutex_unlock(&kernel_lock);
    if (!ok)
        errno = ERROR_INVALID_HANDLE;
    return ok;
}

static int signalled(struct object *o, unsigned gen)
{
    if (o->kind == K_EVENT) {
        struct event *e = (struct event *)o;
        return e->signalled || (e->pulse_gen != gen && e->pulse_tokens > 0);
    }
    struct process *p = (struct process *)o;
    if (!p->ended && !p->child && kill(p->pid, 0) != 0 && errno == ESRCH)
        p->ended = 1;
    return p->ended;
}

static void consume(struct object *o)
{
    if (o->kind != K_EVENT)
        return;
    struct event *e = (struct event *)o;
    if (!e->signalled)
        e->pulse_tokens--;
    else if (!e->manual)
        e->signalled = 0;
}

unsigned kernel_wait(unsigned count, void *const *handles, int all, unsigned ms,
                     int (*wake)(void *), void *arg)
{
    struct object *objs[64];
    unsigned gens[64], result = WAIT_FAILED;
    if (count > 64 || (count && !handles)) {
        errno = ERROR_INVALID_PARAMETER;
        return WAIT_FAILED;
    }
    pthread_once(&cond_once, cond_init);
    struct timespec deadline;
    clock_gettime(CLOCK_MONOTONIC, &deadline);
    deadline.tv_sec += ms / 1000;
    deadline.tv_nsec += (long)(ms % 1000) * 1000000;
    if (deadline.tv_nsec >= 1000000000) {
        deadline.tv_sec++;
        deadline.tv_nsec -= 1000000000;
    }
    pthread_mutex_lock(&kernel_lock);
    unsigned n = 0;
    for (; n < count; n++) {
        objs[n] = kernel_get(handles[n], K_EVENT);
        if (!objs[n])
            objs[n] = kernel_get(handles[n], K_PROCESS);
        if (!objs[n])
            break;
        objs[n]->refs++;
        if (objs[n]->kind == K_EVENT) {
            ((struct event *)objs[n])->waiters++;
            gens[n] = ((struct event *)objs[n])->pulse_gen;
        }
    }
    if (n < count)
        errno = ERROR_INVALID_HANDLE;
    else
        for (;;) {
            unsigned i, ready = 0, first = count, poll = 0;
            for (i = 0; i < count; i++) {
                if (signalled(objs[i], gens[i])) {
                    ready++;
                    if (first == count)
                        first = i;
                }
                if (objs[i]->kind == K_PROCESS && !((struct process *)objs[i])->child)
                    poll = 1;
            }
            if (all && count && ready == count) {
                for (i = 0; i < count; i++)
                    consume(objs[i]);
                result = WAIT_OBJECT_0;
                break;
            }
            if (!all && first < count) {
                consume(objs[first]);
                result = WAIT_OBJECT_0 + first;
                break;
            }
            if (wake && wake(arg)) {
                result = WAIT_OBJECT_0 + count;
                break;
            }
            struct timespec now, until = deadline;
            clock_gettime(CLOCK_MONOTONIC, &now);
            if (ms != INFINITE && (now.tv_sec > deadline.tv_sec ||
                                   (now.tv_sec == deadline.tv_sec && now.tv_nsec >= deadline.tv_nsec))) {
                result = WAIT_TIMEOUT;
                break;
            }
            if (poll || ms == INFINITE) {
                /* Processes not started here are looked at every 50 ms. */
                struct timespec soon = now;
                soon.tv_nsec += poll ? 50000000 : 0;
                soon.tv_sec += poll ? 0 : 3600;
                if (soon.tv_nsec >= 1000000000) {
                    soon.tv_sec++;
                    soon.tv_nsec -= 1000000000;
                }
                if (ms == INFINITE || soon.tv_sec < until.tv_sec ||
                    (soon.tv_sec == until.tv_sec && soon.tv_nsec < until.tv_nsec))
                    until = soon;
            }
            pthread_cond_timedwait(&cond, &kernel_lock, &until);
        }
    for (unsigned i = 0; i < n; i++) {
        if (objs[i]->kind == K_EVENT)
            ((struct event *)objs[i])->waiters--;
        kernel_release(objs[i]);
    }
    pthread_mutex_unlock(&kernel_lock);
    return result;
}

unsigned WaitForSingleObject(void *h, unsigned ms)
{
    return kernel_wait(1, &h, 0, ms, NULL, NULL);
}

unsigned WaitForMultipleObjects(unsigned count, void *const *handles, int wait_all, unsigned ms)
{
    return kernel_wait(count, handles, wait_all, ms, NULL, NULL);
}

void *LocalFree(void *mem)
{
    free(mem);
    return NULL;
}

char *utf16_to_utf8(const uint16_t *s)
{
    if (!s)
        return NULL;
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80)
            *o++ = (char)c;
        else if (c < 0x800) {
            *o++ = (char)(0xC0 | c >> 6);
            *o++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *o++ = (char)(0xE0 | c >> 12);
            *o++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else {
            *o++ = (char)(0xF0 | c >> 18);
            *o++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *o++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *o = 0;
    return out;
}

size_t utf8_to_utf16(const char *s, uint16_t *out, size_t max)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t n = 0;
    if (!max)
        return 0;
    while (*p && n + 1 < max) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more == 3 ? 0x07 : more == 2 ? 0x0F : more == 1 ? 0x1F : 0x7F;
        while (more-- && (*p & 0xC0) == 0x80)
            c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) {
            if (n + 2 >= max)
                break;
            out[n++] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
            c = 0xDC00 + ((c - 0x10000) & 0x3FF);
        }
        out[n++] = (uint16_t)c;
    }
    out[n++] = 0;
    return n;
}
