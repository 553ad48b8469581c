/* Stand-in for the Windows Mobile telephony API (coredll lineInitializeEx,
 * lineNegotiateAPIVersion, lineOpen, lineClose, lineShutdown; cellcore lineGetGeneralInfo):
 * one phone line whose LINEGENERALINFO (manufacturer, model, revision, serial number = IMEI,
 * subscriber number = IMSI) comes from the device folder's identity file. */
#include "kernel.h"

#include <stdlib.h>
#include <string.h>

#define TAPI_VERSION 0x20002u
#define LINEERR_BADDEVICEID 0x80000002u
#define LINEERR_INCOMPATIBLEAPIVERSION 0x8000000Cu
#define LINEERR_INVALAPPHANDLE 0x80000015u
#define LINEERR_INVALLINEHANDLE 0x8000002Bu
#define LINEERR_INVALPOINTER 0x80000035u
#define LINEERR_STRUCTURETOOSMALL 0x8000004Du
#define LINEINITIALIZEEXOPTION_USEEVENT 2

struct line_init_params {
    uint32_t total, needed, used, options;
    void *event;
    uint32_t completion_key;
};

struct line {
    struct object obj;
    int app;
    void *event;              /* the event handle given to the caller, and its object */
    struct object *event_obj;
};

static void destroy_line(struct object *o)
{
    struct line *l = (struct line *)o;
    if (l->event && kernel_get(l->event, K_EVENT) == l->event_obj)
        kernel_close(l->event, K_EVENT);
    free(l);
}

static void *new_line(int app, void *event)
{
    struct line *l = calloc(1, sizeof *l);
    l->obj.kind = K_LINE;
    l->obj.destroy = destroy_line;
    l->app = app;
    l->event = event;
    l->event_obj = kernel_get(event, K_EVENT);
    void *h = kernel_new_handle(&l->obj);
    if (!h)
        free(l);
    return h;
}

static int is(void *h, int app)
{
    pthread_mutex_lock(&kernel_lock);
    struct line *l = (struct line *)kernel_get(h, K_LINE);
    pthread_mutex_unlock(&kernel_lock);
    return l && l->app == app;
}

int lineInitializeEx(void **app, void *instance, void *callback, void *app_name, uint32_t *devices,
                     uint32_t *version, struct line_init_params *params)
{
    (void)instance, (void)callback, (void)app_name;
    if (!app || !devices || !version || !params)
        return (int)LINEERR_INVALPOINTER;
    if (params->total < sizeof *params)
        return (int)LINEERR_STRUCTURETOOSMALL;
    params->needed = params->used = sizeof *params;
    pthread_mutex_lock(&kernel_lock);
    void *event = NULL;
    if (params->options == LINEINITIALIZEEXOPTION_USEEVENT) {
        /* The event TAPI would set when a line message waits; this line sends none. */
        event = kernel_new_handle(&kernel_new_event(1, 0)->obj);
        params->event = event;
    }
    *app = new_line(1, event);
    pthread_mutex_unlock(&kernel_lock);
    *devices = 1;
    *version = TAPI_VERSION;
    return 0;
}

int lineNegotiateAPIVersion(void *app, uint32_t device, uint32_t low, uint32_t high, uint32_t *version,
                            uint32_t *extension_id)
{
    if (!is(app, 1))
        return (int)LINEERR_INVALAPPHANDLE;
    if (device != 0)
        return (int)LINEERR_BADDEVICEID;
    if (!version || !extension_id)
        return (int)LINEERR_INVALPOINTER;
    if (low > TAPI_VERSION)
        return (int)LINEERR_INCOMPATIBLEAPIVERSION;
    *version = high < TAPI_VERSION ? high : TAPI_VERSION;
    memset(extension_id, 0, 16);
    return 0;
}

int lineOpen(void *app, uint32_t device, void **line, uint32_t version, uint32_t ext_version,
             uint32_t callback_instance, uint32_t privileges, uint32_t media_modes, void *call_params)
{
    (void)version, (void)ext_version, (void)callback_instance, (void)privileges, (void)media_modes;
    (void)call_params;
    if (!is(app, 1))
        return (int)LINEERR_INVALAPPHANDLE;
    if (device != 0)
        return (int)LINEERR_BADDEVICEID;
    if (!line)
        return (int)LINEERR_INVALPOINTER;
    pthread_mutex_lock(&kernel_lock);
    *line = new_line(0, NULL);
    pthread_mutex_unlock(&kernel_lock);
    return 0;
}

/* LINEGENERALINFO: total, needed, used size, then size/offset pairs of the manufacturer, model,
 * revision, serial number and subscriber number, UTF-16 with their terminating NUL. */
int lineGetGeneralInfo(void *line, unsigned char *info)
{
    static const char *keys[5] = {"Manufacturer", "Model", "Revision", "IMEI", "IMSI"};
    if (!is(line, 0))
        return (int)LINEERR_INVALLINEHANDLE;
    if (!info)
        return (int)LINEERR_INVALPOINTER;
    uint32_t head[13];
    memcpy(head, info, 4);
    if (head[0] < sizeof head)
        return (int)LINEERR_STRUCTURETOOSMALL;
    uint16_t text[5][128];
    uint32_t at = sizeof head, units[5];
    for (int i = 0; i < 5; i++) {
        char value[128];
        device_identity(keys[i], value, sizeof value);
        units[i] = (uint32_t)utf8_to_utf16(value, text[i], 128);
        head[3 + 2 * i] = units[i] * 2;
        head[4 + 2 * i] = at;
        at += units[i] * 2;
    }
    head[1] = at;
    head[2] = at <= head[0] ? at : sizeof head;
    if (at > head[0])
        for (int i = 0; i < 5; i++)
            head[3 + 2 * i] = head[4 + 2 * i] = 0;
    else
        for (int i = 0; i < 5; i++)
            memcpy(info + head[4 + 2 * i], text[i], units[i] * 2);
    memcpy(info, head, sizeof head);
    return 0;
}

int lineClose(void *line)
{
    if (!is(line, 0))
        return (int)LINEERR_INVALLINEHANDLE;
    pthread_mutex_lock(&kernel_lock);
    kernel_close(line, K_LINE);
    pthread_mutex_unlock(&kernel_lock);
    return 0;
}

int lineShutdown(void *app)
{
    if (!is(app, 1))
        return (int)LINEERR_INVALAPPHANDLE;
    pthread_mutex_lock(&kernel_lock);
    kernel_close(app, K_LINE);
    pthread_mutex_unlock(&kernel_lock);
    return 0;
}
