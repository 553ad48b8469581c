/* Stand-in for the Windows Mobile device's identity and system calls (coredll): GetVersionEx and
 * KernelIoControl (IOCTL_HAL_GET_DEVICEID answered from the identity file; IOCTL_HAL_REBOOT
 * recorded in DEVICE_DIR/reboot.log and on standard error, not performed).
 * The identity file DEVICE_DIR/identity holds key=value lines (IMEI, IMSI, Manufacturer, Model,
 * Revision, OSVersion, DeviceId as hex); it is made with plain defaults when missing. */
#include "kernel.h"
#include "device.h"

#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

#define IOCTL_HAL_REBOOT 0x0101003C
#define IOCTL_HAL_GET_DEVICEID 0x01010054
#define ERROR_NOT_SUPPORTED 50

static const char *defaults[][2] = {
    {"IMEI", "350000000000001"},  {"IMSI", "001010000000001"}, {"Manufacturer", "Stand-in"},
    {"Model", "Device"},          {"Revision", "1.0"},         {"OSVersion", "5.2.1235"},
    {"DeviceId", "000102030405060708090A0B0C0D0E0F"},
};
#define N_DEFAULTS (sizeof defaults / sizeof defaults[0])

void device_identity(const char *key, char *buf, size_t size)
{
    char path[4200], line[1024];
    snprintf(path, sizeof path, "%s/identity", device_dir());
    int fd = open(path, O_WRONLY | O_CREAT | O_EXCL | O_CLOEXEC, 0644);
    if (fd >= 0) {
        FILE *f = fdopen(fd, "w");
        fprintf(f, "# Identity of the device stand-in: key=value, one a line.\n");
        for (size_t i = 0; i < N_DEFAULTS; i++)
            fprintf(f, "%s=%s\n", defaults[i][0], defaults[i][1]);
        fclose(f);
    }
    buf[0] = 0;
    for (size_t i = 0; i < N_DEFAULTS; i++)
        if (!strcasecmp(defaults[i][0], key))
            snprintf(buf, size, "%s", defaults[i][1]);
    FILE *f = fopen(path, "r");
    size_t n = strlen(key);
    while (f && fgets(line, sizeof line, f))
        if (!strncasecmp(line, key, n) && line[n] == '=') {
            line[strcspn(line, "\r\n")] = 0;
            snprintf(buf, size, "%s", line + n + 1);
        }
    if (f)
        fclose(f);
}

void device_record(const char *file, const char *fmt, ...)
{
    char msg[4096], path[4200], when[64];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(msg, sizeof msg, fmt, ap);
    va_end(ap);
    time_t now = time(NULL);
    strftime(when, sizeof when, "%Y-%m-%dT%H:%M:%S", localtime(&now));
    fprintf(stderr, "device stand-in: %s\n", msg);
    snprintf(path, sizeof path, "%s/%s", device_dir(), file);
    FILE *f = fopen(path, "a");
    if (f) {
        fprintf(f, "%s pid %d: %s\n", when, (int)getpid(), msg);
        fclose(f);
    }
}

/* OSVERSIONINFO: size, major, minor, build, platform (3 = Windows CE), then the UTF-16 CSD text. */
int GetVersionEx(unsigned char *info)
{
    uint32_t size, v[4] = {0, 0, 0, 3};
    char version[64];
    if (!info || (memcpy(&size, info, 4), size < 20)) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    device_identity("OSVersion", version, sizeof version);
    sscanf(version, "%u.%u.%u", &v[0], &v[1], &v[2]);
    memcpy(info + 4, v, sizeof v);
    memset(info + 20, 0, size - 20);
    return 1;
}

int KernelIoControl(int code, void *in, int in_size, void *out, int out_size, uint32_t *returned)
{
    (void)in, (void)in_size;
    if (code == IOCTL_HAL_REBOOT) {
        device_record("reboot.log", "KernelIoControl: reboot requested (not performed)");
        return 1;
    }
    if (code == IOCTL_HAL_GET_DEVICEID) {
        /* DEVICE_ID: size, preset id offset and length, platform id offset and length, then the ids. */
        char hex[256], model[128];
        unsigned char id[128];
        unsigned n = 0, byte;
        device_identity("DeviceId", hex, sizeof hex);
        device_identity("Model", model, sizeof model);
        for (char *p = hex; n < sizeof id && sscanf(p, "%2x", &byte) == 1; p += 2)
            id[n++] = (unsigned char)byte;
        uint32_t head[5] = {20 + n + (uint32_t)strlen(model), 20, n, 20 + n, (uint32_t)strlen(model)};
        if (returned)
            *returned = out_size >= (int)head[0] ? head[0] : 0;
        if (!out || out_size < (int)head[0]) {
            if (out && out_size >= 4)
                memcpy(out, head, 4);
            errno = ERROR_INSUFFICIENT_BUFFER;
            return 0;
        }
        memcpy(out, head, sizeof head);
        memcpy((unsigned char *)out + 20, id, n);
        memcpy((unsigned char *)out + 20 + n, model, strlen(model));
        return 1;
    }
    errno = ERROR_NOT_SUPPORTED;
    return 0;
}
