/* Stand-in for the Windows Mobile device (coredll, cellcore, aygshell): shared helpers.
 * The device's storage is a folder on this machine, named by the DEVICE_DIR environment variable. */
#ifndef DEVICE_H
#define DEVICE_H

#include <stddef.h>

/* The device folder (DEVICE_DIR, or /tmp/device), made when missing; no trailing slash. */
const char *device_dir(void);

/* A path under the device folder, made when missing: device_subdir("Temp", buf, size). */
char *device_subdir(const char *name, char *buf, size_t size);

/* Turns a device path (backslashes) into a path on this machine, in place. */
char *device_unix_path(char *path);

#endif
