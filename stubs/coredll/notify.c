/* Stand-in for Windows Mobile user notifications (coredll CeSetUserNotificationEx,
 * CeClearUserNotification) for the trigger the code registers: an event trigger (CNT_EVENT) on a
 * time change (NOTIFICATION_EVENT_TIME_CHANGE) that sets the named event given as
 * "\\.\Notifications\NamedEvents\<name>". The device clock is this machine's clock plus the
 * number of seconds in the file DEVICE_DIR/clock (0 when missing); writing a new number there
 * sets the device clock, and a watcher thread that looks once a second sets the registered
 * events when the device clock jumps (also when this machine's clock is set). The registration
 * lasts as long as the process that made it. */
#include "kernel.h"
#include "device.h"

#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

#define CNT_EVENT 1
#define NOTIFICATION_EVENT_TIME_CHANGE 1
#define ERROR_NOT_SUPPORTED 50

struct trigger {
    uint32_t size, type, event;
    const uint16_t *application, *arguments;
};

struct notify {
    struct object obj;
    char *event_name;
    struct notify *next;
};

static struct notify *registered;

static void unlink_notify(struct notify *n)
{
    for (struct notify **p = &registered; *p; p = &(*p)->next)
        if (*p == n) {
            *p = n->next;
            break;
        }
}

static void destroy_notify(struct object *o)
{
    struct notify *n = (struct notify *)o;
    unlink_notify(n);
    free(n->event_name);
    free(n);
}

/* Seconds of the device clock measured against the monotonic clock: changes only when a clock is set. */
static double clock_skew(void)
{
    char path[4200], buf[64] = "0";
    snprintf(path, sizeof path, "%s/clock", device_dir());
    FILE *f = fopen(path, "r");
    if (f) {
        if (!fgets(buf, sizeof buf, f))
            strcpy(buf, "0");
        fclose(f);
    }
    struct timespec real, mono;
    clock_gettime(CLOCK_REALTIME, &real);
    clock_gettime(CLOCK_MONOTONIC, &mono);
    return (double)(real.tv_sec - mono.tv_sec) + (real.tv_nsec - mono.tv_nsec) / 1e9 + atof(buf);
}

static void *watch(void *arg)
{
    (void)arg;
    double base = clock_skew();
    for (;;) {
        sleep(1);
        double now = clock_skew();
        if (now - base < 2 && base - now < 2)
            continue;
        base = now;
        pthread_mutex_lock(&kernel_lock);
        for (struct notify *n = registered; n; n = n->next) {
            struct event *e = kernel_find_named_event(n->event_name);
            if (e)
                kernel_set_event(e);
        }
        pthread_mutex_unlock(&kernel_lock);
    }
    return NULL;
}

static void start_watcher(void)
{
    pthread_t t;
    if (pthread_create(&t, NULL, watch, NULL) == 0)
        pthread_detach(t);
}

void *CeSetUserNotificationEx(void *notification, struct trigger *trigger, void *user_notification)
{
    static const char prefix[] = "\\\\.\\Notifications\\NamedEvents\\";
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    (void)user_notification;
    if (!trigger || !trigger->application) {
        errno = ERROR_INVALID_PARAMETER;
        return NULL;
    }
    char *app = utf16_to_utf8(trigger->application);
    if (trigger->type != CNT_EVENT || trigger->event != NOTIFICATION_EVENT_TIME_CHANGE ||
        strncasecmp(app, prefix, sizeof prefix - 1) != 0 || !app[sizeof prefix - 1]) {
        free(app);
        errno = ERROR_NOT_SUPPORTED;
        return NULL;
    }
    void *h = notification;
    pthread_mutex_lock(&kernel_lock);
    struct notify *n = (struct notify *)kernel_get(notification, K_NOTIFY);
    if (!n) {
        n = calloc(1, sizeof *n);
        n->obj.kind = K_NOTIFY;
        n->obj.destroy = destroy_notify;
        h = kernel_new_handle(&n->obj);
        if (!h) {
            free(n);
            pthread_mutex_unlock(&kernel_lock);
            free(app);
            return NULL;
        }
    } else
        unlink_notify(n);
    free(n->event_name);
    n->event_name = strdup(app + sizeof prefix - 1);
    n->next = registered;
    registered = n;
    pthread_mutex_unlock(&kernel_lock);
    free(app);
    pthread_once(&once, start_watcher);
    return h;
}

int CeClearUserNotification(void *notification)
{
    pthread_mutex_lock(&kernel_lock);
    struct notify *n = (struct notify *)kernel_get(notification, K_NOTIFY);
    if (n)
        unlink_notify(n);
    pthread_mutex_unlock(&kernel_lock);
    if (!n)
        errno = ERROR_INVALID_HANDLE;
    return n != NULL;
}
