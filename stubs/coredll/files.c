/* Stand-in for the Windows Mobile file system calls (coredll): SHGetSpecialFolderPath (36 = the
 * Windows folder, 38 = Program Files) and GetTempPath give folders under the device folder
 * (DEVICE_DIR/Windows, DEVICE_DIR/Program Files, DEVICE_DIR/Temp), made when missing;
 * FindFirstFile/FindNextFile/FindClose fill the caller's WIN32_FIND_DATA buffer as the device
 * does (attributes at 0, times at 4, sizes at 28, UTF-16 name at 40, 560 bytes in all);
 * GetFileAttributes/SetFileAttributes map the directory and read-only bits. Paths come as UTF-8
 * with backslashes. */
#define _GNU_SOURCE
#include "kernel.h"
#include "device.h"

#include <dirent.h>
#include <errno.h>
#include <fnmatch.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define MAX_PATH 260
#define ATTR_READONLY 0x01
#define ATTR_DIRECTORY 0x10
#define ATTR_ARCHIVE 0x20
#define ERROR_NO_MORE_FILES 18

int SHGetSpecialFolderPath(void *owner, char *path, int folder, int create)
{
    (void)owner;
    (void)create;
    char buf[4096];
    const char *name = folder == 36 ? "Windows" : folder == 38 ? "Program Files" : NULL;
    if (!name || !path)
        return 0;
    device_subdir(name, buf, sizeof buf);
    if (strlen(buf) >= MAX_PATH)
        return 0;
    strcpy(path, buf);
    return 1;
}

unsigned GetTempPath(unsigned length, char *buffer)
{
    char buf[4096];
    device_subdir("Temp", buf, sizeof buf);
    strcat(buf, "\\");
    unsigned n = (unsigned)strlen(buf);
    if (!buffer || length <= n)
        return n + 1;
    strcpy(buffer, buf);
    return n;
}

static unsigned attributes(const struct stat *st)
{
    unsigned a = S_ISDIR(st->st_mode) ? ATTR_DIRECTORY : ATTR_ARCHIVE;
    if (!(st->st_mode & S_IWUSR))
        a |= ATTR_READONLY;
    return a;
}

unsigned GetFileAttributes(const char *name)
{
    struct stat st;
    char *path = name ? device_unix_path(strdup(name)) : NULL;
    int ok = path && stat(path, &st) == 0;
    free(path);
    if (!ok) {
        errno = ERROR_FILE_NOT_FOUND;
        return 0xFFFFFFFFu;
    }
    return attributes(&st);
}

int SetFileAttributes(const char *name, unsigned attrs)
{
    struct stat st;
    char *path = name ? device_unix_path(strdup(name)) : NULL;
    int ok = path && stat(path, &st) == 0 &&
             chmod(path, (attrs & ATTR_READONLY) ? st.st_mode & ~0222 : st.st_mode | S_IWUSR) == 0;
    free(path);
    if (!ok)
        errno = ERROR_FILE_NOT_FOUND;
    return ok;
}

struct find {
    struct object obj;
    DIR *dir;
    char *dir_path, *pattern;
};

static void destroy_find(struct object *o)
{
    struct find *f = (struct find *)o;
    closedir(f->dir);
    free(f->dir_path);
    free(f->pattern);
    free(f);
}

static void put32(unsigned char *p, uint32_t v)
{
    memcpy(p, &v, 4);
}

/* Fills the next matching entry into data; 0 when there is none. */
static int next_entry(struct find *f, unsigned char *data)
{
    struct dirent *d;
    while ((d = readdir(f->dir))) {
        if (!strcmp(d->d_name, ".") || !strcmp(d->d_name, "..") ||
            fnmatch(f->pattern, d->d_name, FNM_CASEFOLD) != 0)
            continue;
        char path[4600];
        struct stat st;
        snprintf(path, sizeof path, "%s/%s", f->dir_path, d->d_name);
        if (stat(path, &st) != 0)
            continue;
        memset(data, 0, 40 + MAX_PATH * 2);
        put32(data, attributes(&st));
        uint64_t times[3] = {st.st_ctime, st.st_atime, st.st_mtime};
        for (int i = 0; i < 3; i++) {
            uint64_t ft = (times[i] + 11644473600ull) * 10000000ull;
            put32(data + 4 + 8 * i, (uint32_t)ft);
            put32(data + 8 + 8 * i, (uint32_t)(ft >> 32));
        }
        uint64_t size = S_ISDIR(st.st_mode) ? 0 : (uint64_t)st.st_size;
        put32(data + 28, (uint32_t)(size >> 32));
        put32(data + 32, (uint32_t)size);
        uint16_t name[MAX_PATH];
        utf8_to_utf16(d->d_name, name, MAX_PATH);
        memcpy(data + 40, name, sizeof name);
        return 1;
    }
    return 0;
}

void *FindFirstFile(const char *name, unsigned char *data)
{
    if (!name || !data) {
        errno = ERROR_INVALID_PARAMETER;
        return (void *)-1;
    }
    char *path = device_unix_path(strdup(name));
    char *slash = strrchr(path, '/');
    struct find *f = calloc(1, sizeof *f);
    f->obj.kind = K_FIND;
    f->obj.destroy = destroy_find;
    f->pattern = strdup(slash ? slash + 1 : path);
    if (!strcmp(f->pattern, "*.*"))
        f->pattern[1] = 0;   /* "*.*" is every name, with or without a dot */
    if (slash)
        *slash = 0;
    f->dir_path = strdup(slash ? (*path ? path : "/") : ".");
    free(path);
    f->dir = opendir(f->dir_path);
    void *h = NULL;
    if (f->dir && next_entry(f, data)) {
        pthread_mutex_lock(&kernel_lock);
        h = kernel_new_handle(&f->obj);
        pthread_mutex_unlock(&kernel_lock);
    }
    if (!h) {
        if (f->dir)
            destroy_find(&f->obj);
        else {
            free(f->dir_path);
            free(f->pattern);
            free(f);
        }
        errno = ERROR_FILE_NOT_FOUND;
        return (void *)-1;
    }
    return h;
}

int FindNextFile(void *h, unsigned char *data)
{
    pthread_mutex_lock(&kernel_lock);
    struct find *f = (struct find *)kernel_get(h, K_FIND);
    int ok = f && data && next_entry(f, data);
    pthread_mutex_unlock(&kernel_lock);
    if (!ok)
        errno = f ? ERROR_NO_MORE_FILES : ERROR_INVALID_HANDLE;
    return ok;
}

int FindClose(void *h)
{
    pthread_mutex_lock(&kernel_lock);
    int ok = kernel_close(h, K_FIND);
    pthread_mutex_unlock(&kernel_lock);
    return ok;
}
