/* Stand-in for the Windows Mobile registry (coredll RegCreateKeyEx, RegOpenKeyEx,
 * RegQueryValueEx, RegSetValueEx, RegDeleteValue, RegDeleteKey, RegFlushKey, RegCloseKey).
 * Every key and value lives in one text file, DEVICE_DIR/registry, shared by every process: each
 * call takes a flock on DEVICE_DIR/registry.lock, reads the file afresh and writes it back when it
 * changed. Keys are full paths under the root hive's value, names compare without case:
 *   [80000002\Software\Some\Key]
 *   "name"=<type>:<hex bytes>        (type 1 string, 3 binary, 4 DWORD; data as stored) */
#include "kernel.h"
#include "device.h"

#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <unistd.h>

#define ERROR_KEY_DELETED 1018

struct value {
    char *name;
    uint32_t type, len;
    unsigned char *data;
};
struct key {
    char *path;
    struct value *values;
    int n_values;
};
struct hive {
    struct key *keys;
    int n_keys, changed;
};
struct regkey {
    struct object obj;
    char *path;
};

static char *path_of(const char *name)
{
    static char buf[4200];
    snprintf(buf, sizeof buf, "%s/%s", device_dir(), name);
    return buf;
}

static struct key *find_key(struct hive *h, const char *path)
{
    for (int i = 0; i < h->n_keys; i++)
        if (!strcasecmp(h->keys[i].path, path))
            return &h->keys[i];
    return NULL;
}

static struct key *add_key(struct hive *h, const char *path)
{
    struct key *k = find_key(h, path);
    if (k)
        return k;
    h->keys = realloc(h->keys, (h->n_keys + 1) * sizeof *h->keys);
    k = &h->keys[h->n_keys++];
    memset(k, 0, sizeof *k);
    k->path = strdup(path);
    h->changed = 1;
    return k;
}

static struct value *find_value(struct key *k, const char *name)
{
    for (int i = 0; i < k->n_values; i++)
        if (!strcasecmp(k->values[i].name, name))
            return &k->values[i];
    return NULL;
}

static void set_value(struct key *k, const char *name, uint32_t type, const void *data, uint32_t len)
{
    struct value *v = find_value(k, name);
    if (!v) {
        k->values = realloc(k->values, (k->n_values + 1) * sizeof *k->values);
        v = &k->values[k->n_values++];
        v->name = strdup(name);
    } else
        free(v->data);
    v->type = type;
    v->len = len;
    v->data = malloc(len ? len : 1);
    if (len)
        memcpy(v->data, data, len);
}

static void load(struct hive *h)
{
    FILE *f = fopen(path_of("registry"), "r");
    struct key *k = NULL;
    char *line = NULL;
    size_t cap = 0;
    while (f && getline(&line, &cap, f) > 0) {
        line[strcspn(line, "\r\n")] = 0;
        char *end;
        if (line[0] == '[' && (end = strrchr(line, ']'))) {
            *end = 0;
            k = add_key(h, line + 1);
        } else if (k && line[0] == '"' && (end = strstr(line + 1, "\"=")) != NULL) {
            *end = 0;
            char *p = end + 2;
            uint32_t type = (uint32_t)strtoul(p, &p, 10), len = 0;
            unsigned char *data = malloc(strlen(p) / 2 + 1);
            unsigned byte;
            if (*p == ':')
                for (p++; isxdigit((unsigned char)p[0]) && sscanf(p, "%2x", &byte) == 1; p += 2)
                    data[len++] = (unsigned char)byte;
            set_value(k, line + 1, type, data, len);
            free(data);
        }
    }
    free(line);
    if (f)
        fclose(f);
    h->changed = 0;
}

static void save(struct hive *h)
{
    char tmp[4200];
    snprintf(tmp, sizeof tmp, "%s.%d", path_of("registry"), (int)getpid());
    FILE *f = fopen(tmp, "w");
    if (!f)
        return;
    for (int i = 0; i < h->n_keys; i++) {
        fprintf(f, "[%s]\n", h->keys[i].path);
        for (int j = 0; j < h->keys[i].n_values; j++) {
            struct value *v = &h->keys[i].values[j];
            fprintf(f, "\"%s\"=%u:", v->name, v->type);
            for (uint32_t b = 0; b < v->len; b++)
                fprintf(f, "%02x", v->data[b]);
            fputc('\n', f);
        }
    }
    fflush(f);
    fsync(fileno(f));
    fclose(f);
    rename(tmp, path_of("registry"));
}

static void free_key(struct key *k)
{
    for (int j = 0; j < k->n_values; j++) {
        free(k->values[j].name);
        free(k->values[j].data);
    }
    free(k->values);
    free(k->path);
}

static void free_hive(struct hive *h)
{
    for (int i = 0; i < h->n_keys; i++)
        free_key(&h->keys[i]);
    free(h->keys);
}

/* Opens the shared file under its lock (exclusive when writing) and reads it. */
static int open_hive(struct hive *h, int write)
{
    memset(h, 0, sizeof *h);
    int fd = open(path_of("registry.lock"), O_RDWR | O_CREAT | O_CLOEXEC, 0666);
    if (fd >= 0)
        flock(fd, write ? LOCK_EX : LOCK_SH);
    load(h);
    return fd;
}

static void close_hive(struct hive *h, int fd)
{
    if (h->changed)
        save(h);
    free_hive(h);
    if (fd >= 0)
        close(fd);
}

static int result(int code)
{
    errno = code;
    return code;
}

/* The full path of key\sub: a predefined root (0x80000000...) is named by its value. */
static char *full_path(void *key, const char *sub)
{
    char base[4200];
    uintptr_t v = (uintptr_t)key;
    if (v >= 0x80000000u && v <= 0x8000000Fu)
        snprintf(base, sizeof base, "%08X", (unsigned)v);
    else {
        pthread_mutex_lock(&kernel_lock);
        struct regkey *k = (struct regkey *)kernel_get(key, K_REGKEY);
        if (k)
            snprintf(base, sizeof base, "%s", k->path);
        pthread_mutex_unlock(&kernel_lock);
        if (!k)
            return NULL;
    }
    size_t n = strlen(base);
    char *out = malloc(n + (sub ? strlen(sub) : 0) + 2), *o = out + n;
    memcpy(out, base, n + 1);
    for (const char *p = sub ? sub : ""; *p; p++) {
        char c = *p == '/' ? '\\' : *p;
        if (c == '\\' && o[-1] == '\\')
            continue;
        if (o == out + n && c != '\\')
            *o++ = '\\';
        *o++ = c;
    }
    if (o > out + n && o[-1] == '\\')
        o--;
    *o = 0;
    return out;
}

static void destroy_regkey(struct object *o)
{
    free(((struct regkey *)o)->path);
    free(o);
}

static void *new_key_handle(char *path)
{
    struct regkey *k = calloc(1, sizeof *k);
    k->obj.kind = K_REGKEY;
    k->obj.destroy = destroy_regkey;
    k->path = path;
    pthread_mutex_lock(&kernel_lock);
    void *h = kernel_new_handle(&k->obj);
    pthread_mutex_unlock(&kernel_lock);
    if (!h)
        destroy_regkey(&k->obj);
    return h;
}

static int exists(struct hive *h, const char *path)
{
    return !strchr(path, '\\') || find_key(h, path);
}

int RegCreateKeyEx(void *key, const char *sub, unsigned reserved, char *class_name, unsigned options,
                   unsigned access, void *security, void **result_key, unsigned *disposition)
{
    (void)reserved, (void)class_name, (void)options, (void)access, (void)security;
    char *path = full_path(key, sub);
    if (!path || !result_key)
        return free(path), result(ERROR_INVALID_HANDLE);
    struct hive h;
    int fd = open_hive(&h, 1);
    int existed = exists(&h, path);
    for (char *p = strchr(path, '\\'); p; p = strchr(p + 1, '\\')) {
        *p = 0;
        if (strchr(path, '\\'))
            add_key(&h, path);
        *p = '\\';
    }
    if (strchr(path, '\\'))
        add_key(&h, path);
    close_hive(&h, fd);
    if (disposition)
        *disposition = existed ? 2 : 1; /* REG_OPENED_EXISTING_KEY : REG_CREATED_NEW_KEY */
    *result_key = new_key_handle(path);
    return result(0);
}

int RegOpenKeyEx(void *key, const char *sub, unsigned options, unsigned access, void **result_key)
{
    (void)options, (void)access;
    char *path = full_path(key, sub);
    if (!path || !result_key)
        return free(path), result(ERROR_INVALID_HANDLE);
    struct hive h;
    int fd = open_hive(&h, 0);
    int found = exists(&h, path);
    close_hive(&h, fd);
    if (!found)
        return free(path), result(ERROR_FILE_NOT_FOUND);
    *result_key = new_key_handle(path);
    return result(0);
}

int RegQueryValueEx(void *key, const char *name, void *reserved, uint32_t *type, unsigned char *data,
                    uint32_t *size)
{
    (void)reserved;
    char *path = full_path(key, NULL);
    if (!path)
        return result(ERROR_INVALID_HANDLE);
    struct hive h;
    int fd = open_hive(&h, 0);
    struct key *k = find_key(&h, path);
    struct value *v = k ? find_value(k, name ? name : "") : NULL;
    int rc = !k && strchr(path, '\\') ? ERROR_KEY_DELETED : !v ? ERROR_FILE_NOT_FOUND : 0;
    if (v) {
        if (type)
            *type = v->type;
        if (data && size && *size < v->len)
            rc = ERROR_MORE_DATA;
        else if (data)
            memcpy(data, v->data, v->len);
        if (size)
            *size = v->len;
    }
    close_hive(&h, fd);
    free(path);
    return result(rc);
}

int RegSetValueEx(void *key, const char *name, unsigned reserved, uint32_t type, const unsigned char *data,
                  uint32_t size)
{
    (void)reserved;
    char *path = full_path(key, NULL);
    if (!path)
        return result(ERROR_INVALID_HANDLE);
    struct hive h;
    int fd = open_hive(&h, 1);
    struct key *k = strchr(path, '\\') ? find_key(&h, path) : add_key(&h, path);
    if (k) {
        set_value(k, name ? name : "", type, data, data ? size : 0);
        h.changed = 1;
    }
    close_hive(&h, fd);
    free(path);
    return result(k ? 0 : ERROR_KEY_DELETED);
}

int RegDeleteValue(void *key, const char *name)
{
    char *path = full_path(key, NULL);
    if (!path)
        return result(ERROR_INVALID_HANDLE);
    struct hive h;
    int fd = open_hive(&h, 1);
    struct key *k = find_key(&h, path);
    struct value *v = k ? find_value(k, name ? name : "") : NULL;
    if (v) {
        free(v->name);
        free(v->data);
        *v = k->values[--k->n_values];
        h.changed = 1;
    }
    close_hive(&h, fd);
    free(path);
    return result(v ? 0 : ERROR_FILE_NOT_FOUND);
}

/* Removes the key with its values and every key under it. */
int RegDeleteKey(void *key, const char *sub)
{
    char *path = full_path(key, sub);
    if (!path)
        return result(ERROR_INVALID_HANDLE);
    struct hive h;
    int fd = open_hive(&h, 1);
    int found = strchr(path, '\\') && find_key(&h, path);
    size_t n = strlen(path);
    for (int i = 0; found && i < h.n_keys; i++) {
        char *p = h.keys[i].path;
        if (!strncasecmp(p, path, n) && (p[n] == 0 || p[n] == '\\')) {
            free_key(&h.keys[i]);
            h.keys[i--] = h.keys[--h.n_keys];
            h.changed = 1;
        }
    }
    close_hive(&h, fd);
    free(path);
    return result(found ? 0 : ERROR_FILE_NOT_FOUND);
}

/* Every change is written when it is made; flushing only checks the key. */
int RegFlushKey(void *key)
{
    char *path = full_path(key, NULL);
    free(path);
    return result(path ? 0 : ERROR_INVALID_HANDLE);
}

int RegCloseKey(void *key)
{
    uintptr_t v = (uintptr_t)key;
    if (v >= 0x80000000u && v <= 0x8000000Fu)
        return result(0);
    pthread_mutex_lock(&kernel_lock);
    int ok = kernel_close(key, K_REGKEY);
    pthread_mutex_unlock(&kernel_lock);
    return result(ok ? 0 : ERROR_INVALID_HANDLE);
}
