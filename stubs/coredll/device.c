/* Stand-in for the Windows Mobile device: where the device's storage lives on this machine. */
#include "device.h"

#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static void make_dirs(const char *path)
{
    char tmp[4096];
    snprintf(tmp, sizeof tmp, "%s", path);
    for (char *p = tmp + 1; *p; p++) {
        if (*p == '/') {
            *p = 0;
            mkdir(tmp, 0755);
            *p = '/';
        }
    }
    mkdir(tmp, 0755);
}

const char *device_dir(void)
{
    static char dir[4096];
    if (!dir[0]) {
        const char *env = getenv("DEVICE_DIR");
        snprintf(dir, sizeof dir, "%s", env && *env ? env : "/tmp/device");
        size_t n = strlen(dir);
        while (n > 1 && dir[n - 1] == '/')
            dir[--n] = 0;
        make_dirs(dir);
    }
    return dir;
}

char *device_subdir(const char *name, char *buf, size_t size)
{
    snprintf(buf, size, "%s/%s", device_dir(), name);
    make_dirs(buf);
    return buf;
}

char *device_unix_path(char *path)
{
    for (char *p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    return path;
}
